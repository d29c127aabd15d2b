/*
 * Runs a ground melee enemy as one endless state loop. Contact damage and the controller are off
 * until activation; afterwards the enemy faces right and the loop begins. IDLE stands still for
 * IdleDuration, then blocks until the player is within DetectRadius. RUN charges along
 * moveDirection and turns when the player gets far enough behind or a wall is hit; it switches to
 * ATTACK inside MeleeRadius, or back to IDLE after RunDuration. ATTACK holds the melee for
 * MeleeDuration plus MeleeHoldDuration before idling again. Each turn stops the enemy, sets the
 * turn trigger and waits TurnDuration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;

namespace SyviNo
{
    public class TCM_050JimsBrotherAI : TCM_EnemyAI
    {
        public enum AIBehavior
        {
            IDLE,
            RUN,
            ATTACK,
            TURN
        }

        public LayerMask TargetLayer;

        public float DetectRadius = 5f;
        public Vector3 DetectionOriginOffset = new Vector3(0, 0, 0);

        [Header("Idle")]
        public float IdleDuration = 3;

        [Header("Run")]
        public float RunDuration = 3;
        /// <summary>
        /// Smallest horizontal gap, with the player on the other side, that triggers a turn during
        /// RUN; with 3, a player who slips 2 units behind is ignored until the gap reaches 3.
        /// </summary>
        public float MinDirectionChangeDistance = 3;

        [Header("Melee Attack")]
        public float MeleeDuration = 1;
        public float MeleeHoldDuration = 0.5f;
        public float MeleeRadius = 0.5f;

        [Header("Turn")]
        public string TurnAnim = "Turn";
        public float TurnDelay = 1f;
        public float TurnDuration = 0.1f;

        [Header("Sound Objects")]
        public List<FMODUnity.StudioEventEmitter> soundObjects;

        protected AIBehavior behavior;
        protected bool HitSound;

        protected override void Initialization()
        {
            base.Initialization();
        }

        protected override IEnumerator BehaviorRoutine()
        {
            yield return new WaitUntil(() => _isInit);

            // Contact damage is off while dormant and is switched back on after activation.
            if (GetComponent<TCM_DamageOnTouch>() != null)
            {
                GetComponent<TCM_DamageOnTouch>().enabled = false;
            }

            _controller.StopUpdate();

            if (StartActivated)
            {
                yield return new WaitUntil(() => DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer));
            }
            else
            {
                yield return new WaitUntil(() => IsActivated());
            }

            _controller.StartUpdate();

            if (GetComponent<TCM_DamageOnTouch>() != null)
            {
                GetComponent<TCM_DamageOnTouch>().enabled = true;
            }

            ImmuneToKnockback(false);

            behavior = AIBehavior.IDLE;
            // moveDirection is the charge direction. previousPlayerDirection holds the player's
            // side at the last turn and starts as right, which matches the initial
            // FaceDirection(1).
            Vector2 moveDirection = Vector2.right;
            Vector2 newPlayerDirection = Vector2.right;
            Vector2 previousPlayerDirection = newPlayerDirection;
            float idleTime = Time.time;
            float walkTime = Time.time;
            float meleeTime = Time.time;
            bool isPlayerDetected = false;
            float currentTime = Time.time;

            //Let's give him an invitation to move
            FaceDirection(1);
            _animator.SetTrigger(TurnAnim);

            yield return new WaitForSeconds(TurnDuration);

            while (true)
            {
                currentTime = Time.time;

                switch (behavior)
                {
                    case AIBehavior.IDLE:
                        soundObjects[0].Stop();
                        Move(Vector2.zero, true);
                        if (currentTime - idleTime > IdleDuration)
                        {
                            // This wait blocks the whole loop until the player is in DetectRadius,
                            // so an idle enemy can stand for longer than IdleDuration.
                            yield return new WaitUntil(() => DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer));
                            behavior = AIBehavior.RUN;
                            walkTime = Time.time;


                            // isPlayerDetected is cleared on each idle frame before IdleDuration
                            // passes, so a new run normally re-aims moveDirection toward the
                            // player's side.
                            if (!isPlayerDetected)
                            {
                                isPlayerDetected = true;

                       
                               moveDirection = _player.transform.position.x < transform.position.x ? Vector2.left : Vector2.right;
                            }


                        }
                        else
                        {
                            // Reset the flag when the boss is idle
                            isPlayerDetected = false;
                        }

                        break;

                    case AIBehavior.RUN:

                        Move(moveDirection, true);

                        newPlayerDirection = _player.transform.position.x < transform.position.x ? Vector2.left : Vector2.right;

                        // A turn needs both a change of side since the last turn and a horizontal
                        // gap of at least MinDirectionChangeDistance, which prevents rapid
                        // back-and-forth turning while the player is close.
                        if (newPlayerDirection != previousPlayerDirection && Mathf.Abs(_player.transform.position.x - transform.position.x) >= MinDirectionChangeDistance)
                        {
                            previousPlayerDirection = newPlayerDirection;
                            if (_player.transform.position.x < transform.position.x)
                            {
                                Move(Vector3.zero, true);
                                moveDirection = Vector2.left;
                                FaceDirection(-1);
                                _animator.SetTrigger(TurnAnim);
                                yield return new WaitForSeconds(TurnDuration);
                            }
                            else
                            {
                                Move(Vector3.zero, true);
                                moveDirection = Vector2.right;
                                FaceDirection(1);
                                _animator.SetTrigger(TurnAnim);
                                yield return new WaitForSeconds(TurnDuration);
                            }
                        }



                        // Hitting a wall in the facing direction reverses the charge wherever the
                        // player is.
                        if (_controller.State.IsCollidingLeft && !_character.IsFacingRight)
                        {
                            Move(Vector3.zero, true);
                            moveDirection = Vector2.right;
                            FaceDirection(1);
                            _animator.SetTrigger(TurnAnim);
                            yield return new WaitForSeconds(TurnDuration);
                        }
                        else if (_controller.State.IsCollidingRight && _character.IsFacingRight)
                        {
                            Move(Vector3.zero, true);
                            moveDirection = Vector2.left;
                            FaceDirection(-1);
                            _animator.SetTrigger(TurnAnim);
                            yield return new WaitForSeconds(TurnDuration);
                        }

                        // Inside MeleeRadius, measured from the enemy's position, the melee
                        // starts, knockback immunity turns on and soundObjects[0] plays; otherwise
                        // the run ends after RunDuration.
                        if (Vector2.Distance(transform.position, _player.transform.position) < MeleeRadius)
                        {
                            StartMelee();
                            ImmuneToKnockback(true);
                            soundObjects[0].Play();
                            behavior = AIBehavior.ATTACK;
                            meleeTime = Time.time;
                        }
                        else if (currentTime - walkTime > RunDuration)
                        {
                            behavior = AIBehavior.IDLE;
                            idleTime = Time.time;
                        }

                        break;

                    case AIBehavior.ATTACK:
                        Move(Vector2.zero, true);
                        // After MeleeDuration the melee stops, and the enemy waits
                        // MeleeHoldDuration before a new idle period starts.
                        if (currentTime - meleeTime > MeleeDuration)
                        {
                            StopMelee();
                            yield return new WaitForSeconds(MeleeHoldDuration);
                            behavior = AIBehavior.IDLE;
                            idleTime = Time.time;
                        }
                        break;

                    default:
                        break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Yellow shows the detection radius and red the melee radius, both around
        /// DetectionOriginOffset.
        /// </summary>
        protected virtual void OnDrawGizmosSelected()
        {
            DrawDetectionRadiusGizmo(Color.yellow, DetectRadius, DetectionOriginOffset);
            DrawDetectionRadiusGizmo(Color.red, MeleeRadius, DetectionOriginOffset);
        }

        /// <summary>
        /// Plays the emitter at index 0, the same one RUN starts on a melee and IDLE stops.
        /// </summary>
        public void TCM_FootStepsRun()
        {
            soundObjects[0].Play();
        }

        /// <summary>
        /// Plays the emitter at index 1, so soundObjects needs at least two entries.
        /// </summary>
        public void TCM_AttackSound()
        {
            soundObjects[1].Play();
        }
    }
}
