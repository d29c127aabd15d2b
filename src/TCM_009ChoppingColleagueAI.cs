/*
 * Runs a melee enemy through a coroutine cycle of IDLE, WALK, ATTACK and DODGE. After idling it
 * waits to detect the player, then walks for a while toward the side the player was on. It strikes
 * when the player comes within MeleeRadius, then backs away from the player before idling again.
 * Timers are Time.time stamps compared each frame, and idleTime doubles as the dodge timer.
 * soundObjects is indexed 0 to 3, so it needs at least four emitters.
 */
using System.Collections;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using System.Collections.Generic;
using FMODUnity;

namespace SyviNo
{
    public class TCM_009ChoppingColleagueAI : TCM_EnemyAI
    {
        /// the current behavior
        public enum AIBehavior { IDLE, WALK, ATTACK, DODGE };

        /// the distance at which to detect the player
        public float DetectRadius = 5f;
        /// the offset to apply to detection
        public Vector3 DetectionOriginOffset = new Vector3(0f, 0f, 0f);
        /// the layer that our target (player) is on
        public LayerMask TargetLayer;
        /// the duration in seconds for this enemy to wait when in idle state
        public float IdleDuration = 3f;

        /// the duration in seconds for this enemy to walk before idling
        public float WalkDuration = 3f;

        [Header("Melee Attack")]
        /// the duration in seconds of the melee attack on the player
        public float MeleeDuration = 1f;
        /// <summary>
        /// Pause in seconds after StopMelee before the dodge begins.
        /// </summary>
        public float MeleeHoldDuration = 0.5f;
        /// <summary>
        /// Straight-line distance to the player at which a walk turns into an attack.
        /// </summary>
        public float MeleeRadius = 0.5f;
        public string MeleeAnim = "DashAttack";

        [Header("Dodge Setting")]
        public string DodgeAnimation;
        /// <summary>
        /// How long the backward push lasts; DodgeForce is the horizontal force applied on each
        /// frame of it.
        /// </summary>
        public float DodgeDuration = 0.5f;
        public float DodgeForce = 1f;

        [Header("Sound Objects")]
        public List<StudioEventEmitter> soundObjects;
        protected AIBehavior behavior;
        /// <summary>
        /// Guards the OnHit subscription, so a second run of BehaviorRoutine does not add
        /// TCM_GetHitSFX again.
        /// </summary>
        protected bool HitSound = false;

        protected override void Initialization()
        {
            base.Initialization();
        }

