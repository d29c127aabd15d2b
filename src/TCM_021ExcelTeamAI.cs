/*
 * Drives an enemy through an idle, jump, shoot and land cycle inside one coroutine, moving it
 * along scripted arcs that set the transform directly. BehaviorRoutine first resets the enemy and
 * waits for activation. Each pass of its loop then runs the branch for the current behavior value,
 * and that branch sets the next one. A jump takes the next entry of JumpPoints in turn, rises to
 * an apex above the middle of the path, rotates and shoots toward the player, then descends onto
 * that point. HitOutOfAir, subscribed to the health hit event, raises a flag that the jump, shoot
 * and land branches poll to drop into a gravity fall.
 */
using Cinemachine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SyviNo
{
    public class TCM_021ExcelTeamAI : TCM_EnemyAI
    {
        /// <summary>
        /// Layers the detection checks look for, both while waiting for activation and in IDLE.
        /// </summary>
        public LayerMask TargetLayer;

        [Header("Detection")]
        public float DetectRadius = 5f;
        /// <summary>
        /// Passed to every DetectTargetRadius call and to the gizmo drawing.
        /// </summary>
        public Vector3 DetectionOriginOffset = new Vector3(0, 0, 0);

        /// <summary>
        /// Minimum seconds since idleTime was last set before IDLE may start a jump.
        /// </summary>
        [Header("Idle")]
        public float IdleDuration = 1f;

        public string JumpAnim = "Jump";
        /// <summary>
        /// Jump targets used in round-robin order, wrapping to index 0 after the last; the array
        /// must be non-empty because JUMP indexes it and takes a modulo by its length.
        /// </summary>
        [Header("Jump")]
        public Transform[] JumpPoints;
        /// <summary>
        /// Sampled by path fraction 0..1 and multiplied by the rise from the start to the apex,
        /// giving height above the start; a value of 1 at fraction 1 ends exactly at the apex.
        /// </summary>
        public AnimationCurve JumpHeightCurve;
        /// <summary>
        /// Sampled by path fraction and multiplied by JumpSpeed to give units per second; a zero
        /// value at fraction 0.01 would keep the fraction from ever advancing.
        /// </summary>
        public AnimationCurve JumpSpeedCurve;
        /// <summary>
        /// Height added above the mean of the start and target heights to place the apex.
        /// </summary>
        public float JumpHeight = 5f;
        public float JumpSpeed = 5f;

        /// <summary>
        /// Seconds spent at the apex shooting before the descent.
        /// </summary>
        [Header("Shoot")]
        public float ShootDuration = 1f;

        /// <summary>
        /// LandHeightCurve scales the drop above the target point, so a value of 1 at fraction 0
        /// starts at the apex and 0 at fraction 1 ends on the point.
        /// </summary>
        [Header("Land")]
        public AnimationCurve LandHeightCurve;
        public AnimationCurve LandSpeedCurve;
        public float LandSpeed = 5f;

        /// <summary>
        /// Index 0 plays for jumps, takes the Airborne parameter and is paused while shooting;
        /// index 1 plays on reaching the apex; index 2 plays on every hit, so at least three
        /// entries are needed.
        /// </summary>
        [Header("SoundObjects")]
        public List<FMODUnity.StudioEventEmitter> SoundObjects;


        // Private Variable
        protected bool HitSound;

        /// <summary>
        /// FALL is entered only when a hit interrupts JUMP, SHOOT or LAND; otherwise the cycle runs
        /// IDLE, JUMP, SHOOT, LAND and back to IDLE.
        /// </summary>
        public enum AIBehavior { IDLE, JUMP, SHOOT, LAND, FALL }
        protected AIBehavior behavior = AIBehavior.IDLE;
        /// <summary>
        /// Index of the next jump point; reset to 0 each time the routine starts.
        /// </summary>
        protected int _jumpPointId = 0;
        /// <summary>
        /// Set by JUMP and read by LAND, which descends onto it, so LAND relies on a JUMP having
        /// run first.
        /// </summary>
        protected Transform _currentJumpPoint;

        /// <summary>
        /// Cleared at the start of each airborne phase, so only a hit during the phase that polls
        /// it counts.
        /// </summary>
        private bool HitOutOfAirBool = false;

        protected override void Initialization()
        {
            base.Initialization();

            // Subscribed here, while the hit sound is subscribed in BehaviorRoutine behind the
            // HitSound guard so repeated runs add it once.
            _health.OnHit += HitOutOfAir;
        }

        protected override IEnumerator BehaviorRoutine()
        {
            yield return new WaitForFixedUpdate();

            behavior = AIBehavior.IDLE;
            // Counted from this point, so the time spent waiting for activation also counts toward
            // the first IdleDuration.
            float idleTime = Time.time;

            yield return new WaitUntil(() => _isInit);
            _jumpPointId = 0;
            // Controller updates stay halted until activation and are restarted after the wait.
            _controller.StopUpdate();
            transform.eulerAngles = Vector3.zero;
            Move(Vector2.zero);
            _controller.SetForce(Vector2.zero);
            // Stopping both emitters clears any jump or apex sound still playing from an earlier
            // run.
            SoundObjects[0].Stop();
            SoundObjects[1].Stop();
            if (!HitSound)
            {
                HitSound = true;
                _health.OnHit += TCM_GetHitSFX;
            }


            // waiting until activated by player being near or activator triggered
            if (StartActivated)
            {
                // This wait uses a fixed radius of 30 instead of DetectRadius.
                yield return new WaitUntil(() => DetectTargetRadius(30, DetectionOriginOffset, TargetLayer));
            }
            else
            {
                yield return new WaitUntil(() => IsActivated());
            }
            _controller.StartUpdate();
            HitOutOfAirBool = false;
            while (true)
            {
                if (!_isInit || !IsActivated())
                {
                    behavior = AIBehavior.IDLE;
                    yield return null;
                }

                var curTime = Time.time;
                switch (behavior)
                {
                    case AIBehavior.IDLE:
                        ImmuneToKnockback(false);
                        GravityActive(true);
                        // A jump needs ground under the enemy, the idle time elapsed and a target
                        // within DetectRadius; otherwise IDLE checks again on the next pass.
                        if (IsGrounded() && curTime - idleTime > IdleDuration && DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
                        {
                            // decide which action to do
                            behavior = AIBehavior.JUMP;
                        }
                        break;
                    case AIBehavior.JUMP:
                        SoundObjects[0].SetParameter("Airborne", 1);
                        SoundObjects[0].Play();
                        ImmuneToKnockback(false);
                        GravityActive(false);
                        PlayAnimation(true, JumpAnim);

                        // start jump
                        _currentJumpPoint = JumpPoints[_jumpPointId];
                        // With three points the targets go 0, 1, 2, 0, and so on.
                        _jumpPointId = (_jumpPointId + 1) % JumpPoints.Length;
                        Vector3 jumpInitialPos = transform.position;
                        Vector3 jumpFinalPos;
                        // The apex sits halfway across and JumpHeight above the mean height; for
                        // example, a start at (0,0), a point at (10,2) and JumpHeight 5 give an
                        // apex at (5,6).
                        jumpFinalPos.x = Mathf.Lerp(jumpInitialPos.x, _currentJumpPoint.position.x, 0.5f);
                        jumpFinalPos.y = (_currentJumpPoint.position.y + jumpInitialPos.y) / 2 + JumpHeight;
                        jumpFinalPos.z = transform.position.z;
                        // Straight-line distance to the apex, about 7.81 in that example; the
                        // distance travelled over this gives the path fraction.
                        float jumpFullDistance = Vector2.Distance(jumpInitialPos, jumpFinalPos);
                        float jumpDistanceTraveled = 0f;
                        float jumpDistancePercent = 0.01f;
                        // Rise from the start to the apex, 6 in the example.
                        float MidPointY = jumpFinalPos.y - jumpInitialPos.y;
                        HitOutOfAirBool = false;

                        while (jumpDistancePercent < 1f)
                        {
                            float jumpCurrentSpeed = JumpSpeedCurve.Evaluate(jumpDistancePercent) * JumpSpeed;
                            // At speed 5 and 1/60 s per frame, about 0.083 units are added, so the
                            // fraction grows by about 0.011 per frame over 7.81.
                            jumpDistanceTraveled = jumpDistanceTraveled + jumpCurrentSpeed * Time.deltaTime;
                            jumpDistancePercent = jumpDistanceTraveled / jumpFullDistance;
                            jumpDistancePercent = Mathf.Clamp(jumpDistancePercent, 0f, 1f);
                            float newJumpPositionX = Mathf.Lerp(jumpInitialPos.x, jumpFinalPos.x, jumpDistancePercent);
                            float newJumpPositionY = JumpHeightCurve.Evaluate(jumpDistancePercent) * MidPointY + jumpInitialPos.y;
                            transform.position = new Vector3(newJumpPositionX, newJumpPositionY, transform.position.z);
                            // A hit freezes the arc where it is and hands the enemy to gravity;
                            // forcing the fraction to 1 ends the loop after this frame's yield.
                            if (HitOutOfAirBool)
                            {
                                GravityActive(true);
                                jumpDistancePercent = 1.0f;
                            }
                            yield return new WaitForEndOfFrame();

                        }
                        // Only an uninterrupted jump snaps to the exact apex and starts the apex
                        // sound.
                        if (HitOutOfAirBool)
                        {
                            SoundObjects[0].Stop();
                            behavior = AIBehavior.FALL;
                        }
                        // end jump
                        else
                        {
                            transform.position = jumpFinalPos;
                            behavior = AIBehavior.SHOOT;
                            SoundObjects[1].Play();
                        }
                        break;
                    case AIBehavior.SHOOT:
                        // Paused instead of stopped, so LAND can resume the same sound.
                        SoundObjects[0].EventInstance.setPaused(true);
                        ImmuneToKnockback(false);

                        GravityActive(false);
                        Move(Vector2.zero);
                        _controller.SetForce(Vector2.zero);
                        // The local left axis is aligned with the direction from the player to the
                        // enemy, leaving the right side toward the player; with the player
                        // straight below, the direction is up and the angle is -90.
                        var direction = (transform.position - _player.transform.position).normalized;
                        var angle = Vector2.SignedAngle(Vector2.left, direction);
                        transform.eulerAngles = new Vector3(0, 0, angle);

                        StartShoot();

                        HitOutOfAirBool = false;

                        float elapsedTime = 0f;
                        // Waits ShootDuration seconds, about 60 frames for 1 s at 60 fps, unless a
                        // hit cuts it short.
                        while (elapsedTime < ShootDuration)
                        {
                            elapsedTime += Time.deltaTime;
                            if (HitOutOfAirBool)
                            {
                                GravityActive(true);
                                elapsedTime = ShootDuration;
                            }
                            yield return new WaitForEndOfFrame();
                        }
                        StopShoot();
                        // Rotation is cleared so the descent and the later states run upright.
                        transform.eulerAngles = Vector3.zero;
                        if (!HitOutOfAirBool)
                        {
                            SoundObjects[0].EventInstance.setPaused(false);
                            behavior = AIBehavior.LAND;
                        }
                        else
                        {
                            SoundObjects[0].Stop();
                            behavior = AIBehavior.FALL;
                        }
                        break;
                    case AIBehavior.LAND:
                        ImmuneToKnockback(false);
                        GravityActive(false);
                        Vector3 LandInitialPos = transform.position;
                        Vector3 LandFinalPos = _currentJumpPoint.position;

                        // The drop from the current height to the point; LandHeightCurve scales it
                        // above the point's height.
                        MidPointY = LandInitialPos.y - LandFinalPos.y;

                        jumpFullDistance = Vector2.Distance(LandInitialPos, LandFinalPos);
                        jumpDistanceTraveled = 0f;
                        jumpDistancePercent = 0.01f;
                        HitOutOfAirBool = false;
                        while (jumpDistancePercent < 1f)
                        {
                            float jumpCurrentSpeedLand = LandSpeedCurve.Evaluate(jumpDistancePercent) * LandSpeed;
                            jumpDistanceTraveled += jumpCurrentSpeedLand * Time.deltaTime;
                            jumpDistancePercent = jumpDistanceTraveled / jumpFullDistance;
                            jumpDistancePercent = Mathf.Clamp(jumpDistancePercent, 0f, 1f);
                            float newJumpPositionX = Mathf.Lerp(LandInitialPos.x, LandFinalPos.x, jumpDistancePercent);
                            float newJumpPositionY = LandHeightCurve.Evaluate(jumpDistancePercent) * MidPointY + LandFinalPos.y;
                            transform.position = new Vector3(newJumpPositionX, newJumpPositionY, transform.position.z);


                            if (HitOutOfAirBool)
                            {
                                GravityActive(true);
                                jumpDistancePercent = 1.0f;
                            }
                            yield return null;
                        }


                        PlayAnimation(false, JumpAnim);
                        SoundObjects[0].SetParameter("Airborne", 0);
                        if (HitOutOfAirBool)
                        {
                            behavior = AIBehavior.FALL;
                        }
                        else
                        {
                            Move(Vector2.zero);
                            _controller.SetForce(Vector2.zero);
                            // Snaps exactly onto the point and restarts the idle timer.
                            transform.position = LandFinalPos;
                            behavior = AIBehavior.IDLE;
                            idleTime = Time.time;
                        }
                        break;
                    case AIBehavior.FALL:
                        ImmuneToKnockback(false);
                        GravityActive(true);
                        // Stays here until gravity brings the enemy to the ground, then goes back
                        // to IDLE with a fresh idle timer.
                        yield return new WaitUntil(() => IsGrounded());
                        PlayAnimation(false, JumpAnim);
                        behavior = AIBehavior.IDLE;
                        idleTime = Time.time;
                        break;
                }

                yield return null;
            }
        }
        public void HitOutOfAir()
        {
            // Only raises the flag; the running airborne loop reacts on its next frame.
            HitOutOfAirBool = true;
        }

        public void TCM_GetHitSFX()
        {
            SoundObjects[2].Play();
        }

        protected virtual void OnDrawGizmosSelected()
        {
            // Editor callback that draws the IDLE detection radius while the object is selected.
            DrawDetectionRadiusGizmo(Color.yellow, DetectRadius, DetectionOriginOffset);
        }
    }
}
