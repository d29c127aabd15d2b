/*
 * Runs a stationary variant of the boss as a coroutine state machine. After initialization and
 * activation it may drop in at its spawn point. It then cycles IDLE, DISAPPEAR, HIDE, APPEAR,
 * ATTACK, TIRED and back to IDLE, with the body never walking: it rises out of view, drops near
 * the player with a random horizontal offset, warns for AttackDelay, and then holds a melee attack
 * until AttackDuration has passed. Waits inside IDLE and TIRED hold the whole loop.
 * TCM_RunDisappear, TCM_Runappear and TCM_Tired start the rise, the drop or the freeze from
 * outside.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MoreMountains.Tools;
using UnityEngine;
using FMODUnity;
using MoreMountains.CorgiEngine;

namespace SyviNo
{
    public class TCM_005BTwinSlaveMasterAI : TCM_EnemyAI
    {
        /// <summary>
        /// When true, the body starts hidden and drops onto the ground below its spawn point after
        /// activation.
        /// </summary>
        public bool IntroBool;
        public bool HideAtStart;
        [Header("Idle")]
        public float DetectRadius = 5f;
        public Vector3 DetectionOriginOffset = new Vector3(0f, 0f, 0f);
        public float IdleDuration = 1f;
        
        [Header("Attack")]
        public float AttackDelay = 0.5f;
        /// <summary>
        /// How long ATTACK holds the melee before it switches to TIRED, counted from the end of
        /// APPEAR.
        /// </summary>
        public float AttackDuration = 3f;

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
        
        public enum AIBehavior { IDLE, ATTACK, TIRED, HIDE, APPEAR, DISAPPEAR}
        
        public LayerMask TargetLayer;
        
        [Header("SoundObjects")]
        public List<StudioEventEmitter> soundObjects;
        
        /// <summary>
        /// Guards the OnHit subscription so that a restarted BehaviorRoutine does not add a second
        /// handler.
        /// </summary>
        protected bool HitSound;
        protected AIBehavior behavior;
        /// <summary>
        /// A field, so the hidden start is skipped when BehaviorRoutine restarts while the body is
        /// still hidden.
        /// </summary>
        private bool Hidden;
        
        /// <summary>
        /// Collider size measured on the last loop tick while the collider was enabled.
        /// </summary>
        protected Vector3 _boxColliderSize;

        protected override void Initialization()
        {
            base.Initialization();
        }

        protected override IEnumerator BehaviorRoutine()
        {
            // The collider stays off until activation re-enables it.
            if (GetComponent<BoxCollider2D>())
            {
                GetComponent<BoxCollider2D>().enabled = false;
            }
            yield return new WaitForFixedUpdate();
            StopMelee();
            behavior = AIBehavior.IDLE;
            // Local to the routine; set only at the end of APPEAR and read by ATTACK.
            float attackTime = 0f;
            float hideTime = 0f;
            Vector2 groundPoint = transform.position;
            // Hides the body for an intro, or for HideAtStart unless it is already hidden.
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
            _controller.StopUpdate();
            // Clears the attack override before the wait, so the body does not start in its attack
            // pose.
            PlayAnimation(false, "AttackOverride");
            if (!HitSound)
            {
                HitSound = true;
                _health.OnHit += TCM_GetHitSFX;
            }
            
            if (StartActivated)
            {
                yield return new WaitUntil(() => DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer));
            }
            else
            {
                // Unlike the StartActivated branch, no radius check is made here; only outside
                // activation releases the wait.
                yield return new WaitUntil(() => IsActivated());
            }
            
            // Movement resumes only after the activation wait.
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
                RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.down, 100f, GroundLayer);
                // If nothing on GroundLayer lies within 100 units below, the landing point uses
                // this object's x and the player's y.
                groundPoint = hit ? hit.point : new Vector2(transform.position.x, _player.transform.position.y);
                PlayAnimation(true, AppearAnim);
                Vector2 start = new Vector2(groundPoint.x, groundPoint.y + AppearDisappearHeight);
                // Example: ground hit at y = 0 with AppearDisappearHeight 30 gives a drop from y =
                // 30 to y = 2.7.
                Vector2 end = groundPoint + new Vector2(0f, 2.7f);
                _isAppeared = false;
                Appear(start, end, AppearDisappearSpeed);

                do
                {
                    yield return null;
                } while (_appearRoutine != null);
                
                if (AppearSmoke != null)
                {
                    Instantiate(AppearSmoke, transform.position, Quaternion.identity);
                }
                
                yield return new WaitForSeconds(AppearDelay);
                PlayAnimation(false, AppearAnim);
                FaceTarget(_player.transform.position);
            }

            GetComponent<BoxCollider2D>().enabled = true;
            // Clears the Notice flag on the animator directly before the loop starts.
            _animator.SetBool("Notice", false);
            float currentTime = Time.time;
            
            while (true)
            {
                // Refreshed at the top of every tick; ATTACK compares it with attackTime.
                currentTime = Time.time;
                
                if (_boxCollider && _boxCollider.enabled)
                {
                    _boxColliderSize = new Vector3(Mathf.Abs(_boxCollider.bounds.size.x),
                        Mathf.Abs(_boxCollider.bounds.size.y), 0f);
                }

                switch (behavior)
                {
                    case AIBehavior.IDLE:
                        ImmuneToKnockback(false);
                        // IDLE first waits IdleDuration, then waits until a TargetLayer collider
                        // is inside DetectRadius, and only then starts DISAPPEAR.
                        yield return new WaitForSeconds(IdleDuration);
                        yield return new WaitUntil(()=>DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer));
                        behavior = AIBehavior.DISAPPEAR;
                        break;
                    
                    // ATTACK does not call Move; the body stays where it landed while the melee
                    // runs.
                    case AIBehavior.ATTACK:
                        ImmuneToKnockback(true);
                        StartMelee();
                        // Example: attackTime 20 with AttackDuration 3 switches to TIRED on the
                        // first tick after t = 23.
                        if (currentTime - attackTime > AttackDuration)
                        {
                            StopMelee();
                            _animator.ResetTrigger("Damage");
                            behavior = AIBehavior.TIRED;
                            soundObjects[2].Play();
                            PlayAnimation(false, "AttackOverride");
                        }
                        break;
                    
                    case AIBehavior.TIRED:
                        ImmuneToKnockback(false);
                        Move(Vector2.zero);
                        PlayAnimation(true, TiredAnim);
                        // TIRED holds the whole loop for TiredDuration in a single pass, instead
                        // of timing it across frames.
                        yield return new WaitForSeconds(TiredDuration);
                        PlayAnimation(false, TiredAnim);
                        behavior = AIBehavior.IDLE;
                        soundObjects[2].Stop();
                        break;
                    
                    case AIBehavior.HIDE:
                        // hideTime is set when DISAPPEAR finishes, so the body stays out of view
                        // for HideDuration after the rise.
                        if (currentTime - hideTime > HideDuration)
                        {
                            behavior = AIBehavior.APPEAR;
                        }
                        break;
                    
                    case AIBehavior.APPEAR:
                        PlayAnimation(true, AppearAnim);
                        FaceTarget(_player.transform.position);
                        // The landing point is taken from the ground below the player at the
                        // moment APPEAR starts.
                        RaycastHit2D hit = Physics2D.Raycast(_player.transform.position, Vector2.down, 100f, GroundLayer);
                        groundPoint = hit ? hit.point : new Vector2(_player.transform.position.x, _player.transform.position.y);
                        Vector2 start = new Vector2(groundPoint.x, groundPoint.y + AppearDisappearHeight);
                        // Random horizontal shift of between -2 and 2 units, so the drop does not
                        // always land directly on the player.
                        float xOffset = UnityEngine.Random.Range(-2f, 2f);
                        // Example: ground at (10, 0) with xOffset 1.5 gives a drop from (10, 30)
                        // to (11.5, 2.7).
                        Vector2 end = groundPoint + new Vector2(xOffset, 2.7f);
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
                        soundObjects[4].Play();
                        PlayAnimation(false, "Notice");
                        // Warning plays for AttackDelay before the attack; Standing is turned on
                        // here and not turned off in this class.
                        PlayAnimation(true, "Warning");
                        PlayAnimation(true, "Standing");
                        FaceTarget(_player.transform.position);
                        yield return new WaitForSeconds(AttackDelay);
                        PlayAnimation(false, "Warning");
                        behavior = AIBehavior.ATTACK;
                        PlayAnimation(true, "AttackOverride");
                        // The attack clock starts only after the warning delay, so AttackDuration
                        // does not include it.
                        attackTime = Time.time;
                        break;
                    
                    case AIBehavior.DISAPPEAR:
                        ImmuneToKnockback(true);
                        PlayAnimation(true, DisappearAnim);
                        soundObjects[1].Play();
                        yield return new WaitForSeconds(DisappearDelay);
                        // Unlike BehaviorRoutine in the A variant, the smoke spawns after
                        // DisappearDelay, at the position from which the rise starts.
                        if (DisappearSmoke != null)
                        {
                            Instantiate(DisappearSmoke, transform.position, Quaternion.identity);
                        }
                        // The rise target is straight above the current position, at
                        // AppearDisappearHeight.
                        Vector2 disappearEnd = new Vector2(transform.position.x, transform.position.y) + new Vector2(0f, AppearDisappearHeight);
                        Disappear(disappearEnd, AppearDisappearSpeed);

                        do
                        {
                            yield return null;
                        } while (_disappearRoutine != null);
                        PlayAnimation(false, DisappearAnim);
                        behavior = AIBehavior.HIDE;
                        hideTime = Time.time;
                        break;
                }

                yield return null;
            }
        }

        public void ResetState()
        {
        }

        protected virtual void OnDrawGizmosSelected()
        {
            DrawDetectionRadiusGizmo(Color.yellow, DetectRadius, DetectionOriginOffset);
        }

        /// <summary>
        /// Stops the base behaviour and then raises the body out of view; the GameObject ends up
        /// inactive.
        /// </summary>
        public void TCM_RunDisappear()
        {
            StopBehaviour();
            StartCoroutine(rundisappear());
        }

        /// <summary>
        /// Sets no flag, so a BehaviorRoutine waiting on IsActivated can be released while this
        /// drop is still running.
        /// </summary>
        public void TCM_Runappear()
        {
            StartCoroutine(runappear());
        }
        
        /// <summary>
        /// Freezes the enemy: the behaviour is stopped and deactivated, every sound except the
        /// tired one at index 2 is stopped, and the tired animation is left on.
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

        IEnumerator rundisappear()
        {
            ImmuneToKnockback(true);
            // Gravity is switched off so the rise to disappearEnd is not pulled back down.
            GravityActive(false);
            PlayAnimation(true, DisappearAnim);
            // Unlike the main DISAPPEAR state, this rise plays no disappear sound.
            yield return new WaitForSeconds(DisappearDelay);
            if (DisappearSmoke != null)
            {
                Instantiate(DisappearSmoke, transform.position, Quaternion.identity);
            }
            Vector2 disappearEnd = new Vector2(transform.position.x, transform.position.y) + new Vector2(0f, AppearDisappearHeight);
            Disappear(disappearEnd, AppearDisappearSpeed);

            do
            {
                yield return null;
            } while (_disappearRoutine != null);
            PlayAnimation(false, DisappearAnim);
            // Deactivating the GameObject is the final step of the rise.
            gameObject.SetActive(false);
        }

        IEnumerator runappear()
        {
            Vector2 groundPoint = transform.position;
            RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.down, 100f, GroundLayer);
            // Same landing rule as the intro: the ground hit below this object, otherwise this
            // object's x with the player's y, and the body ends 2.7 units above that point.
            groundPoint = hit ? hit.point : new Vector2(transform.position.x, _player.transform.position.y);
            PlayAnimation(true, AppearAnim);
            Vector2 start = new Vector2(groundPoint.x, groundPoint.y + AppearDisappearHeight);
            Vector2 end = groundPoint + new Vector2(0f, 2.7f);
            _isAppeared = false;
            Appear(start, end, AppearDisappearSpeed);

            do
            {
                yield return null;
            } while (_appearRoutine != null);
                
            if (AppearSmoke != null)
            {
                Instantiate(AppearSmoke, transform.position, Quaternion.identity);
            }
                
            yield return new WaitForSeconds(AppearDelay);
            PlayAnimation(false, AppearAnim);
            // Only turns to face the player; behavior and the attack clock are left unchanged.
            FaceTarget(_player.transform.position);
            yield return null;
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
