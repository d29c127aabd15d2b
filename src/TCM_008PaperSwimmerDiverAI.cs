/*
 * Drives a pond-dwelling enemy through a coroutine state machine. It idles until the player is
 * detected and standing above the same pond, swims to the player's x position, leaps straight up,
 * hangs there and drops back. It dies if it ends up anywhere but over the pond it started on. The
 * pond is recorded once as LandedObject by a downward raycast before the loop, and CheckPond
 * compares every later raycast against it. Flop, subscribed to the health OnHit event, sets
 * IsFlopping; the jump loops poll that flag, so a hit in mid-air cuts the scripted motion short
 * and hands the fall back to gravity. soundObjects is indexed 0 to 4, so it needs at least five
 * emitters.
 */
using System.Collections;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using System.Collections.Generic;
using FMODUnity;

namespace SyviNo
{
    public class TCM_008PaperSwimmerDiverAI : TCM_EnemyAI
    {
        /// the current behavior
        public enum AIBehavior { IDLE, SWIM, JUMP, FLOP };

        [Header("Idle")]
        /// the distance at which to detect the player
        public float DetectRadius = 5f;
        /// the offset to apply to detection
        public Vector3 DetectionOriginOffset = new Vector3(0f, 0f, 0f);
        /// the layer that our target (player) is on
        public LayerMask TargetLayer;
        /// the duration in seconds for this enemy to wait when in idle state
        public float IdleDuration;

        [Header("Swim")]
        // the enemy distance from the side of the pond
        public float OffsetFromSideOfPond;
        // the layers checked below this enemy to find the pond
        public LayerMask LayerBlockCheck;
        /// <summary>
        /// World-space x bounds of the pond, inset by OffsetFromSideOfPond. They are recomputed
        /// while idling and otherwise only read by the selection gizmo.
        /// </summary>
        private Vector2 leftside = Vector2.zero;
        private Vector2 rightside = Vector2.zero;

        [Header("Jump")]
        /// the time in seconds between detection and jump movement
        public float JumpDelay = 0.5f;
        /// the horizontal distance to the target at which to jump
        public float JumpRadius = 0.5f;
        /// the height to travel to reach the player
        public float JumpHeight = 10f;
        /// the speed at which to reach the top of the jump
        public float JumpUpSpeed = 5f;
        /// the speed at which to drop back down
        public float JumpDownSpeed = 5f;
        /// the time in seconds to pause before dropping
        public float JumpHangTime = 2f;
        /// <summary>
        /// Enabled at the start of each jump, and switched off while idling, swimming or falling
        /// more than one unit above the ground.
        /// </summary>
        public GameObject ExtendedJumpBox;

        [Header("Flop")]
        /// the animation to play when flopping
        public string FlopAnim = "Flop";
        /// the delay in seconds before dying once flopping
        public float DeathDelay;

        [Header("Sound Objects")]
        public List<StudioEventEmitter> soundObjects;
        /// <summary>
        /// Guards the OnHit subscription of TCM_GetHitSFX, so a second run of BehaviorRoutine does
        /// not add the handler again.
        /// </summary>
        protected bool HitSound = false;

        // behavior properties
        protected bool IsFlopping;
        protected AIBehavior behavior;
        protected GameObject JumpingColliObj;
        /// <summary>
        /// The pond collider found by the first downward raycast. Every CheckPond call and the pond
        /// edge calculation depend on it.
        /// </summary>
        protected GameObject LandedObject;
        /// <summary>
        /// Holds the last result of the downward pond raycast; each CheckPond call overwrites it.
        /// </summary>
        protected RaycastHit2D rayHit;

        protected override void Initialization()
        {
            base.Initialization();
            // A hit sets IsFlopping through Flop, which interrupts any jump in progress.
            this._health.OnHit += Flop;
        }

