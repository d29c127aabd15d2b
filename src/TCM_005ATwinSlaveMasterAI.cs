/*
 * Runs a boss enemy as a coroutine state machine that works through the shared behavior field.
 * BehaviorRoutine hides the sprite and collider when an intro or a hidden start is requested. It
 * then waits for base initialization and for activation, can drop the body in from above, and
 * afterwards ticks once per frame through IDLE, ATTACK and TIRED, while DISAPPEAR, HIDE and APPEAR
 * lead into one another and end in ATTACK. The public hooks TCM_RunAppear, TCM_RunDisappear and
 * TCM_Tired run the same drop, rise or freeze from outside. attackTime and currentTime are fields
 * so that CheckForWall can read how long the current charge has run.
 */
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;
using FMODUnity;
using MoreMountains.CorgiEngine;

namespace SyviNo
{
    public class TCM_005ATwinSlaveMasterAI : TCM_EnemyAI
    {
        /// <summary>
        /// When true, BehaviorRoutine starts the body hidden and, after activation, drops it from
        /// AppearDisappearHeight above its starting point.
        /// </summary>
        public bool IntroBool;
        public bool HideAtStart;
        [Header("Idle")]
        public float DetectRadius = 5f;
        public Vector3 DetectionOriginOffset = new Vector3(0f, 0f, 0f);
        public float IdleDuration = 1f;
        
        [Header("Attack")]
        public float AttackDuration = 3f;
        /// <summary>
        /// Length of the horizontal ray CheckForWall casts against GroundLayer; a hit within this
        /// distance ends the charge.
        /// </summary>
        public float AttackDistanceFromWall = 15f;
        /// <summary>
        /// Seconds after a charge starts during which CheckForWall always reports no wall, so a
        /// charge that begins close to a wall still moves.
        /// </summary>
        public float MinimumAttackTime = 0.5f;

        [Header("Tired")]
        public float TiredDuration = 3f;
        public string TiredAnim = "Tired";
        
        public float HideDuration = 3f;
        
        [Header("Appear Disappear")]
        public LayerMask GroundLayer;
        public float AppearDisappearHeight = 30f;
        public float AppearDisappearSpeed = 3f;
        public float AppearDelay = 0.5f;
        public float DisappearDelay = 0.5f;
        public string AppearAnim = "Appear";
        public string DisappearAnim = "Disappear";
        [Space]
        public GameObject DisappearSmoke;
        public GameObject AppearSmoke;
        
        public enum AIBehavior { IDLE, ATTACK, TIRED, HIDE, APPEAR, DISAPPEAR }
        
        public LayerMask TargetLayer;
        
        [Header("SoundObjects")]
        public List<StudioEventEmitter> soundObjects;
        
        /// <summary>
        /// Guards the OnHit subscription so that a restarted BehaviorRoutine does not add a second
        /// hit-sound handler.
        /// </summary>
        protected bool HitSound;
        protected AIBehavior behavior;
        /// <summary>
        /// Set by TCM_RunAppear and cleared as the last step of runappear; while it is true, a
        /// BehaviorRoutine that is not StartActivated keeps waiting.
        /// </summary>
        private bool IntroRunning;
        /// <summary>
        /// A field rather than a local, so it survives restarts of BehaviorRoutine; it is cleared
        /// once the body is shown after activation.
        /// </summary>
        private bool Hidden;
        /// <summary>
        /// Start time of the current charge; set on IDLE to ATTACK, at the end of APPEAR, and after
        /// either drop-in.
        /// </summary>
        private float attackTime;
        private float currentTime;
        
        /// <summary>
        /// Collider size measured on the last loop tick while the collider was enabled; APPEAR uses
        /// its height to place the landing point.
        /// </summary>
        protected Vector3 _boxColliderSize;

        protected override void Initialization()
        {
            base.Initialization();
        }

