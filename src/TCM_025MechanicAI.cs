/*
 * Drives a flying enemy that waits on the ground, takes off toward the player, dives at them a set
 * number of times, and then flies to the nearest landing point to dive down and rest. A coroutine
 * switches on the behavior field each frame. FLY and MOVESTART steer a persistent
 * velocityDirection toward a target, KICKSTART and LANDING stop, aim and rotate the body, and
 * DIVE_KICK and the LANDING dive enable melee until the enemy is grounded. kickamount carries the
 * dive count across cycles, and AimDirection from the last KICKSTART sets the launch direction
 * after a dive. SoundObjects[0] follows the cycle through its Airborne and Charging parameters.
 */
using MoreMountains.CorgiEngine;
using FMODUnity;
using MoreMountains.Feedbacks;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SyviNo
{
    public class TCM_025MechanicAI : TCM_EnemyAI
    {
        public enum AIBehavior
        {
            IDLE,
            FLY,
            KICKSTART,
            DIVE_KICK,
            MOVESTART,
            LANDING
        }
        public LayerMask TargetLayer;

        [Header("Fly")]
        public Vector3 OffsetPlayerTarget;
        /// <summary>
        /// x is the horizontal window and y the minimum height above the target inside which FLY
        /// starts a dive and MOVESTART starts landing. For example, with (3, 4) the enemy must be
        /// within 3 units sideways and more than 4 units higher.
        /// </summary>
        public Vector2 DetectOffset;
        public MMFeedbacks LaunchFeedback;
        public MMFeedbacks LandingFeedback;
        public LayerMask GroundLayer;

        /// <summary>
        /// Candidate landing points; after the last dive, or when the target is lost, the nearest
        /// one becomes LandingPosition.
        /// </summary>
        public Transform[] LandingLocale;


        [Header("Detection")]
        // DETECTION FOR START DETECT PLAYER
        public float DetectRadius = 5;
        public Vector3 DetectionOriginOffset = new Vector3(0, 0, 0);
        public float MinDirectionChangeDistance = 3;

        // IDLE
        [Header("Idle")]
        public float IdleDuration = 1;
        public float FlyUpDelay = 0.25f;
        public float TurnDelay = 0.25f;
        /// <summary>
        /// Divided by 360 to scale how far velocityDirection turns toward the aim each frame.
        /// </summary>
        public float SteerInfluence = 10;
        public float StayAwayDistance = 20f;
        /// <summary>
        /// Length of the downward ground ray during flight; ground closer than this pushes the
        /// flight upward.
        /// </summary>
        public float FlyHeight = 10f;
        public string TurnAnim = "Turn";

        // KICKSTART
        [Header("Kick Start")]
        public int NumbersOfKick = 3;
        public string KickStartAnim = "KickStart";
        public float DelayAnimationTiming = 0.5f;
        public float KickDistance = 25f;

        // DIVEKICK
        [Header("Dive Kick")]
        public float DiveKickMaxDuration = 2;
        public float DiveKickHopDuration = 0.5f;

        [Header("Sound Objects")]
        public List<StudioEventEmitter> SoundObjects;

        protected AIBehavior behavior;

        /// <summary>
        /// Recomputed each frame in FLY and MOVESTART and set toward the player in KICKSTART; its
        /// reverse becomes the launch direction after a dive.
        /// </summary>
        protected Vector2 AimDirection;
        protected Vector2 velocityDirection;
        protected Vector2 steering;
        /// <summary>
        /// Shared result of the flight raycasts; each check overwrites it.
        /// </summary>
        protected RaycastHit2D ray2DGround;

        protected Transform LandingPosition;

        /// <summary>
        /// Dives completed in the current cycle; reset to 0 after the last one.
        /// </summary>
        protected int kickamount = 0;

        protected override void Initialization()
        {
            base.Initialization();
            LaunchFeedback?.Initialization(this.gameObject);
            LandingFeedback?.Initialization(this.gameObject);
        }

        protected override IEnumerator BehaviorRoutine()
        {
            // The first two emitters are stopped here, so SoundObjects needs at least two entries.
            yield return new WaitForFixedUpdate();
            behavior = AIBehavior.IDLE;
            SoundObjects[0].Stop();
            SoundObjects[1].Stop();

            yield return new WaitUntil(() => _isInit);

            _controller.StopUpdate();
            // Taken before the activation wait, so a wait longer than IdleDuration lets the first
            // IDLE pass check for takeoff at once.
            float idleTimer = Time.time;
            if (StartActivated)
            {
                yield return new WaitUntil(() => DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer));
            }
            else
            {
                yield return new WaitUntil(() => IsActivated());
            }

            _controller.StartUpdate();

            while (true)
            {
                if (!_isInit || !IsActivated())
                {
                    behavior = AIBehavior.IDLE;
                    yield return null;
                }

                float currentTime = Time.time;

                switch (behavior)
                {
                    case AIBehavior.IDLE:
                        GravityActive(true);
                        Move(Vector2.zero);
                        _flyAbility.AlwaysFlying = false;
                        // Takeoff needs the idle time to have passed and the enemy to be
                        // activated, grounded and with the target inside DetectRadius.
                        if (currentTime - idleTimer > IdleDuration)
                        {
                            if (IsActivated() && IsGrounded() && DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
                            {
                                SoundObjects[0].SetParameter("Airborne", 1f, false);
                                SoundObjects[0].SetParameter("Charging", 1f, false);
                                SoundObjects[0].Play();

                                behavior = AIBehavior.FLY;
                                idleTimer = Time.time;
                                // Clears a KickStart trigger left from an earlier flight so it
                                // cannot fire during the new one.
                                _animator.ResetTrigger(KickStartAnim);
                                yield return new WaitForSeconds(FlyUpDelay);

                                // Flight starts pointing straight up after FlyUpDelay, and FLY
                                // then steers it toward the player.
                                velocityDirection = Vector2.up;
                                LaunchFeedback?.PlayFeedbacks(this.transform.position, this.transform.localScale);
                            }
                        }
                        break;
                    case AIBehavior.FLY:
                        GravityActive(false);
                        _flyAbility.AlwaysFlying = true;
                        AimDirection = (_player.transform.position - transform.position + OffsetPlayerTarget).normalized;
                        steering = new(AimDirection.x - velocityDirection.x, AimDirection.y - velocityDirection.y);

                        // Example: flying up (0, 1) toward a player to the right, aim (1, 0) with
                        // SteerInfluence 10 gives steering (1, -1) × 10/360 ≈ (0.028, -0.028). The
                        // sum (0.028, 0.972) normalises to about (0.029, 1.0), a turn of under 2
                        // degrees per frame.
                        steering *= SteerInfluence / 360;
                        velocityDirection = (velocityDirection + steering).normalized;

                        // Ground within FlyHeight below adds 0.3 to y, and a ceiling within 5
                        // units above subtracts 0.5. Both adjustments come after normalisation, so
                        // the vector passed to Move is no longer unit length.
                        ray2DGround = Physics2D.Raycast(transform.position, Vector2.down, FlyHeight, GroundLayer);
                        if(ray2DGround.collider != null)
                        {
                            velocityDirection.y += 0.3f;
                        }

                        ray2DGround = Physics2D.Raycast(transform.position, Vector2.up, 5f, GroundLayer);
                        if (ray2DGround.collider != null)
                        {
                            velocityDirection.y -= 0.5f;
                        }

                        Move(velocityDirection);

                        // When the flight direction crosses to the side opposite the facing, the
                        // enemy plays the turn, halts for TurnDelay and then resumes.
                        if (_character.IsFacingRight && velocityDirection.x < 0)
                        {
                            _animator.SetTrigger(TurnAnim);
                            Move(Vector2.zero);
                            yield return new WaitForSeconds(TurnDelay);
                            Move(velocityDirection);
                        }
                        else if (!_character.IsFacingRight && velocityDirection.x > 0)
                        {
                            _animator.SetTrigger(TurnAnim);
                            Move(Vector2.zero);
                            yield return new WaitForSeconds(TurnDelay);
                            Move(velocityDirection);
                        }

                        // Starting a dive needs IdleDuration since takeoff, the enemy inside the
                        // DetectOffset window above the player, and no GroundLayer collider on the
                        // ray to the player over their exact distance.
                        if (currentTime - idleTimer > IdleDuration && Mathf.Abs(transform.position.x - _player.transform.position.x) < DetectOffset.x && transform.position.y > (_player.transform.position.y + DetectOffset.y))
                        {
                            ray2DGround = Physics2D.Raycast(transform.position, _player.transform.position - transform.position, Vector2.Distance(_player.transform.position, transform.position), GroundLayer);

                            if (ray2DGround.collider == null)
                            {
                                behavior = AIBehavior.KICKSTART;
                                _animator.SetTrigger(KickStartAnim);
                            }
                        }

                        // Runs after the dive check, so losing the target in the same pass
                        // replaces KICKSTART with MOVESTART toward the nearest landing point.
                        if (!DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
                        {
                            behavior = AIBehavior.MOVESTART;
                            LandingPosition = FindNearestPoint(LandingLocale);
                        }

                        yield return null;
                        break;
                    case AIBehavior.KICKSTART:

                        AimDirection = (_player.transform.position - transform.position).normalized;
                        SoundObjects[0].SetParameter("Airborne", 0f, false);
                        GravityActive(false);
                        Move(Vector2.zero);
                        _flyAbility.AlwaysFlying = true;

                        // The target point is captured before DelayAnimationTiming, so the dive
                        // aims at where the player was when the wind-up began.
                        var targetAttackPoint = this._player.transform.position;
                        yield return new WaitForSeconds(DelayAnimationTiming);

                        Vector2 direction = targetAttackPoint - this.transform.position;
                        // The body angle is the dive direction plus 90 degrees: straight down (0,
                        // -1) gives -90 + 90 = 0, meaning no rotation, and straight right gives
                        // 90.
                        Quaternion rotation = Quaternion.AngleAxis(Mathf.Atan2(direction.y, direction.x) * (180 / Mathf.PI) + 90f, Vector3.forward);
                        this.transform.rotation = rotation;

                        behavior = AIBehavior.DIVE_KICK;
                        break;
                    case AIBehavior.DIVE_KICK:

                        GravityActive(false);
                        _flyAbility.AlwaysFlying = false;
                        StartMelee();

                        // The do-while waits at least one frame, then ends on landing or once
                        // DiveKickMaxDuration has passed, whichever comes first.
                        float diveKickTimer = Time.time;
                        do
                        {
                            if (Time.time - diveKickTimer > DiveKickMaxDuration)
                            {
                                break;
                            }

                            yield return null;
                        }
                        while (!IsGrounded());

                        SoundObjects[0].SetParameter("Charging", 0f, false);
                        LandingFeedback?.PlayFeedbacks(this.transform.position, this.transform.localScale);

                        StopMelee();

                        // After impact the enemy is lifted 5 units, and its rotation is reset a
                        // frame later.
                        this.transform.position += new Vector3(0f, 5f, 0f);
                        yield return null;
                        this.transform.rotation = Quaternion.identity;
                        yield return new WaitForSeconds(DelayAnimationTiming);
                        // With NumbersOfKick 3, kickamount 0 and 1 lead to another flight
                        // (becoming 1 and 2). The third dive, at 2, goes to landing and resets the
                        // count, giving three dives per cycle.
                        if (kickamount < NumbersOfKick - 1)
                        {
                            kickamount += 1;
                            // The next flight waits until the target is back inside DetectRadius,
                            // however long that takes.
                            yield return new WaitUntil(() => DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer));
                            SoundObjects[0].SetParameter("Airborne", 1f, false);
                            SoundObjects[0].SetParameter("Charging", 1f, false);
                            SoundObjects[0].Play();

                            behavior = AIBehavior.FLY;
                            idleTimer = Time.time;
                            _animator.ResetTrigger(KickStartAnim);
                            yield return new WaitForSeconds(FlyUpDelay);

                            // The launch direction is the reverse of the last dive aim, sending
                            // the enemy back along its dive line.
                            velocityDirection = AimDirection * -1;
                        }
                        else
                        {
                            yield return new WaitForSeconds(DiveKickHopDuration);
                            kickamount = 0;

                            SoundObjects[0].SetParameter("Airborne", 1f, false);
                            SoundObjects[0].SetParameter("Charging", 1f, false);
                            SoundObjects[0].Play();

                            behavior = AIBehavior.MOVESTART;

                            LandingPosition = FindNearestPoint(LandingLocale);

                            velocityDirection = AimDirection * -1;
                        }

                        // The launch feedback plays after both branches.
                        LaunchFeedback?.PlayFeedbacks(this.transform.position, this.transform.localScale);

                        break;
                    case AIBehavior.MOVESTART:

                        GravityActive(false);
                        _flyAbility.AlwaysFlying = true;
                        // Same steering as FLY but toward LandingPosition, with OffsetPlayerTarget
                        // also added. This flight has only the ground ray and no ceiling check,
                        // and a turn waits TurnDelay without stopping.
                        AimDirection = (LandingPosition.transform.position - transform.position + OffsetPlayerTarget).normalized;
                        steering = new(AimDirection.x - velocityDirection.x, AimDirection.y - velocityDirection.y);

                        steering *= SteerInfluence / 360;
                        velocityDirection = (velocityDirection + steering).normalized;

                        ray2DGround = Physics2D.Raycast(transform.position, Vector2.down, FlyHeight, GroundLayer);
                        if (ray2DGround.collider != null)
                        {
                            velocityDirection.y += 0.3f;
                        }

                        Move(velocityDirection);

                        if (_character.IsFacingRight && velocityDirection.x < 0)
                        {
                            _animator.SetTrigger(TurnAnim);
                            yield return new WaitForSeconds(TurnDelay);
                        }
                        else if (!_character.IsFacingRight && velocityDirection.x > 0)
                        {
                            _animator.SetTrigger(TurnAnim);
                            yield return new WaitForSeconds(TurnDelay);
                        }

                        // Landing starts once the enemy is inside the DetectOffset window above
                        // the landing point.
                        if (Mathf.Abs(transform.position.x - LandingPosition.position.x) < DetectOffset.x && transform.position.y > (LandingPosition.position.y + DetectOffset.y))
                        {
                            behavior = AIBehavior.LANDING;
                            _animator.SetTrigger(KickStartAnim);
                        }

                        yield return null;
                        break;
                    case AIBehavior.LANDING:

                        SoundObjects[0].SetParameter("Airborne", 0f, false);
                        GravityActive(false);
                        Move(Vector2.zero);
                        _flyAbility.AlwaysFlying = true;
                        yield return new WaitForSeconds(DelayAnimationTiming);

                        // Uses the same angle rule as KICKSTART, aimed at the landing point.
                        Vector2 landingDirection = LandingPosition.position - this.transform.position;
                        Quaternion landingRotation = Quaternion.AngleAxis(Mathf.Atan2(landingDirection.y, landingDirection.x) * (180 / Mathf.PI) + 90f, Vector3.forward);
                        this.transform.rotation = landingRotation;

                        yield return null;

                        {
                            GravityActive(false);
                            _flyAbility.AlwaysFlying = false;
                            StartMelee();

                            // Unlike DIVE_KICK, this dive has no time limit and waits only for
                            // IsGrounded.
                            yield return new WaitUntil(() => IsGrounded());

                            SoundObjects[0].SetParameter("Charging", 0f, false);

                            StopMelee();

                            this.transform.position += new Vector3(0f, 5f, 0f);
                            yield return null;
                            this.transform.rotation = Quaternion.identity;
                            // After landing the enemy waits DelayAnimationTiming plus
                            // DiveKickHopDuration (0.5 + 0.5 = 1 second with defaults); IDLE then
                            // restarts from a fresh idleTimer.
                            yield return new WaitForSeconds(DelayAnimationTiming);
                            yield return new WaitForSeconds(DiveKickHopDuration);

                            idleTimer = Time.time;
                            behavior = AIBehavior.IDLE;
                        }
                        break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// The index must lie inside SoundObjects, or the list indexer throws.
        /// </summary>
        public void TCM_PlaySound(int index)
        {
            SoundObjects[index].Play();
        }

        protected virtual void OnDrawGizmosSelected()
        {
            DrawDetectionRadiusGizmo(Color.yellow, DetectRadius, DetectionOriginOffset);
            // The green circle shows FlyHeight, the reach of the downward ground ray, as a radius
            // around the detection origin.
            DrawDetectionRadiusGizmo(Color.green, FlyHeight, DetectionOriginOffset);
        }

        /// <summary>
        /// Compares squared distances, which keep the same order as true distances. The strict
        /// less-than keeps the first of equally near points, and an empty array returns null.
        /// </summary>
        private Transform FindNearestPoint(Transform[] locales)
        {
            Transform nearestPoint = null;
            float nearestDistance = float.PositiveInfinity;
            Vector3 currentPosition = transform.position;

            foreach (Transform locale in locales)
            {
                float sqrDistance = (locale.position - currentPosition).sqrMagnitude;
                if (sqrDistance < nearestDistance)
                {
                    nearestDistance = sqrDistance;
                    nearestPoint = locale;
                }
            }

            return nearestPoint;
        }
    }
}
