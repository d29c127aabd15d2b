/*
 * Drives an enemy that idles until a target is near, then flies among a set of waypoints, shooting
 * when it has a clear line to the target, and finally flies to the nearest landing point and drops
 * under gravity. BehaviorRoutine is a coroutine state machine cycling IDLE, FLY_DROP_POTIONS, DOWN
 * and back to IDLE. IncrementFlightPointId and GetClosestFlightPointId choose waypoints through
 * the shared _flightPointID and loopDirection. The local lastShotTime is updated after each shot
 * and gates both shooting and the next take-off.
 */
using System.Collections;
using MoreMountains.CorgiEngine;
using UnityEngine;

using System.Collections.Generic;
using FMODUnity;

namespace SyviNo
{
    public class TCM_027MadScientistAI : TCM_EnemyAI
    {
        public enum AIBehavior
        {
            IDLE,
            FLY_DROP_POTIONS,
            DOWN,
            LANDINGPOINT
        }

        /// <summary>
        /// Order in which IncrementFlightPointId visits FlightPoints after each waypoint is
        /// reached.
        /// </summary>
        public enum LoopType
        {
            LOOP,
            REVERSE_LOOP,
            PINGPONG,
            RANDOM
        }

        [Header("Detection")]
        public float DetectRadius = 5.0f;
        public Vector3 DetectionOriginOffset = new Vector3(0, 0, 0);
        public LayerMask TargetLayer;

        /// <summary>
        /// Minimum seconds since the last shot, or since the routine began, before the enemy may
        /// take off again.
        /// </summary>
        [Header("Idle")]
        public float IdleDuration;

        /// <summary>
        /// FlightDuration bounds the waypoint phase in Time.time seconds, including turn and shot
        /// pauses; TurnDuration pauses on each horizontal reversal; HoldAfterShootDuration is in
        /// real time; ShootCD is the minimum gap between shots.
        /// </summary>
        [Header("Fly & Drop Potions")]
        public Transform[] FlightPoints;
        public LoopType FlightPointLoopType;
        public float FlightDuration = 3.0f;
        public float TurnDuration = 0.5f;
        public float HoldAfterShootDuration = 1f;
        public float ShootCD = 1f;
        public LayerMask ObstacleLayer;
        public Transform[] landingPoints;

        [Header("Down")]
        public string DownAnim = "Down";
        public float DownDuration = 1.0f;

        [Header("Sound Objects")]
        // SoundObjects[0] = Flying
        // SoundObjects[1] = Take Off
        // SoundObjects[2] = Turning
        // SoundObjects[3] = Landing
        // SoundObjects[4] = Shooting
        public List<StudioEventEmitter> SoundObjects;

        protected AIBehavior behavior;

        /// <summary>
        /// Index into FlightPoints of the waypoint being flown to.
        /// </summary>
        protected int _flightPointID;
        /// <summary>
        /// Current step of the ping-pong traversal, +1 or -1.
        /// </summary>
        protected int loopDirection = 1;

        protected Vector3 OriLocalScale;

        // Custom initialization
        protected override void Initialization()
        {
            base.Initialization();
        }

