/*
 * Drives a stationary enemy as a coroutine state machine that idles, raises pooled blocks out of
 * the ground beneath the player, and then hops between a cycle of jump points. Before each hop it
 * spawns one more block under itself. BehaviorRoutine waits for initialization and activation,
 * then loops forever, switching on the behavior field and yielding at least once per pass. Every
 * spawned block is recorded in _blocks, so OnPlayerRespawn can deactivate them all; it is
 * subscribed to the player's Health.OnRevive in Initialization and removed in OnDestroy.
 * HitOutOfAirBool interrupts a jump midway and sends the routine to FALL.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using UnityEngine;

namespace SyviNo
{
    public class TCM_038BlockSpawnerAI : TCM_EnemyAI
    {
        [Header("Detection")]
        public float DetectRadius = 5f;
        public Vector3 DetectionOriginOffset = new Vector3(0, 0, 0);
        public LayerMask TargetLayer;
        [Header("Idle")]
        public float DelayStart = 0f;
        public float IdleDuration = 3f;
        [Header("Attack")]
        public MMObjectPooler BlockObjectPooler;
        public LayerMask GroundLayer;
        public int AttackCount = 3;
        public float BlockSpeed = 10f;
        /// <summary>
        /// Vertical offsets added to the ground hit point. Spawning uses GroundStartOffset, so with
        /// ground at y = 2 and the default -5, a block appears at y = -3, below the surface.
        /// </summary>
        public float GroundStartOffset = -5f;
        public float GroundEndOffset = 5f;
        public string AttackAnim = "Attack";
        public float SpawnDelay = 0.2f;
        public float AttackCooldown = 1f;
        [Header("Jump")]
        public Transform[] JumpPoints;
        /// <summary>
        /// Jump curves are sampled by the fraction of the segment covered, from 0 to 1. Height
        /// curves scale the vertical rise or drop, and speed curves scale JumpSpeed in units per
        /// second.
        /// </summary>
        public AnimationCurve JumpHeightCurve;
        public AnimationCurve LandHeightCurve;
        public AnimationCurve JumpSpeedCurve;
        public AnimationCurve LandSpeedCurve;
        public string JumpAnim = "Jump";
        /// <summary>
        /// Extra height of the apex above the midpoint between the start and target heights.
        /// </summary>
        public float JumpHeight = 5f;
        public float JumpDelay = 0.6f;
        public float JumpSpeed = 5f;
        public float JumpDuration = 2f;

        /// <summary>
        /// Index of the next jump point to use; reset to 0 each time BehaviorRoutine starts.
        /// </summary>
        protected int _jumpPointId = 0;
        protected Transform _currentJumpPoint;

        [Header("Sound Objects")]
        public List<StudioEventEmitter> SoundObjects;

        /// <summary>
        /// Blocks this enemy took from the pool, kept so a player respawn can deactivate them.
        /// Being a set, it holds a pooled object only once even if it is handed out again.
        /// </summary>
        protected HashSet<GameObject> _blocks = new HashSet<GameObject>();
        /// <summary>
        /// When true during a jump, the flight loop breaks, gravity returns and the state becomes
        /// FALL. It is cleared on activation and at the start of each flight segment.
        /// </summary>
        bool HitOutOfAirBool = false;
        public enum AIBehavior { IDLE, ATTACK, JUMP, FALL }
        protected AIBehavior behavior;

        /// <summary>
        /// Unsubscribes the respawn handler so the player's Health stops calling into this
        /// destroyed enemy.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (_player)
            {
                _player.GetComponent<Health>().OnRevive -= OnPlayerRespawn;
            }
        }

        /// <summary>
        /// Resets the block set and subscribes to player revival. _player is dereferenced right
        /// after base.Initialization, so it must be set by then. Removing before adding keeps a
        /// repeated Initialization from registering the handler twice, which would run
        /// OnPlayerRespawn twice per revive.
        /// </summary>
        protected override void Initialization()
        {
            base.Initialization();
            Health playerHealth = _player.GetComponent<Health>();
            _blocks = new HashSet<GameObject>();
            playerHealth.OnRevive -= OnPlayerRespawn;
            playerHealth.OnRevive += OnPlayerRespawn;
        }

        /// <summary>
        /// The final yield of each pass matters: the IDLE case never yields on its own, so without
        /// it the loop would spin forever within one frame.
        /// </summary>
        protected override IEnumerator BehaviorRoutine()
        {
            yield return new WaitForFixedUpdate();
            behavior = AIBehavior.IDLE;
            float idleTime = Time.time;
            float attackTime = Time.time;
            int attackNum = 0;

            // Wait for activation
            yield return new WaitUntil(() => _isInit);
            // Jumping restarts from the first point each time the routine starts.
            _jumpPointId = 0;

            Move(Vector2.zero);
            _controller.StopUpdate();

            // StartActivated enemies wake when a target enters the detection radius; all others
            // wait for IsActivated.
            if (StartActivated)
                yield return new WaitUntil(() => DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer));
            else
                yield return new WaitUntil(() => IsActivated());

            _controller.StartUpdate();
            HitOutOfAirBool = false;

            if (DelayStart != 0)
                yield return new WaitForSeconds(DelayStart);

            idleTime = Time.time;
            // Should be active at this point
            while (true)
            {
                float currentTime = Time.time;

                switch (behavior)
                {
                    // Idle for certain amount of time then go into attack mode ==========================
                    case AIBehavior.IDLE:
                        Move(Vector2.zero);
                        // After IdleDuration seconds, attack only if a target is still in range;
                        // otherwise stay idle and recheck every frame.
                        if (currentTime - idleTime > IdleDuration)
                        {
                            if (DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
                            {
                                behavior = AIBehavior.ATTACK;
                                attackNum = 0;
                                attackTime = Time.time;
                            }
                        }
                        break;

                    case AIBehavior.ATTACK:
                        // Losing the target from the radius goes straight to JUMP rather than
                        // IDLE.
                        if (DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
                        {
                            // Cast 100 units straight down from the player on GroundLayer to find
                            // the surface the block should rise out of.
                            RaycastHit2D ray = MMDebug.RayCast(_player.transform.position, Vector2.down, 100, GroundLayer, Color.red, true);
                            if (ray.collider)
                            {
                                // Animation Start ============
                                FaceTarget(_player.transform.position);
                                _animator.SetTrigger(AttackAnim);
                                yield return new WaitForSeconds(SpawnDelay);

                                // Spawn block ============
                                Vector3 spawnPos = ray.point + new Vector2(0, GroundStartOffset);
                                Vector3 endPos = ray.point + new Vector2(0, GroundEndOffset);
                                GameObject block = BlockObjectPooler.GetPooledGameObject();
                                // The pooled object is positioned before SetActive, so it becomes
                                // active already at the spawn point.
                                block.transform.position = spawnPos;
                                block.SetActive(true);

                                _blocks.Add(block);

                                yield return new WaitForSeconds(AttackCooldown);

                                attackNum++;
                            }
                            else if (currentTime - attackTime > 1)
                            {
                                // If no ground is found under the player for more than a second
                                // since the last spawn, give up and return to idle.
                                behavior = AIBehavior.IDLE;
                                idleTime = Time.time;
                            }

                            // After AttackCount spawns (three by default), switch to jumping. A
                            // successful spawn below that count restarts the one-second no-ground
                            // timer.
                            if (attackNum >= AttackCount)
                            {
                                behavior = AIBehavior.JUMP;
                            }
                            else if (ray.collider)
                            {
                                attackTime = Time.time;
                            }
                        }
                        else
                            behavior = AIBehavior.JUMP;
                        break;

                    // Go to the other points while firing blocks ================
                    case AIBehavior.JUMP:
                        // Before hopping, play the attack animation and raise one block under the
                        // enemy's own position.
                        PlayAnimation(true, AttackAnim);
                        yield return new WaitForSeconds(SpawnDelay);

                        RaycastHit2D groundRay = MMDebug.RayCast(transform.position, Vector2.down, 100, GroundLayer, Color.red, true);
                        Vector3 blockSpawnPos = groundRay.point + new Vector2(0, GroundStartOffset);
                        Vector3 blockEndPos = groundRay.point + new Vector2(0, GroundEndOffset);
                        GameObject jumpBlock = BlockObjectPooler.GetPooledGameObject();
                        jumpBlock.transform.position = blockSpawnPos;
                        jumpBlock.SetActive(true);

                        _blocks.Add(jumpBlock);
                        yield return new WaitForSeconds(JumpDelay);

                        // The airborne sound plays with its Airborne parameter at 1 for the flight
                        // and is set back to 0 afterwards.
                        SoundObjects[2].SetParameter("Airborne", 1);
                        SoundObjects[2].Play();

                        ImmuneToKnockback();
                        GravityActive(false);
                        PlayAnimation(true, JumpAnim);
                        // Take the current point and advance the index with wraparound. With three
                        // points, the order is 0, 1, 2, 0 and so on.
                        _currentJumpPoint = JumpPoints[_jumpPointId];
                        _jumpPointId = (_jumpPointId + 1) % JumpPoints.Length;

                        // jump to the first point
                        // local variables
                        Vector3 JumpInitialPos = transform.position;
                        Vector3 JumpFinalPos;
                        // The first segment flies to an apex halfway across in x. For a start at
                        // (0, 0), a point at (10, 2) and a JumpHeight of 5, the apex is (5, 1 + 5)
                        // = (5, 6).
                        JumpFinalPos.x = Mathf.Lerp(JumpInitialPos.x, _currentJumpPoint.position.x, 0.5f);
                        JumpFinalPos.y = (_currentJumpPoint.position.y + JumpInitialPos.y) / 2 + JumpHeight;
                        JumpFinalPos.z = transform.position.z;

                        float JumpFullDistance = Vector2.Distance(JumpInitialPos, JumpFinalPos);
                        float JumpDistanceTraveled = 0f;
                        // Starting at 0.01 instead of 0 means the first speed sample reads the
                        // curve just past its start. A speed curve that is zero at 0 therefore
                        // still gets the jump moving.
                        float JumpDistancePercent = 0.01f;
                        // Vertical rise from start to apex, scaled by JumpHeightCurve. A curve
                        // running from 0 to 1 lifts the enemy from start height to apex height.
                        float JumpMidPointY = JumpFinalPos.y - JumpInitialPos.y;

                        HitOutOfAirBool = false;
                        while (JumpDistancePercent < 1)
                        {
                            // Each frame, distance grows by the curve-scaled speed times frame
                            // time, and the covered fraction sets x linearly and y through the
                            // curve. The loop ends when the clamped fraction reaches 1.
                            float currentJumpSpeedCurve = JumpSpeedCurve.Evaluate(JumpDistancePercent) * JumpSpeed;
                            JumpDistanceTraveled += currentJumpSpeedCurve * Time.deltaTime;
                            JumpDistancePercent = JumpDistanceTraveled / JumpFullDistance;
                            JumpDistancePercent = Mathf.Clamp(JumpDistancePercent, 0, 1);

                            float currentJumpXPos = Mathf.Lerp(JumpInitialPos.x, JumpFinalPos.x, JumpDistancePercent);
                            float currentJumpYPos = (JumpHeightCurve.Evaluate(JumpDistancePercent) * JumpMidPointY) + JumpInitialPos.y;
                            transform.position = new Vector3(currentJumpXPos, currentJumpYPos, transform.position.z);

                            if (HitOutOfAirBool)
                            {
                                GravityActive(true);
                                break;
                            }

                            yield return new WaitForEndOfFrame();
                        }

                        if (HitOutOfAirBool)
                        {
                            SoundObjects[2].Stop();
                            behavior = AIBehavior.FALL;
                        }
                        else
                        {
                            // land to the point
                            JumpInitialPos = transform.position;
                            // The second segment drops from wherever the first ended down to the
                            // jump point itself.
                            JumpFinalPos = _currentJumpPoint.position;

                            // Here the height curve is offset from the target height, so a
                            // LandHeightCurve going from 1 to 0 carries the enemy from the apex
                            // down to the point.
                            JumpMidPointY = JumpInitialPos.y - JumpFinalPos.y;
                            JumpFullDistance = Vector2.Distance(JumpInitialPos, JumpFinalPos);
                            JumpDistanceTraveled = 0f;
                            JumpDistancePercent = 0.01f;

                            HitOutOfAirBool = false;
                            while (JumpDistancePercent < 1)
                            {
                                float currentLandSpeedCurve = LandSpeedCurve.Evaluate(JumpDistancePercent) * JumpSpeed;
                                JumpDistanceTraveled += currentLandSpeedCurve * Time.deltaTime;
                                JumpDistancePercent = JumpDistanceTraveled / JumpFullDistance;
                                JumpDistancePercent = Mathf.Clamp(JumpDistancePercent, 0, 1);

                                float currentJumpXPos = Mathf.Lerp(JumpInitialPos.x, JumpFinalPos.x, JumpDistancePercent);
                                float currentJumpYPos = (LandHeightCurve.Evaluate(JumpDistancePercent) * JumpMidPointY) + JumpFinalPos.y;
                                transform.position = new Vector3(currentJumpXPos, currentJumpYPos, transform.position.z);

                                if (HitOutOfAirBool)
                                {
                                    GravityActive(true);
                                    break;
                                }

                                yield return null;
                            }

                            if (HitOutOfAirBool)
                            {
                                behavior = AIBehavior.FALL;
                            }
                            else // No interruption, its OK
                            {
                                // Stop and go back to idle
                                Move(Vector2.zero);
                                // Clear movement and force, then snap exactly onto the point so
                                // the landing leaves no drift.
                                _controller.SetForce(Vector2.zero);
                                transform.position = JumpFinalPos;

                                behavior = AIBehavior.IDLE;
                                idleTime = Time.time;
                            }
                        }

                        // Runs after either outcome, restoring gravity and ending the jump
                        // animation and the airborne sound parameter.
                        GravityActive(true);
                        PlayAnimation(false, JumpAnim);
                        SoundObjects[2].SetParameter("Airborne", 0);

                        break;

                    case AIBehavior.FALL:
                        // Reached after an interrupted jump: gravity brings the enemy down, and it
                        // returns to idle once grounded.
                        ImmuneToKnockback();
                        GravityActive(true);
                        yield return new WaitUntil(() => IsGrounded());

                        PlayAnimation(false, JumpAnim);
                        behavior = AIBehavior.IDLE;
                        idleTime = Time.time;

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
        /// Deactivates every block this enemy spawned and forgets them, so a revived player faces
        /// no leftover blocks.
        /// </summary>
        protected void OnPlayerRespawn()
        {
            foreach (GameObject block in _blocks)
            {
                block.SetActive(false);
            }
            _blocks.Clear();
        }

        // SOUNDS =========================================
        public void TCM_ATTACK()
        {
            SoundObjects[0].Play();
        }

        /// <summary>
        /// Plays the emitter at index 1; index 0 is played by TCM_ATTACK above.
        /// </summary>
        public void TCM_GetHit()
        {
            SoundObjects[1].Play();
        }
    }
}
