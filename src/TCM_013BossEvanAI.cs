/*
 * Runs a boss fight as one long coroutine. After base initialization and activation, it chooses an
 * action, teleports the boss to that action's start point, and then runs a per-frame state loop
 * over idle, teleport, boulder summon, dive, dash and orchestra-wave behaviours. Random picks
 * never repeat the previous action, and a counter forces the orchestra wave after
 * ActionsCountToTriggerOrchestra random actions. A second coroutine slides the first platform
 * whenever the shared i_Movement field changes. Teleport and orchestra steps set that field, and
 * the dash step sets it from its direction. Public entry points play sounds, the talk animation, a
 * teleport-in, the ending sequence, and the defeat cleanup hooked to the health death event.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using FMODUnity;
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using UnityEngine;

namespace SyviNo
{
    /// <summary>
    /// Boss AI whose current state lives in `behavior`. BehaviorRoutine reads that state once per
    /// loop pass and changes it from inside each case.
    /// </summary>
    public class TCM_013BossEvanAI : TCM_EnemyAI
    {
        /// <summary>
        /// Multiplies Time.deltaTime in platformRoutine's lerp progress. At 5, progress reaches 1
        /// after about 0.2 seconds, so a full platform move takes that long.
        /// </summary>
        [Header("Moving Platform Settings")]
        public float PlatformSpeed = 5f;

        public float PlatformSpacing = 100f;
        /// <summary>
        /// Index 0 is the platform that moves. Entries 1 and 2 only give the target positions:
        /// i_Movement -1 moves toward entry 1 and +1 toward entry 2. At least three entries are
        /// read.
        /// </summary>
        public List<GameObject> PlatformList;
        /// <summary>
        /// Seconds the IDLE state waits before choosing the next action. It is measured from
        /// idleTime, which each finished attack resets.
        /// </summary>
        [Header("Idle")] public float IdleDuration = 3f;

        /// <summary>
        /// GetFurthestPoint chooses among these points for the summon action. Index 1 is also the
        /// ending sequence's landing point, and indexes 0 and 1 are read directly.
        /// </summary>
        [Header("Tornado Teleport")] public List<Transform> TeleportPoints = new();

        /// <summary>
        /// Teleport timing: a fixed 0.5 s wind-up, FX at the origin, TeleportDisappearDelay, FX at
        /// the destination with the sprite hidden, TeleportWaitDelay, the move and reveal, then
        /// TeleportAppearDelay. With the defaults a teleport lasts 2 seconds.
        /// </summary>
        public float TeleportDisappearDelay = .5f, TeleportWaitDelay = .5f, TeleportAppearDelay = .5f;
        public GameObject TeleportFxPrefab;
        public string TeleportAnim;
        /// <summary>
        /// Its emission is turned on when a dash begins and off on pipe entry, on the paper-pile
        /// stop and on defeat.
        /// </summary>
        public ParticleSystem LoosePaperEffect;

        [Header("Summon Paper Boulder")] public List<TCM_ProjectileSpawner> BoulderSpawners = new();

        /// <summary>
        /// Boulders per summon. Each one waits SummonInterval after it spawns, so the defaults 5 ×
        /// 0.5 keep the boss summoning for 2.5 seconds.
        /// </summary>
        public int SummonAmount = 5;
        public float SummonInterval = .5f;
        public string SummonAnim;

        /// <summary>
        /// Layers the dive raycasts test, both under the boss and under the player.
        /// </summary>
        [Header("Dive Attack")] public LayerMask FindGroundMask;
        public Transform DiveStartPoint;

        /// <summary>
        /// DiveDownForce is negated and applied as a vertical force to push the boss down into the
        /// dive.
        /// </summary>
        public float DiveDownDelay = .5f, DiveDownForce = 5f;
        public float DiveGroundDetectLength = 5f;
        public GameObject SplashFxPrefab, SplashWarningPrefab;
        public string DiveDownAnim, DiveAnim;

        /// <summary>
        /// Seconds the boss stays hidden before each ambush jump and again before the final rise.
        /// </summary>
        public float DiveSwimDuration = 2f;
        public float DiveSwimMinDirectionChange = 2f;

        /// <summary>
        /// Number of ambush jumps under the player; it is compared against a float counter that
        /// counts each finished jump.
        /// </summary>
        public int DiveJumpAmount = 3;
        public float DiveJumpDelay = 1f;
        /// <summary>
        /// DiveJumpHeight is added to the surfacing position to get the peak of each jump.
        /// </summary>
        public float DiveJumpHeight = 10f;
        /// <summary>
        /// Lerp progress per second is DiveJumpSpeed / 10. At 1, the rise and the fall each take
        /// about 10 seconds; at 10, about 1 second each.
        /// </summary>
        public float DiveJumpSpeed = 1f;
        /// <summary>
        /// An absolute Y position, not an offset, used as the target of the final Disappear.
        /// FinalDiveUpSpeed is passed to that call.
        /// </summary>
        public float FinalDiveUpHeight = 100f;
        public float FinalDiveUpSpeed = 5f;
        public float DiveCooldown = 1f;

        /// <summary>
        /// Diving fires when the boss goes under and after each jump lands; Splash fires when the
        /// boss bursts out under the player.
        /// </summary>
        public CinemachineImpulseSource Diving, Splash;

        [Header("Dash Attack")] public LayerMask GroundLayers;
        public Transform DashStartPoint;
        /// <summary>
        /// Four entries are read. Points 0 and 2 emerge moving right with a positive X scale, and
        /// points 1 and 3 emerge moving left. Points 0 and 1 serve the first two pipe exits and
        /// points 2 and 3 serve the later one.
        /// </summary>
        public List<Transform> DashPoints = new();
        /// <summary>
        /// DetectWall compares hits against these tags. A PipeTag hit sends the boss through to
        /// another dash point, and a PaperPileTag hit ends the dash.
        /// </summary>
        public string PipeTag = "Pipe", PaperPileTag = "Paper Pile";
        public float EnterExitPipeDelay = 1f, DashCooldown = 1f, DashCheckDistance = 1f;
        public string DashAnim;

        /// <summary>
        /// DashEndFeedback plays at pipe entry and again at the emerge point. DashExplodeFeedback
        /// plays on the paper-pile stop and on the ending landing.
        /// </summary>
        public MMFeedbacks DashEndFeedback, DashExplodeFeedback;
        public GameObject DashVFX;

        /// <summary>
        /// Random actions counted before the orchestra is forced. At 5, five random actions run,
        /// then the orchestra wave, and the counter returns to 0.
        /// </summary>
        [Header("Orchestra Wave")] public int ActionsCountToTriggerOrchestra = 5;
        public float OrchestraStartDelay = 1f, OrchestraCooldown = 1f;
        public Transform OrchestraStandPoint;
        public List<OrchestraWaveInfo> OrchestraEventSequence = new();

        public string OrchestraAnim;

        /// <summary>
        /// One orchestra wave. Spawners fire in array order, and SpawnDelays[i] is the wait after
        /// spawner i. A spawner with no matching delay is followed by the next one in the same
        /// frame. A null spawner is skipped, but its delay is still waited.
        /// </summary>
        [System.Serializable]
        public class OrchestraWaveInfo
        {
            public TCM_ProjectileSpawner[] Spawners;

            public float[] SpawnDelays;
        }


        /// <summary>
        /// Indexes read: 0 for the dash/pipe sound with its "13_Pipe" parameter, 2 for splashes, 3
        /// for the sound started with TornadoState 1 and stopped with TornadoState 2, 6 for the
        /// stuck hit, and 7 for getting hit. At least eight entries are needed.
        /// </summary>
        [Header("SoundObjects")] public List<StudioEventEmitter> SoundObjects;


        /// <summary>
        /// IDLE and TELEPORT only choose the next action or move the boss to it. The other states
        /// are the attacks.
        /// </summary>
        public enum AIBehavior
        {
            IDLE,
            TELEPORT,
            SUMMON_BOULDER,
            DIVE_ATTACK,
            DASH_ATTACK,
            ORCHESTRA_WAVE
        }

        /// <summary>
        /// Current state. TCM_TeleportEnd also reads it to tell whether a dive was cut short.
        /// </summary>
        protected AIBehavior behavior;

        /// <summary>
        /// Hides the dash trail until a dash reaches the ground and hooks Defeat to the health
        /// death event.
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();
            DashVFX.SetActive(false);
            _health.OnDeath += Defeat;
        }

        /// <summary>
        /// True while the dash trail is shown for a grounded dash. The checks against it keep the
        /// trail from being toggled every frame.
        /// </summary>
        bool DashLanded = false;
        /// <summary>
        /// Hidden guards the one-time hiding before activation. i_Movement is shared with
        /// platformRoutine: +1 and -1 send the platform to PlatformList[2] and [1], and only a
        /// change from the last seen value starts a move.
        /// </summary>
        bool Hidden = false; int i_Movement = 0;
        /// <summary>
        /// Facing used for the emerge feedback after a pipe exit; EndingSequence reuses it.
        /// </summary>
        Vector3 TempLocalScale;
        /// <summary>
        /// Handle kept so a restart can stop the previous platform coroutine before starting a new
        /// one.
        /// </summary>
        Coroutine platformmovement;
        /// <summary>
        /// Action ids used below: 1 summon, 2 dive, 3 dash, 4 orchestra. currentActionId,
        /// actionsCount, destination and moveDirection are local, so a restart begins from action 0
        /// with a zero count.
        /// </summary>
        protected override IEnumerator BehaviorRoutine()
        {
            yield return new WaitForFixedUpdate();
            behavior = AIBehavior.IDLE;
            var moveDirection = Vector2.right;
            var idleTime = Time.time;
            int currentActionId = 0;
            var actionsCount = 0;
            Transform destination = transform;
            float dashCount = 0;
            // The emission module is a struct that forwards to the particle system, so toggling
            // this local copy switches the live effect.
            var em = LoosePaperEffect.emission;
            em.enabled = false;
            DashVFX.SetActive(false);
            // Stopping the old platform coroutine and zeroing i_Movement means the new routine
            // sees no direction change until an action sets one.
            if (platformmovement != null){StopCoroutine(platformmovement);}
            i_Movement = 0;
            // The platform is put at a fixed start position here; platformRoutine does the same
            // when it starts.
            PlatformList[0].transform.position = new Vector3(70,25,0);
            yield return new WaitUntil(() => _isInit);
            // The controller stays stopped while the boss is hidden, and restarts only after
            // IsActivated returns true.
            _controller.StopUpdate();
            // Hides sprite and collider once and silences the tornado sound until activation.
            if(!Hidden)
            {
                if(GetComponent<SpriteRenderer>() != null){GetComponent<SpriteRenderer>().enabled = false;}
                if(GetComponent<BoxCollider2D>() != null){GetComponent<BoxCollider2D>().enabled = false;}
                Hidden = true;
                SoundObjects[3].Stop();
                _animator.SetInteger("TornadoState", 2);
            }
            yield return new WaitUntil(() => IsActivated());
            _controller.StartUpdate();
            platformmovement = StartCoroutine(platformRoutine());
            if(DashEndFeedback){DashEndFeedback?.Initialization(gameObject);}
            if(DashExplodeFeedback){DashExplodeFeedback?.Initialization(gameObject);}
            if(GetComponent<SpriteRenderer>() != null){GetComponent<SpriteRenderer>().enabled = true;}
            if(GetComponent<BoxCollider2D>() != null){GetComponent<BoxCollider2D>().enabled = true;}
            Hidden = false;
            if(currentActionId == 1 || currentActionId == 4){SoundObjects[3].Stop(); _animator.SetInteger("TornadoState", 2);}
            // First action choice. previousActionId is 0 here, so any of 1 to 3 is accepted on the
            // first draw.
            var previousActionId = currentActionId;
            if (actionsCount >= ActionsCountToTriggerOrchestra)
            {
                currentActionId = 4;
                actionsCount = 0;
            }
            else
            {
                do
                {
                    // The integer Random.Range excludes its maximum, so this draws 1, 2 or 3. The
                    // loop redraws while the result equals the previous action, and id 4 can only
                    // come from the counter branch.
                    currentActionId = Random.Range(1, 4);
                } while (currentActionId == previousActionId);

                actionsCount++;
            }

            switch (currentActionId)
            {
                case 1:
                    // Goes to the teleport point furthest from the boss. Landing on point 0 faces
                    // point 1 and sends the platform to PlatformList[1]; otherwise it faces point
                    // 0 and sends the platform to PlatformList[2].
                    destination = GetFurthestPoint(TeleportPoints.ToArray(), transform.position);
                    if (destination == TeleportPoints[0])
                    {
                        FaceTarget(TeleportPoints[1].position);
                        i_Movement = -1;
                    }
                    else
                    {
                        FaceTarget(TeleportPoints[0].position);
                        i_Movement = 1;
                    }

                    break;
                
                case 2:
                    destination = DiveStartPoint;
                    break;
                
                case 3:
                    destination = DashStartPoint;
                    break;
                
                case 4:
                    destination = OrchestraStandPoint;
                    break;
            }

            // The first teleport runs inline with the same timing as the TELEPORT state, then
            // branches into the chosen attack.
            DisableCharacterLogic();
            PlayAnimation(true, TeleportAnim);
            SoundObjects[3].Stop();
            _animator.SetInteger("TornadoState", 2);
            yield return new WaitForSeconds(.5f);
            Instantiate(TeleportFxPrefab, transform.position, Quaternion.identity);
            yield return new WaitForSeconds(TeleportDisappearDelay);
            Instantiate(TeleportFxPrefab, destination.position, Quaternion.identity);
            // The sprite stays hidden through TeleportWaitDelay, so the move to the destination
            // happens unseen.
            if (_spriteRenderer) _spriteRenderer.enabled = false;
            yield return new WaitForSeconds(TeleportWaitDelay);

            transform.position = destination.position;
            if (_spriteRenderer) _spriteRenderer.enabled = true;

            yield return new WaitForSeconds(TeleportAppearDelay);
            // Only the summon and orchestra actions play the tornado sound while they run.
            if(currentActionId == 1 || currentActionId == 4){SoundObjects[3].Play(); _animator.SetInteger("TornadoState", 1);}
            PlayAnimation(false, TeleportAnim);
            EnableCharacterLogic();
            // Gravity is turned off so the boss hovers at its destination. The dive and dash
            // states turn it back on themselves.
            GravityActive(false);
            switch (currentActionId)
            {
                case 1:
                    behavior = AIBehavior.SUMMON_BOULDER;
                    break;
                
                case 2:
                    yield return new WaitForSeconds(.3f);
                    behavior = AIBehavior.DIVE_ATTACK;
                    break;
                
                case 3:
                    // The dash starts with the pipe sound set to 1. After the enter delay it
                    // resets the pipe count and heads left or right toward the player's X.
                    PlayAnimation(true, DashAnim);
                    SoundObjects[0].Play();
                    SoundObjects[0].SetParameter("13_Pipe", 1f);
                    yield return new WaitForSeconds(EnterExitPipeDelay);
                    behavior = AIBehavior.DASH_ATTACK;
                    em.enabled = true;
                    dashCount = 0;
                    moveDirection = _player.transform.position.x < transform.position.x ? Vector2.left : Vector2.right;
                    break;
                
                default:
                    behavior = AIBehavior.ORCHESTRA_WAVE;
                    break;
            }

            // One state is handled per pass, then the loop yields a frame. Attack cases hold their
            // own waits, so control returns here only after they finish.
            while (true)
            {
                var time = Time.time;
                switch (behavior)
                {
                    case AIBehavior.IDLE:
                        GravityActive(false);
                        Move(Vector2.zero, true);
                        // IDLE keeps the boss still until IdleDuration has passed since idleTime.
                        if (time - idleTime > IdleDuration)
                        {
                            // Stops the tornado sound left on by a summon or orchestra action
                            // before teleporting away.
                            if(currentActionId == 1 || currentActionId == 4){SoundObjects[3].Stop(); _animator.SetInteger("TornadoState", 2);}
                            previousActionId = currentActionId;
                            // Same choice as the opening one. For example, with the threshold at
                            // 5, the sixth pick after a reset is the orchestra, and the counter
                            // returns to 0.
                            if (actionsCount >= ActionsCountToTriggerOrchestra)
                            {
                                currentActionId = 4;
                                actionsCount = 0;
                            }
                            else
                            {
                                do
                                {
                                    currentActionId = Random.Range(1, 4);
                                } while (currentActionId == previousActionId);

                                actionsCount++;
                            }

                            switch (currentActionId)
                            {
                                case 1:
                                    // Every choice goes through TELEPORT with its destination;
                                    // only the summon also sets the facing and platform direction.
                                    behavior = AIBehavior.TELEPORT;
                                    destination = GetFurthestPoint(TeleportPoints.ToArray(), transform.position);
                                    
                                    if (destination == TeleportPoints[0])
                                    {
                                        FaceTarget(TeleportPoints[1].position);
                                        i_Movement = -1;
                                    }
                                    else
                                    {
                                        FaceTarget(TeleportPoints[0].position);
                                        i_Movement = 1;
                                    }

                                    break;
                                
                                case 2:
                                    behavior = AIBehavior.TELEPORT;
                                    destination = DiveStartPoint;
                                    break;
                                
                                case 3:
                                    behavior = AIBehavior.TELEPORT;
                                    destination = DashStartPoint;
                                    break;
                                
                                case 4:
                                    behavior = AIBehavior.TELEPORT;
                                    destination = OrchestraStandPoint;
                                    break;
                            }
                        }

                        break;

                    // Same teleport steps as the opening one. The chosen action id decides which
                    // attack state follows.
                    case AIBehavior.TELEPORT:
                        DisableCharacterLogic();
                        PlayAnimation(true, TeleportAnim);
                        yield return new WaitForSeconds(.5f);
                        Instantiate(TeleportFxPrefab, transform.position, Quaternion.identity);
                        yield return new WaitForSeconds(TeleportDisappearDelay);
                        SoundObjects[3].Stop();
                        _animator.SetInteger("TornadoState", 2);
                        Instantiate(TeleportFxPrefab, destination.position, Quaternion.identity);
                        if (_spriteRenderer) _spriteRenderer.enabled = false;
                        yield return new WaitForSeconds(TeleportWaitDelay);

                        transform.position = destination.position;
                        if (_spriteRenderer) _spriteRenderer.enabled = true;

                        yield return new WaitForSeconds(TeleportAppearDelay);
                        if(currentActionId == 1 || currentActionId == 4){SoundObjects[3].Play(); _animator.SetInteger("TornadoState", 1);}
                        PlayAnimation(false, TeleportAnim);
                        EnableCharacterLogic();
                        GravityActive(false);
                        switch (currentActionId)
                        {
                            case 1:
                                behavior = AIBehavior.SUMMON_BOULDER;
                                break;
                            
                            case 2:
                                yield return new WaitForSeconds(.3f);
                                behavior = AIBehavior.DIVE_ATTACK;
                                break;
                            
                            case 3:
                                PlayAnimation(true, DashAnim);
                                SoundObjects[0].Play();
                                SoundObjects[0].SetParameter("13_Pipe", 1f);
                                yield return new WaitForSeconds(EnterExitPipeDelay);
                                behavior = AIBehavior.DASH_ATTACK;
                                em.enabled = true;
                                dashCount = 0;
                                moveDirection = _player.transform.position.x < transform.position.x
                                    ? Vector2.left
                                    : Vector2.right;
                                break;
                            
                            default:
                                behavior = AIBehavior.ORCHESTRA_WAVE;
                                break;
                        }

                        break;

                    case AIBehavior.SUMMON_BOULDER:
                        GravityActive(false);
                        PlayAnimation(true, SummonAnim);
                        for (var i = 0; i < SummonAmount; i++)
                        {
                            // Re-sorted for each boulder so spawner choice follows the player as
                            // they move. The copy from ToArray leaves BoulderSpawners in its
                            // order.
                            var projectileSpawners = SortSpawnersClosestToPlayer(BoulderSpawners.ToArray());

                            TCM_ProjectileSpawner spawner = null;
                            if (projectileSpawners.Length > 0)
                            {
                                // Picks at random among up to three nearest. With 5 spawners the
                                // index is 0 to 2, and with 2 spawners it is 0 or 1. An empty list
                                // spawns nothing, but the interval is still waited.
                                var nearestCount = Mathf.Min(3, projectileSpawners.Length);
                                spawner = projectileSpawners[Random.Range(0, nearestCount)];
                            }

                            if (spawner)
                            {
                                spawner.SpawnProjectile();
                            }

                            yield return new WaitForSeconds(SummonInterval);
                        }

                        // Returns to IDLE and restarts the idle timer so the next action waits the
                        // full IdleDuration.
                        behavior = AIBehavior.IDLE;
                        idleTime = Time.time;
                        PlayAnimation(false, SummonAnim);
                        break;

                    case AIBehavior.DIVE_ATTACK:
                        // Detect ground
                        var rayHit = Physics2D.Raycast(transform.position, Vector2.down, 40f,
                            FindGroundMask);
                        // Dive down
                        GravityActive(true);
                        PlayAnimation(true, DiveDownAnim);
                        PlayAnimation(true, DiveAnim);
                        yield return new WaitForSeconds(DiveDownDelay);
                        // XOR flips one bit of the controller's PlatformMask for the dive. It is
                        // set back with OR after the dive, or in TCM_TeleportEnd if the dive is
                        // cut short.
                        _controller.PlatformMask ^= 262144;
                        GravityActive(true);
                        _controller.AddVerticalForce(-DiveDownForce);
                        while (true)
                        {
                            // The boss falls until it is less than 5 units above the ground point
                            // found before the dive, checked once per frame.
                            if (transform.position.y < rayHit.point.y + 5)
                                break;
                            else
                                yield return new WaitForEndOfFrame();

                        }
                        
                        SoundObjects[2].Play();
                        Instantiate(SplashFxPrefab, rayHit.point, Quaternion.identity);

                        // Swim around
                        var swimTime = Time.time;
                        var jumpCount = 0f;
                        Diving.GenerateImpulse();
                        yield return new WaitForFixedUpdate();
                        // Each pass either keeps the boss hidden while DiveSwimDuration runs or,
                        // once it has passed, does one ambush jump. The loop ends after
                        // DiveJumpAmount jumps.
                        while (jumpCount < DiveJumpAmount)
                        {
                            time = Time.time;
                            if (time - swimTime < DiveSwimDuration)
                            {
                                if (_spriteRenderer) _spriteRenderer.enabled = false;
                                if (_boxCollider) _boxCollider.enabled = false;
                                
                            }
                            else
                            {
                                // Detect player
                                rayHit = Physics2D.Raycast(_player.transform.position, Vector2.down,
                                    100f, FindGroundMask);
                                var tempPos = _player.transform.position;
                                Move(Vector2.zero);
                                Instantiate(SplashWarningPrefab, rayHit.point, Quaternion.identity);
                                tempPos.y = rayHit.point.y + 4.5f;
                                transform.position = tempPos;
                                yield return new WaitForEndOfFrame();

                                GravityActive(true);
                                // Gravity is on during the warning delay, and the boss is shown
                                // and made solid only after it.
                                yield return new WaitForSeconds(DiveJumpDelay);
                                if (_spriteRenderer) _spriteRenderer.enabled = true;
                                if (_boxCollider) _boxCollider.enabled = true;
                                Splash.GenerateImpulse();
                                PlayAnimation(false, DiveDownAnim);
                                {
                                Vector3 moveStart = transform.position;
                                Vector3 moveTarget = moveStart;
                                moveTarget.y += DiveJumpHeight;
                                var f_elapsedTime = 0f;
                                // Rises from the surfacing point to DiveJumpHeight above it. The
                                // next loop lowers the boss back the same way.
                                while (f_elapsedTime <= 1)
                                {
                                    GravityActive(false);
                                    // Move the object on the Y axis over Time.deltaTime * DiveJumpSpeed / 10 seconds
                                    f_elapsedTime += Time.deltaTime * DiveJumpSpeed / 10;
                                    transform.position = Vector3.Lerp(moveStart, moveTarget, f_elapsedTime);
                                    yield return new WaitForEndOfFrame();
                                }

                                // Make sure that the object reaches its intended position
                                transform.position = moveTarget;
                                PlayAnimation(true, DiveDownAnim);
                                yield return new WaitForSeconds(DiveDownDelay);

                                f_elapsedTime = 0f;
                                while (f_elapsedTime <= 1)
                                {
                                    GravityActive(false);
                                    // Move the object on the Y axis over Time.deltaTime * DiveJumpSpeed / 10 seconds
                                    f_elapsedTime += Time.deltaTime * DiveJumpSpeed / 10;
                                    transform.position = Vector3.Lerp(moveTarget, moveStart, f_elapsedTime);
                                    yield return new WaitForEndOfFrame();
                                }

                                // Make sure that the object reaches its intended position
                                transform.position = moveStart;

                                // Detect ground
                                rayHit = Physics2D.Raycast(transform.position, Vector2.down, 40f,
                                    FindGroundMask);
                                Instantiate(SplashFxPrefab, rayHit.point, Quaternion.identity);
                                SoundObjects[2].Play();
                                jumpCount++;
                                // Restarting swimTime makes the next jump wait another full
                                // DiveSwimDuration while hidden.
                                swimTime = Time.time;
                                
                                Diving.GenerateImpulse();
                                if (_spriteRenderer) _spriteRenderer.enabled = false;
                                if (_boxCollider) _boxCollider.enabled = false;
                                }
                            
                            }
                             yield return null;
                        }

                        // After the last jump the boss waits hidden, warns at the ground below its
                        // current position, and then rises out.
                        yield return new WaitForSeconds(DiveSwimDuration);
                        // Detect ground
                        rayHit = Physics2D.Raycast(transform.position, Vector2.down, 40f,
                            FindGroundMask);
                        Instantiate(SplashWarningPrefab, rayHit.point, Quaternion.identity);
                        yield return new WaitForEndOfFrame();

                        GravityActive(true);
                        yield return new WaitForSeconds(DiveJumpDelay);
                        
                        // The collider stays off while the sprite shows, so the final rise is
                        // visible but not solid.
                        if(_boxCollider)
                        _boxCollider.enabled = false;
                        if (_spriteRenderer) _spriteRenderer.enabled = true;


                        Instantiate(SplashFxPrefab, rayHit.point, Quaternion.identity);
                        var targetPos = new Vector3(transform.position.x, FinalDiveUpHeight, transform.position.z);
                        Disappear(targetPos, FinalDiveUpSpeed);
                        PlayAnimation(false, DiveDownAnim);

                        // Yields one frame at a time until IsAppeared reports false after the
                        // Disappear call.
                        do
                        {
                            yield return null;
                        } while (IsAppeared()); // Wait until appear animation end

                        PlayAnimation(false, DiveAnim);
                        yield return new WaitForSeconds(DiveCooldown);
                        // OR sets the bit flipped at the start of the dive, and Appear then brings
                        // the boss back in place.
                        _controller.PlatformMask |= 262144;
                        Appear(transform.position, transform.position, 1f);
                        GravityActive(false);

                        behavior = AIBehavior.IDLE;
                        break;

                    case AIBehavior.DASH_ATTACK:
                        GravityActive(true);
                        // Show VFX when start run
                        if (IsGrounded() && !DashLanded)
                        {
                            DashLanded = true;
                            DashVFX.SetActive(true);
                        }
                        // Stop VFX if it's dash in midair
                        else if (!IsGrounded() && DashLanded)
                        {
                            DashLanded = false;
                            DashVFX.SetActive(false);
                        }

                        // A pipe is only entered while dashCount is below 3, so a dash re-emerges
                        // at most three times. After that, pipes are not entered, and only a paper
                        // pile ends the dash.
                        if (DetectWall(true, false, Vector2.zero, DashCheckDistance, PipeTag) && dashCount < 3)
                        {
                            DashLanded = true;
                            DashVFX.SetActive(false);
                            em.enabled = false;
                            DashEndFeedback?.PlayFeedbacks(transform.position, transform.localScale);
                            Disappear(transform.position);
                            SoundObjects[0].SetParameter("13_Pipe", 0f);
                            yield return new WaitForFixedUpdate();
                            SoundObjects[0].SetParameter("13_Pipe", 1f);
                            yield return new WaitForSeconds(EnterExitPipeDelay);
                            var next = 0;
                            if (dashCount < 2)
                            {
                                // The first two pipe exits draw DashPoints 0 or 1 (0 moving
                                // right); the third draws 2 or 3 (2 moving right).
                                next = UnityEngine.Random.Range(0, 2);
                                if (next == 0)
                                    moveDirection = Vector2.right;
                                else
                                    moveDirection = Vector2.left;
                            }
                            else if (dashCount >= 2)
                            {
                                next = UnityEngine.Random.Range(2, 4);
                                if (next == 2)
                                    moveDirection = Vector2.right;
                                else
                                    moveDirection = Vector2.left;
                            }
                            
                            dashCount++;
                            var dashSpawnPoint = DashPoints[next];
                            TempLocalScale = transform.localScale;
                            // The X scale sign follows the exit direction: points 0 and 2 face
                            // right and points 1 and 3 face left.
                            if (next is 0 or 2)
                                TempLocalScale.x = Mathf.Abs(TempLocalScale.x);
                            else
                                TempLocalScale.x = -Mathf.Abs(TempLocalScale.x);
                                
                            yield return new WaitForEndOfFrame();
                            Appear(dashSpawnPoint.transform.position, dashSpawnPoint.transform.position, 5f);  
                            DashEndFeedback?.PlayFeedbacks(transform.position, TempLocalScale);
                            em.enabled = true;
                        }
                        else if (DetectWall(true, false, Vector2.zero, DashCheckDistance, PaperPileTag))
                        {
                            // Stop trail VFX
                            em.enabled = false;
                            DashLanded = false;
                            DashVFX.SetActive(false);
                            PlayAnimation(false, DashAnim);
                            _animator.SetTrigger("Stuck");
                            SoundObjects[0].Stop();
                            SoundObjects[6].Play();
                            DashExplodeFeedback?.PlayFeedbacks(transform.position, transform.localScale);
                            yield return new WaitForSeconds(DashCooldown);

                            behavior = AIBehavior.IDLE;
                            
                            idleTime = Time.time;
                        }
                        
                        // i_Movement follows the dash direction every frame, so the platform heads
                        // to PlatformList[2] while the boss dashes right and to [1] while it
                        // dashes left.
                        if(moveDirection == Vector2.right){i_Movement = 1;}else{i_Movement = -1;}
                        Move(moveDirection);
                        break;

                    // i_Movement is flipped once at the start and again before each even-indexed
                    // wave. With four waves it flips at the start, before wave 0 and before wave
                    // 2.
                    case AIBehavior.ORCHESTRA_WAVE:
                        GravityActive(false);
                        if (i_Movement == 1)
                        {
                            i_Movement = -1;
                        }
                        else
                        {
                            i_Movement = 1;
                        }
                        PlayAnimation(true, OrchestraAnim);
                        yield return new WaitForSeconds(OrchestraStartDelay);
                        for (var j = 0; j < OrchestraEventSequence.Count; j++)
                        {
                            if (j % 2 == 0)
                            {
                                if (i_Movement == 1)
                                {
                                    i_Movement = -1;
                                }
                                else
                                {
                                    i_Movement = 1;
                                }
                            }
                           
                            var spawners = OrchestraEventSequence[j].Spawners;
                            var spawnDelays = OrchestraEventSequence[j].SpawnDelays;
                            for (var i = 0; i < spawners.Length; i++)
                            {
                                if (spawners[i]) spawners[i].SpawnProjectile();
                                if(spawnDelays.Length > i)
                                    yield return new WaitForSeconds(spawnDelays[i]);
                            }
                        }

                        PlayAnimation(false, OrchestraAnim);
                        // A realtime wait, so the cooldown is not scaled by Time.timeScale.
                        yield return new WaitForSecondsRealtime(OrchestraCooldown);
                        behavior = AIBehavior.IDLE;
                        idleTime = Time.time;
                        break;
                }

                yield return null;
            }
        }
        /// <summary>
        /// Waits until i_Movement differs from the last value seen, then lerps PlatformList[0] from
        /// where it is toward PlatformList[2] for +1 or PlatformList[1] for -1. The move continues
        /// while progress is below 1 or the direction is unchanged, so the platform holds at its
        /// end until the next change, and a change during a move takes effect after the move
        /// finishes. A value of 0 matches neither branch, so the platform does not move.
        /// </summary>
        private IEnumerator platformRoutine()
        {
            var ElapsedTime = 0f;
            float previousMovement = 0;
            PlatformList[0].transform.position = new Vector3(70,25,0);
            var platStart = PlatformList[0].transform.position;
            while (true)
            {
                platStart = PlatformList[0].transform.position;
                while (true)
                {
                    if (i_Movement != previousMovement)
                    {
                        previousMovement = i_Movement;
                        break;
                    }
                    yield return null;
                }

                if (i_Movement == 1)
                {
                    ElapsedTime = 0;
                    var platEnd = PlatformList[2].transform.position;
                    while (ElapsedTime < 1 || i_Movement == 1)
                    {
                        ElapsedTime += Time.deltaTime * PlatformSpeed;
                        PlatformList[0].transform.position = Vector3.Lerp(platStart, platEnd, ElapsedTime);
                        yield return new WaitForEndOfFrame();
                    }

                    PlatformList[0].transform.position = platEnd;
                }
                else if (i_Movement == -1)
                {
                    ElapsedTime = 0;
                    var platEnd = PlatformList[1].transform.position;
                    while (ElapsedTime < 1 || i_Movement == -1)
                    {
                        ElapsedTime += Time.deltaTime * PlatformSpeed;
                        PlatformList[0].transform.position = Vector3.Lerp(platStart, platEnd, ElapsedTime);
                        yield return new WaitForEndOfFrame();
                    }
                    PlatformList[0].transform.position = platEnd;
                }
        
                yield return null;
            }
        }
        /// <summary>
        /// Sorts the given array in place by distance to the player, nearest first, by comparing
        /// each slot with every later one and swapping when the later one is closer. Arrays of zero
        /// or one element come back as they are.
        /// </summary>
        protected virtual TCM_ProjectileSpawner[] SortSpawnersClosestToPlayer(TCM_ProjectileSpawner[] spawners)
        {
            TCM_ProjectileSpawner temp;
            var count = spawners.Length;

            for (var i = 0; i < count - 1; i++)
            {
                for (var j = i + 1; j < count; j++)
                {
                    var curDistance = Vector3.Distance(_player.transform.position, spawners[i].transform.position);
                    var nextDistance = Vector3.Distance(_player.transform.position, spawners[j].transform.position);
                    
                    if (curDistance > nextDistance)
                    {
                        temp = spawners[i];
                        spawners[i] = spawners[j];
                        spawners[j] = temp;
                    }
                }
            }

            return spawners;
        }

        /// <summary>
        /// Plays SoundObjects index 7.
        /// </summary>
        public void SFXGetHitSound()
        {
            SoundObjects[7].Play();
        }

        /// <summary>
        /// Plays whichever SoundObjects entry the caller names; the index must be inside the list.
        /// </summary>
        public void TCM_PlaySound(int index)
         {
             SoundObjects[index].Play();
         }

        /// <summary>
        /// Turns the boss toward the player before firing the Talk trigger.
        /// </summary>
        public void TCM_TalkAnimation()
        {
            FaceTarget(_player.transform.position);
            _animator.SetTrigger("Talk");
        }

        /// <summary>
        /// Runs the teleport-in as a coroutine so its delays do not block the caller.
        /// </summary>
        public void TCM_TeleportIn()
        {
            StartCoroutine(TeleportIN());
        }

        /// <summary>
        /// Clears every attack animation flag and sets the PlatformMask bit if a dive was
        /// interrupted. It then stops the behaviour loop before starting the ending sequence.
        /// </summary>
        public void TCM_TeleportEnd()
        {
            _animator.SetBool(DiveDownAnim, false);
            _animator.SetBool(DiveAnim, false);
            _animator.SetBool(SummonAnim, false);
            _animator.SetBool(DashAnim, false);
            _animator.SetBool(OrchestraAnim, false);
            if (behavior == AIBehavior.DIVE_ATTACK)
            _controller.PlatformMask |= 262144;
            StopBehaviour();
            StartCoroutine(EndingSequence());
        }

        /// <summary>
        /// Plays only the appearing half of a teleport: FX, sprite shown, then the tornado sound
        /// and TornadoState 1. It does not move the boss or re-enable character logic.
        /// </summary>
        IEnumerator TeleportIN()
        {
            FaceTarget(_player.transform.position);
            DisableCharacterLogic();
            PlayAnimation(true, TeleportAnim);
            yield return new WaitForSeconds(.5f);
            Instantiate(TeleportFxPrefab, transform.position, Quaternion.identity);
            yield return new WaitForSeconds(TeleportWaitDelay);
            if (_spriteRenderer) _spriteRenderer.enabled = true;

            yield return new WaitForSeconds(TeleportAppearDelay);
            SoundObjects[3].Play();
            _animator.SetInteger("TornadoState", 1);
            PlayAnimation(false, TeleportAnim);
            yield return null;
        }

        /// <summary>
        /// Teleports the boss to TeleportPoints[1], plays the dive animations and drops it with
        /// gravity. Once it is grounded, it plays the explode feedback and fires the DeathStuck
        /// trigger on the next frame.
        /// </summary>
        IEnumerator EndingSequence()
        {
            SoundObjects[3].Stop();
            _animator.SetInteger("TornadoState", 2);
            // Flips the same PlatformMask bit the dive uses.
            _controller.PlatformMask ^= 262144;
            DisableCharacterLogic();
            PlayAnimation(true, TeleportAnim);
            yield return new WaitForSeconds(.5f);
            Instantiate(TeleportFxPrefab, transform.position, Quaternion.identity);
            yield return new WaitForSeconds(TeleportDisappearDelay);
            SoundObjects[3].Stop();
            _animator.SetInteger("TornadoState", 2);
            Instantiate(TeleportFxPrefab, TeleportPoints[1].position, Quaternion.identity);
            if (_spriteRenderer) _spriteRenderer.enabled = false;
            yield return new WaitForSeconds(TeleportWaitDelay);

            transform.position = TeleportPoints[1].position;
            if (_spriteRenderer) _spriteRenderer.enabled = true;

            PlayAnimation(true, DiveDownAnim);
            PlayAnimation(true, DiveAnim);
            yield return new WaitForSeconds(TeleportAppearDelay);
            PlayAnimation(false, TeleportAnim);
            yield return new WaitForSeconds(.3f);
            GravityActive(true);
            EnableCharacterLogic();
            yield return new WaitForSeconds(.3f);
            // After a short delay, waits until the boss touches the ground before the landing
            // effects.
            yield return new WaitUntil(() => IsGrounded());
            DashExplodeFeedback?.PlayFeedbacks(transform.position, TempLocalScale);
            yield return null;
            _animator.SetTrigger("DeathStuck");
        }

        /// <summary>
        /// Besides stopping movement and attacks, resets the tornado state and dash sound, hides
        /// the dash trail and turns off the loose-paper emission.
        /// </summary>
        protected virtual void Defeat() // Stop everything when defeated
        {
            StopBehaviour();
            StopMelee();
            StopDash();
            Move(Vector2.zero);
            SoundObjects[3].Stop();
            _animator.SetInteger("TornadoState", 2);
            SoundObjects[0].Stop();
            DashVFX.SetActive(false);
            var em = LoosePaperEffect.emission;
            em.enabled = false;
        }
    }
}
