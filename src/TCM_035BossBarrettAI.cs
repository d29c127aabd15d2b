/*
 * Drives a boss fight as one long coroutine state machine built on the TCM_EnemyAI base.
 * BehaviorRoutine first resets portals, hazards, wind objects and sound emitters and hides the
 * boss. It then waits for a target in the detection radius, or for activation, before dropping the
 * boss into the arena. After that it loops forever over the behavior field. IDLE hands over to
 * NextBehaviour, which cycles JUMP, PORTAL, DANCE, JUMP, PORTAL, INFLUENCER_ATTACK; JUMP and
 * PORTAL chain into MELEE, and MELEE, DANCE and INFLUENCER_ATTACK return to IDLE.
 * TCM_CheckGroundDeath shuts the same portals, hazards and emitters down and lets the boss fall
 * before its death feedbacks play.
 */
using MoreMountains.CorgiEngine;
using MoreMountains.Feedbacks;
using MoreMountains.Tools;
using System;
using System.Collections;
using UnityEngine;

namespace SyviNo
{
    /// <summary>
    /// Every array below is read at fixed indices in BehaviorRoutine, so Portals and SidePortals
    /// need at least four entries, OutPortalPoints and windObj at least two, SoundObjects at least
    /// seven, and InfluencerHazards at least five children.
    /// </summary>
    public class TCM_035BossBarrettAI : TCM_EnemyAI
    {
        /// <summary>
        /// States of the boss loop; the switch in BehaviorRoutine reads the current one, and each
        /// branch except IDLE sets its successor itself before breaking.
        /// </summary>
        public enum AIBehavior
        {
            /// <summary>
            /// Stands still until IdleDuration has passed, then lets NextBehaviour choose the next
            /// attack.
            /// </summary>
            IDLE,
            /// <summary>
            /// Hops toward the player JumpAttackCount times, then goes to MELEE.
            /// </summary>
            JUMP,
            /// <summary>
            /// Leaps into a portal, reappears at the exit, lands near the player, then goes to
            /// MELEE.
            /// </summary>
            PORTAL,
            MELEE,
            /// <summary>
            /// Lands at CenterPoint and sends DanceCount hazard waves across the side the boss
            /// faces.
            /// </summary>
            DANCE,
            /// <summary>
            /// Lands away from the player and fires each InfluencerHazards child at the player in
            /// turn.
            /// </summary>
            INFLUENCER_ATTACK
        }

        [Header("Detection")]
        public float DetectRadius = 5.0f;
        /// <summary>
        /// Offset handed to DetectTargetRadius together with DetectRadius.
        /// </summary>
        public Vector3 DetectionOriginOffset = new Vector3(0f, 0f, 0f);
        public LayerMask TargetLayer;

        [Header("Idle")]
        public float IdleDuration = 1f;

        [Header("Turn")]
        public float TurnDuration = 0.33f;
        /// <summary>
        /// Animator trigger fired with SetTrigger whenever the boss is not facing the player before
        /// a swing or a dance wave.
        /// </summary>
        public string TurnAnim = "Turn";

        [Header("Jump")]
        public string JumpAnim = "Jump";
        /// <summary>
        /// World units per second along the straight line of a portal leap: progress grows by
        /// JumpSpeed / distance each second, so a 10-unit leap at speed 5 takes about 2 seconds,
        /// and the PORTAL exit leg, at half rate, about 4.
        /// </summary>
        public float JumpSpeed = 5f;
        /// <summary>
        /// Seconds the boss stands after a landing before its next step.
        /// </summary>
        public float JumpLand = 0.5f;
        /// <summary>
        /// Hops per JUMP state; with 5, MELEE starts after the fifth landing and its pause.
        /// </summary>
        public int JumpAttackCount = 5;

        [Header("Portal")]
        public float PortalDuration = 0.5f;

        [Header("Melee Combo")]
        public int MeleeCount = 3;
        /// <summary>
        /// Seconds between StartMelee and StopMelee for one swing.
        /// </summary>
        public float MeleeDuration = 1f;
        public string DanceAnim = "Dance";
        /// <summary>
        /// Seconds of the first wave phase, in which the hazard group sinks linearly from 50 to 10
        /// units above its out point.
        /// </summary>
        public float DelayHazardMove = 0.5f;
        /// <summary>
        /// Seconds of the second phase, dropping the group to the height of SidePortals[1] along
        /// MovingDownCurve.
        /// </summary>
        public float HazardsMoveDown = 1f;
        /// <summary>
        /// Seconds of the last phase, sweeping the group to 20 units past the far side anchor along
        /// MovingOutCurve.
        /// </summary>
        public float HazardMoveOut = 1f;
        /// <summary>
        /// Hazard waves per DANCE state.
        /// </summary>
        public int DanceCount = 2;

        [Header("Influencer Attack")]
        public string InfluencerAnim = "Influencer";
        /// <summary>
        /// Wait after each ShootInfluencer trigger before that hazard starts moving.
        /// </summary>
        public float InfluencerDelayStart = 0.5f;
        /// <summary>
        /// Seconds each hazard takes to travel 100 units toward where the player was at launch.
        /// </summary>
        public float InfluencerDuration = 1f;

