using UnityEngine;

using MoreMountains.CorgiEngine;
using MoreMountains.Tools;

namespace SyviNo
{
    public class TCM_Projectile : Projectile
    {
        [Header("Destroy When Owner Dies")]
        public bool DestroyWithOwner = false;

        protected override void Update()
        {
            base.Update();
            // Runs every frame after the base projectile update.
            CheckIfOwnerAlive();
        }

        void CheckIfOwnerAlive()
        {
            if (_owner == null) return; // owner can change and be null based on enemy

            // if owner died or owner is set to deactivate then projectile destroys
            if (_owner.gameObject.activeInHierarchy == false)
            {
                Destroy();
            }

            // Even while the owner stays active in the hierarchy, the projectile is destroyed once
            // the owner's TCM_EntityAI reports it is not activated.
            if(_owner.gameObject.GetComponent<TCM_EntityAI>().IsActivated() == false)
            {
                Destroy();
            }
        }
    }
}