        protected override IEnumerator BehaviorRoutine()
        {
            // The collider stays off until activation; it is re-enabled after the activation wait
            // and once more just before the main loop.
            if (GetComponent<BoxCollider2D>())
            {
                GetComponent<BoxCollider2D>().enabled = false;
            }
            // Waits one physics step before resetting movement, melee and state.
            yield return new WaitForFixedUpdate();
            IntroRunning = false;
            Move(Vector2.zero);
            StopMelee();
            behavior = AIBehavior.IDLE;
            Vector2 moveDirection = Vector2.right;
            // Start time of the TIRED phase, set when ATTACK ends.
            float tiredTime = 0f;
            float hideTime = 0f;
            Vector2 groundPoint = transform.position;
            // Hides the body for an intro, or for HideAtStart unless a previous run already hid
            // it.
            if (IntroBool || (!Hidden && HideAtStart))
            {
                if (GetComponent<SpriteRenderer>() != null)
                {
                    GetComponent<SpriteRenderer>().enabled = false;
                }

                if (GetComponent<BoxCollider2D>() != null)
                {
                    GetComponent<BoxCollider2D>().enabled = false;
                }

                Hidden = true;
            }

            
            yield return new WaitUntil(()=>_isInit);
            // Movement stays frozen for the whole activation wait and resumes only after it.
            _controller.StopUpdate();
            if (!HitSound)
            {
                HitSound = true;
                _health.OnHit += TCM_GetHitSFX;
            }
            
            if (StartActivated)
            {
                // With StartActivated the routine wakes on its own once a TargetLayer collider is
                // inside DetectRadius; otherwise it needs outside activation and no runappear in
                // progress.
                yield return new WaitUntil(() => DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer));
            }
            else
            {
                yield return new WaitUntil(() => IsActivated() && IntroRunning == false);
            }
            
            _controller.StartUpdate();
            ImmuneToKnockback(false);
            if (GetComponent<SpriteRenderer>() != null)
            {
                GetComponent<SpriteRenderer>().enabled = true;
            }

            if (GetComponent<BoxCollider2D>() != null)
            {
                GetComponent<BoxCollider2D>().enabled = true;
            }
            GravityActive(true);
            Hidden = false;
            if (IntroBool)
            {
                FaceTarget(_player.transform.position);
                _isAppeared = false;
                PlayAnimation(true, AppearAnim);
                // Drop path for the intro: starting from ground y = 2 with AppearDisappearHeight
                // 30, Appear goes from y = 32 down to y = 2 at the spawn x.
                Vector2 start = groundPoint + new Vector2(0f, AppearDisappearHeight);
                Vector2 end = groundPoint;
                Appear(start, end, AppearDisappearSpeed);

                // A do-while yields at least one frame before testing _appearRoutine, and then
                // polls until the base drop has cleared it.
                do
                {
                    yield return null;
                } while (_appearRoutine != null);
                
                if (AppearSmoke != null)
                {
                    Instantiate(AppearSmoke, transform.position, Quaternion.identity);
                }
                
                soundObjects[0].Play();
                yield return new WaitForSeconds(AppearDelay);
                PlayAnimation(false, AppearAnim);
                behavior = AIBehavior.IDLE;
                attackTime = Time.time;
            }