        /// <summary>
        /// Initialized when the boss makes its entrance and played by DeathOnGround; the
        /// null-conditional calls allow it to be left empty.
        /// </summary>
        public MMFeedbacks DeathFeedbacks;

        /// <summary>
        /// Kept inactive for the whole fight and switched on only by TCM_CheckGroundDeath.
        /// </summary>
        public GameObject DestroyProjectile;

        [Header("Points")]
        public Transform CenterPoint;
        /// <summary>
        /// Candidates for the entry portal Portals[0]; GetClosestPoint picks one against the boss's
        /// position before each leap.
        /// </summary>
        public Transform[] InPortalPoints;
        /// <summary>
        /// Exit positions: the leaps take the one GetFurthestPoint picks against the boss, the
        /// entrance uses index 1, and dance waves start above index 0 or 1.
        /// </summary>
        public Transform[] OutPortalPoints;
        /// <summary>
        /// Side anchors: 1 and 3 seed the second portal pair in the leap states, 2 and 3 serve
        /// right-side waves, 0 and 1 left-side waves, and the y of index 1 is the height waves sink
        /// to.
        /// </summary>
        public Transform[] SidePortals;
        public Transform[] GroundPoints;
        /// <summary>
        /// Indices 0 and 1 are the entry and exit of the boss's own teleport; 2 and 3 are a second
        /// pair placed on the side anchors.
        /// </summary>
        public Teleporter[] Portals;
        /// <summary>
        /// PORTAL picks its landing with GetClosestPoint against the player, INFLUENCER_ATTACK with
        /// GetFurthestPoint against the player.
        /// </summary>
        public Transform[] LandingPoints;
        /// <summary>
        /// Moved as a unit during DANCE; only the group on the side the boss faces is active, and
        /// its first three children are switched on each wave.
        /// </summary>
        public GameObject LeftHazards;
        public GameObject RightHazards;

        /// <summary>
        /// Shapes the vertical part of portal leaps: on the way in y = start + curve(t) * rise, on
        /// the way out y = end + curve(1 - t) * drop, so a curve from 0 at 0 to 1 at 1 makes both
        /// legs begin and end on their points.
        /// </summary>
        public AnimationCurve JumpHeightCurve;

        /// <summary>
        /// Wind-up before each hop and each portal leap.
        /// </summary>
        public float JumpDelay;

        /// <summary>
        /// Instantiated anew at every landing; after the entrance drop it keeps its own scale,
        /// elsewhere it copies the boss's local scale.
        /// </summary>
        public GameObject LandingVFX;

        /// <summary>
        /// Drawn from at each vanish and reappearance; teleportEffect only keeps the latest
        /// instance.
        /// </summary>
        public MMObjectPooler TeleportFX;
        private GameObject teleportEffect;

        [Header("Dance")]
        public GameObject[] windObj;

        public AnimationCurve MovingDownCurve;
        public AnimationCurve MovingOutCurve;

        /// <summary>
        /// Parent of the projectiles fired in INFLUENCER_ATTACK, one child at a time.
        /// </summary>
        public GameObject InfluencerHazards;

        [Header("Sound Objects")]
        public System.Collections.Generic.List<FMODUnity.StudioEventEmitter> SoundObjects;

        /// <summary>
        /// Position in the attack cycle, read and advanced by NextBehaviour; BehaviorRoutine sets
        /// it to 0 so the first attack is JUMP.
        /// </summary>
        private int BehaviourNumber;

        /// <summary>
        /// Read by the switch on each loop pass; only BehaviorRoutine and NextBehaviour write it.
        /// </summary>
        protected AIBehavior behavior;

        /// <summary>
        /// After base setup, TCM_GetHitSound is added to _health.OnHit so emitter 6 plays on each
        /// hit.
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();

            _health.OnHit += TCM_GetHitSound;
        }

