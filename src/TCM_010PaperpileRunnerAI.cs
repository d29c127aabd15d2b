/*
 * Runs a walker enemy that, once started, walks without a timeout and reverses at walls. Its
 * starting direction comes from the character's spawn facing. With JustRun set it skips every
 * detection and activation wait. Otherwise it needs activation first, then the player within
 * DetectRadius, before it walks. soundObjects needs at least two emitters.
 */
using System.Collections;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using System.Collections.Generic;
using FMODUnity;

namespace SyviNo
{
    public class TCM_010PaperpileRunnerAI : TCM_EnemyAI
    {
        /// the current behavior
        public enum AIBehavior { IDLE, WALK };

        /// the distance at which to detect the player
        public float DetectRadius = 5f;
        /// the offset to apply to detection
        public Vector3 DetectionOriginOffset = new Vector3(0f, 0f, 0f);
        /// the layer that our target (player) is on
        public LayerMask TargetLayer;

        [Header("Sound Objects")]
        public List<StudioEventEmitter> soundObjects;
        protected bool HitSound = false;

        protected AIBehavior behavior;

        /// <summary>
        /// When true, the enemy waits neither for activation nor for detection, and starts walking
        /// on its first active frame.
        /// </summary>
        public bool JustRun;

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
            yield return new WaitForFixedUpdate();

            // start enemy behavior
            behavior = AIBehavior.IDLE;

            // waiting for Character to be !null
            yield return new WaitUntil(() =>
            {
                return _character != null;
            });

            // Read once; after this, the direction changes only on wall collisions.
            Vector2 moveDirection = _character.DirectionOnSpawn == Character.SpawnFacingDirections.Left ? Vector2.left : Vector2.right;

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
            if (StartActivated == true && JustRun == false)
            {
                yield return new WaitUntil(() =>
                {
                    return DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer);
                });
            }
            else if(JustRun == false)
            {
                yield return new WaitUntil(() =>
                {
                    return IsActivated();
                });
            }
            this._controller.StartUpdate();

            while (true)
            {
                // Deactivation drops back to IDLE, so unless JustRun is set, the runner waits for
                // detection again before moving.
                if (!_isInit || !IsActivated())
                {
                    behavior = AIBehavior.IDLE;
                    Move(Vector2.zero);
                    yield return null;
                    continue;
                }

                switch (behavior)
                {
                    case AIBehavior.IDLE:
                        Move(Vector2.zero);
                        if (JustRun == true)
                        {
                            behavior = AIBehavior.WALK;
                        }
                        else
                        {
                            yield return new WaitUntil(() =>
                            {
                                return DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer);
                            });
                            behavior = AIBehavior.WALK;
                        }
                        break;

                    case AIBehavior.WALK:
                        // Moves before the wall check, so a reversal takes effect on the next
                        // frame.
                        Move(moveDirection);
                        // Reverses only when blocked on the side it is facing.
                        if (_controller.State.IsCollidingLeft && !this._character.IsFacingRight)
                        {
                            moveDirection = Vector2.right;
                        }
                        else if (_controller.State.IsCollidingRight && this._character.IsFacingRight)
                        {
                            moveDirection = Vector2.left;
                        }
                        break;
                }

                yield return null;
            }
        }

        public void FootStepSound()
        {
            soundObjects[0].Play();
        }

        public void TCM_GetHitSFX()
        {
            soundObjects[1].Play();
        }

        #region GIZMOS  
        protected virtual void OnDrawGizmosSelected()
        {
            DrawDetectionRadiusGizmo(Color.yellow, DetectRadius, DetectionOriginOffset);
        }
        #endregion
    }
}
