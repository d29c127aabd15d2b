using MoreMountains.CorgiEngine;
using MoreMountains.InventoryEngine;
using UnityEngine;

namespace SyviNo
{
    /// <summary>
    /// An upgrade sold in the shop, with the picture the shop's blackboard shows.
    /// Using it gives the player its upgrade.
    /// </summary>
    [CreateAssetMenu(fileName = "Upgrade Item", menuName = "SyviNo/Upgrade Item", order = 1)]
    public class TCM_UpgradeItem : InventoryItem
    {
        public enum Upgrades
        {
            InvulnerableDash,
            Delegation,
            VampireSword,
            LastHitInvulnerability
        }

        [Header("Shop")]
        public Sprite BlackboardIcon;

        [Header("Upgrade")]
        public Upgrades Upgrade;

        /// <summary>
        /// Gives the upgrade to the level's player
        /// </summary>
        public override bool Use()
        {
            // Only the first level player gets the upgrade; with no players this index throws.
            TCM_Player player = LevelManager.Instance.Players[0].GetComponent<TCM_Player>();
            if (!player)
            {
                return false;
            }

            // Each case only sets its flag to true, so using an upgrade twice changes nothing and
            // none is ever removed.
            switch (Upgrade)
            {
                case Upgrades.InvulnerableDash:
                    player.InvulnerableDash = true;
                    break;
                case Upgrades.Delegation:
                    player.Delegation = true;
                    break;
                case Upgrades.VampireSword:
                    player.VampireSword = true;
                    break;
                case Upgrades.LastHitInvulnerability:
                    player.LastHitInvulnerability = true;
                    break;
            }
            // An Upgrade value with no case still reports success.
            return true;
        }
    }
}