        /// <summary>
        /// Runs the whole fight in one coroutine: setup, a gated entrance, then an endless loop
        /// where each case runs to completion over many frames before the switch is read again.
        /// Counters, start times and lerp points are locals shared by every state, so each branch
        /// resets the ones it uses.
        /// </summary>
        protected override IEnumerator BehaviorRoutine()
        {
            // The death-only object is off from the first frame; one physics step then passes
            // before the rest of setup.
            DestroyProjectile.SetActive(false);
            yield return new WaitForFixedUpdate();

            LeftHazards.SetActive(false);
            RightHazards.SetActive(false);

            behavior = AIBehavior.IDLE;

            float idleStartTime = Time.time;
            BehaviourNumber = 0;

            // Each state resets its own counter or start time on entry, so these starting values
            // only matter for the first pass.
            int jumpCount = 0;

            int meleeCount = 0;
            float meleeStartTime = Time.time;

            int danceCount = 0;
            float danceStartTime = Time.time;

            int influencerCount = 0;
            float influencerStartTime = Time.time;

            float lerpTime = 0;
            Vector3 currentLerpPoint;
            Vector3 nextLerpPoint;
            GameObject point;

            Vector3 wavePos;
            bool rand;

            // Setup below waits for _isInit, then freezes the controller with StopUpdate until the
            // fight starts.
            yield return new WaitUntil(() => _isInit);
            _controller.StopUpdate();

            LeftHazards.gameObject.SetActive(false);
            RightHazards.gameObject.SetActive(false);
            InfluencerHazards.SetActive(false);
            // Start layout of the first five influencer hazards, 15 units apart along local x from
            // -30 to 30.
            InfluencerHazards.transform.GetChild(0).transform.localPosition = new Vector3(-30, 0, 0);
            InfluencerHazards.transform.GetChild(1).transform.localPosition = new Vector3(30, 0, 0);
            InfluencerHazards.transform.GetChild(2).transform.localPosition = new Vector3(-15, 0, 0);
            InfluencerHazards.transform.GetChild(3).transform.localPosition = new Vector3(15, 0, 0);
            InfluencerHazards.transform.GetChild(4).transform.localPosition = new Vector3(0, 0, 0);
            windObj[0].SetActive(false);
            windObj[1].SetActive(false);
            // While the boss waits, only the side pair is on: Portals[2] on SidePortals[3] and
            // Portals[3] on SidePortals[1].
            Portals[0].gameObject.SetActive(false);
            Portals[1].gameObject.SetActive(false);
            Portals[2].gameObject.SetActive(true);
            Portals[3].gameObject.SetActive(true);
            Portals[2].transform.position = SidePortals[3].transform.position;
            Portals[3].transform.position = SidePortals[1].transform.position;
            GravityActive(false);
            SoundObjects[0].Stop();
            SoundObjects[1].Stop();
            SoundObjects[2].Stop();
            SoundObjects[3].Stop();
            SoundObjects[4].Stop();
            SoundObjects[5].Stop();
            SoundObjects[6].Stop();
            windObj[0].SetActive(false);
            windObj[1].SetActive(false);
            Move(Vector2.zero);

            // The boss stays invisible, without gravity and immune to knockback until its
            // entrance.
            if (_spriteRenderer)
            {
                _spriteRenderer.enabled = false;
            }
            ImmuneToKnockback(true);

            // With StartActivated the fight starts once DetectTargetRadius finds a target;
            // otherwise it waits for IsActivated.
            if (StartActivated)
            {
                yield return new WaitUntil(() => DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer));
            }
            else
            {
                yield return new WaitUntil(() => IsActivated());
            }

            // Entrance: the controller resumes, the airborne sound starts, the boss appears with a
            // teleport effect at its own position, Portals[1] opens at OutPortalPoints[1], and
            // gravity pulls the boss down.
            _controller.StartUpdate();

            SoundObjects[3].Play();
            SoundObjects[3].SetParameter("Airborne", 1f);

            DeathFeedbacks?.Initialization(this.gameObject);

            FaceTarget(_player.transform.position);
            PlayAnimation(true, JumpAnim);

            if (_spriteRenderer)
            {
                _spriteRenderer.enabled = true;
            }

            teleportEffect = TeleportFX.GetPooledGameObject();
            teleportEffect.transform.position = transform.position;
            teleportEffect.SetActive(true);

            Portals[1].transform.position = OutPortalPoints[1].transform.position;
            Portals[1].gameObject.SetActive(true);
            GravityActive(true);

            // Landing from the entrance drop closes the airborne sound state and the jump
            // animation before the first IDLE.
            yield return new WaitUntil(() => IsGrounded());

            SoundObjects[3].SetParameter("Airborne", 0f);
            PlayAnimation(false, JumpAnim);
            Instantiate(LandingVFX, transform.position, Quaternion.identity);

