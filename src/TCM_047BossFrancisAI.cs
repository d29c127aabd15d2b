/*
 * Drives a boss as one coroutine state machine. After waiting to be detected or activated, it
 * appears above the player and air slashes, then cycles through idle, teleport and an attack
 * chosen by CheckAttack. CheckAttack adds attacks to the pool as health falls below the fractions
 * in AbilityUnlock, and avoids repeats until every unlocked attack has been used. Each teleport
 * hides the boss, picks a reappear point suited to the coming attack, and waits for IsAppeared
 * before the attack runs. DeathBetrayal is a separate staged path: its first call stops the loop
 * and stages a kneel with reset health, its second plays a story feedback, and later calls finish
 * the boss.
 */
using System.Collections;
using Cinemachine;
using MoreMountains.Feedbacks;
using UnityEngine;
using System.Collections.Generic;
using FMODUnity;

namespace SyviNo
{
    /// <summary>
    /// Boss AI for Francis Huntsman on TCM_047_HarrisonIII
    /// </summary>
    public class TCM_047BossFrancisAI : TCM_EnemyAI
    {
        /// Behavior of the boss.
        public enum AIBehavior { IDLE, TELEPORT, AIR_SLASH, DASH_SLASH, EMAIL_BARRAGE, MELEE_COMBO, BETRAYAL }
        
        /// The layer(s) the target(s) should be 
        public LayerMask TargetLayer;
        [Header("Detection")]
        /// The radius within which the boss detects the target
        public float DetectRadius = 5f;
        /// The position offset from which to draw the detection gizmo
        public Vector3 DetectionOriginOffset = new Vector3(0f, 0f, 0f);
        /// The minimum distance from which to change turns, in case the target is right in front of the boss
        public float MinDirectionChangeDistance = 3f;
        
        [Header("Idle")]
        /// The longest amount of time to idle before attack
        public float IdleDuration = 3f;
        /// <summary>
        /// Fractions of MaximumHealth, one per unlock step in order. Each time CheckAttack runs
        /// with health below the current entry, one more attack joins the pool; for example, with
        /// 0.75 first, dropping to 70% adds dash slash.
        /// </summary>
        public float[] AbilityUnlock;

        [Header("Teleport")]
        /// Time between teleportation animation and relocation time
        public float TeleportDuration = 0.5f;
        /// Time to remain hidden after teleportation animation
        public float HideDuration = 1;
        /// The name of the teleport animation out of the field of view
        public string DisappearAnim = "TeleportDisappear";
        /// The name of the teleport animation into the field of view
        public string AppearAnim = "TeleportAppear";

        [Header("Air Slash")]
        /// The name of the animation to play on air slash
        public string AirSlashAnim = "AirSlash";
        /// The height of air slash above the ground
        public float AirSlashHeight = 10f;
        /// Pause time before performing air slash
        public float PauseBeforeAirSlash = 0.5f;
        /// Pause time after performing air slash
        public float PauseAfterAirSlash;
        /// The force applied to the boss when air slashing
        public float AirSlashLunge = 50f;
        public CinemachineImpulseSource SmashShake;
        public MMFeedbacks MeleeGroundFeedback;
        /// <summary>
        /// Set by CheckAttack once air slash has been chosen in the current cycle. The other b_
        /// flags below do the same for their attacks.
        /// </summary>
        bool b_slash;

        [Header("Dash Slash")]
        /// The name of the animation to play on dash slash
        public string DashSlashAnim = "DashSlash";
        /// Pause time before performing dash slash
        public float PauseBeforeDashSlash = 0.5f;
        /// Pause time after performing dash slash
        public float PauseAfterDashSlash;
        /// The distance of dash slash from the end of the level
        public float DashSlashDistance = 10f;
        /// The speed of dash slash travelling toward player
        public float DashSlashSpeed = 5f;
        /// <summary>
        /// Reappear point used when the next attack is dash slash.
        /// </summary>
        public Transform DashMidPoint;
        bool b_dash;