        // Script
        protected override IEnumerator BehaviorRoutine()
        {
            // Starts in IDLE with the controller stopped, then waits for the detection radius or
            // for activation.
            yield return new WaitForFixedUpdate();
            behavior = AIBehavior.IDLE;
            yield return new WaitUntil(() => _isInit);
            _controller.StopUpdate();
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

            // Actual thing
            float lastShotTime = Time.time;
            // Last normalized flight direction, kept across phases to detect a horizontal
            // reversal; starting at zero means the first frame never counts as a turn.
            Vector2 previousDirection = Vector2.zero;
            while (true)
            {
                // While deactivated, IDLE is forced and one frame is waited; the switch then runs
                // the IDLE case.
                if (!_isInit || !IsActivated())
                {
                    behavior = AIBehavior.IDLE;
                    yield return null;
                }
                float currentTime = Time.time;
                switch (behavior)
                {
                    case AIBehavior.IDLE:
                        _flyAbility.AlwaysFlying = true;
                        GravityActive(true);
                        Move(Vector2.zero);
                        // Measured from lastShotTime, not from entering IDLE. Example:
                        // IdleDuration 2 and a last shot at t=10 keep it idle until after t=12,
                        // even with a target in range.
                        if (currentTime - lastShotTime > IdleDuration && DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
                        {
                            behavior = AIBehavior.FLY_DROP_POTIONS;
                        }
                        break;

                    case AIBehavior.FLY_DROP_POTIONS:
                        ImmuneToKnockback(true);

                        _flyAbility.AlwaysFlying = true;
                        GravityActive(true);
                        SoundObjects[1].Play();

                        float flightTimer = Time.time;
                        // Starts from the nearest waypoint instead of resuming the previous index.
                        _flightPointID = GetClosestFlightPointId(FlightPoints, transform.position);
                        Transform flightTransform = FlightPoints[_flightPointID];

                        // The first check uses currentTime read before the switch, so the loop
                        // always runs at least once.
                        while (currentTime - flightTimer < FlightDuration)
                        {
                            currentTime = Time.time;
                            flightTransform = FlightPoints[_flightPointID];

                            Vector2 flightDirection = (Vector2)(flightTransform.position - transform.position);

                            flightDirection.Normalize();
                            // The x component flipped sign since last frame: play the turn sound
                            // and animation, stop shooting and hold TurnDuration before
                            // continuing.
                            if (flightDirection.x > 0 && previousDirection.x < 0)
                            {
                                SoundObjects[2].Play();
                                previousDirection = flightDirection;
                                _animator.SetTrigger("Turn");
                                StopShoot();
                                Move(flightDirection);
                                yield return new WaitForSeconds(TurnDuration);
                            }
                            else if (flightDirection.x < 0 && previousDirection.x > 0)
                            {
                                SoundObjects[2].Play();
                                previousDirection = flightDirection;
                                _animator.SetTrigger("Turn");
                                StopShoot();
                                Move(flightDirection);
                                yield return new WaitForSeconds(TurnDuration);
                            }
                            else
                            {
                                previousDirection = flightDirection;
                            }

                            // Converts the world direction into the enemy's local space before
                            // passing it to Move.
                            flightDirection = transform.InverseTransformDirection(flightDirection);
                            Move(flightDirection);

                            // Within 1 unit counts as arrival: advance the index and snap x and y
                            // onto the waypoint, keeping z.
                            if (Vector2.Distance(transform.position, flightTransform.position) < 1)
                            {
                                IncrementFlightPointId();
                                Move(Vector2.zero);
                                transform.position = new Vector3(flightTransform.position.x, flightTransform.position.y, transform.position.z);
                            }

                            // Fires only when ShootCD has passed and the line check sees the
                            // target past the obstacles; movement stops during the hold.
                            if (currentTime - lastShotTime > ShootCD && DetectTargetLine(_boxCollider.size.x / 2, DetectRadius, DetectionOriginOffset, DetectRayMethod.RAY, false, false, false, true, TargetLayer, ObstacleLayer))
                            {
                                SoundObjects[4].Play();
                                _animator.SetTrigger("Shoot");
                                Move(Vector2.zero);
                                StartShoot();
                                // Real-time wait, so the hold is unaffected by Time.timeScale.
                                yield return new WaitForSecondsRealtime(HoldAfterShootDuration);
                                StopShoot();
                                lastShotTime = Time.time;
                            }

                            yield return null;
                        }

                        SoundObjects[1].Stop();
                        Move(Vector2.zero);
                        StopShoot();
                        // After the flight phase, head for the landing point picked by
                        // GetClosestPoint.
                        flightTransform = GetClosestPoint(landingPoints, transform.position);
                        bool ReachLandingZone = false;

                        // No time limit: steering continues until within 1 unit of the landing
                        // point, with the same turn handling but no sound or shooting.
                        while (!ReachLandingZone)
                        {
                            Vector2 flightDirection = (Vector2)(flightTransform.position - transform.position);
                            flightDirection.Normalize();

                            if (flightDirection.x > 0 && previousDirection.x < 0)
                            {
                                previousDirection = flightDirection;
                                _animator.SetTrigger("Turn");
                                Move(flightDirection);
                                yield return new WaitForSeconds(TurnDuration);
                            }
                            else if (flightDirection.x < 0 && previousDirection.x > 0)
                            {
                                previousDirection = flightDirection;
                                _animator.SetTrigger("Turn");
                                Move(flightDirection);
                                yield return new WaitForSeconds(TurnDuration);
                            }
                            else
                            {
                                previousDirection = flightDirection;
                            }

                            flightDirection = transform.InverseTransformDirection(flightDirection);
                            Move(flightDirection);

                            if (Vector2.Distance(transform.position, flightTransform.position) < 1)
                            {
                                Move(Vector2.zero);
                                transform.position = new Vector3(flightTransform.position.x, flightTransform.position.y, transform.position.z);
                                ReachLandingZone = true;
                            }

                            yield return null;
                        }

                        // DOWN runs on the next pass through the outer loop.
                        behavior = AIBehavior.DOWN;
                        break;

                    case AIBehavior.DOWN:
                        // Disables flight so gravity takes over, drops knockback immunity, and
                        // holds the down animation for DownDuration before returning to IDLE,
                        // which turns flight back on.
                        SoundObjects[0].Play();
                        ImmuneToKnockback(false);
                        _flyAbility.AlwaysFlying = false;
                        GravityActive(true);
                        PlayAnimation(true, DownAnim);
                        yield return new WaitForSeconds(DownDuration);
                        PlayAnimation(false, DownAnim);
                        behavior = AIBehavior.IDLE;
                        break;

                    case AIBehavior.LANDINGPOINT:
                        break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Advances _flightPointID by FlightPointLoopType; an empty array leaves it unchanged.
        /// </summary>
        protected virtual void IncrementFlightPointId()
        {
            if (FlightPoints.Length < 1)
            {
                return;
            }

            switch (FlightPointLoopType)
            {
                case LoopType.LOOP:
                    // Wraps forward: with 4 points, index 3 becomes 0.
                    _flightPointID = (_flightPointID + 1) % FlightPoints.Length;
                    break;

                case LoopType.REVERSE_LOOP:
                    // Wraps backward: index 0 becomes Length - 1.
                    _flightPointID -= 1;
                    _flightPointID = (_flightPointID < 0) ? FlightPoints.Length - 1 : _flightPointID;
                    break;

                case LoopType.PINGPONG:
                    // Reverses at either end before stepping. With 3 points: 0→1→2, then at 2 the
                    // step turns to -1 giving 1, then 0, then back to 1.
                    if (_flightPointID <= 0)
                    {
                        loopDirection = 1;
                        _flightPointID = 0;
                    }
                    else if (_flightPointID >= FlightPoints.Length - 1)
                    {
                        loopDirection = -1;
                        _flightPointID = FlightPoints.Length - 1;
                    }
                    // Clamping keeps a single-point array at index 0.
                    _flightPointID = Mathf.Clamp(_flightPointID + loopDirection, 0, FlightPoints.Length - 1);
                    break;

                case LoopType.RANDOM:
                    // Integer Random.Range excludes the upper bound, so any index can come out,
                    // including the current one.
                    _flightPointID = Random.Range(0, FlightPoints.Length);
                    break;
            }
        }

        protected virtual int GetClosestFlightPointId(Transform[] points, Vector3 location)
        {
            // Returns 0 for an empty array; ties keep the earlier index because the comparison is
            // strict.
            int closestPointID = 0;
            float shortestDistance = Mathf.Infinity;
            for (int i = 0; i < points.Length; i++)
            {
                // Distance is measured in 2D, so z differences are ignored.
                float distance = Vector2.Distance(points[i].position, location);
                if (distance < shortestDistance)
                {
                    shortestDistance = distance;
                    closestPointID = i;
                }
            }

            return closestPointID;
        }

        // Draw script
        protected virtual void OnDrawGizmosSelected()
        {
            // Detection radius
            DrawDetectionRadiusGizmo(Color.yellow, DetectRadius, DetectionOriginOffset);
        }

        /// <summary>
        /// Plays the emitter at index; index 3 also stops emitter 0.
        /// </summary>
        public void TCM_PlaySound(int index) {
            SoundObjects[index].Play();
            
            if (index == 3) {
                SoundObjects[0].Stop();
            }
        }
    }
}