        /// <summary>
        /// The main behavior loop of the enemy AI.
        /// </summary>
        /// <returns></returns>
        protected override IEnumerator BehaviorRoutine()
        {
            // waiting for Corgi Engine to finish initialization
            yield return new WaitForFixedUpdate();

            // Contact damage is switched on before activation, so touching the enemy hurts even
            // while it is still waiting.
            this._damageOnTouch.enabled = true;
            yield return new WaitUntil(() =>
            {
                return _isInit;
            });
            // Freezes the character controller until the activation wait below ends; StartUpdate
            // resumes it.
            this._controller.StopUpdate();
            if (HitSound == false)
            {
                HitSound = true;
                this._health.OnHit += TCM_GetHitSFX;
            }

            // Are we activated on start?
            if (StartActivated == true)
            {
                // With StartActivated set, the enemy wakes when the player comes within
                // DetectRadius of its offset origin. Otherwise it waits for IsActivated.
                yield return new WaitUntil(() =>
                {
                    return DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer);
                });
            }
            else
            {
                yield return new WaitUntil(() =>
                {
                    return IsActivated();
                });
            }

            this._controller.StartUpdate();
            // set the initial behavior to idle.
            behavior = AIBehavior.IDLE;

            //Movement.
            Vector2 moveTarget = Vector2.zero;

            // Default facing used until the player's side has been sampled.
            Vector2 currentPlayerDirection = Vector2.right;

            float idleTime = Time.time;

            //Check layer that the enemy landed ON
            rayHit = Physics2D.Raycast(transform.position, Vector2.down, 100f, LayerBlockCheck);
            // Records the pond below the spawn point, searching up to 100 units down on
            // LayerBlockCheck. If nothing is hit, LandedObject stays unset.
            if(rayHit)
            {
                LandedObject = rayHit.collider.gameObject;
            }


