/*
 * Drives a ground enemy through a coroutine state machine. It stays frozen until the target comes
 * within range or the enemy is activated, then idles, runs toward the player's side, throws when
 * close, reloads, and teleports to the teleport point furthest from the player before idling
 * again. The behavior field carries the state between frames, and each case either finishes in one
 * pass or yields inside itself for its timed steps. ShootBottle and TCM_PlaySound are public entry
 * points that other code can call to open a one-frame shot window or play a sound.
 */
using MoreMountains.CorgiEngine;
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SyviNo
{
    public class TCM_024FactoryWorkerAI : TCM_EnemyAI
    {
        public enum AIBehavior
        {
            IDLE,
            RUN,
            TELEPORT,
            SHOOT,
            RELOAD,
            DISAPPEAR,
            HIDE,
            APPEAR
        }
        public LayerMask TargetLayer;

        [Header("Detection")]
        // DETECTION FOR START DETECT PLAYER
        public float DetectRadius = 5;
        public Vector3 DetectionOriginOffset = new Vector3(0, 0, 0);

        // IDLE
        [Header("Idle")]
        public float IdleDuration = 3;

        // RUN
        [Header("Run")]
        public float MinDirectionChangeDistance = 5;

        // SHOOT
        [Header("Shoot")]
        public float ShootDistance = 20f;
        public float ShootDuration = 1;
        /// <summary>
        /// Applied as a horizontal force every frame of the shot, pushing away from the side the
        /// enemy faces.
        /// </summary>
        public float ShootKnockBackDistance = 10;
        public string ShootAnim = "ThrowBottle";

        // RELOAD
        [Header("Reload")]
        public float ReloadDuration = 1;
        public string ReloadAnim = "Reload";
        public float DelayBeforeTeleport = 1;
        public float TeleportDuration = 0.5f;
        public float HideDuration = 1;
        public string TeleportAnim = "Teleport";


        [Header("Teleport")]
        public Transform[] TeleportPoints;

        [Header("Sound Objects")]
        public List<StudioEventEmitter> SoundObjects;

        /// <summary>
        /// Current state; it persists across loop passes, and each case sets the next state before
        /// breaking.
        /// </summary>
        protected AIBehavior behavior;

        protected override void Initialization()
        {
            base.Initialization();
        }

        protected override IEnumerator BehaviorRoutine()
        {
            // Waits one physics step, then for _isInit, before touching the sprite renderer or the
            // controller.
            yield return new WaitForFixedUpdate();
            behavior = AIBehavior.IDLE;

            yield return new WaitUntil(() => _isInit);

            if (_spriteRenderer) _spriteRenderer.enabled = true;

            // Controller updates stay paused until the start condition holds: with StartActivated
            // it waits for a target inside DetectRadius, otherwise for IsActivated.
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

            Vector2 moveDirection = Vector2.right;

            // currentPlayerDirection is written only in IDLE when the target is detected, and RUN
            // copies it into previousPlayerDirection once it re-aims, so each side change recorded
            // in IDLE causes at most one re-aim.
            Vector2 currentPlayerDirection = Vector2.right;
            Vector2 previousPlayerDirection = currentPlayerDirection;

            // Set once before the loop and never refreshed, so once the first IdleDuration has
            // passed, every later IDLE pass checks detection immediately.
            float idleTime = Time.time;

            while (true)
            {
                // When deactivated, the state is forced to IDLE and one frame is yielded; the
                // switch still runs afterwards in the same pass.
                if (!_isInit || !IsActivated())
                {
                    behavior = AIBehavior.IDLE;
                    yield return null;
                }

                float currentTime = Time.time;

                switch (behavior)
                {
                    case AIBehavior.IDLE:
                        Move(Vector2.zero);
                        if (currentTime - idleTime > IdleDuration)
                        {
                            if (DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
                            {
                                currentPlayerDirection = _player.transform.position.x < transform.position.x ? Vector2.left : Vector2.right;
                                behavior = AIBehavior.RUN;
                            }
                        }
                        break;
                    case AIBehavior.RUN:
                        Move(moveDirection);
                        // Example: detection with the player on the left sets current to left
                        // while previous is still right. If the horizontal gap is at least
                        // MinDirectionChangeDistance (default 5), the run turns left and previous
                        // becomes left.
                        if (currentPlayerDirection != previousPlayerDirection && Mathf.Abs(_player.transform.position.x - transform.position.x) >= MinDirectionChangeDistance)
                        {
                            previousPlayerDirection = currentPlayerDirection;

                            if (_player.transform.position.x < transform.position.x) moveDirection = Vector2.left;
                            else moveDirection = Vector2.right;
                        }
                        // Hitting a wall on the side being faced reverses the run, which overrides
                        // the player-based direction until the next re-aim.
                        if (_controller.State.IsCollidingLeft && !_character.IsFacingRight)
                        {
                            moveDirection = Vector2.right;
                        }
                        else if (_controller.State.IsCollidingRight && _character.IsFacingRight)
                        {
                            moveDirection = Vector2.left;
                        }

                        // On a detected hole the enemy yields a frame, switches to TELEPORT and
                        // stops. The shoot check below runs afterwards in the same pass, so SHOOT
                        // wins when the player is also within ShootDistance.
                        if (DetectHole(true, false, Vector2.right * 2, 5))
                        {
                            yield return null;
                            behavior = AIBehavior.TELEPORT;
                            Move(Vector2.zero);
                        }

                        if (Vector2.Distance(transform.position, _player.transform.position) < ShootDistance)
                        {
                            behavior = AIBehavior.SHOOT;
                        }
                        break;
                    case AIBehavior.TELEPORT:
                        Move(Vector2.zero);
                        PlayAnimation(true,TeleportAnim);
                        // Time spent in this state with defaults: 0.5 + HideDuration 1 + 0.5 + 0.5
                        // = 2.5 seconds before returning to IDLE.
                        yield return new WaitForSeconds(TeleportDuration);

                        Disappear(transform.position);
                        yield return new WaitForSeconds(HideDuration);

                        // The destination is the TeleportPoints entry GetFurthestPoint picks for
                        // the player's position, read after the hide delay.
                        Transform location = GetFurthestPoint(TeleportPoints, _player.transform.position);

                        Appear(location.position, location.position);

                        yield return new WaitForSeconds(TeleportDuration);

                        PlayAnimation(false, TeleportAnim);
                        yield return new WaitForSeconds(TeleportDuration);

                        behavior = AIBehavior.IDLE;
                        break;
                    case AIBehavior.SHOOT:

                        FaceTarget(_player.transform.position);
                        Move(Vector2.zero);
                        PlayAnimation(true, ShootAnim);

                        float shootStartTime = Time.time;
                        // Knockback runs opposite to the facing side: facing right gives -1, so
                        // with the default 10 a force of -10 is reapplied each frame until
                        // ShootDuration has passed.
                        float DirectionKnockBack = _character.IsFacingRight ? -1 : 1;

                         while (Time.time - shootStartTime < ShootDuration)
                         {
                             _controller.SetHorizontalForce(DirectionKnockBack * ShootKnockBackDistance);
                             yield return new WaitForEndOfFrame();
                         }

                        PlayAnimation(false, ShootAnim);
                        // A throw always leads to RELOAD and then TELEPORT, so the enemy relocates
                        // after every shot.
                        behavior = AIBehavior.RELOAD;
                        break;
                    case AIBehavior.RELOAD:
                        // Plays the first SoundObjects entry, then waits ReloadDuration and
                        // DelayBeforeTeleport (1 + 1 = 2 seconds with defaults) before
                        // teleporting.
                        TCM_PlaySound(0);
                        Move(Vector2.zero);
                        PlayAnimation(true,ReloadAnim);
                        yield return new WaitForSeconds(ReloadDuration);

                        PlayAnimation(false, ReloadAnim);

                        yield return new WaitForSeconds(DelayBeforeTeleport);

                        behavior = AIBehavior.TELEPORT;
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
        /// Turns shooting on for a single frame: StartShoot, wait for the end of the frame, then
        /// StopShoot.
        /// </summary>
        public void ShootBottle()
        {
            StartCoroutine(ShootBottleRoutine());
        }

        /// <summary>
        /// The index must lie inside SoundObjects, or the list indexer throws.
        /// </summary>
        public void TCM_PlaySound(int index)
        {
            SoundObjects[index].Play();
        }

        private IEnumerator ShootBottleRoutine()
        {
            StartShoot();
            yield return new WaitForEndOfFrame();
            StopShoot();
        }
    }
}
