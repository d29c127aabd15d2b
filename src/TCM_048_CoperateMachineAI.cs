/*
 * Drives a flying boss through a fixed attack cycle as one endless coroutine. After setup and
 * activation, the loop switches on the current behavior each pass. IDLE follows the player
 * horizontally, and LASER fires a tracking beam LaserTimes times. ICEWALL flies over a point and
 * slams down to spawn ice waves. INTERN starts a separate coroutine that moves a projectile
 * spawner around, and INFLUENCER slams, lowers a row of hazards above itself and launches them one
 * by one at the player before returning to IDLE. FlyingPoints supplies the destinations, with
 * indices up to 3 in use, so it needs at least four entries.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;



namespace SyviNo
{
    public class TCM_048_CoperateMachineAI : TCM_EnemyAI
    {
        /// <summary>
        /// States of the attack cycle; the loop visits them as IDLE, LASER (repeated), ICEWALL,
        /// INTERN, INFLUENCER, then IDLE again.
        /// </summary>
        public  enum AIBehavior
        {
            IDLE,
            LASER,
            INTERN,
            ICEWALL,
            INFLUENCER
        }

        public LayerMask TargetLayer;

        [Header("Detection")]
        public float DetectRadius = 5f;
        public Vector3 DetectionOriginOffset = new Vector3(0, 0, 0);
        public float IdleDuration = 1;
        /// <summary>
        /// Half-width of the band around the player's x in which the boss stops moving during IDLE
        /// and laser rests; outside it the boss moves toward the player.
        /// </summary>
        public float DeadZone = 5;
        public float MoveSpeed = 10;

        /// <summary>
        /// World anchors for the moves: index 0 sets the hover height, index 1 the ice-wall column
        /// and slam target, indices 0 and 2 bound the intern spawner's random x, and index 3 is the
        /// influencer slam target.
        /// </summary>
        [Header("FlySettings")]
        public List<Transform> FlyingPoints;

        [Header("Intern")]
        public float ShootingDuration = 3;
        public float ShootDelay = 0.5f;
        public float ShootAnimDuration = 1;
        public float ShootIntervals = 0.5f;
        public string ShootAnim;
        public GameObject InternSpawner;

        /// <summary>
        /// LaserTimes is the number of laser sweeps per cycle; attackCount counts them, and
        /// reaching this value moves on to ICEWALL.
        /// </summary>
        [Header("Laser")]
        public int LaserTimes = 3;
        public float LaserRestInterval = 1f;
        public float LaserDuration = 1.5f;
        /// <summary>
        /// Maximum turn rate of the beam in degrees per second while it follows the player.
        /// </summary>
        public float LaserRotateSpeed = 10f;
        public float LaserDelayStart = 1f;
        public string LaserAnim;
        public Transform laserStart;

        [Header("Wave")]
        public float SpeedtoFly = 5;
        /// <summary>
        /// Maps slam progress (0 to 1) to the Lerp fraction, so the curve shapes the motion of both
        /// slams; how long a slam takes depends only on SpeedtoFly and the distance.
        /// </summary>
        public AnimationCurve SlamCurve;
        public float DelaySlam = 0.5f;
        public float StuckDuration = 2;
        public GameObject ArmCollider;
        public GameObject PlatformCollider;
        public string SlamAnim;
        public List<TCM_ProjectileSpawner> IceWaveSpawners;


        /// <summary>
        /// At runtime this is the index of the next influencer child to launch; the INFLUENCER
        /// state sets it to zero before launching, so the inspector value does not set the number
        /// of launches.
        /// </summary>
        [Header("Influencer")]
        public int influencerLoopNum = 3;
        public float InfluencerDelayLoweringInfluencers = 1;
        public float InfluencerDelayStart = 0.5f;
        public float LaunchDuration = 1f;
        public float AfterLaunchDuration = 2;
        public string InfluencerAnim;
        public Transform Influencer;
        public GameObject InfluencerBodyCollider;
        public GameObject InfluencerBodyDamage;

        [Header("Sound Objects")]
        public List<FMODUnity.StudioEventEmitter> SoundObjects;
        protected AIBehavior behavior;

        protected AIBehavior[] behaviourSequence = new AIBehavior[] { AIBehavior.LASER, AIBehavior.INTERN, AIBehavior.ICEWALL, AIBehavior.LASER, AIBehavior.INFLUENCER };

        /// <summary>
        /// Hooks the player's revive and this boss's own death so that hitboxes left active by an
        /// interrupted attack are switched off.
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();
            _player.GetComponent<Health>().OnRevive += OnPlayerRespawn;
            _health.OnDeath += OnDeath;
        }

        /// <summary>
        /// Setup runs once; then each pass of the while loop handles the current state, and most
        /// states yield inside for many frames before setting the next behavior and breaking.
        /// </summary>
        protected override IEnumerator BehaviorRoutine()
        {
            // Waits one physics step and then until _isInit is set before touching the controller
            // or any scene objects below.
            yield return new WaitForFixedUpdate();
            yield return new WaitUntil(() => _isInit);

            // The controller is halted so the boss stays put until activation; StartUpdate resumes
            // it below.
            _controller.StopUpdate();
            behavior = AIBehavior.IDLE;

            ImmuneToKnockback(true);

            float currentTime = Time.time;
            float ElapsedTime = 0;

            float faraway = 0;

            int attackCount = 0;

            // The boss flies for the whole fight, so gravity is off and flying is forced; FlySpeed
            // is set from MoveSpeed further down.
            GravityActive(false);
            _flyAbility.AlwaysFlying = true;

            InternSpawner.GetComponent<TCM_ProjectileSpawner>().DeactivateSpawner();
            // Lays out the first eight influencer children in pairs around the parent: i = 0 puts
            // child 0 at x = 40 and child 1 at x = -40, then ±30, ±20 and ±10 for children 2 to 7.
            // attackCount is only borrowed here and is reset when IDLE hands over to LASER.
            for (int i = 0; i < 4; i++)
            {
                attackCount = 40 - i * 10;
                Influencer.GetChild(i * 2).localPosition = new Vector3(attackCount, 0, 0);
                Influencer.GetChild(i * 2 + 1).localPosition = new Vector3(-attackCount, 0, 0);
            }
            // Attack visuals and hitboxes start hidden: the influencer row, the laser beam (first
            // child of laserStart) and the slam and body colliders.
            Influencer.gameObject.SetActive(false);
            laserStart.GetChild(0).gameObject.SetActive(false);
            ArmCollider.SetActive(false);
            PlatformCollider.SetActive(false);

            InfluencerBodyCollider.SetActive(false);
            InfluencerBodyDamage.SetActive(false);

            _flyAbility.FlySpeed = MoveSpeed;

            // StartActivated bosses wake when a target on TargetLayer enters DetectRadius; others
            // wait until IsActivated reports true.
            if (StartActivated)
            {
                yield return new WaitUntil(() => DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer));
            }
            else
            {
                yield return new WaitUntil(() => IsActivated());
            }

            _controller.StartUpdate();

            // Start of the first idle period; IDLE compares the clock against it, and INFLUENCER
            // resets it when the cycle ends.
            float idleTime = Time.time;


            while (true)
            {
                currentTime = Time.time;
                switch (behavior)
                {
                    case AIBehavior.IDLE:
                        // Positive when the boss is right of the player. With DeadZone 5, a boss
                        // at x 12 and a player at x 4 give 8, so the boss moves left; a gap
                        // between -5 and 5 makes it stop.
                        faraway = transform.position.x - _player.transform.position.x;

                        if (faraway > DeadZone)
                        {
                            Move(Vector2.left);
                        }
                        else if (faraway < -DeadZone)
                        {
                            Move(Vector2.right);
                        }
                        else
                        {
                            Move(Vector2.zero, true);
                        }
                        // After IdleDuration seconds the laser phase starts, with the sweep count
                        // cleared.
                        if (currentTime - idleTime > IdleDuration)
                        {
                            attackCount = 0;
                            behavior = AIBehavior.LASER;
                        }
                        break;

                    // Ice wall: glide horizontally over FlyingPoints[1], pause, slam down onto it,
                    // stay stuck while the ice waves fire, then rise back to hover height; INTERN
                    // comes next.
                    case AIBehavior.ICEWALL:
                        Move(Vector2.zero, true);

                        Vector3 StartLocale = this.transform.position;
                        Vector3 EndLocale = FlyingPoints[1].transform.position;
                        EndLocale.y = StartLocale.y;
                        float Distance = Vector3.Distance(StartLocale, EndLocale);
                        ElapsedTime = 0;

                        while (ElapsedTime < 1)
                        {
                            // Progress grows by MoveSpeed / Distance per second, so the glide
                            // takes Distance / MoveSpeed seconds; a 20-unit glide at MoveSpeed 10
                            // takes 2 seconds. If the boss is already there, the division gives
                            // infinity, the loop ends after one frame, and Lerp clamps the
                            // fraction.
                            ElapsedTime += (MoveSpeed / Distance) * Time.deltaTime;
                            transform.position = Vector3.Lerp(StartLocale, EndLocale, ElapsedTime);

                            yield return new WaitForEndOfFrame();
                        }

                        // Snapping to the target removes the gap or overshoot left by the last
                        // frame's step.
                        transform.position = EndLocale;

                        yield return null;

                        yield return new WaitForSeconds(DelaySlam);

                        StartLocale = this.transform.position;
                        // The slam uses the full point, so the boss now drops in y onto
                        // FlyingPoints[1].
                        EndLocale = FlyingPoints[1].transform.position;

                        ElapsedTime = 0;
                        Distance = Vector3.Distance(StartLocale, EndLocale);

                        PlayAnimation(true, SlamAnim);
                        while (ElapsedTime < 1)
                        {
                            ElapsedTime += (SpeedtoFly / Distance) * Time.deltaTime;
                            transform.position = Vector3.Lerp(StartLocale, EndLocale, SlamCurve.Evaluate(ElapsedTime));

                            yield return new WaitForEndOfFrame();
                        }

                        transform.position = EndLocale;

                        // On impact the arm and platform colliders become active and every ice
                        // wave spawner fires once; the colliders stay active for StuckDuration
                        // seconds.
                        _animator.SetTrigger("ReachSmash");
                        ArmCollider.SetActive(true);
                        PlatformCollider.SetActive(true);

                        foreach (var spawner in IceWaveSpawners)
                        {
                            spawner.SpawnProjectile();
                        }

                        yield return new WaitForSeconds(StuckDuration);

                        ArmCollider.SetActive(false);
                        PlatformCollider.SetActive(false);
                        PlayAnimation(false, SlamAnim);

                        yield return null;

                        // The climb targets FlyingPoints[0]'s height and depth with
                        // FlyingPoints[1]'s x, so the boss rises straight up from the slam point.
                        StartLocale = this.transform.position;
                        EndLocale = FlyingPoints[0].transform.position;
                        EndLocale.x = FlyingPoints[1].transform.position.x;
                        ElapsedTime = 0;
                        Distance = Vector3.Distance(StartLocale, EndLocale);

                        while (ElapsedTime < 1)
                        {
                            ElapsedTime += (SpeedtoFly / Distance) * Time.deltaTime;
                            transform.position = Vector3.Lerp(StartLocale, EndLocale, ElapsedTime);

                            yield return new WaitForEndOfFrame();
                        }

                        transform.position = EndLocale;

                        behavior = AIBehavior.INTERN;
                        break;

                    // Laser: aim at the player, wait LaserDelayStart, then sweep for
                    // LaserDuration; after LaserTimes sweeps go to ICEWALL, otherwise rest while
                    // following the player.
                    case AIBehavior.LASER:
                        Move(Vector2.zero, true);

                        Vector2 direction = (_player.transform.position - laserStart.position);

                        // Angle in degrees from laserStart to the player, measured from the +x
                        // axis about z; a player straight above gives 90.
                        float positionAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

                        float PrevAngle = positionAngle;

                        Quaternion rotation = Quaternion.AngleAxis(positionAngle, Vector3.forward);

                        laserStart.rotation = rotation;

                        laserStart.GetChild(0).gameObject.SetActive(true);
                        PlayAnimation(true, ShootAnim);

                        yield return new WaitForSeconds(LaserDelayStart);
                        
                        ElapsedTime = 0;

                        while (ElapsedTime < LaserDuration)
                        {
                            ElapsedTime += Time.deltaTime;

                            direction = (_player.transform.position - laserStart.position);
                            positionAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

                            // DeltaAngle picks the shorter way round, and the beam then turns by
                            // LaserRotateSpeed * deltaTime in that direction instead of jumping to
                            // the target. At 10 degrees per second and 60 frames per second, each
                            // frame turns it about 0.17 degrees.
                            positionAngle = (Mathf.DeltaAngle(PrevAngle, positionAngle) > 0f) ? PrevAngle + LaserRotateSpeed * Time.deltaTime : PrevAngle - LaserRotateSpeed * Time.deltaTime;

                            PrevAngle = positionAngle;

                            rotation = Quaternion.AngleAxis(positionAngle, Vector3.forward);

                            laserStart.rotation = rotation;

                            yield return new WaitForEndOfFrame();
                        }
                        PlayAnimation(false, ShootAnim);
                        laserStart.GetChild(0).gameObject.SetActive(false);



                        // A sweep counts once the beam is off; the second LaserDelayStart wait
                        // adds a pause after each sweep.
                        attackCount++;

                        yield return new WaitForSeconds(LaserDelayStart);
                        if (attackCount >= LaserTimes)
                        {
                            behavior = AIBehavior.ICEWALL;
                        }
                        else
                        {
                            ElapsedTime = 0;

                            // The rest between sweeps uses the same dead-zone following as IDLE.
                            while (ElapsedTime < LaserRestInterval)
                            {
                                ElapsedTime += Time.deltaTime;

                                faraway = transform.position.x - _player.transform.position.x;

                                if (faraway > DeadZone)
                                {
                                    Move(Vector2.left);
                                }
                                else if (faraway < -DeadZone)
                                {
                                    Move(Vector2.right);
                                }
                                else
                                {
                                    Move(Vector2.zero, true);
                                }

                                yield return new WaitForEndOfFrame();
                            }
                        }
                        break;

                    // Intern: the spawner coroutine runs in parallel, so it keeps moving the
                    // spawner for ShootingDuration while this state waits only ShootAnimDuration
                    // and then moves on to INFLUENCER.
                    case AIBehavior.INTERN:
                        PlayAnimation(true, ShootAnim);

                        yield return new WaitForSeconds(ShootDelay);
                        SoundObjects[0].Play();
                        StartCoroutine(SpawnInterns());

                        yield return new WaitForSeconds(ShootAnimDuration);

                        PlayAnimation(false, ShootAnim);

                        behavior = AIBehavior.INFLUENCER;
                        break;

                    // Influencer: glide over FlyingPoints[3], slam down on it, open a damage
                    // window, then lower the hazard row above the boss and launch each child at
                    // the player in turn before flying back up and returning to IDLE.
                    case AIBehavior.INFLUENCER:
                        Move(Vector2.zero, true);
                        StartLocale = this.transform.position;
                        EndLocale = FlyingPoints[3].transform.position;
                        EndLocale.y = StartLocale.y;
                        Distance = Vector3.Distance(StartLocale, EndLocale);
                        ElapsedTime = 0;


                        while (ElapsedTime < 1)
                        {
                            ElapsedTime += (MoveSpeed / Distance) * Time.deltaTime;
                            transform.position = Vector3.Lerp(StartLocale, EndLocale, ElapsedTime);

                            yield return new WaitForEndOfFrame();
                        }

                        transform.position = EndLocale;

                        yield return null;

                        PlayAnimation(true, InfluencerAnim);





                        yield return new WaitForSeconds(DelaySlam);
                        StartLocale = this.transform.position;
                        EndLocale = FlyingPoints[3].transform.position;

                        ElapsedTime = 0;
                        Distance = Vector3.Distance(StartLocale, EndLocale);

                        while (ElapsedTime < 1)
                        {
                            ElapsedTime += (SpeedtoFly / Distance) * Time.deltaTime;
                            transform.position = Vector3.Lerp(StartLocale, EndLocale, SlamCurve.Evaluate(ElapsedTime));

                            yield return new WaitForEndOfFrame();
                        }

                        transform.position = EndLocale;

                        // InfluencerBodyDamage is live for half a second after impact; then
                        // InfluencerBodyCollider takes its place until the launches finish.
                        InfluencerBodyDamage.SetActive(true);

                        yield return new WaitForSeconds(0.5f);

                        InfluencerBodyDamage.SetActive(false);
                        InfluencerBodyCollider.SetActive(true);

                        influencerLoopNum = 0;

                        Move(Vector2.zero, true);

                        float influencerTime = 0;
                        // The row starts 50 units above the boss and is lowered by 30, so it ends
                        // 20 units above it.
                        Vector3 Direction = this.transform.position;

                        Direction.y += 50;

                        Influencer.position = Direction;

                        // The children are reactivated one per frame because each launch
                        // deactivates its child; the parent is shown only after they are all on.
                        for (int j = 0; j < Influencer.transform.childCount; j++)
                        {
                            Influencer.transform.GetChild(j).gameObject.SetActive(true);
                            yield return null;
                        }

                        yield return null;

                        Influencer.gameObject.SetActive(true);

                        ElapsedTime = 0;

                        // Lowering takes InfluencerDelayLoweringInfluencers seconds; the
                        // assignment after the loop removes the leftover from the last step.
                        while (ElapsedTime < InfluencerDelayLoweringInfluencers)
                        {
                            ElapsedTime += Time.deltaTime;
                            Influencer.position = Vector3.Lerp(Direction, Direction - new Vector3(0, 30, 0), ElapsedTime / InfluencerDelayLoweringInfluencers);
                            yield return new WaitForEndOfFrame();
                        }

                        Influencer.position = Direction - new Vector3(0, 30, 0);

                        // Children launch in index order, so with the layout from setup the pair
                        // at ±40 goes first, then ±30, and so on.
                        while (influencerLoopNum < Influencer.childCount)
                        {
                            yield return new WaitForSeconds(InfluencerDelayStart);

                            influencerTime = Time.time;


                            GameObject hazardObj = Influencer.transform.GetChild(influencerLoopNum).gameObject;

                            StartLocale = hazardObj.transform.position;

                            // The target is 100 units from the child's start along the line to the
                            // player's position at launch time; the child does not follow the
                            // player afterwards.
                            Direction = _player.transform.position - StartLocale;
                            Direction = Direction.normalized;
                            Direction = StartLocale + (Direction * 100);

                            // currentTime still holds an earlier time here, so the first check
                            // passes; the child then travels for LaunchDuration seconds, and the
                            // launch ends early if something deactivates it mid-flight.
                            while (currentTime - influencerTime < LaunchDuration)
                            {
                                currentTime = Time.time;

                                hazardObj.transform.position = Vector3.Lerp(StartLocale, Direction, (currentTime - influencerTime) / LaunchDuration);

                                if (!hazardObj.activeSelf)
                                {
                                    break;
                                }

                                yield return new WaitForEndOfFrame();
                            }

                            // Each child ends hidden and is put back at its start point, ready to
                            // be reactivated in the next cycle.
                            hazardObj.SetActive(false);
                            yield return null;
                            hazardObj.transform.position = StartLocale;

                            influencerLoopNum++;
                            yield return null;
                        }

                        // A realtime wait, so this pause does not scale with Time.timeScale.
                        yield return new WaitForSecondsRealtime(AfterLaunchDuration);

                        PlayAnimation(false, InfluencerAnim);

                        InfluencerBodyCollider.SetActive(false);

                        yield return null;

                        PlayAnimation(false, SlamAnim);

                        // Same climb as after the ice wall: straight up to FlyingPoints[0]'s
                        // height at FlyingPoints[1]'s x.
                        StartLocale = this.transform.position;

                        EndLocale = FlyingPoints[0].transform.position;
                        EndLocale.x = FlyingPoints[1].transform.position.x;
                        ElapsedTime = 0;
                        Distance = Vector3.Distance(StartLocale, EndLocale);

                        while (ElapsedTime < 1)
                        {
                            ElapsedTime += (SpeedtoFly / Distance) * Time.deltaTime;
                            transform.position = Vector3.Lerp(StartLocale, EndLocale, ElapsedTime);

                            yield return new WaitForEndOfFrame();
                        }

                        transform.position = EndLocale;

                        // Resetting idleTime starts a fresh IdleDuration before the next laser
                        // phase.
                        behavior = AIBehavior.IDLE;
                        idleTime = Time.time;

                        break;

                    default:

                        break;
                }

                // Yielding once per pass keeps states that do not wait inside, such as IDLE, to
                // one step per frame.
                yield return null;
            }
        }


        /// <summary>
        /// Activates the intern spawner, moves it every ShootIntervals seconds to a random x
        /// between FlyingPoints[0] and FlyingPoints[2] until ShootingDuration is used up, then
        /// deactivates it. With 3 and 0.5 the loop runs six times, about three seconds.
        /// </summary>
        private IEnumerator SpawnInterns()
        {

            float tempDuration = 0;
            Vector3 spawnerPosition = Vector3.zero;
            float spawnerX = Random.Range(FlyingPoints[0].position.x, FlyingPoints[2].position.x);

            if (InternSpawner != null)
            {
                InternSpawner.GetComponent<TCM_ProjectileSpawner>().ActivateSpawner();
            }

            while (tempDuration < ShootingDuration)
            {
                spawnerX = Random.Range(FlyingPoints[0].position.x, FlyingPoints[2].position.x);

                tempDuration += ShootIntervals;

                spawnerPosition.x = spawnerX;
                // Only x and y are set, so the spawner's z becomes 0 from the Vector3.zero start.
                spawnerPosition.y = InternSpawner.transform.position.y;

                InternSpawner.transform.position = spawnerPosition;

                yield return new WaitForSeconds(ShootIntervals);
            }

            if (InternSpawner != null)
            {
                InternSpawner.GetComponent<TCM_ProjectileSpawner>().DeactivateSpawner();
            }

            yield return null;
        }

        private AIBehavior NextBehaviour()
        {
            return AIBehavior.IDLE;
        }

        /// <summary>
        /// Runs beginIntro as its own coroutine, separate from the behavior loop.
        /// </summary>
        public void TCM_IntroBoss()
        {
            StartCoroutine(beginIntro());
        }

        /// <summary>
        /// Plays the shoot animation and waits DelaySlam. It then plays the sound at index 2 and
        /// flies at MoveSpeed to FlyingPoints[1]'s x at FlyingPoints[0]'s height.
        /// </summary>
        private IEnumerator beginIntro()
        {

            PlayAnimation(true, ShootAnim);

            Vector3 StartLocale = this.transform.position;

            Vector3 EndLocale = FlyingPoints[1].transform.position;
            EndLocale.y = FlyingPoints[0].transform.position.y;
            float Distance = Vector3.Distance(StartLocale, EndLocale);

            yield return new WaitForSeconds(DelaySlam);

            float ElapsedTime = 0;


            SoundObjects[2].Play();
            while (ElapsedTime < 1)
            {
                ElapsedTime += (MoveSpeed / Distance) * Time.deltaTime;
                transform.position = Vector3.Lerp(StartLocale, EndLocale, ElapsedTime);

                yield return new WaitForEndOfFrame();
            }

            transform.position = EndLocale;

            PlayAnimation(false, ShootAnim);
            
            yield return null;
        }

        /// <summary>
        /// Clears the slam hitboxes when the player revives, so they do not stay in the arena after
        /// a respawn.
        /// </summary>
        protected void OnPlayerRespawn()
        {

            ArmCollider.SetActive(false);
            PlatformCollider.SetActive(false);
        }

        /// <summary>
        /// On death the slam hitboxes and the influencer row are hidden.
        /// </summary>
        protected virtual void OnDeath()
        {
            ArmCollider.SetActive(false);
            PlatformCollider.SetActive(false);
            Influencer.gameObject.SetActive(false);
        }

        protected virtual void OnDrawGizmosSelected()
        {
            DrawDetectionRadiusGizmo(Color.yellow, DetectRadius, DetectionOriginOffset);
        }

        /// <summary>
        /// Plays the emitter at the given index; the index must be inside SoundObjects.
        /// </summary>
        public void TCM_PlaySound(int index)
        {
            SoundObjects[index].Play();
        }
    }
}
