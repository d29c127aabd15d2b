/*
 * Runs a boss encounter as a coroutine state machine that waits for activation, pauses for
 * IntroDelay, then cycles through jump smashes, side smashes, a jump to a fish basket point,
 * throwing fish and panicking. DetermineNextBehavior sets the order. It plays a fixed intro
 * sequence once, then alternates the attack sequence with a single fish-basket jump. JUMP_SMASH
 * uses the controller's move and jump, while the fish-basket jump moves the transform along a
 * timed curve. The public SFX and TCM_ methods play sounds, shake the camera or set triggers, and
 * the routine itself does not call them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.CorgiEngine;
using Cinemachine;

namespace SyviNo
{
    public class TCM_022SlackingAccountantManagerAI : TCM_EnemyAI
    {
        /// <summary>
        /// Seconds waited after activation before the idle animation plays and the loop starts.
        /// </summary>
        public float IntroDelay;
        [Header("Idle")]
        public float DetectRadius = 5f;
        public Vector3 DetectionOriginOffset = new Vector3(0, 0, 0);
        public LayerMask TargetLayer;
        /// <summary>
        /// Minimum seconds in IDLE, measured from idleTime, before the next behavior is chosen.
        /// </summary>
        public float IdleDuration = 1f;

        [Header("Jump Smash")]
        public string JumpSmashAnim = "JumpAttack";
        /// <summary>
        /// Impulse fired by TCM_SlamShake, which SFXJumpSmashLanding calls.
        /// </summary>
        public CinemachineImpulseSource SmashShake;
        /// <summary>
        /// Seconds after takeoff before the melee hit is started.
        /// </summary>
        public float MeleeDelay = 0.5f;
        /// <summary>
        /// Wait after the turn trigger when the boss is already near a basket point.
        /// </summary>
        public float TurnDuration = 0.5f;

        [Header("Side Smash")]
        public string SideSmashAnim = "SideAttack";
        public float SideSmashDuration = 2f;

        public string JumpAnim = "JumpAttack";
        /// <summary>
        /// Basket points that the fish jump lands on and the throw faces; index 0 decides which way
        /// the boss turns when it does not jump.
        /// </summary>
        [Header("Jump To Fish Basket")]
        public Transform[] FishBasketPoints;
        /// <summary>
        /// Sampled by time fraction and multiplied by JumpHeight to give height above the start;
        /// the target's height is reached only by the snap to finalPos after the loop.
        /// </summary>
        public AnimationCurve JumpHeightCurve;
        public AnimationCurve JumpSpeedCurve;
        public float JumpHeight = 5f;
        public float JumpSpeed = 5f;
        /// <summary>
        /// Length of the fish-basket jump in seconds, because its fraction is elapsed time over
        /// this value.
        /// </summary>
        public float JumpDuration = 2f;

        [Header("Throw Fish")]
        public string ThrowFishAnim = "ThrowFish";
        public float ThrowFishDuration = 2f;

        [Header("Panic")]
        public string PanichAnim = "Panic";
        public float PanicDuration = 2f;

        /// <summary>
        /// Indices used: 0 jump-down, 1 jump smash with the Airborne parameter, 2 side attack, 3
        /// turn and panic, 5 fish throw, 6 hit, 7 encounter start; at least eight entries are
        /// needed.
        /// </summary>
        [Header("SoundObjects")]
        public List<FMODUnity.StudioEventEmitter> SoundObjects;

        /// <summary>
        /// Guards the encounter-start trigger and sound, and is cleared once the main loop begins.
        /// </summary>
        private bool IntroPlayed;

        // Private Variables
        protected bool _playIntroSequence = true;
        protected int _introSequenceId;
        /// <summary>
        /// Played once per start of the routine: three jump smashes, then a side smash.
        /// </summary>
        protected AIBehavior[] _introSequence = { AIBehavior.JUMP_SMASH, AIBehavior.JUMP_SMASH, AIBehavior.JUMP_SMASH, AIBehavior.SIDE_SMASH };
        protected bool _playAttackSequence;
        /// <summary>
        /// Set when an attack pass finishes, so the next choice is one fish-basket jump.
        /// </summary>
        protected bool _playFishes;
        protected int _attackSequenceId;
        /// <summary>
        /// Replayed after each fish-basket jump, one entry per call.
        /// </summary>
        protected AIBehavior[] _attackSequence = { AIBehavior.JUMP_SMASH, AIBehavior.JUMP_SMASH, AIBehavior.JUMP_SMASH, AIBehavior.SIDE_SMASH, AIBehavior.JUMP_SMASH, AIBehavior.SIDE_SMASH };
        public enum AIBehavior { IDLE, JUMP_SMASH, SIDE_SMASH, JUMP_TO_FISH_BASKET, THROW_FISH, PANIC }
        protected AIBehavior behavior = AIBehavior.IDLE;

        protected override void Initialization()
        {
            base.Initialization();
            // The same sequence state is reset again at the start of BehaviorRoutine.
            _playIntroSequence = true;
            _introSequenceId = 0;
            _playAttackSequence = false;
            _playFishes = false;
            _attackSequenceId = 0;
        }

        protected override IEnumerator BehaviorRoutine()
        {

            yield return new WaitForFixedUpdate();
            behavior = AIBehavior.IDLE;

            float idleTime = Time.time;

            _playIntroSequence = true;
            _introSequenceId = 0;
            _playAttackSequence = false;
            _playFishes = false;
            _attackSequenceId = 0;

            yield return new WaitUntil(() => _isInit);
            StopMelee();
            Move(Vector2.zero);
            _controller.StopUpdate();
            // Clears any queued EncounterEnd trigger before EncounterStart may be set.
            _animator.ResetTrigger("EncounterEnd");
            if (!IntroPlayed)
            {
                IntroPlayed = true;
                _animator.SetTrigger("EncounterStart");
                SoundObjects[7].Play();
            }
            // Knockback immunity is switched on here and not switched off anywhere in this
            // routine.
            ImmuneToKnockback(true);

            FaceDirection(-1);

            // waiting until activated by player being near or activator triggered
            if (StartActivated)
            {
                // This wait uses a fixed radius of 30 instead of DetectRadius.
                yield return new WaitUntil(() => DetectTargetRadius(30, DetectionOriginOffset, TargetLayer));
            }
            else
            {
                yield return new WaitUntil(() => IsActivated());
            }
            _controller.StartUpdate();
            StopMelee();
            PlayAnimation(false, PanichAnim);
            yield return new WaitForSeconds(IntroDelay);
            _animator.Play("022_Idle");
            IntroPlayed = false;
            while (true)
            {


                // Stops movement and skips the rest of the pass until the boss is initialised and
                // active again.
                if (!_isInit || !IsActivated())
                {
                    behavior = AIBehavior.IDLE;
                    Move(Vector2.zero);
                    yield return null;
                    continue;
                }

                var curTime = Time.time;
                switch (behavior)
                {
                    case AIBehavior.IDLE:
                        GravityActive(true);
                        Move(Vector2.zero);
                        // Unlike the other enemy's IDLE, this check does not require the boss to
                        // be grounded.
                        if (curTime - idleTime > IdleDuration && DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
                        {
                            // decide which action to do
                            behavior = DetermineNextBehavior();

                        }
                        break;
                    case AIBehavior.JUMP_SMASH:
                        GravityActive(true);
                        PlayAnimation(true, JumpSmashAnim);
                        SoundObjects[1].Play();
                        SoundObjects[1].SetParameter("Airborne", 1);

                        // Jumps toward the player's side; when the x positions are equal it jumps
                        // right.
                        var jumpDirection = _player.transform.position.x < transform.position.x ? Vector2.left : Vector2.right;
                        Move(jumpDirection);
                        Jump();
                        // The melee starts MeleeDelay seconds into the jump, then the routine
                        // polls each frame until the boss lands.
                        yield return new WaitForSeconds(MeleeDelay);

                        StartMelee();
                        PlayAnimation(false, JumpSmashAnim);
                        do
                        {
                            yield return null;

                        } while (!IsGrounded());
                        SoundObjects[1].SetParameter("Airborne", 0);
                        yield return new WaitForEndOfFrame();
                        GravityActive(true);
                        Move(Vector2.zero);
                        // Chooses the next step right after landing without going through IDLE, so
                        // chained smashes are separated only by the 0.4 s wait.
                        behavior = DetermineNextBehavior();
                        yield return new WaitForSeconds(0.4f);
                        break;
                    case AIBehavior.SIDE_SMASH:
                        GravityActive(true);
                        PlayAnimation(true, SideSmashAnim);
                        yield return new WaitForSeconds(SideSmashDuration);
                        PlayAnimation(false, SideSmashAnim);
                        // Going back to IDLE means the next choice waits IdleDuration and needs a
                        // target in range.
                        behavior = AIBehavior.IDLE;
                        idleTime = Time.time;
                        break;
                    case AIBehavior.JUMP_TO_FISH_BASKET:
                        GravityActive(false);
                        // If the basket point nearest the player is within 5 units of the boss,
                        // the boss turns in place; otherwise it leaps onto that point.
                        var nearestPoint = GetClosestPoint(FishBasketPoints, _player.transform.position);
                        if (Vector2.Distance(transform.position, nearestPoint.position) < 5f)
                        {
                            var furthestPoint = GetFurthestPoint(FishBasketPoints, transform.position);
                            // Faces right when the furthest point is the first array entry, and
                            // left otherwise.
                            if (furthestPoint == FishBasketPoints[0])
                            {
                                FaceDirection(1);
                            }
                            else
                            {
                                FaceDirection(-1);
                            }
                            _animator.SetTrigger("SmashTurn");
                            SoundObjects[3].Play();
                            yield return new WaitForSeconds(TurnDuration);
                            behavior = AIBehavior.THROW_FISH;
                            idleTime = Time.time;
                        }


                        else
                        {
                            PlayAnimation(true, JumpAnim);
                            FaceTarget(nearestPoint.transform.position);
                            StartMelee();
                            Vector3 initialPos = transform.position;
                            Vector3 finalPos = nearestPoint.transform.position;
                            finalPos.z = transform.position.z;

                            // The fraction is elapsed time over JumpDuration, clamped to 0.01..1,
                            // and each position uses the fraction from before this frame's update;
                            // for example, 2 s at 60 fps takes about 120 frames.
                            float jumpTime = 0f;
                            float distancePercent = 0.01f;

                            while (distancePercent < 1)
                            {
                                float newJumpPositionX = Mathf.Lerp(initialPos.x, finalPos.x, distancePercent);
                                float newJumpPositionY = JumpHeightCurve.Evaluate(distancePercent) * JumpHeight + initialPos.y;
                                jumpTime = jumpTime + Time.deltaTime;
                                distancePercent = jumpTime / JumpDuration;
                                distancePercent = Mathf.Clamp(distancePercent, 0.01f, 1f);
                                transform.position = new Vector3(newJumpPositionX, newJumpPositionY, transform.position.z);
                                yield return null;

                            }
                            // Snaps onto the point, including its height, which the curve loop
                            // never uses.
                            transform.position = finalPos;
                            PlayAnimation(false, JumpAnim);
                            StopMelee();
                            behavior = AIBehavior.THROW_FISH;
                            GravityActive(true);
                            // A fixed one-second pause after landing before the throw.
                            yield return new WaitForSeconds(1f);
                        }
                        break;
                    case AIBehavior.THROW_FISH:
                        GravityActive(true);
                        var furthestBasketPoint = GetFurthestPoint(FishBasketPoints, transform.position);
                        FaceTarget(furthestBasketPoint.transform.position);
                        // The sprite is flipped for the throw and unflipped when it ends.
                        _spriteRenderer.flipX = true;
                        yield return null;
                        PlayAnimation(true, ThrowFishAnim);

                        yield return new WaitForSeconds(ThrowFishDuration);
                        PlayAnimation(false, ThrowFishAnim);
                        _spriteRenderer.flipX = false;
                        // Clears any Damage trigger queued during the throw.
                        _animator.ResetTrigger("Damage");
                        behavior = AIBehavior.PANIC;

                        break;
                    case AIBehavior.PANIC:
                        SoundObjects[3].Play();
                        GravityActive(true);
                        PlayAnimation(true, PanichAnim);

                        yield return new WaitForSeconds(PanicDuration);
                        PlayAnimation(false, PanichAnim);
                        behavior = AIBehavior.IDLE;
                        idleTime = Time.time;
                        SoundObjects[3].Stop();
                        break;
                }

                yield return null;
            }
        }
        /// <summary>
        /// Shakes the camera and sets the smash sound's Airborne parameter back to 0.
        /// </summary>
        public void SFXJumpSmashLanding()
        {
            TCM_SlamShake();
            SoundObjects[1].SetParameter("Airborne", 0);
        }

        public void SFXGethit()
        {
            SoundObjects[6].Play();
        }
        public override void StartShoot()
        {
            base.StartShoot();
        }

        public void SFXSideAttack()
        {
            SoundObjects[2].Play();
        }



        /// <summary>
        /// Each call uses up one step of the sequence state. After the intro, successive calls
        /// return JUMP_SMASH three times, SIDE_SMASH, JUMP_SMASH, SIDE_SMASH, then
        /// JUMP_TO_FISH_BASKET, then the attack sequence again from its start.
        /// </summary>
        protected AIBehavior DetermineNextBehavior()
        {
            AIBehavior newBehavior = AIBehavior.IDLE;
            if (_playIntroSequence)
            {
                newBehavior = _introSequence[_introSequenceId];
                _introSequenceId++;
                // After the last intro entry is returned, later calls go to the attack branches.
                if (_introSequenceId >= _introSequence.Length)
                {
                    _playIntroSequence = false;
                    _introSequenceId = 0;
                }

            }
            else if (_playAttackSequence)
            {
                newBehavior = _attackSequence[_attackSequenceId];
                _attackSequenceId++;
                // Ending a pass queues the fish jump and rewinds the attack index.
                if (_attackSequenceId >= _attackSequence.Length)
                {
                    _playAttackSequence = false;
                    _playFishes = true;
                    _attackSequenceId = 0;
                }
            }
            else if (!_playFishes)
            {
                // Starts a new attack pass and returns its first entry in the same call.
                _playAttackSequence = true;
                newBehavior = _attackSequence[_attackSequenceId];
                _attackSequenceId++;
            }
            else
            {
                _playFishes = false;
                return AIBehavior.JUMP_TO_FISH_BASKET;
            }
            return newBehavior;
        }

        protected virtual void OnDrawGizmosSelected()
        {
            DrawDetectionRadiusGizmo(Color.yellow, DetectRadius, DetectionOriginOffset);
        }
        /// <summary>
        /// Stops the index 7 sound that BehaviorRoutine started with EncounterStart, restarts
        /// controller updates and sets the end trigger.
        /// </summary>
        public void TCM_Jumpdown()
        {
            SoundObjects[0].Play();
            SoundObjects[7].Stop();
            _controller.StartUpdate();
            _animator.SetTrigger("EncounterEnd");
            PlayAnimation(true, PanichAnim);
        }
        public void TCM_SlamShake()
        {
            SmashShake.GenerateImpulse();
        }
        public void TCM_ThrowFishSFX()
        {
            SoundObjects[5].Play();
        }
    }
}
