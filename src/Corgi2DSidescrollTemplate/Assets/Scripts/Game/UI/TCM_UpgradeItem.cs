using MoreMountains.InventoryEngine;
using UnityEngine;

namespace SyviNo
{
    /// <summary>
    /// An upgrade sold in the shop, with the picture the shop's blackboard shows
    /// </summary>
    [CreateAssetMenu(fileName = "Upgrade Item", menuName = "SyviNo/Upgrade Item", order = 1)]
    public class TCM_UpgradeItem : InventoryItem
    {
        [Header("Shop")]
        public Sprite BlackboardIcon;
    }
}
