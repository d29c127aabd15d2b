using System.Collections;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;
using FMODUnity;
using System.Collections.Generic;

namespace SyviNo
{
    /// <summary>
    /// Stationary enemy. After IdleDuration, if the player is inside DetectRadius and on a
    /// horizontal ray, it shoots for up to ShootDuration.
    /// </summary>
    public class TCM_011PaperThrowerAdminAI : TCM_EnemyAI
    {
        /// the current behavior
        public enum AIBehavior { IDLE, SHOOT };

        /// the distance at which to detect the player
        public float DetectRadius = 5f;
        /// the offset to apply to detection
        public Vector3 DetectionOriginOffset = new Vector3(0f, 0f, 0f);
        /// the layer that our target (player) is on
        public LayerMask TargetLayer;
        /// the duration in seconds for this enemy to wait when in idle state
        public float IdleDuration = 3f;

        /// the duration in seconds of the shooting cycle
        public float ShootDuration = 1f;
        /// <summary>
        /// Vector3.zero means "not yet recorded". The first Initialization stores the spawn point,
        /// and later calls keep it.
        /// </summary>
        private Vector3 RespawnLocale = Vector3.zero;

        [Header("Sound Objects")]
        public List<StudioEventEmitter> soundObjects;
        protected bool HitSound = false;

        /// <summary>
        /// Raycast used to check that the player is present for aiming 
        /// </summary>
        public LayerMask playerLayer;
        protected AIBehavior behavior;
        private bool CancleOut = false;
        private RaycastHit2D ray;

        protected override void Initialization()
        {
            base.Initialization();
            // Getting hit sets CancleOut, which ends the current shooting wait early.
            _health.OnHit += GetHitCancle;
            if (RespawnLocale == Vector3.zero)
            {
                RespawnLocale = this.transform.position;
            }
        }

        /// <summary>
        /// The main behavior loop of the enemy AI.
        /// </summary>
        /// <returns></returns>
        protected override IEnumerator BehaviorRoutine()
        {
            // waiting for Corgi Engine to finish initialization
            yield return new WaitForFixedUpdate();

            // waiting for is Init to be true on TCM_EnemyAI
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

            // permits the paper thrower to idle normally.
            Move(Vector2.zero);
            // The enemy snaps back to the spawn point and leaves the shooting state and sound, so
            // each run begins in a plain idle.
            this.transform.position = RespawnLocale;
            StopShoot();
            PlayAnimation(false, "Shoot");
            soundObjects[0].Stop();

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

            behavior = AIBehavior.IDLE;

            // Both timers start at activation, so the first shot comes no sooner than IdleDuration
            // after it.
            float idleTime = Time.time;
            float shootTime = Time.time;

            while (true)
            {
                // Deactivation resets behavior but not idleTime. If IdleDuration has already
                // passed, a shot can start right after reactivation.
                if (!_isInit || !IsActivated())
                {
                    behavior = AIBehavior.IDLE;
                    yield return null;
                    continue;
                }

                float currentTime = Time.time;

                //manage AI behavior
                //Idle is presented as a timer before the paper thrower shoots its file. player collision there comes with some damage.
                //Shoot is the act of shooting a file and activating the projectile signal
                CancleOut = false;
                switch (behavior)
                {
                    case AIBehavior.IDLE:
                        if (currentTime - idleTime > IdleDuration && DetectTargetRadius(DetectRadius, DetectionOriginOffset, TargetLayer))
                        {
                            // The ray checks right first, then left, up to DetectRadius. Only a
                            // hit on playerLayer turns the enemy toward the player and starts a
                            // shot.
                            ray = Physics2D.Raycast(transform.position, Vector2.right, DetectRadius, playerLayer);
                            if(ray.collider != null)
                            {
                                FaceTarget(_player.transform.position);
                                behavior = AIBehavior.SHOOT;
                                shootTime = Time.time;
                            }
                            else
                            {
                                ray = Physics2D.Raycast(transform.position, Vector2.left, DetectRadius, playerLayer);
                                if (ray.collider != null)
                                {
                                    FaceTarget(_player.transform.position);
                                    behavior = AIBehavior.SHOOT;
                                    shootTime = Time.time;
                                }
                            }
                        }
                        break;

                    case AIBehavior.SHOOT:
                        soundObjects[0].Play();
                        PlayAnimation(true, "Shoot");
                        StartShoot();
                        CancleOut = false;
                        // Example: with ShootDuration 1, shooting stops on the first frame at
                        // least 1 s after shootTime. A hit ends it sooner through CancleOut.
                        while(currentTime - shootTime < ShootDuration && !CancleOut)
                        {
                            currentTime = Time.time;
                            yield return null;
                        }
                        StopShoot();
                        PlayAnimation(false, "Shoot");
                        behavior = AIBehavior.IDLE;
                        idleTime = Time.time;
                        soundObjects[0].Stop();

                        break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Subscribed to OnHit in Initialization.
        /// </summary>
        public void GetHitCancle()
        {
            CancleOut = true;
        }

        public void IdleSound()
        {
            soundObjects[1].Play();
        }

        /// <summary>
        /// Entry 0 is the shooting sound, 1 the idle sound and 2 the hit sound, so the list needs
        /// at least three entries.
        /// </summary>
        public void TCM_GetHitSFX()
        {
            soundObjects[2].Play();
        }

        #region GIZMOS  
        protected virtual void OnDrawGizmosSelected()
        {
            DrawDetectionRadiusGizmo(Color.yellow, DetectRadius, DetectionOriginOffset);
            
        }
    }
        #endregion
}