        [Header("Email Barrage")]
        /// Reappear points of email barrage
        public Transform[] EmailBarragePoints;
        /// The name of the animation to play on email barrage
        public string EmailBarrageAnim = "EmailBarrage";
        /// The angle to shoot projectiles down at the player
        public float ShootAngle = -35f;
        /// How long the barrage should last for
        public float EmailBarrageDuration = 1f;
        bool b_email;

        [Header("Melee Combo")]
        /// The name of the combo animation
        public string ComboAnimation = "MeleeCombo";
        /// The delay before combo animation plays
        public float DelayCombo = 0.5f;
        /// The time after first hit to prepare for the second hit
        public float DelayAfterFirstHit = 1f;
        /// The time after second hit to prepare the next
        public float DelayAfterSecondHit = 1f;
        /// <summary>
        /// Candidate reappear points for melee combo. The one GetFurthestPoint returns for the
        /// player's position is used.
        /// </summary>
        public Transform[] MeleeComboSide;
        public MMFeedbacks MeleeComboGroundFeedback;
        bool b_Combo;

        public MMFeedbacks AfterBetrayalFeedback;
        public MMFeedbacks KillBossFeedback;

        [Header("Feedbacks")]
        [Header("Betrayal")]
        /// The health reset value upon triggering the player betrayal event
        public int HealthReset = 20;
        /// The name of the animation to trigger during betrayal
        public string BetrayalAnim = "Betrayal";
        public string KneelDownanim = "KneelDown";
        /// The time before the boss teleports to the new location
        public float BetrayalDuration = 1f;
        /// <summary>
        /// Where the boss reappears and kneels, both in DeathSequence and in TeleportMid.
        /// </summary>
        public Transform endPoint;
        /// <summary>
        /// Set only when DeathSequence finishes. Together with b_StoryPlayed it selects which stage
        /// DeathBetrayal runs.
        /// </summary>
        bool b_BetrayalPlayed;
        bool b_StoryPlayed;

        [Header("Sound Objects")]
        public List<StudioEventEmitter> SoundObjects;

        /// <summary>
        /// Unlock step reached so far. Attack indices 0 up to this value are eligible: air slash,
        /// dash slash, melee combo and email barrage, in that order.
        /// </summary>
        protected int UnlockAbilityNumber;
        protected AIBehavior behavior;
        
        /// <summary>
        /// Init
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();
            // Feedbacks are optional. Each one present is initialised with this boss as owner
            // before it can play.
            MeleeGroundFeedback?.Initialization(gameObject);
            MeleeComboGroundFeedback?.Initialization(gameObject);
            AfterBetrayalFeedback?.Initialization(gameObject);
        }
        