            while (true)
            {
                // While deactivated, the state falls back to IDLE and the enemy stands still, so
                // reactivation always restarts from idle.
                if (!_isInit || !IsActivated())
                {
                    behavior = AIBehavior.IDLE;
                    Move(Vector2.zero);
                    yield return null;
                    continue;
                }

                float leftSide = 0f;
                float rightSide = 0f;

                // The pond's box collider supplies the local-space width used to compute its
                // edges.
                BoxCollider2D colli = LandedObject.GetComponent<BoxCollider2D>();

                float currentTime = Time.time;

                switch (behavior)
                {
                    case AIBehavior.IDLE:
                        soundObjects[0].Stop();
                        soundObjects[1].Play();
                        soundObjects[2].Stop();
                        soundObjects[3].Stop();

                        if (this._boxCollider)
                        {
                            ExtendedJumpBox.SetActive(false);
                        }

                        Move(Vector2.zero);
                        
                        // If the first hit below is no longer the recorded pond, the enemy is
                        // stranded and goes straight to FLOP.
                        if(!CheckPond())
                        {
                            PlayAnimation(true, FlopAnim);
                            _animator.SetTrigger("Damage");
                            behavior = AIBehavior.FLOP;
                            break;
                        }

                        // The enemy is invulnerable while idling and swimming; damage is allowed
                        // again only once the jump starts.
                        ImmuneFromDamage(true);
                        
                        yield return new WaitUntil(() =>
                        {
                            return DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer);
                        });

                        // Re-reads the pond edges every frame and waits until the player is
                        // strictly between them. Example: a collider with offset.x 0 and size.x 8,
                        // on a pond at world x 10 with unit scale, gives edges at 6 and 14. With
                        // OffsetFromSideOfPond 1, the player must be between 7 and 13.
                        while (true)
                        { 
                            leftSide = colli.offset.x - colli.size.x / 2;
                            rightSide = colli.offset.x + colli.size.x / 2;

                            leftside = LandedObject.transform.TransformPoint(new Vector3(leftSide, 0));
                            rightside = LandedObject.transform.TransformPoint(new Vector3(rightSide, 0));

                            leftside.x = leftside.x + OffsetFromSideOfPond;
                            rightside.x = rightside.x - OffsetFromSideOfPond;

                            if (_player.transform.position.x > leftside.x && _player.transform.position.x < rightside.x)
                            {
                                // The target is the player's position at this moment only; the
                                // swim heads there even if the player moves on.
                                moveTarget = _player.transform.position;
                                currentPlayerDirection = moveTarget.x < transform.position.x ? Vector2.left : Vector2.right;
                                break;
                            }

                            yield return null;
                        }

                        // Idle ends only once the player is both detected and above the pond, so
                        // the enemy can stay in idle indefinitely.
                        behavior = AIBehavior.SWIM;
                        soundObjects[1].Stop();
                        soundObjects[3].Play();
                        
                        break;

                    case AIBehavior.SWIM:
                        if (_boxCollider)
                        {
                            this._boxCollider.enabled = false;
                            ExtendedJumpBox.SetActive(false);
                        }

                        // Triggers the jump when the enemy is within JumpRadius of the target
                        // horizontally. The JUMP state takes over on the next pass of the loop.
                        if (Mathf.Abs(this.transform.position.x - moveTarget.x) < JumpRadius)
                        {
                            this._animator.ResetTrigger("Damage");
                            Move(Vector2.zero);
                            behavior = AIBehavior.JUMP;
                            soundObjects[3].Stop();
                            Jump();
                        }

                        // A zero target counts as no target and produces no movement.
                        if (moveTarget != Vector2.zero)
                        {
                            MoveTowardsTarget(moveTarget);
                        }

                        // Faces the side the player was on when the target was taken.
                        if (currentPlayerDirection.x > 0)
                        {
                            this._character.Face(Character.FacingDirections.Right);
                        }
                        else if (currentPlayerDirection.x < 0)
                        {
                            this._character.Face(Character.FacingDirections.Left);
                        }
                        break;

                    case AIBehavior.JUMP:
                        Move(Vector2.zero);

                        // Pauses before leaving the water.
                        yield return new WaitForSeconds(JumpDelay);

                        // jump to player over a few frames
                        GravityActive(false);
                        // During the jump the enemy can be knocked back and damaged. IsFlopping is
                        // cleared so that only a hit from this point on cuts the jump short.
                        this._health.ImmuneToKnockback = false;
                        ImmuneFromDamage(false);
                        IsFlopping = false;

                        if (this._boxCollider)
                        {
                            this._boxCollider.enabled = true;
                            ExtendedJumpBox.SetActive(true);
                        }

                        PlayAnimation(true, FlopAnim);
                        soundObjects[0].Play();

                        // Progress runs from 0 to 1 along the line from the start point to a point
                        // JumpHeight above it.
                        float f_elapsedTime = 0f;
                        Vector3 startlocal = this.transform.position;
                        Vector3 JumpLocal = startlocal;
                        JumpLocal.y = JumpLocal.y + JumpHeight;

                        soundObjects[0].SetParameter("Airborne", 1f);
                        // get to the top of the jump quickly
                        while (f_elapsedTime <= 1 && IsFlopping == false)
                        {
                            // Progress grows by JumpUpSpeed / JumpHeight per second, so the rise
                            // takes JumpHeight / JumpUpSpeed seconds. With the defaults of 10 and
                            // 5, progress gains 0.5 per second and the top is reached after about
                            // 2 seconds.
                            f_elapsedTime += Time.deltaTime / JumpHeight * JumpUpSpeed;
                            this.transform.position = Vector3.Lerp(startlocal, JumpLocal, f_elapsedTime);

                            // Takes one step per rendered frame, using that frame's deltaTime.
                            yield return new WaitForEndOfFrame();
                        }

                        // stay at the top of the jump
                        if (IsFlopping == false)
                        {
                            this.transform.position = JumpLocal;
                            f_elapsedTime = 0.0f;
                            // Holds at the top for JumpHangTime seconds (2 by default), unless a
                            // hit sets IsFlopping.
                            while (f_elapsedTime <= JumpHangTime && IsFlopping == false)
                            {
                                f_elapsedTime += Time.deltaTime;
                                this.transform.position = JumpLocal;
                                yield return new WaitForEndOfFrame();
                            }

                            //Drop from the jump
                            f_elapsedTime = 1.0f;
                            // The drop runs the same interpolation backwards from 1 to 0, at
                            // JumpDownSpeed / JumpHeight per second. Vector3.Lerp clamps its
                            // factor, so stepping below 0 still yields the start point.
                            while (f_elapsedTime >= 0.0f && IsFlopping == false)
                            {
                                f_elapsedTime -= Time.deltaTime / JumpHeight * JumpDownSpeed;
                                this.transform.position = Vector3.Lerp(startlocal, JumpLocal, f_elapsedTime);

                                yield return new WaitForEndOfFrame();
                            }

                            if (IsFlopping == false)
                            {
                                // Only a completed jump snaps back to the start point; an
                                // interrupted jump keeps its mid-air position and falls under
                                // gravity.
                                this.transform.position = startlocal;
                            }
                        }

                        // Gravity and knockback immunity are restored whether the jump completed
                        // or was interrupted.
                        GravityActive(true);
                        this._health.ImmuneToKnockback = true;
                        yield return null;

                        // Waits frame by frame for the landing, then chooses between idle and
                        // FLOP.
                        while (true)
                        {
                            if (IsGrounded())
                            {
                                // Landing on the recorded pond returns the enemy to IDLE; landing
                                // anywhere else strands it.
                                if (CheckPond())
                                {
                                    PlayAnimation(false, FlopAnim);
                                    behavior = AIBehavior.IDLE;
                                    idleTime = Time.time;

                                    //Check if pond exists underneath
                                    do
                                    {
                                        currentTime = Time.time;

                                        if (!CheckPond())
                                        {
                                            PlayAnimation(true, FlopAnim);
                                            this._animator.SetTrigger("Damage");
                                            behavior = AIBehavior.FLOP;
                                            break;
                                        }

                                        ImmuneFromDamage(true);

                                        if (this._boxCollider)
                                        {
                                            ExtendedJumpBox.SetActive(false);
                                        }

                                        GravityActive(true);
                                        soundObjects[0].SetParameter("Airborne", 0f);
                                        yield return new WaitForFixedUpdate();
                                    }
                                    while (currentTime - idleTime < IdleDuration);

                                    break;
                                }
                                else
                                {
                                    this._animator.SetTrigger("Damage");
                                    behavior = AIBehavior.FLOP;
                                    break;
                                }
                            }
                            else if (this._controller.State.IsFalling == true && GetDistanceToGround(this.transform.position, this._boxCollider.size.y + 1) > 1f)
                            {
                                if(this._boxCollider)
                                {
                                    ExtendedJumpBox.SetActive(false);
                                }
                            }
                            yield return null;
                        }
                        break;

                    case AIBehavior.FLOP:
                        // stranded out of the pond: wait, then die.
                        soundObjects[0].Stop();
                        soundObjects[3].Stop();
                        // The stranded enemy becomes immune to knockback and damage and loses its
                        // collider, then is killed after DeathDelay seconds.
                        this._health.ImmuneToKnockback = true;
                        ImmuneFromDamage(true);
                        if (this._boxCollider)
                        {
                            this._boxCollider.enabled = false;
                        }
                        yield return new WaitForSeconds(DeathDelay);
                        this._health.Kill();
                        break;
                }
                yield return null;
            }
        }

        #region GIZMOS  
        protected virtual void OnDrawGizmosSelected()
        {
            DrawDetectionRadiusGizmo(Color.yellow, DetectRadius, DetectionOriginOffset);

            // A zero left bound means the pond edges have not been computed yet, so no lines are
            // drawn.
            if (leftside != Vector2.zero)
            {
                Gizmos.DrawLine(base.transform.position, leftside);
                Gizmos.DrawLine(base.transform.position, rightside);
            }
        }
        #endregion

        public void Flop()
        {
            // Only the jump loops read this flag, and each jump clears it when it begins.
            IsFlopping = true;
        }
        private bool CheckPond()
        {
            // Casts up to 100 units down on LayerBlockCheck. Returns true only when the first
            // collider hit is the pond recorded at start; returns false when nothing or something
            // else is hit.
            rayHit = Physics2D.Raycast(base.transform.position, Vector2.down, 100f, LayerBlockCheck);
            if (rayHit.collider)
            {
                if (rayHit.collider.gameObject == LandedObject)
                {
                    return true;
                }
            }
            return false;
        }

        public void FlopSound()
        {
            soundObjects[2].Play();
        }

        public void TCM_GetHitSFX()
        {
            soundObjects[4].Play();
        }

        /// <summary>
        /// Sets the Health component's Invulnerable flag to the given value.
        /// </summary>
        private void ImmuneFromDamage(bool immunity)
        {
            if(immunity == true)
            {
                this.GetComponent<Health>().Invulnerable = true;
            }
            else
            {
                this.GetComponent<Health>().Invulnerable = false;
            }
        }
    }
}