            // Turns the collider back on before the loop, whichever of the earlier branches ran.
            GetComponent<BoxCollider2D>().enabled = true;
            while (true)
            {
                currentTime = Time.time;

                // Skips the measurement while the collider is off, so a hidden body keeps the last
                // real size.
                if (_boxCollider && _boxCollider.enabled)
                {
                    _boxColliderSize = new Vector3(Mathf.Abs(_boxCollider.bounds.size.x),
                        Mathf.Abs(_boxCollider.bounds.size.y), 0f);
                }
                switch (behavior)
                {
                    // IDLE checks the radius once per frame and stays idle until a target is
                    // found.
                    case AIBehavior.IDLE:
                        ImmuneToKnockback(false);
                        if (DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
                        {
                            PlayAnimation(true, "Notice");
                            soundObjects[4].Play();
                            FaceTarget(_player.transform.position);
                            // The charge direction is fixed here and not updated during ATTACK; a
                            // player at the same x counts as being to the right.
                            if (!(_player.transform.position.x < transform.position.x))
                            {
                                moveDirection = Vector2.right;
                            }
                            else
                            {
                                moveDirection = Vector2.left;
                            }

                            // The whole loop is held for IdleDuration, so nothing else updates
                            // while the notice animation plays.
                            yield return new WaitForSeconds(IdleDuration);
                            PlayAnimation(false, "Notice");
                            behavior = AIBehavior.ATTACK;
                            attackTime = Time.time;
                        }

                        break;
                    
                    case AIBehavior.ATTACK:
                        // Immune to knockback for the whole charge; every exit from ATTACK removes
                        // the immunity again.
                        ImmuneToKnockback(true);
                        StartMelee();
                        Move(moveDirection);
                        // The charge ends on the first of three conditions: it has run longer than
                        // AttackDuration, DetectCollision(true, false) reports a hit, or
                        // CheckForWall sees ground ahead once MinimumAttackTime has passed.
                        if (currentTime - attackTime > AttackDuration || DetectCollision(true, false) || CheckForWall())
                        {
                            StopMelee();
                            // Clears any Damage trigger left pending during the charge so it does
                            // not fire on the tired animation.
                            _animator.ResetTrigger("Damage");
                            ImmuneToKnockback(false);
                            behavior = AIBehavior.TIRED;
                            tiredTime = Time.time;
                            soundObjects[2].Play();
                        }
                        break;
                    
                    case AIBehavior.TIRED:
                        ImmuneToKnockback(false);
                        Move(Vector2.zero);
                        PlayAnimation(true, TiredAnim);
                        // Timed against tiredTime; with TiredDuration 3 and tiredTime 12, the
                        // first frame after t = 15 returns to IDLE.
                        if (currentTime - tiredTime > TiredDuration)
                        {
                            PlayAnimation(false, TiredAnim);
                            behavior = AIBehavior.IDLE;
                            soundObjects[2].Stop();
                        }
                        break;
                    
                    case AIBehavior.HIDE:
                        // hideTime is set when DISAPPEAR finishes, so HideDuration counts from the
                        // end of the rise.
                        if (currentTime - hideTime > HideDuration)
                        {
                            behavior = AIBehavior.APPEAR;
                        }
                        break;
                    
                    case AIBehavior.APPEAR:
                        if (AppearSmoke != null)
                        {
                            Instantiate(AppearSmoke, transform.position, Quaternion.identity);
                        }
                        PlayAnimation(true, AppearAnim);
                        // Waits for the appear animation before reading the player's position, so
                        // the drop targets where the player is after AppearDelay.
                        yield return new WaitForSeconds(AppearDelay);
                        Vector2 end = new Vector2(_player.transform.position.x,
                            _player.transform.position.y + AppearDisappearHeight);
                        RaycastHit2D hit = Physics2D.Raycast(_player.transform.position, Vector2.down, 100f, GroundLayer);
                        // Falls back to the player's own position when no ground lies within 100
                        // units below the player.
                        groundPoint = hit ? hit.point : new Vector2(_player.transform.position.x, _player.transform.position.y);
                        // Half the cached collider height plus 0.2 keeps the landing point clear
                        // of the ground; for ground y = 0 and height 2, the landing point is at y
                        // = 1.2.
                        float extend = _boxCollider ? _boxColliderSize.y / 2f : 0f;
                        Vector2 start = groundPoint + new Vector2(0f, extend + 0.2f);
                        
                        // In the intro, the first argument of Appear is the high point. Here end
                        // is the point above the player and start is the landing point, so the
                        // drop runs from y = player y + 30 down to the landing point.
                        Appear(end, start, AppearDisappearSpeed);

                        do
                        {
                            yield return null;
                        } while (_appearRoutine != null);
                        
                        soundObjects[0].Play();
                        PlayAnimation(false, AppearAnim);
                        // APPEAR goes straight into a new charge, reusing the moveDirection kept
                        // from the last IDLE.
                        behavior = AIBehavior.ATTACK;
                        attackTime = Time.time;
                        FaceTarget(_player.transform.position);
                        break;
                    
                    case AIBehavior.DISAPPEAR:
                        ImmuneToKnockback(true);
                        if (DisappearSmoke != null)
                        {
                            Instantiate(DisappearSmoke, transform.position, Quaternion.identity);
                        }
                        PlayAnimation(true, DisappearAnim);
                        soundObjects[1].Play();
                        yield return new WaitForSeconds(DisappearDelay);
                        // The rise target is straight above the current position, at
                        // AppearDisappearHeight.
                        Vector2 disappearEnd = new Vector2(transform.position.x, transform.position.y) + new Vector2(0f, AppearDisappearHeight);
                        Disappear(disappearEnd, AppearDisappearSpeed);

                        do
                        {
                            yield return null;
                        } while (_disappearRoutine != null);
                        PlayAnimation(false, DisappearAnim);
                        // HIDE then waits HideDuration and hands over to APPEAR, which brings the
                        // body down above the player.
                        behavior = AIBehavior.HIDE;
                        hideTime = Time.time;
                        break;
                }

                yield return null;
            }
        }
        