        /// <summary>
        /// The AI behavior loop
        /// </summary>
        protected override IEnumerator BehaviorRoutine()
        {
            yield return new WaitForFixedUpdate();

            // Clears the used-attack flags so each run of the routine starts a fresh cycle.
            b_Combo = false;
            b_dash = false;
            b_email = false;
            b_slash = false;
            float ElapsedTime = Time.time;
            Vector3 StartLocale = Vector3.zero;
            Vector3 EndLocale = Vector3.zero;
            //Wait until the boss has been initalized
            yield return new WaitUntil(() => { return _isInit; });
            StopShoot();
            UnlockAbilityNumber = 0;
            // The first attack after appearing is always air slash. nextBehavior only gets a real
            // value once IDLE calls CheckAttack.
            behavior = AIBehavior.AIR_SLASH;
            AIBehavior nextBehavior = AIBehavior.IDLE;
            //Disable gravity and set initial behavior
            GravityActive(false);
            ImmuneToKnockback(true);
            _controller.StopUpdate();
            if (_spriteRenderer)
                _spriteRenderer.enabled = false;
            _isAppeared = false;
            // With StartActivated, the fight begins when a target enters DetectRadius; otherwise
            // it waits until IsActivated returns true.
            if (StartActivated)
            {
                yield return new WaitUntil(() => {
                    return DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer);
                });
            }
            else
            {
                yield return new WaitUntil(() => {
                    return IsActivated();
                });
            }
            // Realtime wait, so it is unaffected by time scale.
            yield return new WaitForSecondsRealtime(1);
            _controller.StartUpdate();
            float idleTime = Time.time;
            float currentTime = Time.time;
            Vector3 positionToAppear = Vector3.zero;
            // Appears AirSlashHeight units above the player, 10 by default, ready for the opening
            // air slash.
            positionToAppear = _player.transform.position + (Vector3.up * AirSlashHeight);
            Appear(positionToAppear + Vector3.down, positionToAppear, 5);
            _animator.SetTrigger(AppearAnim);
            yield return new WaitUntil(() => {
                return IsAppeared();
            });
            //Boss fight loop
            while (true)
            {
                // Each iteration handles one state. States that yield keep the loop suspended
                // until their action is over, and the value they leave in behavior is handled on
                // the next iteration.
                currentTime = Time.time;
                switch (behavior)
                {
                    case AIBehavior.IDLE:
                        {
                            GravityActive(true);
                            Move(Vector2.zero);
                            // After IdleDuration seconds, the boss attacks only while the player
                            // is inside DetectRadius; otherwise it rechecks every frame.
                            // CheckAttack runs here so that the teleport already knows where the
                            // next attack needs the boss.
                            if (currentTime - idleTime > IdleDuration)
                            {
                                // if the player is detected
                                if (DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
                                {
                                    behavior = AIBehavior.TELEPORT;
                                    nextBehavior = CheckAttack();
                                }
                            }
                            break;
                        }

                    case AIBehavior.TELEPORT:
                        {
                            GravityActive(false);
                            Move(Vector2.zero);
                            _animator.SetTrigger(DisappearAnim);
                            yield return new WaitForSeconds(TeleportDuration);
                            Disappear(transform.position, 1f);
                            yield return new WaitForSeconds(HideDuration);
                            // The reappear point depends on the coming attack. Email barrage and
                            // melee combo use the point GetFurthestPoint returns for the player,
                            // dash slash uses DashMidPoint, and air slash appears AirSlashHeight
                            // above the player.
                            if(nextBehavior == AIBehavior.EMAIL_BARRAGE)
                                positionToAppear = (GetFurthestPoint(EmailBarragePoints,_player.transform.position)).position;
                            else if (nextBehavior == AIBehavior.DASH_SLASH)
                                positionToAppear = DashMidPoint.position;
                            else if (nextBehavior == AIBehavior.MELEE_COMBO)
                                positionToAppear = GetFurthestPoint(MeleeComboSide, _player.transform.position).position;
                            else
                                positionToAppear = _player.transform.position + (Vector3.up * AirSlashHeight);
                            Appear(positionToAppear + Vector3.down, positionToAppear, 5);
                            _animator.SetTrigger(AppearAnim);
                            yield return new WaitUntil(() => {
                                return IsAppeared();
                            });
                            Move(Vector2.zero);
                            GravityActive(false);
                            behavior = nextBehavior;
                            break;
                        }
                    case AIBehavior.AIR_SLASH:
                        {
                            GravityActive(false);
                            FaceTarget(_player.transform.position );
                            Move(Vector2.zero);
                            PlayAnimation(true, AirSlashAnim);
                            yield return new WaitForSecondsRealtime(PauseBeforeAirSlash);

                            // Pushes down every frame until grounded. The ground check comes
                            // before the yield, so landing ends the lunge on that same frame.
                            while (true)
                            {
                                _controller.SetForce(Vector2.down * AirSlashLunge);
                                 if(IsGrounded())
                                break;
                                yield return new WaitForEndOfFrame();
                            }
                            MeleeGroundFeedback?.PlayFeedbacks(transform.position, transform.localScale);
                            GravityActive(true);
                            PlayAnimation(false, AirSlashAnim);
                            yield return new WaitForSeconds(PauseAfterAirSlash);
                            behavior = AIBehavior.IDLE;
                            // Resets the idle timer so the boss waits a full IdleDuration before
                            // the next teleport. Every attack ends this way.
                            idleTime = Time.time;
                            break;
                        }
                    case AIBehavior.DASH_SLASH:
                        {
                            GravityActive(true);
                            FaceTarget(_player.transform.position);
                            // With gravity back on, the boss falls and only starts the dash once
                            // it is on the ground.
                            yield return new WaitUntil(() => { return IsGrounded(); });
                            PlayAnimation(true, DashSlashAnim);
                            yield return new WaitForSeconds(PauseBeforeDashSlash);
                            ElapsedTime = 0;
                            StartLocale = transform.position;
                            // The dash covers DashSlashDistance along the facing that FaceTarget
                            // just set.
                            EndLocale = _character.IsFacingRight ? StartLocale + Vector3.right * DashSlashDistance : StartLocale + Vector3.left * DashSlashDistance;
                            // ElapsedTime is reused as a 0-to-1 lerp fraction that grows by
                            // DashSlashSpeed per second, so the dash lasts 1/DashSlashSpeed
                            // seconds: with the defaults, 10 units in 0.2 s. Position is written
                            // directly, and a wall detected ahead stops the dash where it is.
                            while (ElapsedTime < 1)
                            {
                                if (DetectWall(true))
                                    break;
                                transform.position = Vector3.Lerp(StartLocale, EndLocale, ElapsedTime);
                                ElapsedTime +=  Time.deltaTime * DashSlashSpeed;
                                yield return new WaitForEndOfFrame();
                            }
                            Move(Vector2.zero);
                            PlayAnimation(false, DashSlashAnim);
                            yield return new WaitForSeconds(PauseAfterDashSlash);
                            behavior = AIBehavior.IDLE;
                            idleTime = Time.time;
                            break;
                        }
                    case AIBehavior.EMAIL_BARRAGE:
                        {
                            GravityActive(false);
                            FaceTarget(_player.transform.position);
                            // Abs makes the sign of ShootAngle irrelevant. With the default, the
                            // weapon is set to -35 degrees when facing right and +35 when facing
                            // left, mirroring the aim.
                            if (_character.IsFacingRight)
                                _shootAbility.CurrentWeapon.transform.rotation = Quaternion.AngleAxis(-Mathf.Abs(ShootAngle), Vector3.forward);
                            else
                                _shootAbility.CurrentWeapon.transform.rotation = Quaternion.AngleAxis(Mathf.Abs(ShootAngle), Vector3.forward);
                            PlayAnimation(true, EmailBarrageAnim);
                            StartShoot();
                            GravityActive(false);
                            idleTime = Time.time;
                            currentTime = Time.time;
                            // idleTime is reused as the barrage start time. Shooting lasts
                            // EmailBarrageDuration seconds while gravity stays off, so the boss
                            // hangs at its reappear point.
                            while (currentTime - idleTime < EmailBarrageDuration)
                            {
                                GravityActive(false);
                                currentTime = Time.time;
                                yield return new WaitForEndOfFrame();
                            }

                            GravityActive(false);
                            StopShoot();
                            PlayAnimation(false, EmailBarrageAnim);
                            behavior = AIBehavior.IDLE;
                            idleTime = Time.time;
                            break;
                        }
                    case AIBehavior.MELEE_COMBO:
                        {
                            GravityActive(true);
                            FaceTarget(_player.transform.position);
                            // Determine which way the boss would be moving
                            Vector3 moveDirection = _player.transform.position.x < transform.position.x ? Vector2.left : Vector2.right;
                            
                            yield return new WaitForSeconds(DelayCombo);
                            PlayAnimation(true, ComboAnimation);
                            yield return new WaitForSeconds(DelayAfterFirstHit);
                            yield return new WaitUntil(() => { return IsGrounded(); });
                            // First impact feedback, once the boss is grounded after the first
                            // hit. It then hops in the stored direction, and the half-second
                            // realtime wait lets the jump leave the ground before grounding is
                            // checked again.
                            MeleeComboGroundFeedback?.PlayFeedbacks(transform.position, transform.localScale);
                            PlayAnimation(false, ComboAnimation);
                            Move(moveDirection);
                            Jump();
                            yield return new WaitForSecondsRealtime(0.5f);
                            yield return new WaitUntil(() => { return IsGrounded(); });
                            Move(Vector2.zero);
                            MeleeComboGroundFeedback?.PlayFeedbacks(transform.position, transform.localScale);
                            yield return new WaitForSeconds(DelayAfterSecondHit);
                            behavior = AIBehavior.IDLE;
                            idleTime = Time.time;
                            break;
                        }
                    case AIBehavior.BETRAYAL:
                        {
                            // No action here. While behavior holds this value, the loop simply
                            // passes one frame at a time.
                            break;
                        }
                }
                // Yields one frame per iteration. IDLE and BETRAYAL do not yield themselves, so
                // without this the loop would never hand back control.
                yield return null;
            }
        }

