/*
 * Projectile that picks a horizontal direction away from the first player once per activation and
 * only then starts moving. Update keeps calling SetDirection every frame and skips the base
 * movement until a player is found, and OnEnable clears the flag so each pooled reuse aims again.
 */
using UnityEngine;

using MoreMountains.CorgiEngine;
using MoreMountains.Tools;

namespace SyviNo
{
    public class TCM_ProjectileReflectPlayer : Projectile
    {
        protected Character _player;
        private bool b_doOnce;

        /// <summary>
        /// If the player is to the right of the projectile it flies left; otherwise, including when
        /// both share the same x, it flies right.
        /// </summary>
        public void SetDirection()
        {
            _player = LevelManager.Instance.Players[0];
            if (_player != null)
            {
                // determine direction based on player
                if (_player.transform.position.x > transform.position.x)
                {
                    Direction = Vector3.left;
                }
                else
                {
                    Direction = Vector3.right;
                }
                b_doOnce = true;
            }            
        }

        /// <summary>
        /// Each life from the pool looks for the player again
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            b_doOnce = false;
        }

        protected override void Update()
        {
            if (!b_doOnce)
            {
                SetDirection();
                return;
            }

            base.Update();
        }
    }
}
