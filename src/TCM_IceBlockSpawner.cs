using UnityEngine;

using MoreMountains.CorgiEngine;

namespace SyviNo
{
    public class TCM_IceBlockSpawner : TCM_ProjectileSpawner
    {
        [Header("Ice Block")]
        public PathedProjectile[] InitialIceBlocks;            // Used in case we need to start the spawn with existing blocks

        protected override void Awake()
        {
            base.Awake();

            // Runs after base.Awake, and InitialIceBlocks must be assigned or this loop throws.
            foreach (PathedProjectile p in InitialIceBlocks)
            {
                _projectiles.Add(p);
            }
        }
    }
}
