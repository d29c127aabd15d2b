/*
 * Drives a ranged enemy as a coroutine state machine that idles until the player is near, patrols
 * back and forth, then casts an ice wall and launches it. Patrol reverses at walls and holes.
 * After PatrolDuration it returns to idle if the player has left the radius, or casts once a line
 * check sees the player. The cast spawns the wall projectile frozen, with its speed, acceleration
 * and collider held back and its position pinned to the spawn point, and LAUNCH restores the saved
 * values so it moves off. Cast and launch each run inside a single loop pass through timed waits.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.CorgiEngine;
using FMODUnity;

namespace SyviNo
{
    public class TCM_020JudgyAccountantAI : TCM_EnemyAI
    {
        public enum AIBehavior
        {
            IDLE,
            PATROL,
            CAST,
            LAUNCH
        }

        /// <summary>
        /// TargetLayer marks the player for the radius and line checks; ObstacleLayer is passed to
        /// the line check that decides whether to cast.
        /// </summary>
        public LayerMask TargetLayer;
        public LayerMask ObstacleLayer;
        
        [Header("Detection")]
        public float DetectRadius = 5f;
        public Vector3 DetectionOriginOffset = new(0f, 0f, 0f);
        
        [Header("Idle")]
        public float IdleDuration = 3f;
        
        [Header("Patrol")]
        public float waitBeforePatrol;
        public float WallHoleDetectDistance = 5;
        /// <summary>
        /// Horizontal offset of the hole check ahead; its vertical offset comes from
        /// DetectionOriginOffset.
        /// </summary>
        public float HoleOffsetCheck = 5;
        /// <summary>
        /// Minimum patrol time before the routine may idle or cast.
        /// </summary>
        public float PatrolDuration = 3f;

        [Header("Cast Ice Wall")]
        public float BeforeCastDuration;
        public float CastDuration = 1f;
        public string CastAnim = "Cast";
        /// <summary>
        /// When false, the spawned wall keeps its own speed and collider and is not pinned to the
        /// spawn point during the cast.
        /// </summary>
        public bool WallProjectile = true;
        public Transform SpawnPoint;
        public Projectile IceWallPrefab;
        [Header("Turn")]
        public bool TurnAnimation;
        /// <summary>
        /// Pause after the Turn trigger when patrol reverses, used only if TurnAnimation is set.
        /// </summary>
        public float f_TurnDuration;

        [Header("Launch Ice Wall")]
        public float LaunchDelay = 0.5f;
        public float WaitAfterLaunch = 0.5f;
        public string LaunchAnim = "Launch";

        [Header("SoundObjects")]
        public List<StudioEventEmitter> SoundObjects;
        protected bool HitSound;

        protected AIBehavior behavior;

        /// <summary>
        /// Latest spawned wall, plus the speed and acceleration taken from it at cast time and
        /// restored at launch.
        /// </summary>
        protected Projectile _iceWall;
        protected float _iceWallSpeed;
        protected float _iceWallAccel;
        
        protected override void Initialization()
        {
            base.Initialization();
        }

        protected override IEnumerator BehaviorRoutine()
        {
            yield return new WaitForFixedUpdate();

            behavior = AIBehavior.IDLE;

            Vector2 moveDirection = Vector2.right;

            float idleTime = Time.time;
            float patrolTime = 0f;

            yield return new WaitUntil(() => _isInit);

            // The controller stays paused until activation; the same activation rule as the giant
            // applies before StartUpdate below.
            _controller.StopUpdate();


            SoundObjects[0].Stop();
            SoundObjects[1].Stop();

            // The flag keeps the hit handler from being added to OnHit more than once.
            if (!HitSound)
            {
                HitSound = true;
                _health.OnHit += TCM_GetHitSFX;
            }

            //  Detect player within radius to activate
            if (StartActivated)
                yield return new WaitUntil(() => DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer));
            else
                yield return new WaitUntil(() => IsActivated());
            _controller.StartUpdate();

            while (true)
            {
                // While deactivated the state resets to IDLE; waits inside CAST and LAUNCH don't
                // come back to this check until they finish.
                if (!_isInit || !IsActivated())
                {
                    behavior = AIBehavior.IDLE;
                    Move(Vector2.zero, true);
                    yield return null;
                    continue;
                }

                float currentTime = Time.time;

                switch (behavior)
                {
                    case AIBehavior.IDLE:
                        ImmuneToKnockback(false);
                        Move(Vector2.zero, true);

                        // Needs IdleDuration since idleTime and the player inside the radius;
                        // patrol then starts toward the player's side by x.
                        if (currentTime - idleTime > IdleDuration && DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
                        {
                            behavior = AIBehavior.PATROL;
                            if(waitBeforePatrol > 0)
                            {
                                _animator.SetTrigger("StartWalk");
                                yield return new WaitForSeconds(waitBeforePatrol);
                            }
                            patrolTime = Time.time;
                            moveDirection = _player.transform.position.x < transform.position.x ? Vector2.left : Vector2.right;
                        }

                        break;

                    case AIBehavior.PATROL:
                        ImmuneToKnockback(false);
                        Move(moveDirection, true);
                        FaceDirection(moveDirection.x);

                        // A wall or hole ahead flips the direction; with TurnAnimation the new
                        // direction is sent and the routine pauses for f_TurnDuration.
                        if (DetectWall(true, false, DetectionOriginOffset, WallHoleDetectDistance) || DetectHole(true, false, new Vector2(HoleOffsetCheck, DetectionOriginOffset.y), WallHoleDetectDistance))
                        {
                            moveDirection *= -1f;
                            if(TurnAnimation)
                            {
                                _animator.SetTrigger("Turn");
                                Move(moveDirection, true);
                                yield return new WaitForSeconds(f_TurnDuration);
                            }
                        }

                        // Once PatrolDuration has passed these checks run every frame; if the
                        // player is in the radius but the line check misses, patrol goes on.
                        if (currentTime - patrolTime >= PatrolDuration)
                        {
                            if (!DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
                            {
                                behavior = AIBehavior.IDLE;
                                idleTime = Time.time;
                            } else if(DetectTargetLine(1f, DetectRadius, DetectionOriginOffset, DetectRayMethod.RAY, true, true, false, false, TargetLayer, ObstacleLayer))
                            {
                                behavior = AIBehavior.CAST;
                            }
                        }

                        break;

                    case AIBehavior.CAST:
                        // Knockback immunity set here lasts through LAUNCH until PATROL or IDLE
                        // turn it off again.
                        ImmuneToKnockback(true);
                        Move(Vector2.zero, true);
                        FaceTarget(_player.transform.position);
                        PlayAnimation(true, CastAnim);
                        SoundObjects[0].Play();

                        if (BeforeCastDuration > 0)
                            yield return new WaitForSeconds(BeforeCastDuration);

                        // Fire direction follows facing after FaceTarget and the optional pre-cast
                        // wait.
                        Vector3 direction = _character.IsFacingRight ? Vector2.right : Vector2.left;

                        _iceWall = Instantiate(IceWallPrefab, SpawnPoint.position, Quaternion.identity);

                        // The wall's x scale sign is set to match the caster's facing, keeping its
                        // size.
                        if (_character.IsFacingRight)
                            _iceWall.transform.localScale = new Vector3(Mathf.Abs(_iceWall.transform.localScale.x), _iceWall.transform.localScale.y, _iceWall.transform.localScale.z);
                        else
                            _iceWall.transform.localScale = new Vector3(-Mathf.Abs(_iceWall.transform.localScale.x), _iceWall.transform.localScale.y, _iceWall.transform.localScale.z);

                        // Speed and acceleration are saved and zeroed and the collider disabled,
                        // so the wall sits harmlessly until LAUNCH restores them.
                        if (WallProjectile)
                        {
                            _iceWallSpeed = _iceWall.Speed;
                            _iceWallAccel = _iceWall.Acceleration;

                            _iceWall.Speed = 0f;
                            _iceWall.Acceleration = 0f;
                            _iceWall.SetDirection(direction, Quaternion.identity);

                            _iceWall.GetComponent<BoxCollider2D>().enabled = false;
                        }

                        //  one frame
                        yield return null;

                        // After one frame, the wall is moved back onto SpawnPoint each frame for
                        // CastDuration, so it follows the caster.
                        if (CastDuration > 0 && WallProjectile)
                        {
                            float startTime = Time.time;
                            while (Time.time - startTime < CastDuration)
                            {
                                _iceWall.transform.position = SpawnPoint.position;
                                yield return null;
                            }
                        }

                        PlayAnimation(false, CastAnim);
                        behavior = AIBehavior.LAUNCH;

                        break;
                    
                    case AIBehavior.LAUNCH:
                        PlayAnimation(true, LaunchAnim);
                        yield return new WaitForSeconds(LaunchDelay);
                        PlayAnimation(false, LaunchAnim);

                        // Unity's object check skips a wall destroyed during the waits.
                        if (_iceWall && WallProjectile)
                        {
                            _iceWall.GetComponent<BoxCollider2D>().enabled = true;

                            _iceWall.Speed = _iceWallSpeed;
                            _iceWall.Acceleration = _iceWallAccel;
                        }

                        yield return new WaitForSeconds(WaitAfterLaunch);

                        _animator.ResetTrigger("Damage");
                        
                        // After a launch the routine goes straight back to PATROL with a fresh
                        // patrolTime, so another cast needs a full PatrolDuration first.
                        behavior = AIBehavior.PATROL;
                        if (waitBeforePatrol > 0)
                        {
                            _animator.SetTrigger("StartWalk");
                            yield return new WaitForSeconds(waitBeforePatrol);
                        }
                        patrolTime = Time.time;
                        break;

                    default:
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
        /// Plays emitter 2; emitter 0 is the cast sound and emitter 1 the walk sound.
        /// </summary>
        public void TCM_GetHitSFX()
        {
            SoundObjects[2].Play();
        }

        public void WalkSound()
        {
            SoundObjects[1].Play();
        }

        /// <summary>
        /// Plays any emitter by position; the index must be within SoundObjects.
        /// </summary>
        public void TCM_PlaySound(int index)
        {
            SoundObjects[index].Play();
        }
    }
}
