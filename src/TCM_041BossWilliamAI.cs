/*
 * Runs a boss fight as one long coroutine that loops through a fixed attack cycle. The boss
 * teleports in beside the player for a set number of melee strikes, then slides down a wall and
 * fires once. It then summons wolves, levitates while dropping pooled blocks, and flies while two
 * pooled rocket arms are out, before pausing idle and starting over. Each attack hands off by
 * setting behavior to HIDE and storing the next attack in cacheBehavior, which TELEPORT switches
 * to once the boss reappears. Hits raise pauseFly through HoldFlying, and both flying loops drop
 * under gravity until FlyCooldown clears it, while player revival and boss death share the cleanup
 * of the spawned blocks and arms.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using FMODUnity;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using UnityEngine;

namespace SyviNo
{
    /// <summary>
    /// Initialization hooks the player's revive event and this object's death and hit events, so
    /// OnPlayerRespawn, OnDeath and HoldFlying run alongside BehaviorRoutine and act on the same
    /// block set, arm references and pauseFly flag.
    /// </summary>
    public class TCM_041BossWilliamAI : TCM_EnemyAI
    {
        /// <summary>
        /// In the order the loop runs them: TELEPORT, BACK_STAB repeated AttackCount times,
        /// WALL_SHOOT, SUMMON_WOLVES, SUMMON_TOMBSTONE, LAUNCH_ARMS, IDLE. HIDE followed by
        /// TELEPORT sits between each stab, before WALL_SHOOT, before SUMMON_WOLVES and after IDLE.
        /// </summary>
        public enum AIBehavior
        {
            IDLE, HIDE, TELEPORT, BACK_STAB, WALL_SHOOT, SUMMON_WOLVES, SUMMON_TOMBSTONE, LAUNCH_ARMS
        }

        /// <summary>
        /// Only used by the radius check that gates the fight when StartActivated is set.
        /// </summary>
        public LayerMask TargetLayer;

        [Header("Detection")]
        public float DetectRadius = 5f;
        public Vector3 DetectionOriginOffset = new Vector3(0f, 0f, 0f);
        public float MinDirectionChangeDistance = 3f;

        [Header("Idle")]
        public float IdleDuration = 3f;
        /// <summary>
        /// Waited in realtime after the boss first teleports, so a paused or slowed time scale does
        /// not stretch or shrink it.
        /// </summary>
        public float DelayStartAI = 2f;

        [Header("Hide")]
        public string HideAnim = "Hide";

        [Header("Teleport")]
        public float TeleportDuration = 1f;

        [Header("Back Stab")]
        public int AttackCount = 3;

        /// <summary>
        /// Seconds, counted from the reappearance in TELEPORT, during which StartMelee is called on
        /// every frame.
        /// </summary>
        public float AttackDuration = 1f;
        /// <summary>
        /// Realtime pause after StopMelee before hiding again.
        /// </summary>
        public float AttackEndDuration = 0.5f;

        [Header("Wall Shoot")]
        public Transform LeftWallHang1;
        public Transform LeftWallHang2;
        public Transform RightWallHang1;
        public Transform RightWallHang2;
        /// <summary>
        /// Both the range of the wall checks around the player and the horizontal distance from the
        /// player at which the boss and the wolves are placed.
        /// </summary>
        public float AttackDistance = 10f;
        /// <summary>
        /// Length of the slide, which also decides when the single shot fires: at the first frame
        /// past its halfway point.
        /// </summary>
        public float WallHangDuration = 2f;
        public string WallHangAnim = "WallHang";
        /// <summary>
        /// Only its magnitude is used; the weapon is always turned to -|ShootAngle| degrees on z,
        /// so -35 and 35 give the same aim.
        /// </summary>
        public float ShootAngle = -35f;
        /// <summary>
        /// Applied as a horizontal force when the slide ends, negative on the right wall and
        /// positive on the left.
        /// </summary>
        public float JumpOffForce = 50f;

        [Header("Summon Wolves")]
        public MMObjectPooler WolvesPool;

        public string SummonWolvesAnim = "Wolves";
        /// <summary>
        /// With the defaults, each wolf takes 0.5 + 0.5 + 0.5 = 1.5 seconds, so three wolves take
        /// 4.5 seconds of scaled time.
        /// </summary>
        public float WaitBeforeSpawn = 0.5f;
        public float WaitAfterSpawn = 0.5f;
        public float IntervalSpawn = 0.5f;
        public int WolvesCount = 3;
        /// <summary>
        /// Waypoints for both flying phases; the boss heads for the nearest one first, then, on
        /// each arrival, for the one furthest away.
        /// </summary>
        public Transform[] FlyPoints;
        /// <summary>
        /// Instantiated as a new object on every takeoff, not drawn from a pool.
        /// </summary>
        public GameObject takeOffSmoke;

        [Header("Summon Tombstone")]
        public Transform[] BlockPoints;

        public MMObjectPooler BlockPool;
        public LayerMask GroundLayer;

        [Header("Levitate")]
        public float SteerMagnitude = 4f;

        /// <summary>
        /// Distance from the current waypoint at which the boss counts as arrived and picks the
        /// next one.
        /// </summary>
        public float PointRange = 2f;
        /// <summary>
        /// Interval between block placements, and also the extra time flown after the last block
        /// before the phase ends.
        /// </summary>
        public float LevitateDuration = 3f;
        public float FlyStartTime = 0.5f;
        /// <summary>
        /// Written into the fly ability at takeoff and then read back from it to scale the velocity
        /// each frame.
        /// </summary>
        public float FlySpeed = 20f;
        public string LevitateAnim = "Levitate";
        public float BlockSpeed = 10f;
        public string SummonBlockAnim = "Tombstone";
        public float SpawnDelay = 0.2f;
        public float AttackCooldown = 1f;

        [Header("Launch Rocket Arms")]
        public Transform LeftArmPoint;

        public Transform RightArmPoint;
        /// <summary>
        /// Both arms come from this one pool, so it must be able to supply two objects at once.
        /// </summary>
        public MMObjectPooler RocketPool;
        /// <summary>
        /// Time limit for the arm-flying loop, counted from the moment the arm animation starts, so
        /// it includes the second WaitArmLaunch.
        /// </summary>
        public float RocketDuration = 5f;
        public string LaunchArmsAnim = "LaunchArms";
        /// <summary>
        /// Waited twice: once before the arms launch and once after both are out, before flying
        /// starts.
        /// </summary>
        public float WaitArmLaunch = 1f;
        /// <summary>
        /// Each arm is added to this target group when launched and removed when the flying loop
        /// ends, keeping the arms in camera framing.
        /// </summary>
        public CinemachineTargetGroup GroupCam;

        [Header("SoundObject")]
        public List<StudioEventEmitter> SoundObjects;

        [Header("DeathObject")]
        public GameObject KillAllProj;
        /// <summary>
        /// Supplies the smoke shown where each arm is removed and at each arm's launch point.
        /// </summary>
        public MMObjectPooler SmokeArm;

        /// <summary>
        /// Switched off at the start of the fight and placed and shown by TCM_RunDeathEvent.
        /// </summary>
        public GameObject DeathObject;
        public Vector3 DeathWilliamOffsetSpawn;

        /// <summary>
        /// Stays true once set, so a later run of BehaviorRoutine takes the shorter hidden start
        /// instead of the animated one.
        /// </summary>
        private bool IntroPlayed;
        /// <summary>
        /// Holds the running FlyCooldown so that a new hit can stop it and start a fresh 0.4 second
        /// timer.
        /// </summary>
        private Coroutine flyCooldownRoutine;
        /// <summary>
        /// Raised by hits and cleared by FlyCooldown; while it is true, both flying loops let
        /// gravity act and stop steering.
        /// </summary>
        private bool pauseFly;
        /// <summary>
        /// Set when the arms launch and cleared wherever they are destroyed; the checks before use
        /// rely on Unity's destroyed-object test.
        /// </summary>
        protected TCM_041RocketArm _leftRocketArm;
        protected TCM_041RocketArm _rightRocketArm;

        public TCM_041RocketArm LeftRocketArm
        {
            get
            {
                return _leftRocketArm;
            }
            set
            {
                _leftRocketArm = value;
            }
        }

        public TCM_041RocketArm RightRocketArm
        {
            get
            {
                return _rightRocketArm;
            }
            set
            {
                _rightRocketArm = value;
            }
        }

        /// <summary>
        /// Current state of the loop; cacheBehavior, a local in BehaviorRoutine, holds the attack
        /// to enter after the next TELEPORT.
        /// </summary>
        protected AIBehavior behavior;

        /// <summary>
        /// Every block placed during SUMMON_TOMBSTONE, kept so that revival and death can switch
        /// them all off; a set stores each pooled object once even if the pool returns it again.
        /// </summary>
        protected HashSet<GameObject> _blocks = new();

        /// <summary>
        /// The event subscriptions here are what tie the other handlers to the fight, and the block
        /// set starts empty.
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();
            _player.GetComponent<Health>().OnRevive += OnPlayerRespawn;
            _blocks = new HashSet<GameObject>();

            _health.OnDeath += OnDeath;
            _health.OnHit += HoldFlying;
        }

        /// <summary>
        /// All local state (timers, attack count, wall choice, flight velocity and waypoint) lives
        /// in this coroutine, so it carries over from one state to the next and is only reset where
        /// the loop resets it.
        /// </summary>
        protected override IEnumerator BehaviorRoutine()
        {
            yield return new WaitForFixedUpdate();
            pauseFly = false;
            KillAllProj.SetActive(false);

            // Nothing after this point runs until the base initialization has set _isInit.
            yield return new WaitUntil(() => _isInit);
            DeathObject.SetActive(false);

            // The controller stays stopped until the fight activates and is restarted just before
            // the first teleport.
            _controller.StopUpdate();

            // The first state is TELEPORT with BACK_STAB cached, so the fight opens with the boss
            // appearing beside the player for a stab.
            behavior = AIBehavior.TELEPORT;
            var cacheBehavior = AIBehavior.BACK_STAB;

            ImmuneToKnockback(true);

            var idleTime = Time.time;
            var meleeTime = Time.time;

            var attackNum = 0;

            var teleportPoint = Vector3.zero;

            var isRightWall = false;
            var startWallPos = Vector3.zero;
            var endWallPos = Vector3.zero;

            var velocityDirection = Vector2.zero;
            var velocity = Vector2.zero;
            Transform Flydestination = null;

            _flyAbility.AlwaysFlying = false;

            Move(Vector2.zero, true);
            GravityActive(false);

            Vector3 hideDirection;
            // On the first run the boss plays its hide animation and vanishes toward the player.
            // On later runs it is hidden at once and moved beside the player.
            if (!IntroPlayed)
            {
                IntroPlayed = true;
                PlayAnimation(true, HideAnim);
                FaceTarget(_player.transform.position);

                hideDirection = transform.position;
                hideDirection = _player.transform.position - transform.position;
                hideDirection.y = 0;
                // Horizontal only, with length 5: boss at (0, 0) and player at (3, 4) gives (3,
                // 0), then (5, 0), so the vanish target is 5 units toward the player at the boss's
                // height.
                hideDirection = hideDirection.normalized * 5;

                Disappear(transform.position + hideDirection, 20);

                yield return null;

                // The extra frame lets Disappear start before the wait checks _isAppeared, which
                // then has to turn false.
                yield return new WaitUntil(() => !_isAppeared);

                Move(Vector2.zero, true);
                GravityActive(false);
            }
            else
            {
                // Hides the sprite and marks the boss as not appeared right away, matching the
                // state the intro path reaches once Disappear finishes.
                DisableCharacterLogic();

                PlayAnimation(true, HideAnim);
                if (_spriteRenderer)
                {
                    _spriteRenderer.enabled = false;
                }

                _isAppeared = false;

                teleportPoint = GetLocationNearPlayer();
                transform.position = teleportPoint;
            }

            // With StartActivated the fight waits for a target inside DetectRadius; otherwise it
            // waits on the IsActivated check.
            if (StartActivated)
            {
                yield return new WaitUntil(() => DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer));
            }
            else
            {
                yield return new WaitUntil(() => IsActivated());
            }

            _controller.StartUpdate();

            // Moved near the player while hidden, so the TELEPORT state that follows appears from
            // a point already close to the player.
            teleportPoint = GetLocationNearPlayer();
            transform.position = teleportPoint;

            yield return new WaitForSecondsRealtime(DelayStartAI);

            idleTime = Time.time;

            // Each case either finishes within a frame or yields inside itself, and the yield at
            // the bottom of the loop gives every pass at least one frame.
            while (true)
            {
                var time = Time.time;

                switch (behavior)
                {
                    // Stays grounded under gravity until IdleDuration has passed since LAUNCH_ARMS
                    // ended, then starts a new stab round with the count reset.
                    case AIBehavior.IDLE:
                        GravityActive(true);
                        Move(Vector2.zero, true);

                        if (time - idleTime > IdleDuration)
                        {
                            behavior = AIBehavior.HIDE;
                            cacheBehavior = AIBehavior.BACK_STAB;
                            attackNum = 0;
                        }
                        break;

                    // Same vanish as the intro: the boss moves 5 units horizontally toward the
                    // player and the state waits until _isAppeared turns false before going on to
                    // TELEPORT.
                    case AIBehavior.HIDE:
                        ResetForces();
                        Move(Vector2.zero, true);
                        GravityActive(false);
                        PlayAnimation(true, HideAnim);
                        FaceTarget(_player.transform.position);

                        hideDirection = _player.transform.position - transform.position;
                        hideDirection.y = 0;
                        hideDirection = hideDirection.normalized * 5;

                        Disappear(transform.position + hideDirection, 20);

                        yield return null;

                        yield return new WaitUntil(() => !_isAppeared);

                        behavior = AIBehavior.TELEPORT;
                        break;

                    // Waits hidden, then reappears: onto the chosen wall point, dropping in from 5
                    // units above, before a wall shot, and otherwise at a fresh point beside the
                    // player.
                    case AIBehavior.TELEPORT:
                        Move(Vector2.zero, true);
                        yield return new WaitForSeconds(TeleportDuration);

                        PlayAnimation(false, HideAnim);
                        Move(Vector2.zero, true);
                        ResetForces();

                        if (cacheBehavior == AIBehavior.WALL_SHOOT)
                        {
                            SoundObjects[5].Play();
                            SoundObjects[5].SetParameter("Airborne", 0, false);

                            // teleportPoint was set to the wall's start point when the stab round
                            // ended.
                            transform.position = teleportPoint;

                            Appear(teleportPoint + new Vector3(0, 5f, 0), teleportPoint, 30);
                            yield return new WaitUntil(() => _isAppeared);
                        }
                        else
                        {
                            teleportPoint = GetLocationNearPlayer();
                            transform.position = teleportPoint;
                            // One frame passes before aiming so that the player direction is
                            // measured from the new position.
                            yield return null;

                            hideDirection = _player.transform.position - transform.position;
                            // Unlike HIDE, the y component is kept, so the boss emerges from 5
                            // units along the line from the player through the new point.
                            hideDirection = hideDirection.normalized * 5;

                            Appear(teleportPoint - hideDirection, teleportPoint, 30);
                            yield return new WaitUntil(() => _isAppeared);
                        }

                        yield return new WaitForEndOfFrame();

                        // On the wall the boss faces away from its wall: left on the right wall
                        // and right on the left wall. Otherwise it turns toward the player.
                        if (cacheBehavior == AIBehavior.WALL_SHOOT)
                        {
                            if (isRightWall)
                            {
                                FaceDirection(-1);
                            }
                            else
                            {
                                FaceDirection(1);
                            }
                        }
                        else
                        {
                            FaceTarget(_player.transform.position);
                        }

                        GravityActive(false);
                        Move(Vector2.zero, true);
                        ResetForces();

                        // Entering IDLE or BACK_STAB restarts that state's timer here, so their
                        // durations count from the moment the boss has fully appeared.
                        behavior = cacheBehavior;
                        switch (behavior)
                        {
                            case AIBehavior.IDLE:
                                idleTime = Time.time;
                                break;

                            case AIBehavior.BACK_STAB:
                                SoundObjects[2].Play();
                                meleeTime = Time.time;
                                break;
                        }
                        break;

                    // StartMelee is called every frame until AttackDuration passes since
                    // meleeTime, then the strike is stopped and the boss holds still for
                    // AttackEndDuration.
                    case AIBehavior.BACK_STAB:
                        ResetForces();
                        GravityActive(false);
                        Move(Vector2.zero, true);

                        StartMelee();

                        if (time - meleeTime > AttackDuration)
                        {
                            GravityActive(true);
                            attackNum++;

                            StopMelee();
                            // Waits a frame and the end of the next one before resetting forces
                            // again, so whatever moved the boss during the strike is cleared.
                            yield return null;
                            yield return new WaitForEndOfFrame();
                            ResetForces();
                            Move(Vector2.zero, true);
                            GravityActive(false);

                            yield return new WaitForSecondsRealtime(AttackEndDuration);
                            ResetForces();
                            Move(Vector2.zero, true);
                            GravityActive(false);

                            // Until the count is reached the boss hides and stabs again; once it
                            // is reached, the next attack becomes the wall shot.
                            if (attackNum < AttackCount)
                            {
                                behavior = AIBehavior.HIDE;
                                cacheBehavior = AIBehavior.BACK_STAB;
                            }
                            else
                            {
                                behavior = AIBehavior.HIDE;
                                cacheBehavior = AIBehavior.WALL_SHOOT;

                                // Random.Range with integers excludes the top value, so this is an
                                // even choice between 0 and 1, that is, between the two walls.
                                if (Random.Range(0, 2) == 0)
                                {
                                    isRightWall = false;
                                    startWallPos = LeftWallHang1.position;
                                    endWallPos = LeftWallHang2.position;
                                }
                                else
                                {
                                    isRightWall = true;
                                    startWallPos = RightWallHang1.position;
                                    endWallPos = RightWallHang2.position;
                                }

                                teleportPoint = startWallPos;
                            }
                        }
                        break;

                    // Slides the boss linearly from startWallPos to endWallPos over
                    // WallHangDuration, fires once past the halfway point, then pushes it off the
                    // wall and hides before the wolves.
                    case AIBehavior.WALL_SHOOT:
                        Move(Vector2.zero, true);
                        GravityActive(false);
                        PlayAnimation(true, WallHangAnim);

                        // One frame passes so the hang animation is set before the weapon is
                        // turned.
                        yield return null;

                        if (isRightWall)
                        {
                            _shootAbility.CurrentWeapon.transform.localEulerAngles = new Vector3(0, 0, -Mathf.Abs(ShootAngle));
                        }
                        else
                        {
                            _shootAbility.CurrentWeapon.transform.localEulerAngles = new Vector3(0, 0, -Mathf.Abs(ShootAngle));
                        }

                        var wallHangTimer = 0f;
                        var hasShot = false;
                        while (wallHangTimer < WallHangDuration)
                        {
                            var t = wallHangTimer / WallHangDuration;
                            transform.position = Vector3.Lerp(startWallPos, endWallPos, t);

                            // StartShoot runs on exactly one frame; every frame after it calls
                            // StopShoot, so the slide produces a single shot. With
                            // WallHangDuration 2, that frame is the first one after 1 second.
                            if (!hasShot && t > 0.5f)
                            {
                                hasShot = true;
                                SoundObjects[4].Play();
                                SoundObjects[5].SetParameter("Airborne", 1, false);

                                StartShoot();
                            }
                            else if (hasShot)
                            {
                                StopShoot();
                            }

                            // The loop can end with t just short of 1, so the position is snapped
                            // to endWallPos afterwards.
                            wallHangTimer += Time.deltaTime;
                            yield return null;
                        }

                        PlayAnimation(false, WallHangAnim);

                        //set position to ending position
                        transform.position = endWallPos;

                        if (isRightWall)
                        {
                            _controller.SetHorizontalForce(-JumpOffForce);
                        }
                        else
                        {
                            _controller.SetHorizontalForce(JumpOffForce);
                        }

                        behavior = AIBehavior.HIDE;
                        cacheBehavior = AIBehavior.SUMMON_WOLVES;
                        break;

                    // Wolves are summoned one at a time, each placed where GetLocationNearPlayer
                    // picks and turned so that its x scale is positive when it is left of the
                    // player.
                    case AIBehavior.SUMMON_WOLVES:

                        GravityActive(true);
                        Move(Vector2.zero, true);

                        for (var wolvesNum = 0; wolvesNum < WolvesCount; wolvesNum++)
                        {
                            GravityActive(true);

                            PlayAnimation(true, SummonWolvesAnim);
                            yield return new WaitForSeconds(WaitBeforeSpawn);

                            var wolfMMObject = WolvesPool.GetPooledGameObject();
                            wolfMMObject.transform.position = GetLocationNearPlayer();

                            if (wolfMMObject.transform.position.x < _player.transform.position.x)
                            {
                                wolfMMObject.transform.localScale = new Vector3(1, 1, 1);
                            }
                            else
                            {
                                wolfMMObject.transform.localScale = new Vector3(-1, 1, 1);
                            }

                            wolfMMObject.SetActive(true);
                            yield return new WaitForSeconds(WaitAfterSpawn);
                            PlayAnimation(false, SummonWolvesAnim);

                            yield return new WaitForSeconds(IntervalSpawn);
                        }

                        behavior = AIBehavior.SUMMON_TOMBSTONE;
                        break;

                    // Lifts off and steers between FlyPoints, placing one pooled block at the next
                    // BlockPoints entry every LevitateDuration seconds, and leaves once all points
                    // are used and one more interval has passed.
                    case AIBehavior.SUMMON_TOMBSTONE:
                        SoundObjects[3].Play();

                        velocityDirection = Vector2.zero;
                        velocity = Vector2.zero;
                        var blockIndex = 0;
                        // Taken before the frame wait and FlyStartTime, so the first block comes
                        // LevitateDuration after entering this state: with 3 seconds and three
                        // points, blocks at about 3, 6 and 9 seconds and exit at about 12.
                        var elapsedTime = Time.time;
                        yield return null;

                        ImmuneToKnockback(false);
                        GravityActive(false);
                        _flyAbility.FlySpeed = FlySpeed;
                        _flyAbility.AlwaysFlying = true;

                        Flydestination = GetClosestPoint(FlyPoints, base.transform.position);

                        PlayAnimation(true, LevitateAnim);
                        yield return new WaitForSeconds(FlyStartTime);

                        Instantiate(takeOffSmoke, transform.position, Quaternion.identity);

                        // Cleared before the loop so that a pause raised before takeoff does not
                        // stop the flight at once.
                        pauseFly = false;
                        while (true)
                        {
                            time = Time.time;

                            // Steering seeks the waypoint: the unit direction to it minus the
                            // current heading, so the correction shrinks as the heading lines up.
                            var aimDirection = (Vector2)Flydestination.position - (Vector2)transform.position;
                            aimDirection = aimDirection.normalized;
                            aimDirection = aimDirection - velocityDirection;

                            // The check runs before steering, so on a frame that places a block
                            // the boss also yields an extra frame before moving.
                            if ((time - elapsedTime) > LevitateDuration)
                            {
                                if (blockIndex >= BlockPoints.Length)
                                {
                                    break;
                                }

                                var block = BlockPool.GetPooledGameObject();

                                block.transform.position = BlockPoints[blockIndex].transform.position;

                                block.SetActive(true);
                                _blocks.Add(block);
                                elapsedTime = Time.time;
                                blockIndex++;
                                yield return null;
                            }

                            // On arrival the next waypoint is the furthest point, and the y
                            // correction is lowered by 3 × SteerMagnitude before scaling; with 4,
                            // that is -12, which becomes -48 after the multiply below and turns
                            // the boss sharply downward.
                            if (Vector2.Distance((Vector2)Flydestination.position, (Vector2)(transform.position)) < PointRange)
                            {
                                Flydestination = GetFurthestPoint(FlyPoints, transform.position);
                                aimDirection.y -= 3 * (SteerMagnitude);
                            }

                            aimDirection = aimDirection * SteerMagnitude;

                            // The new heading is the current velocity, of length FlySpeed, plus
                            // the scaled correction, then normalized. With FlySpeed 20 and
                            // SteerMagnitude 4, a correction of length up to about 8 bends a
                            // length-20 velocity, so turns are gradual.
                            velocityDirection = (velocity + aimDirection).normalized;

                            velocity = velocityDirection * _flyAbility.FlySpeed;

                            Move(velocityDirection, false);

                            // While a hit holds pauseFly, flying is switched off and gravity acts;
                            // when it clears, the boss resumes with the same heading and velocity
                            // as before.
                            if (pauseFly)
                            {
                                _flyAbility.AlwaysFlying = false;
                                GravityActive(true);
                                Move(Vector2.zero, false);
                                yield return new WaitWhile(() => pauseFly);
                                GravityActive(false);
                                _flyAbility.AlwaysFlying = true;
                            }

                            yield return null;
                        }

                        Move(Vector2.zero, true);

                        behavior = AIBehavior.LAUNCH_ARMS;
                        break;

                    // Launches the left arm and then the right from the pool, adds each to the
                    // camera group, then flies the same waypoint steering until RocketDuration
                    // runs out. It then removes and destroys both arms with smoke and goes idle.
                    case AIBehavior.LAUNCH_ARMS:
                        Move(Vector3.zero, true);
                        yield return new WaitForSeconds(WaitArmLaunch);

                        PlayAnimation(true, LaunchArmsAnim);

                        // Starts the RocketDuration clock before the launches and the second
                        // WaitArmLaunch, so that time counts toward the limit.
                        elapsedTime = Time.time;

                        var rocketMMObject = RocketPool.GetPooledGameObject();

                        LeftRocketArm = rocketMMObject.GetComponent<TCM_041RocketArm>();
                        LeftRocketArm.SetOwner(gameObject);
                        rocketMMObject.transform.position = LeftArmPoint.position;
                        rocketMMObject.transform.rotation = Quaternion.identity;
                        LeftRocketArm.SetArmType(TCM_041RocketArm.ArmType.Left);
                        // Owner, position, rotation and arm type are all set before the frame wait
                        // and activation, so the arm starts from this state when enabled.
                        yield return new WaitForEndOfFrame();
                        rocketMMObject.SetActive(true);

                        // Checked first so that an arm already in the group is not added twice.
                        if (GroupCam.FindMember(LeftRocketArm.transform) == -1)
                        {
                            GroupCam.AddMember(LeftRocketArm.transform, 1f, 3f);
                        }
                        yield return null;
                        //Release Right Arm

                        rocketMMObject = RocketPool.GetPooledGameObject();

                        RightRocketArm = rocketMMObject.GetComponent<TCM_041RocketArm>();
                        RightRocketArm.SetOwner(gameObject);
                        rocketMMObject.transform.position = RightArmPoint.position;
                        rocketMMObject.transform.rotation = Quaternion.identity;
                        RightRocketArm.SetArmType(TCM_041RocketArm.ArmType.Right);
                        yield return new WaitForEndOfFrame();
                        rocketMMObject.SetActive(true);

                        if (GroupCam.FindMember(RightRocketArm.transform) == -1)
                        {
                            GroupCam.AddMember(RightRocketArm.transform, 1f, 3f);
                        }

                        yield return null;

                        yield return new WaitForSeconds(WaitArmLaunch);

                        // Normally still set from the block phase; the nearest point is picked
                        // only if no waypoint is set.
                        if (Flydestination == null)
                        {
                            Flydestination = GetClosestPoint(FlyPoints, transform.position);
                        }

                        pauseFly = false;

                        while (true)
                        {
                            time = Time.time;

                            var aimDirection = (Vector2)Flydestination.position - (Vector2)transform.position;
                            aimDirection = aimDirection.normalized;
                            aimDirection = aimDirection - velocityDirection;

                            // Tested before steering, so the frame that crosses RocketDuration
                            // does not move the boss.
                            if ((time - elapsedTime) > RocketDuration)
                            {
                                break;
                            }

                            if (Vector2.Distance((Vector2)Flydestination.position, (Vector2)transform.position) < PointRange)
                            {
                                Flydestination = GetFurthestPoint(FlyPoints, transform.position);
                                aimDirection.y -= 3 * (SteerMagnitude);
                            }

                            aimDirection = aimDirection * SteerMagnitude;

                            velocityDirection = (velocity + aimDirection).normalized;

                            velocity = velocityDirection * _flyAbility.FlySpeed;

                            Move(velocityDirection, false);

                            if (pauseFly)
                            {
                                _flyAbility.AlwaysFlying = false;
                                GravityActive(true);
                                Move(Vector2.zero, false);
                                yield return new WaitWhile(() => pauseFly);
                                GravityActive(false);
                                _flyAbility.AlwaysFlying = true;
                            }

                            yield return null;
                        }

                        // The arms are taken out of the camera group before they are destroyed
                        // below.
                        if (LeftRocketArm && GroupCam.FindMember(LeftRocketArm.transform) != -1)
                        {
                            GroupCam.RemoveMember(LeftRocketArm.transform);
                        }

                        if (RightRocketArm && GroupCam.FindMember(RightRocketArm.transform) != -1)
                        {
                            GroupCam.RemoveMember(RightRocketArm.transform);
                        }

                        SoundObjects[3].Stop();

                        ImmuneToKnockback(true);

                        Move(Vector2.zero, true);
                        ResetForces();

                        //Exit Float

                        if (LeftRocketArm)
                        {
                            // An arm that is still active gets smoke at its own position, and
                            // every remaining arm gets smoke at its launch point before it is
                            // destroyed and its reference cleared.
                            if (LeftRocketArm.gameObject.activeSelf)
                            {
                                var smoke = SmokeArm.GetPooledGameObject();
                                smoke.transform.position = LeftRocketArm.transform.position;
                                smoke.SetActive(true);
                                yield return new WaitForEndOfFrame();
                            }

                            var smokeLeftArm = SmokeArm.GetPooledGameObject();
                            smokeLeftArm.transform.position = LeftArmPoint.position;
                            smokeLeftArm.SetActive(true);

                            LeftRocketArm.Destroy();
                            LeftRocketArm = null;
                        }

                        if (RightRocketArm)
                        {
                            if (RightRocketArm.gameObject.activeSelf)
                            {
                                var smoke = SmokeArm.GetPooledGameObject();
                                smoke.transform.position = RightRocketArm.transform.position;
                                smoke.SetActive(true);
                                yield return new WaitForEndOfFrame();
                            }

                            var smokeRightArm = SmokeArm.GetPooledGameObject();
                            smokeRightArm.transform.position = RightArmPoint.position;
                            smokeRightArm.SetActive(true);

                            RightRocketArm.Destroy();
                            RightRocketArm = null;
                        }

                        // Both the arm and levitate animations are ended here, since the levitate
                        // animation stays on from the block phase through the whole arm phase.
                        PlayAnimation(false, LaunchArmsAnim);
                        PlayAnimation(false, LevitateAnim);
                        _flyAbility.AlwaysFlying = false;

                        behavior = AIBehavior.IDLE;
                        idleTime = Time.time;
                        break;
                }
                // The loop always yields once here, so a state that sets the next behavior takes
                // effect on the next frame.
                yield return null;
            }
        }

        /// <summary>
        /// Places a point AttackDistance from the player horizontally and 2 units above. If
        /// wallLeft finds nothing, the point goes opposite the player's x scale: player at (0, 0)
        /// with scale 1 and AttackDistance 10 gives (-10, 2). If only wallRight is clear, the point
        /// goes the other way.
        /// </summary>
        protected Vector3 GetLocationNearPlayer()
        {
            var teleportPoint = base.transform.position;

            var player = _player.GetComponent<TCM_Player>();

            var wallLeft = player.DetectWall(false, true, Vector2.zero, AttackDistance, "");
            var wallRight = player.DetectWall(true, false, Vector2.zero, AttackDistance, "");
            if (!wallLeft)
            {
                teleportPoint = player.transform.position;
                teleportPoint.x += player.transform.localScale.x > 0 ? -AttackDistance : AttackDistance;
                teleportPoint.y += 2;
            }
            else if (!wallRight)
            {
                teleportPoint = player.transform.position;
                teleportPoint.x += player.transform.localScale.x > 0 ? AttackDistance : -AttackDistance;
                teleportPoint.y += 2;
            }

            // When both checks find a wall, the boss's current position is returned unchanged.
            return teleportPoint;
        }
        /// <summary>
        /// Switches off every placed block and destroys both arms, so a revived player starts
        /// without leftovers from the last flying phase.
        /// </summary>
        protected void OnPlayerRespawn()
        {
            foreach (var block in _blocks)
            {
                block.SetActive(false);
            }

            _blocks.Clear();

            if (LeftRocketArm)
            {
                LeftRocketArm.Destroy();
                LeftRocketArm = null;
            }

            if (RightRocketArm)
            {
                RightRocketArm.Destroy();
                RightRocketArm = null;
            }
        }

        /// <summary>
        /// Each hit restarts the 0.4 second pause, so repeated hits keep the boss grounded until
        /// 0.4 seconds pass with no new hit.
        /// </summary>
        protected virtual void HoldFlying()
        {
            pauseFly = true;
            if (flyCooldownRoutine != null)
            {
                StopCoroutine(flyCooldownRoutine);
            }

            flyCooldownRoutine = StartCoroutine(FlyCooldown());
        }

        /// <summary>
        /// Realtime wait, so the pause length does not depend on the time scale.
        /// </summary>
        private IEnumerator FlyCooldown()
        {
            yield return new WaitForSecondsRealtime(0.4f);
            pauseFly = false;
            yield return null;
        }

        /// <summary>
        /// Switches on the projectile-clearing object, switches off all blocks, destroys both arms
        /// and then deactivates the boss, which also stops its coroutines.
        /// </summary>
        protected virtual void OnDeath()
        {
            foreach (var block in _blocks)
            {
                block.SetActive(false);
            }

            KillAllProj.SetActive(true);

            _blocks.Clear();

            if (LeftRocketArm)
            {
                LeftRocketArm.Destroy();
                LeftRocketArm = null;
            }

            if (RightRocketArm)
            {
                RightRocketArm.Destroy();
                RightRocketArm = null;
            }

            gameObject.SetActive(false);
        }

        protected virtual void OnDrawGizmosSelected()
        {
            DrawDetectionRadiusGizmo(Color.yellow, DetectRadius, DetectionOriginOffset);
        }

        /// <summary>
        /// Places DeathObject at the boss position plus DeathWilliamOffsetSpawn and faces it toward
        /// the player: -1 when the player is further left, 1 otherwise, including when both share
        /// the same x.
        /// </summary>
        public void TCM_RunDeathEvent()
        {
            if (_player.transform.position.x < transform.position.x)
            {
                DeathObject.transform.position = gameObject.transform.position + DeathWilliamOffsetSpawn;
                DeathObject.SetActive(true);
                DeathObject.GetComponent<TCM_003TelemarketerAI>().TCM_FacingDirection(-1);
            }
            else
            {
                DeathObject.transform.position = gameObject.transform.position + DeathWilliamOffsetSpawn;
                DeathObject.SetActive(true);
                DeathObject.GetComponent<TCM_003TelemarketerAI>().TCM_FacingDirection(1);
            }
        }

        /// <summary>
        /// Plays the first emitter in SoundObjects.
        /// </summary>
        public void TCM_WoofSFX()
        {
            SoundObjects[0].Play();
        }

        /// <summary>
        /// Plays the second emitter in SoundObjects.
        /// </summary>
        public void TCM_TeleportSFX()
        {
            SoundObjects[1].Play();
        }
    }
}