        protected virtual void OnDrawGizmosSelected()
        {
            DrawDetectionRadiusGizmo(Color.yellow, DetectRadius, DetectionOriginOffset);
        }

        /// <summary>
        /// Stops the base behaviour before starting the rise, so the state machine does not run
        /// alongside it; the GameObject ends up inactive.
        /// </summary>
        public void TCM_RunDisappear()
        {
            StopBehaviour();
            StartCoroutine(rundisappear());
        }

        public void TCM_RunAppear()
        {
            // Set before the coroutine starts, so a BehaviorRoutine waiting on IsActivated holds
            // until the drop has finished.
            IntroRunning = true;
            StartCoroutine(runappear());
        }
        
        /// <summary>
        /// Freezes the enemy: the behaviour is stopped and deactivated, every sound except the
        /// tired one (index 2) is stopped, and the tired animation is left on.
        /// </summary>
        public void TCM_Tired()
        {
            StopBehaviour();
            Deactivate();
            StopMelee();
            soundObjects[2].Play();
            soundObjects[0].Stop();
            soundObjects[1].Stop();
            soundObjects[3].Stop();
            soundObjects[4].Stop();
            soundObjects[5].Stop();
            Move(Vector2.zero);
            PlayAnimation(true, TiredAnim);
        }

        IEnumerator runappear()
        {
            FaceTarget(_player.transform.position);
            // Drops the body onto its current position from AppearDisappearHeight above it, like
            // the intro branch of BehaviorRoutine.
            Vector2 groundPoint = transform.position;
            _isAppeared = false;
            PlayAnimation(true, AppearAnim);
            Vector2 start = groundPoint + new Vector2(0f, AppearDisappearHeight);
            Vector2 end = groundPoint;
            Appear(start, end, AppearDisappearSpeed);

            do
            {
                yield return null;
            } while (_appearRoutine != null);
                
            if (AppearSmoke != null)
            {
                Instantiate(AppearSmoke, transform.position, Quaternion.identity);
            }
                
            soundObjects[0].Play();
            yield return new WaitForSeconds(AppearDelay);
            PlayAnimation(false, AppearAnim);
            // Leaves the state machine in IDLE with a fresh attackTime, so a later BehaviorRoutine
            // starts from IDLE.
            behavior = AIBehavior.IDLE;
            attackTime = Time.time;
            // Cleared last, which releases a BehaviorRoutine that is waiting on this flag.
            IntroRunning = false;
            yield return null;
        }

        IEnumerator rundisappear()
        {
            ImmuneToKnockback(true);
            // Gravity is switched off so the rise to disappearEnd is not pulled back down.
            GravityActive(false);
            if (DisappearSmoke != null)
            {
                Instantiate(DisappearSmoke, transform.position, Quaternion.identity);
            }
            PlayAnimation(true, DisappearAnim);
            soundObjects[1].Play();
            yield return new WaitForSeconds(DisappearDelay);
            Vector2 disappearEnd = new Vector2(transform.position.x, transform.position.y) + new Vector2(0f, AppearDisappearHeight);
            Disappear(disappearEnd, AppearDisappearSpeed);

            do
            {
                yield return null;
            } while (_disappearRoutine != null);
            PlayAnimation(false, DisappearAnim);
            // Deactivating the GameObject is the final step; no sprite or collider state is
            // restored.
            gameObject.SetActive(false);
        }

        bool CheckForWall()
        {
            // Example: a charge started at t = 10 with MinimumAttackTime 0.5 ignores walls until t
            // = 10.5.
            if (currentTime - attackTime < MinimumAttackTime)
            {
                return false;
            }
            // Facing is read from the sign of localScale.x: positive casts to the right, while
            // zero or negative casts to the left.
            if (transform.localScale.x > 0f)
            {
                RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.right, AttackDistanceFromWall, GroundLayer);
                if (hit.collider != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.left, AttackDistanceFromWall, GroundLayer);
                if (hit.collider != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Plays the whip emitter at index 3; it is not triggered anywhere in this class.
        /// </summary>
        public void WhipSound()
        {
            soundObjects[3].Play();
        }

        /// <summary>
        /// Subscribed to _health.OnHit once, behind the HitSound guard in BehaviorRoutine.
        /// </summary>
        public void TCM_GetHitSFX()
        {
            soundObjects[5].Play();
        }
    }
}