        /// <summary>
        /// Fires the camera impulse at the boss's position, directed downward.
        /// </summary>
        public void TCM_SlamShake()
        {
            SmashShake.GenerateImpulseAt(transform.position, Vector3.down);
        }

        /// <summary>
        /// Runs stages on successive calls: first the kneel with health reset, then the story
        /// feedback once, then TeleportMid on every later call. Shooting stops on every call.
        /// </summary>
        public void DeathBetrayal()
        {
            StopShoot();
            if (!b_BetrayalPlayed)
            {
                // Stops the behavior loop and turns off contact damage before the kneel sequence
                // starts.
                StopBehaviour();
                _damageOnTouch.enabled = false;
                StartCoroutine(DeathSequence());
            }
            else if(!b_StoryPlayed)
            {
                b_StoryPlayed = true;
                AfterBetrayalFeedback?.PlayFeedbacks(transform.position, transform.localScale);
            }
            else
            {         
                // Once the story has played, every further call runs the finishing sequence.
                StartCoroutine(TeleportMid());
            }
        }
        IEnumerator DeathSequence()
        {
            GravityActive(false);
            Move(Vector2.zero);
            _animator.SetTrigger(DisappearAnim);
            yield return new WaitForSeconds(TeleportDuration);
            Disappear(transform.position, 1f);
            yield return new WaitForSeconds(HideDuration);
            Appear(endPoint.position, endPoint.position, 5);
            _animator.SetTrigger(AppearAnim);
            yield return new WaitUntil(() => {
                return IsAppeared();
            });
            _animator.SetTrigger(KneelDownanim);
            Move(Vector2.zero);
            GravityActive(true);
            // Health is set to HealthReset, 20 by default. b_BetrayalPlayed is set only here,
            // after the kneel, so the next call moves on to the story stage.
            _health.CurrentHealth = HealthReset;
            b_BetrayalPlayed = true;
            yield return null;
        }

