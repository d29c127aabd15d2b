/*
 * Drives a ground enemy through a coroutine state machine. It stays frozen until the player comes
 * within DetectPlayerRadius (or until it is activated), then idles for IdleDuration. In RUN it
 * moves to the side away from the player and fires every DurationInBetweenShots. It switches to
 * JUMP when the horizontal gap exceeds DistanceFromPlayerTrigger or a wall or hole lies ahead;
 * JUMP leaps toward the player and hands back to RUN on landing. SoundObjects is read by position
 * and needs at least five emitters: 0 hit, 1 jump with the Airborne parameter, 2 run, 3 turn, 4
 * shot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using FMODUnity;

namespace SyviNo
{
    public class TCM_030CentaurAI : TCM_EnemyAI
    {
        /// <summary>
        /// States of BehaviorRoutine; IDLE only leads to RUN, after which RUN and JUMP alternate.
        /// </summary>
        public enum AIBehavior
        {
            IDLE, RUN, JUMP
        };

        [Header("Detection")]
        public float DetectPlayerRadius = 50f;
		public Vector3 DetectionOriginOffset = new Vector3(0f, 0f, 0f);
		/// <summary>
		/// Reach of the wall and hole probes in RUN; HoleOffsetCheck is the horizontal offset of
		/// the hole probe's origin.
		/// </summary>
		public float WallHoleDetectDistance = 5f;
        public float HoleOffsetCheck = 5f;
        public LayerMask TargetLayer;
        public LayerMask BulletLayer;

        protected AIBehavior behavior = AIBehavior.IDLE;
        [Header("Idle")]
        public float IdleDuration = 3f;
        [Header("Patrol")]
        public float PatrolInterval = 1f;
        [Header("Run")]
        public float WalkFrontSpeed = 20f;
        /// <summary>
        /// Horizontal gap to the player beyond which RUN ends and a jump starts; it is also drawn
        /// as the green gizmo.
        /// </summary>
        public float DistanceFromPlayerTrigger = 20f;
        public float DurationInBetweenShots = 1f;
        [Header("Turn")]
        public float TurnDuration = 1f;
        /// <summary>
        /// Animator trigger names; Turnback is set for a turn in either direction, and Turnforward
        /// when no turn is needed.
        /// </summary>
        public string Turnback = "TurnBack";
        public string Turnforward = "TurnForward";
        [Header("Shoot")]
        public float ShootDuration = 1f;
        public string ShootAnim = "Shoot";
        [Header("Jump")]
        public float JumpDelay = 0.5f;
        public float JumpSpeed = 60f;

        [Header("Sound Objects")]
        public List<StudioEventEmitter> SoundObjects;

        protected override void Initialization()
        {
            base.Initialization();
        }

        protected override IEnumerator BehaviorRoutine()
        {
            // Waits one physics step and then for base initialization before the controller is
            // touched.
            yield return new WaitForFixedUpdate();
            behavior = AIBehavior.IDLE;

            Vector2 moveDirection = Vector2.right;
            Vector2 currentPlayerDirection = Vector2.right;
            float currentPlayerDistance = 0;

            yield return new WaitUntil(delegate {
                return _isInit;
            });
            // The controller stays halted while waiting for activation and is restarted once the
            // wait below ends.
            _controller.StopUpdate();

            if (StartActivated)
                yield return new WaitUntil(delegate { return DetectTargetRadius(DetectPlayerRadius, DetectionOriginOffset, TargetLayer); });
            else
                yield return new WaitUntil(delegate { return IsActivated(); });

            _controller.StartUpdate();

            // The idle timer is never reset, so IDLE only enforces IdleDuration once after
            // activation; on later visits it goes to RUN as soon as the player is detected.
            float idleTime = Time.time;
            while (true)
            {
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

                        // Needs both the elapsed time and the player inside the radius; e.g.
                        // IdleDuration 3 with activation at t=10 allows RUN only after t=13.
                        if (currentTime - idleTime > IdleDuration && DetectTargetRadius(DetectPlayerRadius, DetectionOriginOffset, TargetLayer))
                            behavior = AIBehavior.RUN;

                        break;

                    case AIBehavior.RUN:
                        // Picks the side opposite the player: with the player at x=4 and the
                        // centaur at x=10 this gives Vector2.right, so the centaur runs away.
                        currentPlayerDirection = _player.transform.position.x < transform.position.x ? Vector2.right : Vector2.left;
                        moveDirection = currentPlayerDirection;

                        _horizontalMovement.MovementSpeed = WalkFrontSpeed;
                        currentPlayerDistance = Mathf.Abs(_player.transform.position.x - transform.position.x);

                        // A positive localScale.x is read as facing right; on a mismatch the
                        // centaur stops, turns and waits TurnDuration before running.
                        if (moveDirection.x < 0 && transform.localScale.x > 0)
                        {
                            Move(Vector2.zero);
                            _animator.SetTrigger(Turnback);
                            FaceDirection(-1);
                            yield return new WaitForSeconds(TurnDuration);
                        }
                        else if (moveDirection.x > 0 && transform.localScale.x < 0)
                        {
                            Move(Vector2.zero);
                            _animator.SetTrigger(Turnback);
                            FaceDirection(1);
                            yield return new WaitForSeconds(TurnDuration);
                        }
                        else _animator.SetTrigger(Turnforward);
                                               
                        bool b_RunningLoop = true;
                        // Shot timer: entering at t=20 with DurationInBetweenShots 1 schedules the
                        // first shot after t=21. A 1 s ShootDuration ends near t=22, and the timer
                        // restarts from there, so the next shot comes after t=23.
                        currentTime = Time.time + DurationInBetweenShots;
                        while (b_RunningLoop)
                        {
                            Move(moveDirection);
                            currentPlayerDistance = Mathf.Abs(_player.transform.position.x - transform.position.x);
                            if (currentTime - Time.time < 0)
                            {
                                Move(Vector2.zero);
                                PlayAnimation(true, ShootAnim);
                                // The List indexer throws if emitter 4 is missing.
                                SoundObjects[4].Play();
                                StartShoot();
                                yield return new WaitForSeconds(ShootDuration);
                                StopShoot();
                                PlayAnimation(false, ShootAnim);
                                currentTime = Time.time + DurationInBetweenShots;
                            }

                            // These checks are the only way out of the loop, so the centaur keeps
                            // running and firing until the gap exceeds DistanceFromPlayerTrigger
                            // or a wall or hole is found.
                            if (currentPlayerDistance > DistanceFromPlayerTrigger)
                            {
                                behavior = AIBehavior.JUMP;
                                b_RunningLoop = false;
                            }
                            else if (DetectWall(true, false, DetectionOriginOffset, WallHoleDetectDistance, "") 
                                || DetectHole(true, false, new Vector2(HoleOffsetCheck, DetectionOriginOffset.y), WallHoleDetectDistance))
                            {
                                behavior = AIBehavior.JUMP;
                                b_RunningLoop = false;
                            }
                            yield return null;
                        }
                        
                        
                        break;

                    case AIBehavior.JUMP:

                        Move(Vector2.zero);
                        _animator.SetTrigger("Jump");
                        // Unlike RUN, the jump is aimed toward the player, closing the gap opened
                        // while running.
                        FaceTarget(_player.transform.position);
                        yield return new WaitForSeconds(JumpDelay);

                        Jump();
                        SoundObjects[1].Play();
                        SoundObjects[1].SetParameter("Airborne", 1.0f, false);
                        _horizontalMovement.MovementSpeed = JumpSpeed;
                        currentPlayerDirection = _player.transform.position.x < transform.position.x ? Vector2.left : Vector2.right;

                        // Steers toward the player at JumpSpeed each frame until grounded; the
                        // body runs once before IsGrounded is checked, so steering starts on the
                        // frame right after Jump().
                        do
                        {
                            Move(currentPlayerDirection);
                            yield return null;
                        } while (!IsGrounded());
                        // Landing clears Airborne and restores WalkFrontSpeed before RUN resumes.
                        SoundObjects[1].SetParameter("Airborne", 0f, false);
                        _horizontalMovement.MovementSpeed = WalkFrontSpeed;
                        Move(Vector2.zero);
                        behavior = AIBehavior.RUN;

                        break;
                }
                
                yield return null;
            }
        }

        protected virtual void OnDrawGizmosSelected()
		{
			// Yellow marks the detection range and green marks the distance that ends RUN.
			DrawDetectionRadiusGizmo(Color.yellow, DetectPlayerRadius, DetectionOriginOffset);
            DrawDetectionRadiusGizmo(Color.green, DistanceFromPlayerTrigger, DetectionOriginOffset);
        }

        /// <summary>
        /// Each TCM_ method keeps no state and only plays the emitter at a fixed index.
        /// </summary>
        public void TCM_GetHit()
        {
            SoundObjects[0].Play();
        }

        public void TCM_Run()
        {
            SoundObjects[2].Play();
        }

        public void TCM_TurnRun()
        {
            SoundObjects[3].Play();
        }
    }
}
