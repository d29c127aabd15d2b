/*
 * Runs a patrolling melee enemy as a coroutine state machine. It stays frozen, with forces and
 * melee cleared, until the player enters DetectRadius (or it is activated). PATROL then walks back
 * and forth at PatrolSpeed, turning at walls and holes. When the line check spots the player, the
 * warrior may turn to face them, then picks CLOSE_ATTACK inside CloseDetectRadius or CHARGE_ATTACK
 * beyond ChargeDetectRadius; both attacks return to PATROL. SoundObjects needs five emitters: 0
 * charge with the Charging parameter, 1 close attack, 2 hit, 3 run, 4 turn.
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
    public class TCM_032DearWarriorAI : TCM_EnemyAI
    {
        public enum AIBehavior
        {
            PATROL, CLOSE_ATTACK, CHARGE_ATTACK
        };

        [Header("Detection")]
        public float CloseDetectRadius = 5f;
        /// <summary>
        /// Minimum distance for a charge, and the range within which a player behind causes a turn;
        /// with both radii at the default 5, a sighted player nearer than 5 gets the close attack
        /// and one further away gets the charge.
        /// </summary>
        public float ChargeDetectRadius = 5f;
        public float DetectRadius = 50f;
        public Vector3 DetectionOriginOffset = new Vector3(0f, 0f, 0f);
        public LayerMask TargetLayer;
        /// <summary>
        /// Passed as the obstacle layer of the player line check.
        /// </summary>
        public LayerMask ObstacleLayer;

        protected AIBehavior behavior = AIBehavior.PATROL;
        [Header("Idle")]
        public float IdleDuration = 3f;
        [Header("Patrol")]
        public float WallHoleDetectDistance = 5f;
        public float HoleOffsetCheck = 5f;
        public float PatrolSpeed = 15f;
        [Header("Turn")]
        public float TurnDuration = 1f;
        public string TurnAnim = "Turn";
        [Header("Charge Attack")]
        public float DelayCharge = 0.25f;
        public float ChargeAttackDuration = 0.5f;
        public float ChargeSpeed = 30f;
        public string ChargeAnim = "ChargeAttack";
        [Header("Close Attack")]
        public float CloseAttackDuration = 0.7f;
        public string CloseAttackAnim = "CloseAttack";
        public int CloseAttackTimes = 2;
        public float CloseAttackInterval = 0.5f;

        [Header("Sound Objects")]
        public List<StudioEventEmitter> SoundObjects;

        protected override void Initialization()
        {
            base.Initialization();
        }

        protected override IEnumerator BehaviorRoutine()
        {
            yield return new WaitForFixedUpdate();
            behavior = AIBehavior.PATROL;

            Vector2 moveDirection = Vector2.right;
            Vector2 currentPlayerDirection = Vector2.right;

            yield return new WaitUntil(delegate {
                return _isInit;
            });
            // Clears forces and melee before freezing the controller for the activation wait.
            _controller.SetForce(Vector2.zero);
            StopMelee();
            _controller.StopUpdate();

            if (StartActivated)
                yield return new WaitUntil(delegate { return DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer); });
            else
                yield return new WaitUntil(delegate { return IsActivated(); });

            _controller.StartUpdate();

            // chargeAttackTime is set again after DelayCharge before it is read.
            float chargeAttackTime = Time.time;
            float closeAttackTime = Time.time;

            while (true)
            {
                float currentTime = Time.time;
                switch (behavior)
                {
                    case AIBehavior.PATROL:
                        _horizontalMovement.MovementSpeed = PatrolSpeed;
                        Move(moveDirection);
                        // Facing follows moveDirection every frame, which overrides the FaceTarget
                        // call made during a turn.
                        FaceDirection(moveDirection.x);
                        // A wall or hole ahead reverses moveDirection after a TurnDuration pause
                        // with emitter 4 playing; this check takes priority over player detection
                        // in the same frame.
                        if (DetectWall(true, false, DetectionOriginOffset, WallHoleDetectDistance, "") 
                            || DetectHole(true, false, new Vector2(HoleOffsetCheck, DetectionOriginOffset.y), WallHoleDetectDistance))
                        {
                            Move(Vector2.zero);
                            PlayAnimation(true, TurnAnim);
                            SoundObjects[4].Play();
                            yield return new WaitForSeconds(TurnDuration);
                            FaceTarget(_player.transform.position);
                            PlayAnimation(false, TurnAnim);
                            moveDirection *= -1;
                        }
                        else if (DetectTargetLine(_boxCollider.size.y, DetectRadius, DetectionOriginOffset, DetectRayMethod.WIDE_RAY, true, true, false, false, TargetLayer, ObstacleLayer))
                        {
                            currentPlayerDirection = _player.transform.position.x < transform.position.x ? Vector2.left : Vector2.right;
                            // The player is behind when on the left while facing right, or on the
                            // right while facing left; a turn only happens if that player is also
                            // within ChargeDetectRadius.
                            if ((currentPlayerDirection.x < 0 && _character.IsFacingRight) || (currentPlayerDirection.x > 0 && !_character.IsFacingRight))
                            {
                                if (DetectTargetRadius(ChargeDetectRadius, DetectionOriginOffset, TargetLayer))
                                {
                                    Move(Vector2.zero);
                                    PlayAnimation(true, TurnAnim);
                                    yield return new WaitForSeconds(TurnDuration);
                                    FaceTarget(_player.transform.position);
                                    PlayAnimation(false, TurnAnim);
                                    moveDirection *= -1;
                                }
                            }
                            
                            // A distance between CloseDetectRadius and ChargeDetectRadius selects
                            // neither attack; with radii 3 and 8, a player 5 away leaves the
                            // warrior patrolling.
                            if (DetectTargetRadius(CloseDetectRadius, DetectionOriginOffset, TargetLayer))
                            {
                                behavior = AIBehavior.CLOSE_ATTACK;
                                closeAttackTime = Time.time;
                            }
                            else if(Vector3.Distance(transform.position, _player.transform.position) > ChargeDetectRadius)
                            {
                                behavior = AIBehavior.CHARGE_ATTACK;
                                chargeAttackTime = Time.time;
                            }
                        }
                        break;

                    case AIBehavior.CHARGE_ATTACK:
                        // The charge direction is fixed here and not updated during the dash.
                        currentPlayerDirection = _player.transform.position.x < transform.position.x ? Vector2.left : Vector2.right;
                        Move(Vector2.zero);
                        FaceTarget(_player.transform.position);
                        PlayAnimation(true, ChargeAnim);
                        _horizontalMovement.MovementSpeed = ChargeSpeed;
                        SoundObjects[0].Play();
                        SoundObjects[0].SetParameter("Charging", 1.0f, false);
                        // Wind-up; the charge timer starts only after it.
                        yield return new WaitForSeconds(DelayCharge);
                        chargeAttackTime = Time.time;

                        // currentTime still holds the time from before the wind-up, so the first
                        // test passes. With DelayCharge 0.25, ChargeAttackDuration 0.5 and a start
                        // at t=5, the dash runs from 5.25 until a recorded frame time reaches
                        // 5.75, or until DetectCollision reports a hit.
                        while (currentTime - chargeAttackTime < ChargeAttackDuration)
                        {
                            currentTime = Time.time;
                            Move(currentPlayerDirection);
                            if(DetectCollision(true, false))
                                break;
                            yield return null;
                        }
                        SoundObjects[0].SetParameter("Charging", 0f, false);
                        // Clears Charging and melee, then returns to PATROL.
                        StopMelee();
                        PlayAnimation(false, ChargeAnim);
                        behavior = AIBehavior.PATROL;
                        break;

                    case AIBehavior.CLOSE_ATTACK:
                        // Swings CloseAttackTimes times, each with melee active for
                        // CloseAttackDuration, then a CloseAttackInterval pause; the defaults 2,
                        // 0.7 and 0.5 take 2.4 s, and a count of zero or less goes straight back
                        // to PATROL.
                        int closeAttackCount = 0;
                        while (closeAttackCount < CloseAttackTimes)
                        {
                            Move(Vector2.zero);
                            PlayAnimation(true, CloseAttackAnim);
                            StartMelee();
                            currentTime = Time.time;
                            yield return new WaitForSeconds(CloseAttackDuration);
                            StopMelee();
                            PlayAnimation(false, CloseAttackAnim);
                            closeAttackCount++;
                            yield return new WaitForSeconds(CloseAttackInterval);
                        }
                        behavior = AIBehavior.PATROL;
                        break;
                }
                
                yield return null;
            }
        }

        protected virtual void OnDrawGizmosSelected()
		{
			DrawDetectionRadiusGizmo(Color.yellow, CloseDetectRadius, DetectionOriginOffset);
            DrawDetectionRadiusGizmo(Color.green, ChargeDetectRadius, DetectionOriginOffset);
            // DetectRadius shares yellow with CloseDetectRadius; green marks ChargeDetectRadius.
            DrawDetectionRadiusGizmo(Color.yellow, DetectRadius, DetectionOriginOffset);
        }

        public void TCM_CloseSound()
        {
            SoundObjects[1].Play();
        }

        public void TCM_GetHitSound()
        {
            SoundObjects[2].Play();
        }

        public void TCM_RunSound()
        {
            SoundObjects[3].Play();
        }
    }
}