        /// <summary>
        /// Same teleport-and-kneel as DeathSequence, but it leaves health alone. After 2 seconds it
        /// hides the sprite and plays KillBossFeedback.
        /// </summary>
        IEnumerator TeleportMid()
        {
            GravityActive(false);
            Move(Vector2.zero);
            _animator.SetTrigger(DisappearAnim);
            yield return new WaitForSeconds(TeleportDuration);
            Disappear(transform.position, 1f);
            yield return new WaitForSeconds(HideDuration);
            Appear(endPoint.position , endPoint.position, 5);
            _animator.SetTrigger(AppearAnim);
            yield return new WaitUntil(() => {
                return IsAppeared();
            });
            _animator.SetTrigger(KneelDownanim);
            Move(Vector2.zero);
            GravityActive(true);
            yield return new WaitForSeconds(2f);
            _spriteRenderer.enabled = false;
            KillBossFeedback?.PlayFeedbacks(transform.position, transform.localScale);
            yield return null;
        }
        /// <summary>
        /// Picks the next attack from the unlocked pool, first unlocking at most one more step
        /// based on current health.
        /// </summary>
        AIBehavior CheckAttack()
        {
            // Clamps the step to the last valid AbilityUnlock index before reading it, since the
            // increment below can push it one past.
            UnlockAbilityNumber = UnlockAbilityNumber < AbilityUnlock.Length ? UnlockAbilityNumber : AbilityUnlock.Length - 1;
            // Example with AbilityUnlock {0.75, 0.5, 0.25} and maximum health 100. At 60 health
            // and step 0, 60 < 75, so the step becomes 1. The next call at 60 compares against 50
            // and stays at 1.
            if(_health.CurrentHealth < AbilityUnlock[UnlockAbilityNumber] * _health.MaximumHealth)
            {
                UnlockAbilityNumber++;
            }
            // Before any unlock, only air slash is offered.
            if(UnlockAbilityNumber == 0)
                return AIBehavior.AIR_SLASH;
            // Random.Range with ints excludes the maximum, so rand is from 0 to
            // UnlockAbilityNumber inclusive.
            int rand = UnityEngine.Random.Range(0, UnlockAbilityNumber + 1);
            // Walks upward from rand, wrapping to 0 past the unlocked count, until it finds an
            // unlocked attack not yet used this cycle. For example, at step 1 with air slash
            // already used, rand 0 fails and rand 1 returns dash slash.
            while (true)
            {
                if (rand == 0 && !b_slash)
                {
                    b_slash = true;
                    return AIBehavior.AIR_SLASH;
                }
                if (rand == 1 && !b_dash)
                {
                    b_dash = true;
                    return AIBehavior.DASH_SLASH;
                }
                if (rand == 2 && !b_Combo)
                {
                    b_Combo = true;
                    return AIBehavior.MELEE_COMBO;
                }
                if (rand == 3 && !b_email)
                {
                    b_email = true;
                    return AIBehavior.EMAIL_BARRAGE;
                }
                // Cycle complete at step 1. The flags clear and air slash is returned without
                // being marked used, so it can come up again early in the next cycle. The two
                // checks below do the same for steps 2 and 3.
                if(b_slash && b_dash && UnlockAbilityNumber == 1)
                {
                    b_slash = false;
                    b_dash = false;
                    return AIBehavior.AIR_SLASH;
                }
                if (b_slash && b_dash && b_Combo && UnlockAbilityNumber == 2)
                {
                    b_Combo = false;
                    b_dash = false;
                    b_slash = false;
                    return AIBehavior.MELEE_COMBO;
                }
                if (b_slash && b_dash && b_Combo && b_email && UnlockAbilityNumber == 3)
                {
                    b_Combo = false;
                    b_dash = false;
                    b_slash = false;
                    b_email = false;
                    return AIBehavior.EMAIL_BARRAGE;
                }
                // Advances to the next attack index, wrapping back to 0 past the highest unlocked
                // one.
                rand += 1;
                if ( rand > UnlockAbilityNumber)
                    rand = 0;
            }
        }
        /// <summary>
        /// Starts the betrayal animation only. The health and position changes happen in
        /// DeathBetrayal.
        /// </summary>
        public void TCM_SetBetrayal()
        {
            _animator.SetTrigger(BetrayalAnim);
        }
        /// <summary>
        /// When the object is selected we draw our detection gizmo
        /// </summary>
        protected virtual void OnDrawGizmosSelected()
        {
            // we draw the detection radius
            DrawDetectionRadiusGizmo(Color.yellow, DetectRadius, DetectionOriginOffset);
        }

        public void TCM_PlaySFX(int index)
        {
            // index must be within SoundObjects, or the list access throws.
            SoundObjects[index].Play();
        }
        public void TCM_StopSFX(int index)
        {
            SoundObjects[index].Stop();
        }
    }
}
