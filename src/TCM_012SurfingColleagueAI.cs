/*
 * Drives a ground enemy through a coroutine state machine. At startup it waits for initialization,
 * halts the controller, silences three sound emitters, then waits until a target is in range or
 * the enemy is activated. After that it loops once per frame through idle, surf, jump and stomp
 * states, returning to idle after each landing. The locals declared before the loop (direction,
 * takeoff position, surf start time) carry state between frames and between states.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;
using MoreMountains.CorgiEngine;
using Random = UnityEngine.Random;

namespace SyviNo
{
    public class TCM_012SurfingColleagueAI : TCM_EnemyAI
    {
        #region Properties

        /// <summary>
        /// Radius used both for the initial wake-up check and for each idle-state detection.
        /// </summary>
        public float DetectRadius = 5;
        public Vector3 DetectionOriginOffset = new Vector3(0, 0, 0);

        /// <summary>
        /// Seconds of surfing before the enemy starts checking whether it may jump at the player.
        /// </summary>
        public float SurfDuration =3;

        [HeaderAttribute("Jump Setting")]
        public float JumpRadius=0.5f;
        /// <summary>
        /// Horizontal distance to the player's recorded takeoff x at which the jump turns into a
        /// stomp.
        /// </summary>
        public float StompRadius=0.1f;
        public float PauseBeforeJump=0.2f;
        public float PauseBeforeStomp;
        public float PauseAfterStomp =0.2f;
        public string JumpAnim = "Jump";

        public LayerMask TargetLayer;
        public GameObject SplashEffect;
        public LayerMask groundLayer;

        [Header("Sound Objects")]
        //攻撃音
        public List<FMODUnity.StudioEventEmitter> soundObjects;

        #endregion

        #region AIBehaviors
        public enum AIBehavior
        {
            IDLE,
            SURF,
            JUMP,
            STOMP,
        }

        protected AIBehavior behavior;

        #endregion


        #region Method

        protected override void Initialization()
        {
            base.Initialization();
        }

        protected override IEnumerator BehaviorRoutine()
        {
            yield return new UnityEngine.WaitForFixedUpdate();
            yield return new WaitUntil(() => _isInit);
            // Controller updates stay stopped until the enemy wakes, so it does not move before
            // then.
            _controller.StopUpdate();
            soundObjects[0].Stop();
            soundObjects[1].Stop();
            soundObjects[2].Stop();

            if (StartActivated)
            {
                yield return new WaitUntil(() => DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer));
            }
            else
            {
                yield return new WaitUntil(() => IsActivated());
            }

            _controller.StartUpdate();
            ImmuneToKnockback(false);

            behavior = AIBehavior.IDLE;
            Vector2 moveDirection = Vector2.right;
            Vector2 JumpLocal=Vector2.zero;
            float surfTime = Time.time;
            bool isPlayerDetected=false;
            float now = Time.time;
            while (true)
            {
                now = Time.time;
                switch (behavior)
                {
                    case AIBehavior.IDLE:
                        Move(Vector2.zero, true);
                        if (DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
                        {
                            soundObjects[2].Play();
                            behavior = AIBehavior.SURF;
                            surfTime = Time.time;
                            // Direction is picked from the player's side only on the first
                            // detecting frame; leaving the radius resets the flag. Example: player
                            // x 3, enemy x 5 gives left.
                            if (!isPlayerDetected)
                            {
                                isPlayerDetected = true;
                                moveDirection = _player.transform.position.x < transform.position.x ? Vector2.left : Vector2.right;
                            }
                            var targetPosition = (new Vector2(transform.position.x, transform.position.y) + moveDirection);
                            FaceTarget(targetPosition);
                        }
                        else
                        {
                            isPlayerDetected = false;
                        }
                        break;

                    case AIBehavior.SURF:
                        // The enemy turns around only when it hits a wall on the side it faces.
                        if (_controller.State.IsCollidingLeft && _character.IsFacingRight==false)
                        {
                            moveDirection = Vector2.right;
                        }
                        else if (_controller.State.IsCollidingRight && _character.IsFacingRight==true)
                        {
                            moveDirection = Vector2.left;
                        }
                        // Example: surfTime 10 and SurfDuration 3 means from time 13 on, the jump
                        // test runs every frame, because surfTime is not reset when the test
                        // fails.
                        if (now - surfTime > SurfDuration)
                        {
                            //GOTO : Jump
                            if (IsFacingTarget(_player.transform.position) && Vector2.Distance(transform.position, _player.transform.position) < JumpRadius)
                            {
                                // Only the x of this snapshot is used later, to decide when to
                                // stomp.
                                JumpLocal = _player.transform.position;
                                soundObjects[0].Play();
                                soundObjects[2].Stop();
                                behavior = AIBehavior.JUMP;
                                PlayAnimation(true, JumpAnim);
                                ImmuneToKnockback(true);
                                Move(Vector2.zero, true);
                                yield return new WaitForSeconds(PauseBeforeJump);
                                Jump();
                                // After this frame, execution falls through to the move below
                                // while already in the jump state.
                                yield return null;
                            }
                        }
                        Move(moveDirection, true);
                        break;

                    case AIBehavior.JUMP:
                        // Landing before reaching the stomp x returns to idle with no stomp.
                        if (IsGrounded())
                        {
                            ImmuneToKnockback(false);
                            PlayAnimation(false, JumpAnim);
                            behavior = AIBehavior.IDLE;
                        }
                        else if (Mathf.Abs(transform.position.x - JumpLocal.x) < StompRadius)
                        {
                            Move(Vector2.zero, true);
                            yield return new WaitForSeconds(PauseBeforeStomp);
                            StartMelee();
                            soundObjects[1].Play();
                            behavior = AIBehavior.STOMP;
                        }
                        // Runs on every jump frame, including the frame that switched to stomp.
                        Move(moveDirection, true);
                        break;

                    case AIBehavior.STOMP:
                        // Horizontal motion is cancelled so the stomp falls straight down until
                        // grounded.
                        Move(Vector2.zero, true);
                        if (IsGrounded())
                        {
                            ImmuneToKnockback(false);
                            PlayAnimation(false, JumpAnim);
                            if (SplashEffect != null)
                            {
                                // Casts up to 10 units down on groundLayer so the splash sits on
                                // the ground surface; no splash is made if nothing is hit.
                                RaycastHit2D groundHit = Physics2D.Raycast(transform.position, Vector2.down, 10, groundLayer);
                                if (groundHit.collider != null)
                                {
                                    Instantiate(SplashEffect, groundHit.point, Quaternion.identity);
                                }
                            }
                            StopMelee();
                            behavior = AIBehavior.IDLE;
                            //アニメーターがトリガーを使い続けないための苦し紛れ
                            _animator.ResetTrigger("Damage");
                            // Holds the loop before the next idle check, giving a recovery gap
                            // after each stomp.
                            yield return new WaitForSeconds(PauseAfterStomp);
                        }
                        break;
                    default:
                        break;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Shows the detection radius in the editor while the object is selected.
        /// </summary>
        protected virtual void OnDrawGizmosSelected()
        {
            DrawDetectionRadiusGizmo(Color.yellow, DetectRadius, DetectionOriginOffset);
        }

        #endregion
    }
}
