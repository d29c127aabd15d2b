/*
 * Drives an enemy that waits to be triggered, then crawls along surfaces in a straight line,
 * shooting as it moves, and turns 90 degrees whenever it meets a wall or runs off an outer corner.
 * BehaviorRoutine is a single coroutine state machine moving between IDLE, FLY and SPIN.
 * flipDirection, MovementDirection, _SpinCW and _OuterEdgeSpin carry the travel direction and the
 * pending turn from FLY into SPIN. Initialization must run first, because the routine restores the
 * rotation and scale it captured.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using UnityEngine;

using System.Collections.Generic;
using FMODUnity;

namespace SyviNo
{
    public class TCM_026FartColleagueAI : TCM_EnemyAI
    {
        public enum AIBehavior
        {
            IDLE,
            FLY,
            SPIN
        }

        /// <summary>
        /// Detection range and origin offset used both to trigger the routine and to leave IDLE;
        /// also drawn as the editor gizmo.
        /// </summary>
        [Header("Detection")]
        public float DetectRadius = 5.0f;
        public Vector3 DetectionOriginOffset = new Vector3(0, 0, 0);
        public LayerMask TargetLayer;

        /// <summary>
        /// SpinSpeed is in degrees per second: at 360 a 90 degree turn takes 0.25 s.
        /// </summary>
        [Header("Spin")]
        public string SpinAnimation = "Turn";
        public float SpinSpeed = 360f;

        /// <summary>
        /// DownFrontRaycastDistance is the length of both downward ground probes;
        /// CornerRaycastDistance offsets the back probe behind the body, and half of it offsets the
        /// front probe ahead.
        /// </summary>
        [Header("Raycast")]
        public float DownFrontRaycastDistance;
        public float CornerRaycastDistance;
        public LayerMask GroundLayer;

        /// <summary>
        /// Seconds of uninterrupted ground contact before the crawler reverses direction on its
        /// own.
        /// </summary>
        [Header("Riding Rayast")]
        public float _ridingDuration = 2f;

        /// <summary>
        /// Only index 1 is used by the routine, as the looping movement sound with a "Turning"
        /// parameter, so the list needs at least two entries.
        /// </summary>
        [Header("Sound Objects")]
        public List<StudioEventEmitter> SoundObjects;

        protected AIBehavior behavior;

        /// <summary>
        /// +1 while travelling right, -1 while travelling left; multiplies the probe offsets so
        /// "front" and "back" follow the travel direction.
        /// </summary>
        protected int flipDirection = 1;
        protected int _flightPointID;
        /// <summary>
        /// Set after an outer-corner turn so the crawler does not turn again before both probes
        /// touch ground on the new surface.
        /// </summary>
        protected bool _OuterEdgeSpin;
        protected bool _SpinCW = true;
        protected Vector3 OriLocalScale;
        protected Vector2 MovementDirection;
        protected Vector3 OriLocalRot;

        // Values for the Raycasts
        protected RaycastHit2D ray2dhitfront, ray2dhitback;

        // Custom initialization
        protected override void Initialization()
        {
            // Capture the authored pose before the routine changes it, so the rotation can be
            // reset and the scale mirrored from its absolute x.
            base.Initialization();
            OriLocalScale = transform.localScale;
            OriLocalRot = transform.localEulerAngles;
        }

        // Script
        protected override IEnumerator BehaviorRoutine()
        {
            // Resets the pose, stops the controller and shooting, so the enemy stays inert until
            // triggered.
            yield return new WaitForFixedUpdate();
            behavior = AIBehavior.IDLE;
            _OuterEdgeSpin = false;
            yield return new WaitUntil(() => _isInit);
            SoundObjects[1].SetParameter("Turning", 0.0f);
            transform.localEulerAngles = OriLocalRot;
            _controller.StopUpdate();
            StopShoot();
            // Wait for first trigger
            if (StartActivated)
            {
                yield return new WaitUntil(() => DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer));
            }
            else
            {
                yield return new WaitUntil(() => IsActivated());
            }
            _controller.StartUpdate();
            SoundObjects[1].Play();
            ImmuneToKnockback(true);
            _flyAbility.AlwaysFlying = true;

            // Face and scale the sprite from the authored facing; the sign of localScale.x mirrors
            // it while keeping its magnitude.
            if (_character.InitialFacingDirection == Character.FacingDirections.Right)
            {
                MovementDirection = Vector2.right;
                transform.localScale = new Vector3(Mathf.Abs(OriLocalScale.x), OriLocalScale.y, OriLocalScale.z);
                flipDirection = 1;
            }
            else
            {
                MovementDirection = Vector2.left;
                transform.localScale = new Vector3(-Mathf.Abs(OriLocalScale.x), OriLocalScale.y, OriLocalScale.z);
                flipDirection = -1;
            }

            float movingTime = Time.time;
            while (true)
            {
                // While deactivated, IDLE is forced and one frame is waited; the switch then runs
                // the IDLE case.
                if (!_isInit || !IsActivated())
                {
                    behavior = AIBehavior.IDLE;
                    yield return null;
                }
                switch (behavior)
                {
                    case AIBehavior.IDLE:
                        Move(Vector2.zero);
                        if (DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
                        {
                            behavior = AIBehavior.FLY;
                            // Starts the riding timer so the first automatic reversal happens
                            // _ridingDuration seconds after leaving IDLE.
                            movingTime = Time.time;
                        }
                        break;
                    case AIBehavior.FLY:
                        StartShoot();
                        _flyAbility.AlwaysFlying = true;

                        if (flipDirection == 1)
                        {
                            MovementDirection = Vector2.right;
                        }
                        else
                        {
                            MovementDirection = Vector2.left;
                        }

                        while (behavior == AIBehavior.FLY && IsActivated())
                        {
                            // Ray Local Space is Unity World Normal Space
                            if (_character.IsFacingRight && _controller.State.IsCollidingRight)
                            {
                                // Blocked ahead while facing right: the turn goes counterclockwise
                                // so the crawler climbs up the wall.
                                MovementDirection = Vector2.zero;
                                _SpinCW = false;
                                behavior = AIBehavior.SPIN;
                            }
                            else if (!_character.IsFacingRight && _controller.State.IsCollidingLeft)
                            {
                                MovementDirection = Vector2.zero;
                                _SpinCW = true;
                                behavior = AIBehavior.SPIN;
                            }

                            // Editor-only line showing the back probe.
                            Debug.DrawRay(
                                transform.position + -transform.right * CornerRaycastDistance * flipDirection,
                                -transform.up * DownFrontRaycastDistance, Color.green
                            );

                            // Back probe starts behind the body along its local right axis and
                            // points along its local down, so it follows the surface after each
                            // rotation.
                            ray2dhitback = Physics2D.Raycast(
                                transform.position + -transform.right * CornerRaycastDistance * flipDirection,
                                -transform.up, DownFrontRaycastDistance, GroundLayer
                            );

                            ray2dhitfront = Physics2D.Raycast(
                                transform.position + transform.right * CornerRaycastDistance * 0.5f * flipDirection,
                                -transform.up, DownFrontRaycastDistance, GroundLayer
                            );

                            // Both probes missing ground means the surface ended; turn around the
                            // corner in the direction of travel (clockwise when moving right).
                            if (ray2dhitback.collider == null && !_OuterEdgeSpin && ray2dhitfront.collider == null)
                            {
                                MovementDirection = Vector2.zero;
                                if (flipDirection == 1)
                                {
                                    _SpinCW = true;
                                }
                                else
                                {
                                    _SpinCW = false;
                                }
                                _OuterEdgeSpin = true;
                                behavior = AIBehavior.SPIN;
                            }
                            else if (ray2dhitback.collider != null && _OuterEdgeSpin && ray2dhitfront.collider != null)
                            {
                                // Both probes hit again after a corner turn, so the next edge may
                                // trigger a turn.
                                _OuterEdgeSpin = false;
                            }
                            else if (ray2dhitback.collider != null && ray2dhitfront.collider != null && Time.time - movingTime > _ridingDuration)
                            {
                                // Grounded for longer than _ridingDuration: reverse direction.
                                // Example: with _ridingDuration 2, leaving IDLE at t=5 reverses at
                                // the first frame after t=7, then again after t=9.
                                MovementDirection = (MovementDirection == Vector2.right) ? Vector2.left : Vector2.right;
                                flipDirection = (flipDirection == 1) ? -1 : 1;
                                movingTime = Time.time;
                            }
                            Move(MovementDirection);
                            yield return null;
                        }
                        StopShoot();
                        break;

                    // Stops all motion, rotates the body 90 degrees about z, then returns to FLY
                    // with the sound parameter reset.
                    case AIBehavior.SPIN:
                        // Sound
                        SoundObjects[1].SetParameter("Turning", 1f);

                        // Animation
                        PlayAnimation(true, SpinAnimation);
                        Move(Vector2.zero);
                        _controller.SetForce(Vector2.zero);

                        // Inner
                        Vector3 startAngle = transform.localEulerAngles;
                        Vector3 TargetRotation = transform.localEulerAngles;
                        // The target is derived from the start angle, so lerping the raw Euler
                        // values never wraps; clockwise subtracts 90.
                        TargetRotation.z += _SpinCW ? -90 : 90;
                        float ElapsedTime = 0;
                        yield return null;
                        while (ElapsedTime < 1)
                        {
                            transform.localEulerAngles = Vector3.Lerp(startAngle, TargetRotation, ElapsedTime);
                            // Progress per frame is the fraction of 90 degrees covered. Example:
                            // SpinSpeed 360 at deltaTime 0.02 adds 0.08, reaching 1 after about 13
                            // frames.
                            ElapsedTime += Time.deltaTime * SpinSpeed / 90;
                            yield return new WaitForEndOfFrame();
                        }

                        // Snaps to the exact target, since the last lerp step stops short of 1.
                        transform.localEulerAngles = TargetRotation;

                        behavior = AIBehavior.FLY;
                        PlayAnimation(false, SpinAnimation);
                        SoundObjects[1].SetParameter("Turning", 0.0f);
                        SoundObjects[1].Play();
                        yield return null;
                        break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Plays one emitter by index; an index outside SoundObjects throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void TCM_PlaySound(int index) {
            SoundObjects[index].Play();
        }

        // Draw script
        protected virtual void OnDrawGizmosSelected()
        {
            // Draws the detection circle in the editor when the object is selected.
            DrawDetectionRadiusGizmo(Color.yellow, DetectRadius, DetectionOriginOffset);
        }
    }
}