        /// <summary>
        /// The main behavior loop of the enemy AI.
        /// </summary>
        /// <returns></returns>
        protected override IEnumerator BehaviorRoutine()
        {
            this._damageOnTouch.enabled = true;

            yield return new WaitUntil(() =>
            {
                return _isInit;
            });

            this._controller.StopUpdate();

            if (HitSound == false)
            {
                HitSound = true;
                this._health.OnHit += TCM_GetHitSFX;
            }

            // Are we activated on start?
            if (StartActivated == true)
            {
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
            // Knockback immunity is off here and is switched on only from the start of an attack
            // until its dodge ends.
            ImmuneToKnockback(false);

            // set the initial behavior to idle.
            behavior = AIBehavior.IDLE;

            Vector2 moveDirection = Vector2.right;
            float idleTime = Time.time;
            float walkTime = Time.time;
            float meleeTime = Time.time;

            // Set on the first detection after an idle period, so the walk direction is aimed at
            // the player only once per cycle. It is cleared on every idle frame before
            // IdleDuration runs out.
            bool isPlayerDetected = false;

            while (true)
            {
                if (!_isInit || !IsActivated())
                {
                    // Deactivation returns to IDLE without restamping idleTime, so after
                    // reactivation the idle wait may already be over.
                    behavior = AIBehavior.IDLE;
                    Move(Vector2.zero);
                    yield return null;
                    continue;
                }

                float currentTime = Time.time;
                switch (behavior)
                {
                    case AIBehavior.IDLE:
                        soundObjects[0].Stop();
                        Move(Vector2.zero);
                        // Example: with IdleDuration 3, the enemy stands still for 3 seconds and
                        // then waits for detection. During those 3 seconds isPlayerDetected stays
                        // cleared, so the next walk re-aims at the player.
                        if (currentTime - idleTime > IdleDuration)
                        {
                            yield return new WaitUntil(() =>
                            {
                                return DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer);
                            });
                            behavior = AIBehavior.WALK;
                            walkTime = Time.time;
                            if (!isPlayerDetected)
                            {
                                isPlayerDetected = true;
                                moveDirection = _player.transform.position.x < this.transform.position.x ? Vector2.left : Vector2.right;
                            }

                            // A point one unit ahead in the walk direction, used only to turn the
                            // character the right way.
                            Vector2 targetPosition = new Vector2(this.transform.position.x, this.transform.position.y) + moveDirection;
                            FaceTarget(targetPosition);
                        }
                        else
                        {
                            isPlayerDetected = false;
                        }
                        break;

                    case AIBehavior.WALK:
                        // Reverses only when blocked on the side it is facing. The walk timeout is
                        // checked only on frames without such a collision.
                        if (_controller.State.IsCollidingLeft && !this._character.IsFacingRight)
                        {
                            moveDirection = Vector2.right;
                        }
                        else if (_controller.State.IsCollidingRight && this._character.IsFacingRight)
                        {
                            moveDirection = Vector2.left;
                        }
                        else if (currentTime - walkTime > WalkDuration)
                        {
                            behavior = AIBehavior.IDLE;
                            idleTime = Time.time;
                        }
                        // Checked after the direction logic, so an attack can start on the same
                        // frame the walk timer runs out.
                        if (Vector2.Distance(this.transform.position, _player.transform.position) < MeleeRadius)
                        {
                            PlayAnimation(true, MeleeAnim);
                            StartMelee();
                            ImmuneToKnockback(true);
                            soundObjects[0].Play();
                            behavior = AIBehavior.ATTACK;
                            meleeTime = Time.time;
                        }

                        // Still applied on the frame the state changes; the following state stops
                        // movement itself.
                        Move(moveDirection);
                        break;

                    case AIBehavior.ATTACK:
                        Move(Vector2.zero);
                        // Example: with MeleeDuration 1 and MeleeHoldDuration 0.5, the enemy
                        // stands attacking for about 1 second, stops the melee, and holds the
                        // animation 0.5 seconds longer before dodging.
                        if (currentTime - meleeTime > MeleeDuration)
                        {
                            StopMelee();
                            yield return new WaitForSeconds(MeleeHoldDuration);
                            PlayAnimation(false, MeleeAnim);
                            _animator.ResetTrigger("Damage");
                            behavior = AIBehavior.DODGE;
                            soundObjects[0].Stop();
                            soundObjects[2].Play();
                            idleTime = Time.time;
                            // Facing the player here means the dodge force, which is applied
                            // opposite the facing, pushes the enemy away from the player.
                            FaceTarget(_player.transform.position);
                        }
                        break;

                    case AIBehavior.DODGE:
                        PlayAnimation(true, DodgeAnimation);
                        if(this._character.IsFacingRight == true)
                        {
                            // The force is reapplied on every frame of the dodge, not just once.
                            this._controller.SetHorizontalForce(-DodgeForce);
                        }
                        else
                        {
                            this._controller.SetHorizontalForce(DodgeForce);
                        }
                        // idleTime was stamped when ATTACK ended, so this comparison measures
                        // DodgeDuration (0.5 by default).
                        if (currentTime - idleTime > DodgeDuration)
                        {
                            Move(Vector2.zero);
                            ImmuneToKnockback(false);
                            behavior = AIBehavior.IDLE;
                            idleTime = Time.time;
                            PlayAnimation(false, DodgeAnimation);
                        }
                        break;
                }

                yield return null;
            }
        }

        public void FootStepsRun()
        {
            soundObjects[1].Play();
        }

        public void TCM_GetHitSFX()
        {
            soundObjects[3].Play();
        }

        #region GIZMOS  
        protected virtual void OnDrawGizmosSelected()
        {
            DrawDetectionRadiusGizmo(Color.yellow, DetectRadius, DetectionOriginOffset);
            DrawDetectionRadiusGizmo(Color.red, MeleeRadius, DetectionOriginOffset);
           
        }
    }
        #endregion

}