            // One state per pass; long states yield inside their case, and the trailing yield
            // limits IDLE to one check per frame.
            while (true)
            {
                // time is refreshed only here and inside the MELEE and INFLUENCER_ATTACK waits, so
                // those waits first see a value taken before their own start time and always run
                // at least once.
                float time = Time.time;

                switch (behavior)
                {
                    case AIBehavior.IDLE:
                        Move(Vector2.zero);

                        // Strictly greater, so with IdleDuration 1 the state changes on the first
                        // frame more than one second after idleStartTime.
                        if (time - idleStartTime > IdleDuration)
                        {
                            NextBehaviour();
                            yield return null;
                        }

                        break;

                    case AIBehavior.JUMP:
                        // This immunity is lifted at the first landing below and not set again for
                        // the remaining hops.
                        ImmuneToKnockback(true);
                        jumpCount = 0;

                        while (true)
                        {
                            GravityActive(true);
                            PlayAnimation(true, JumpAnim);
                            Move(Vector3.zero);
                            // Direction is fixed per hop from the player's side at take-off; with
                            // the player level in x the boss hops right.
                            Vector3 dir = _player.transform.position.x < transform.position.x ? Vector2.left : Vector2.right;
                            FaceDirection(dir.x);

                            // Wind-up: one frame, then JumpDelay seconds.
                            yield return null;
                            yield return new WaitForSeconds(JumpDelay);

                            Move(dir);
                            Jump();
                            SoundObjects[3].Play();
                            SoundObjects[3].SetParameter("Airborne", 1f);
                            // Without this pause the grounded poll below could run while the boss
                            // is still on the take-off ground and end the hop at once.
                            yield return new WaitForSecondsRealtime(0.2f);

                            // Horizontal input is reapplied each frame until the controller
                            // reports ground.
                            while (!IsGrounded())
                            {
                                Move(dir);
                                yield return null;
                            }

                            SoundObjects[3].SetParameter("Airborne", 0f);
                            PlayAnimation(false, JumpAnim);
                            Instantiate(LandingVFX, transform.position, Quaternion.identity).transform.localScale = this.transform.localScale;
                            ImmuneToKnockback(false);
                            jumpCount++;

                            Move(Vector3.zero);
                            yield return new WaitForSeconds(JumpLand);

                            // Checked after the JumpLand pause, so the last hop also gets its
                            // pause before MELEE.
                            if (jumpCount >= JumpAttackCount)
                            {
                                behavior = AIBehavior.MELEE;
                                break;
                            }

                            yield return null;
                        }

                        Move(Vector2.zero);
                        break;

                    case AIBehavior.PORTAL:
                        #region Portal
                        // Portal leap: rise into the entry portal with gravity off, vanish for
                        // PortalDuration, reappear at the exit, fall toward a landing point near
                        // the player, then switch to MELEE.
                        ImmuneToKnockback(true);
                        GravityActive(false);
                        PlayAnimation(true, JumpAnim);

                        SoundObjects[3].Play();
                        SoundObjects[3].SetParameter("Airborne", 1f);

                        yield return new WaitForSeconds(JumpDelay);

                        currentLerpPoint = transform.position;
                        // The entry portal goes where the boss will fly; the exit goes to the
                        // OutPortalPoint that GetFurthestPoint picks against the boss.
                        nextLerpPoint = GetClosestPoint(InPortalPoints, transform.position).position;

                        Portals[0].transform.position = nextLerpPoint;
                        Portals[1].transform.position = GetFurthestPoint(OutPortalPoints, transform.position).position;

                        // Portals[2] takes SidePortals[1] or [3] at even odds, and Portals[3] the
                        // side anchor GetFurthestPoint picks against it.
                        rand = UnityEngine.Random.value < 0.5f ? true : false;
                        Portals[2].transform.position = rand ? SidePortals[1].transform.position : SidePortals[3].transform.position;
                        Portals[3].transform.position = GetFurthestPoint(SidePortals, Portals[2].transform.position).position;

                        Portals[0].gameObject.SetActive(true);
                        Portals[1].gameObject.SetActive(true);
                        Portals[2].gameObject.SetActive(true);
                        Portals[3].gameObject.SetActive(true);

                        float jumpDistance = Vector2.Distance(currentLerpPoint, nextLerpPoint);
                        lerpTime = 0;
                        FaceTarget(nextLerpPoint);
                        while (lerpTime < 1.0f)
                        {
                            // At distance 10 and speed 5 this adds 0.5 per second, about 2 seconds
                            // in all. With JumpSpeed above zero, coinciding points make the step
                            // infinite and the loop ends after one frame; Mathf.Lerp clamps x on
                            // the last, overshooting frame.
                            lerpTime += JumpSpeed / jumpDistance * Time.deltaTime;
                            float x = Mathf.Lerp(currentLerpPoint.x, nextLerpPoint.x, lerpTime);
                            float y = JumpHeightCurve.Evaluate(lerpTime) * (nextLerpPoint.y - currentLerpPoint.y) + currentLerpPoint.y;
                            transform.position = new Vector3(x, y, transform.position.z);
                            yield return null;
                        }

                        GravityActive(false);
                        Move(Vector2.zero);
                        if (_spriteRenderer)
                        {
                            _spriteRenderer.enabled = false;
                        }

                        teleportEffect = TeleportFX.GetPooledGameObject();
                        teleportEffect.transform.position = transform.position;
                        teleportEffect.SetActive(true);

                        yield return new WaitForSeconds(PortalDuration);

                        // Reappears wherever Portals[1] was placed above.
                        transform.position = Portals[1].transform.position;

                        if (_spriteRenderer)
                        {
                            _spriteRenderer.enabled = true;
                        }

                        teleportEffect = TeleportFX.GetPooledGameObject();
                        teleportEffect.transform.position = transform.position;
                        teleportEffect.SetActive(true);

                        currentLerpPoint = transform.position;
                        // The landing point is chosen against the player's position at the moment
                        // of reappearance.
                        nextLerpPoint = GetClosestPoint(LandingPoints, _player.transform.position).position;
                        jumpDistance = Vector2.Distance(currentLerpPoint, nextLerpPoint);

                        lerpTime = 0;
                        FaceTarget(nextLerpPoint);
                        yield return null;

                        while (lerpTime < 1.0f)
                        {
                            // Half rate: the same 10-unit leap at speed 5 takes about 4 seconds on
                            // this leg.
                            lerpTime += JumpSpeed / jumpDistance * Time.deltaTime * 0.5f;
                            float x = Mathf.Lerp(currentLerpPoint.x, nextLerpPoint.x, lerpTime);
                            float y = JumpHeightCurve.Evaluate(1 - lerpTime) * (currentLerpPoint.y - nextLerpPoint.y) + nextLerpPoint.y;
                            transform.position = new Vector3(x, y, transform.position.z);
                            yield return null;
                        }

                        // Gravity finishes the fall; once grounded, the position is snapped to
                        // nextLerpPoint so the boss ends exactly on the chosen point.
                        GravityActive(true);
                        yield return new WaitUntil(() => IsGrounded());

                        ImmuneToKnockback(false);
                        SoundObjects[3].SetParameter("Airborne", 0f);

                        UnityEngine.Object.Instantiate(LandingVFX, transform.position, Quaternion.identity).transform.localScale = this.transform.localScale;
                        transform.position = nextLerpPoint;

                        PlayAnimation(false, JumpAnim);
                        Move(Vector2.zero);
                        yield return null;

                        GravityActive(true);
                        yield return new WaitForSeconds(JumpLand);

                        behavior = AIBehavior.MELEE;
                        break;
                        #endregion
                    // Swings MeleeCount times, turning first whenever the player is behind; the
                    // real-time turn wait ignores Time.timeScale.
                    case AIBehavior.MELEE:
                        Move(Vector2.zero);

                        meleeCount = 0;
                        yield return null;

                        while (true)
                        {
                            if (!IsFacingTarget(_player.transform.position))
                            {
                                _animator.SetTrigger(TurnAnim);
                                FaceTarget(_player.transform.position);
                                yield return new WaitForSecondsRealtime(TurnDuration);
                            }

                            StartMelee();
                            meleeStartTime = Time.time;

                            // MeleeDuration seconds of game time between StartMelee and StopMelee.
                            while (time - meleeStartTime < MeleeDuration)
                            {
                                time = Time.time;
                                yield return null;
                            }

                            StopMelee();
                            meleeCount++;

                            if (meleeCount >= MeleeCount)
                            {
                                // The IDLE start time is set before the one-second wait, so with
                                // IdleDuration 1 IDLE ends almost at once.
                                behavior = AIBehavior.IDLE;
                                idleStartTime = Time.time;
                                yield return new WaitForSeconds(1f);
                                break;
                            }

                            yield return null;
                        }
                        break;

                    case AIBehavior.DANCE:
                        #region Dance

                        // Same leap and teleport as PORTAL, but the exit leg runs at full rate and
                        // lands at CenterPoint before the hazard waves.
                        ImmuneToKnockback(true);
                        GravityActive(false);
                        PlayAnimation(true, JumpAnim);

                        yield return new WaitForSeconds(JumpDelay);

                        currentLerpPoint = transform.position;
                        nextLerpPoint = GetClosestPoint(InPortalPoints, transform.position).position;

                        Portals[0].transform.position = nextLerpPoint;
                        Portals[1].transform.position = GetFurthestPoint(OutPortalPoints, transform.position).position;

                        rand = UnityEngine.Random.value < 0.5f ? true : false;
                        Portals[2].transform.position = rand ? SidePortals[1].transform.position : SidePortals[3].transform.position;
                        Portals[3].transform.position = GetFurthestPoint(SidePortals, Portals[2].transform.position).position;

                        Portals[0].gameObject.SetActive(true);
                        Portals[1].gameObject.SetActive(true);
                        Portals[2].gameObject.SetActive(true);
                        Portals[3].gameObject.SetActive(true);
                        jumpDistance = Vector2.Distance(currentLerpPoint, nextLerpPoint);

                        lerpTime = 0;
                        FaceTarget(nextLerpPoint);
                        while (lerpTime < 1.0f)
                        {
                            lerpTime += JumpSpeed / jumpDistance * Time.deltaTime;
                            float x = Mathf.Lerp(currentLerpPoint.x, nextLerpPoint.x, lerpTime);
                            float y = JumpHeightCurve.Evaluate(lerpTime) * (nextLerpPoint.y - currentLerpPoint.y) + currentLerpPoint.y;
                            transform.position = new Vector3(x, y, transform.position.z);
                            yield return null;
                        }

                        GravityActive(false);
                        Move(Vector2.zero);
                        if (_spriteRenderer)
                        {
                            _spriteRenderer.enabled = false;
                        }
                        teleportEffect = TeleportFX.GetPooledGameObject();
                        teleportEffect.transform.position = transform.position;
                        teleportEffect.SetActive(true);

                        yield return new WaitForSeconds(PortalDuration);

                        transform.position = Portals[1].transform.position;

                        if (_spriteRenderer)
                        {
                            _spriteRenderer.enabled = true;
                        }

                        teleportEffect = TeleportFX.GetPooledGameObject();
                        teleportEffect.transform.position = transform.position;
                        teleportEffect.SetActive(true);

                        currentLerpPoint = transform.position;

                        nextLerpPoint = CenterPoint.position;

                        jumpDistance = Vector2.Distance(currentLerpPoint, nextLerpPoint);

                        lerpTime = 0;
                        FaceTarget(nextLerpPoint);
                        yield return null;

                        while (lerpTime < 1.0f)
                        {
                            lerpTime += JumpSpeed / jumpDistance * Time.deltaTime;
                            float x = Mathf.Lerp(currentLerpPoint.x, nextLerpPoint.x, lerpTime);
                            float y = JumpHeightCurve.Evaluate(1 - lerpTime) * (currentLerpPoint.y - nextLerpPoint.y) + nextLerpPoint.y;
                            transform.position = new Vector3(x, y, transform.position.z);
                            yield return null;
                        }

                        ImmuneToKnockback(true);
                        GravityActive(true);
                        yield return new WaitUntil(() => IsGrounded());

                        SoundObjects[3].SetParameter("Airborne", 0f);

                        UnityEngine.Object.Instantiate(LandingVFX, transform.position, Quaternion.identity).transform.localScale = this.transform.localScale;
                        transform.position = nextLerpPoint;
                        PlayAnimation(false, JumpAnim);
                        Move(Vector2.zero);
                        yield return null;

                        GravityActive(true);
                        yield return new WaitForSeconds(JumpLand);

                        while (true)
                        {
                            Move(Vector2.zero);
                            if (!IsFacingTarget(_player.transform.position))
                            {
                                _animator.SetTrigger(TurnAnim);
                                FaceTarget(_player.transform.position);
                                yield return new WaitForSeconds(TurnDuration);
                            }

                            // The coin flip decides which of the two same-side anchors gets
                            // Portals[0] and which Portals[2]; the exit pair always sits on
                            // OutPortalPoints[0] and [1].
                            rand = UnityEngine.Random.value < 0.5f ? true : false;
                            // Facing right sends the right group from above OutPortalPoints[1]
                            // with windObj[1]; the else branch mirrors this on the left with
                            // OutPortalPoints[0] and windObj[0].
                            if (_character.IsFacingRight)
                            {
                                Portals[0].transform.position = rand ? SidePortals[2].transform.position : SidePortals[3].transform.position;
                                Portals[2].transform.position = rand ? SidePortals[3].transform.position : SidePortals[2].transform.position;
                                Portals[1].transform.position = OutPortalPoints[0].transform.position;
                                Portals[3].transform.position = OutPortalPoints[1].transform.position;
                                LeftHazards.gameObject.SetActive(false);
                                RightHazards.gameObject.SetActive(true);

                                point = RightHazards;
                                point.transform.position = OutPortalPoints[1].transform.position;
                                point.transform.GetChild(0).gameObject.SetActive(true);
                                point.transform.GetChild(1).gameObject.SetActive(true);
                                point.transform.GetChild(2).gameObject.SetActive(true);

                                currentLerpPoint = OutPortalPoints[1].transform.position;

                                windObj[0].SetActive(false);
                                windObj[1].SetActive(true);
                            }
                            else
                            {
                                Portals[0].transform.position = rand ? SidePortals[0].transform.position : SidePortals[1].transform.position;
                                Portals[2].transform.position = rand ? SidePortals[1].transform.position : SidePortals[0].transform.position;
                                Portals[1].transform.position = OutPortalPoints[0].transform.position;
                                Portals[3].transform.position = OutPortalPoints[1].transform.position;
                                LeftHazards.gameObject.SetActive(true);
                                RightHazards.gameObject.SetActive(false);

                                point = LeftHazards;
                                point.transform.position = OutPortalPoints[0].transform.position;
                                point.transform.GetChild(0).gameObject.SetActive(true);
                                point.transform.GetChild(1).gameObject.SetActive(true);
                                point.transform.GetChild(2).gameObject.SetActive(true);

                                currentLerpPoint = OutPortalPoints[0].transform.position;

                                windObj[0].SetActive(true);
                                windObj[1].SetActive(false);
                            }
                            // Wave start is 50 units above the chosen out point and the first
                            // target 10 units above it.
                            currentLerpPoint.y += 50f;
                            wavePos = currentLerpPoint;
                            wavePos.y -= 40f;

                            SoundObjects[5].Play();
                            yield return null;

                            PlayAnimation(true, DanceAnim);
                            lerpTime = 0;
                            danceStartTime = Time.time;
                            // lerpTime holds elapsed seconds here; with DelayHazardMove 0 the loop
                            // is skipped, and the snap after it places the group on its target
                            // either way, while Vector3.Lerp clamps the overshoot on the last
                            // frame.
                            while (lerpTime < DelayHazardMove)
                            {
                                lerpTime = Time.time - danceStartTime;
                                point.transform.position = Vector3.Lerp(currentLerpPoint, wavePos, lerpTime / DelayHazardMove);
                                yield return null;
                            }

                            point.transform.position = wavePos;
                            currentLerpPoint = point.transform.position;
                            // Only y changes for the drop, so the group stays above its out point.
                            wavePos.y = SidePortals[1].transform.position.y;
                            danceStartTime = Time.time;
                            lerpTime = 0;
                            while (lerpTime < HazardsMoveDown)
                            {
                                lerpTime = Time.time - danceStartTime;
                                point.transform.position = Vector3.Lerp(currentLerpPoint, wavePos, MovingDownCurve.Evaluate(lerpTime / HazardsMoveDown));
                                yield return null;
                            }
                            point.transform.position = wavePos;
                            currentLerpPoint = wavePos;

                            // The sweep target takes the far anchor's whole position, y included:
                            // SidePortals[3] plus 20 in x when facing right, SidePortals[1] minus
                            // 20 otherwise.
                            if (_character.IsFacingRight)
                            {
                                wavePos = SidePortals[3].transform.position;
                                wavePos.x += 20;
                            }
                            else
                            {
                                wavePos = SidePortals[1].transform.position;
                                wavePos.x -= 20;
                            }
                            danceStartTime = Time.time;
                            lerpTime = 0;
                            while (lerpTime < HazardMoveOut)
                            {
                                lerpTime = Time.time - danceStartTime;
                                // The curve is read at elapsed / HazardMoveOut, which passes 1 on
                                // the final frame; the snap below fixes the end point.
                                point.transform.position = Vector3.Lerp(currentLerpPoint, wavePos, MovingOutCurve.Evaluate(lerpTime / HazardMoveOut));
                                yield return null;
                            }

                            SoundObjects[5].Stop();
                            windObj[0].SetActive(false);
                            windObj[1].SetActive(false);
                            point.transform.position = wavePos;
                            PlayAnimation(false, DanceAnim);

                            // danceCount goes back to 0 only when the state ends, so each DANCE
                            // starts counting from 0.
                            danceCount++;
                            if (danceCount >= DanceCount)
                            {
                                danceCount = 0;
                                ImmuneToKnockback(false);
                                behavior = AIBehavior.IDLE;
                                idleStartTime = Time.time;
                                break;
                            }

                            // One second between waves; the last wave goes straight to IDLE
                            // without it.
                            yield return new WaitForSeconds(1f);
                            SoundObjects[5].Stop();
                        }
                        break;
                        #endregion
                    case AIBehavior.INFLUENCER_ATTACK:
                        #region Influencer
                        // Leap and teleport as in PORTAL with the side pair hidden, then a landing
                        // on the point furthest from the player and a volley of InfluencerHazards
                        // children.
                        ImmuneToKnockback(true);
                        GravityActive(false);
                        PlayAnimation(true, JumpAnim);

                        yield return new WaitForSeconds(JumpDelay);

                        currentLerpPoint = transform.position;
                        nextLerpPoint = GetClosestPoint(InPortalPoints, transform.position).position;

                        Portals[0].transform.position = nextLerpPoint;
                        Portals[1].transform.position = GetFurthestPoint(OutPortalPoints, transform.position).position;
                        // The side pair stays hidden until PORTAL or DANCE enables it again.
                        Portals[2].gameObject.SetActive(false);
                        Portals[3].gameObject.SetActive(false);
                        jumpDistance = Vector2.Distance(currentLerpPoint, nextLerpPoint);
                        lerpTime = 0;
                        FaceTarget(nextLerpPoint);
                        while (lerpTime < 1.0f)
                        {
                            lerpTime += JumpSpeed / jumpDistance * Time.deltaTime;
                            float x = Mathf.Lerp(currentLerpPoint.x, nextLerpPoint.x, lerpTime);
                            float y = JumpHeightCurve.Evaluate(lerpTime) * (nextLerpPoint.y - currentLerpPoint.y) + currentLerpPoint.y;
                            transform.position = new Vector3(x, y, transform.position.z);
                            yield return null;
                        }

                        GravityActive(false);
                        Move(Vector2.zero);
                        if (_spriteRenderer)
                        {
                            _spriteRenderer.enabled = false;
                        }

                        teleportEffect = TeleportFX.GetPooledGameObject();
                        teleportEffect.transform.position = transform.position;
                        teleportEffect.SetActive(true);

                        yield return new WaitForSeconds(PortalDuration);

                        transform.position = Portals[1].transform.position;

                        if (_spriteRenderer)
                        {
                            _spriteRenderer.enabled = true;
                        }

                        teleportEffect = TeleportFX.GetPooledGameObject();
                        teleportEffect.transform.position = transform.position;
                        teleportEffect.SetActive(true);

                        currentLerpPoint = transform.position;
                        // GetFurthestPoint is used against the player here, while PORTAL uses
                        // GetClosestPoint.
                        nextLerpPoint = GetFurthestPoint(LandingPoints, _player.transform.position).position;
                        jumpDistance = Vector2.Distance(currentLerpPoint, nextLerpPoint);

                        lerpTime = 0;
                        FaceTarget(nextLerpPoint);
                        yield return null;

                        while (lerpTime < 1.0f)
                        {
                            lerpTime += JumpSpeed / jumpDistance * Time.deltaTime;
                            float x = Mathf.Lerp(currentLerpPoint.x, nextLerpPoint.x, lerpTime);
                            float y = JumpHeightCurve.Evaluate(1 - lerpTime) * (currentLerpPoint.y - nextLerpPoint.y) + nextLerpPoint.y;
                            transform.position = new Vector3(x, y, transform.position.z);
                            yield return null;
                        }

                        GravityActive(true);
                        yield return new WaitUntil(() => IsGrounded());

                        SoundObjects[3].SetParameter("Airborne", 0f);

                        UnityEngine.Object.Instantiate(LandingVFX, transform.position, Quaternion.identity).transform.localScale = this.transform.localScale;
                        transform.position = nextLerpPoint;
                        PlayAnimation(false, JumpAnim);
                        Move(Vector2.zero);
                        yield return null;

                        GravityActive(true);
                        FaceTarget(_player.transform.position);
                        influencerCount = 0;
                        PlayAnimation(true, InfluencerAnim);
                        ImmuneToKnockback(true);

                        Move(Vector2.zero);

                        // Children are enabled one per frame, and the parent is switched on a
                        // frame after the last one.
                        for (int i = 0; i < InfluencerHazards.transform.childCount; i++)
                        {
                            InfluencerHazards.transform.GetChild(i).gameObject.SetActive(true);
                            yield return null;
                        }

                        yield return null;
                        InfluencerHazards.SetActive(true);

                        // Hazards fire in child order, one at a time, so the attack lasts about
                        // childCount * (InfluencerDelayStart + InfluencerDuration) seconds plus a
                        // few frames.
                        while (influencerCount < InfluencerHazards.transform.childCount)
                        {
                            _animator.SetTrigger("ShootInfluencer");
                            yield return new WaitForSeconds(InfluencerDelayStart);

                            influencerStartTime = Time.time;

                            point = InfluencerHazards.transform.GetChild(influencerCount).gameObject;
                            wavePos = point.transform.position;
                            // Aim is fixed at launch: the target lies 100 units from the hazard
                            // along the line to the player. If the hazard sits on the player,
                            // normalized gives a zero vector and the hazard stays put.
                            currentLerpPoint = (_player.transform.position - wavePos).normalized;
                            currentLerpPoint = wavePos + currentLerpPoint * 100f;
                            while (time - influencerStartTime < InfluencerDuration)
                            {
                                time = Time.time;
                                point.transform.position = Vector3.Lerp(wavePos, currentLerpPoint, (time - influencerStartTime) / InfluencerDuration);
                                yield return null;
                            }

                            // The spent hazard is hidden, then put back at its start a frame
                            // later, ready for the next INFLUENCER_ATTACK to enable it.
                            point.SetActive(false);
                            yield return null;

                            point.transform.position = wavePos;
                            influencerCount++;
                            yield return null;
                        }

                        PlayAnimation(false, InfluencerAnim);
                        behavior = AIBehavior.IDLE;
                        idleStartTime = Time.time;

                        yield return new WaitForSeconds(1f);

                        break;
                        #endregion
                }
                yield return null;
            }
        }

        /// <summary>
        /// Maps the counter to the next state, then advances it: 0 JUMP, 1 PORTAL, 2 DANCE, 3 JUMP,
        /// 4 PORTAL, 5 INFLUENCER_ATTACK. At 5 it is set to -1 so the increment brings it back to
        /// 0, and any other value gives JUMP.
        /// </summary>
        private void NextBehaviour()
        {
            if(BehaviourNumber == 1 || BehaviourNumber == 4)
            {
                behavior = AIBehavior.PORTAL;
            } 
            else if(BehaviourNumber == 2)
            {
                behavior = AIBehavior.DANCE;
            }
            else if (BehaviourNumber == 5)
            {
                behavior = AIBehavior.INFLUENCER_ATTACK;
                BehaviourNumber = -1;
            }
            else
            {
                behavior = AIBehavior.JUMP;
            }

            BehaviourNumber++;
        }

        /// <summary>
        /// Plays one emitter by index; the index must fall within SoundObjects.
        /// </summary>
        public void TCM_PlaySound(int index)
        {
            SoundObjects[index].Play();
        }

        /// <summary>
        /// Subscribed to _health.OnHit in Initialization.
        /// </summary>
        public void TCM_GetHitSound()
        {
            SoundObjects[6].Play();
        }

        /// <summary>
        /// Death shutdown: silences all seven emitters, turns on DestroyProjectile, calls
        /// StopBehaviour, starts the fall, and hides the hazards, wind objects and all four
        /// portals.
        /// </summary>
        public void TCM_CheckGroundDeath()
        {
            //Die
            SoundObjects[0].Stop();
            SoundObjects[1].Stop();
            SoundObjects[2].Stop();
            SoundObjects[3].Stop();
            SoundObjects[4].Stop();
            SoundObjects[5].Stop();
            SoundObjects[6].Stop();

            DestroyProjectile.SetActive(true);

            StopBehaviour();
            // StartCoroutine runs DeathOnGround up to its first yield right away, so the shutdown
            // lines below still run within this call.
            StartCoroutine(DeathOnGround());

            LeftHazards.gameObject.SetActive(false);
            RightHazards.gameObject.SetActive(false);
            InfluencerHazards.SetActive(false);
            windObj[0].SetActive(false);
            windObj[1].SetActive(false);
            Portals[0].gameObject.SetActive(false);
            Portals[1].gameObject.SetActive(false);
            Portals[2].gameObject.SetActive(false);
            Portals[3].gameObject.SetActive(false);
        }

        /// <summary>
        /// Turns gravity on every frame until the boss is grounded, waits one more frame, plays
        /// DeathFeedbacks with the boss's position and scale, then deactivates the boss object.
        /// </summary>
        private IEnumerator DeathOnGround()
        {
            while (!IsGrounded())
            {
                GravityActive(true);
                yield return null;
            }

            yield return null;
            DeathFeedbacks?.PlayFeedbacks(transform.position, transform.localScale, 1f);

            this.gameObject.SetActive(false);
            yield return null;
        }
    }
}
