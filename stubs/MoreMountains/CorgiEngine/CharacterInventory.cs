// Stand-in for the Corgi Engine's CharacterInventory: not the real Corgi Engine. SwitchWeapon (public,
// as in the project's engine copy) equips the next weapon of the main inventory: it goes into the weapon
// inventory's first slot, the weapon it replaces goes back to the main inventory, and an EquipRequest
// event names it.
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.InventoryEngine;

namespace MoreMountains.CorgiEngine
{
    public class CharacterInventory : CharacterAbility
    {
        public string MainInventoryName = "MainInventory";
        public string WeaponInventoryName = "WeaponInventory";

        public virtual void SwitchWeapon()
        {
            Inventory main = GameObject.Find(MainInventoryName)?.GetComponent<Inventory>();
            Inventory weapons = GameObject.Find(WeaponInventoryName)?.GetComponent<Inventory>();
            if (main == null || weapons == null || weapons.Content.Length == 0) return;

            // the weapons available, by ID, in order; the next after the equipped one is equipped
            InventoryItem equipped = weapons.Content[0];
            var ids = new List<string>();
            foreach (InventoryItem item in main.Content)
                if (!InventoryItem.IsNull(item) && item.ItemClass == ItemClasses.Weapon) ids.Add(item.ItemID);
            if (ids.Count == 0) return;
            if (!InventoryItem.IsNull(equipped)) ids.Add(equipped.ItemID);
            ids.Sort();
            string next = InventoryItem.IsNull(equipped) ? ids[0] : ids[(ids.IndexOf(equipped.ItemID) + 1) % ids.Count];
            if (!InventoryItem.IsNull(equipped) && next == equipped.ItemID) return;

            int index = main.InventoryContains(next)[0];
            InventoryItem weapon = main.Content[index];
            MMInventoryEvent.Trigger(MMInventoryEventType.EquipRequest, null, main.name, weapon, 0, index);
            main.Content[index] = null;
            if (!InventoryItem.IsNull(equipped)) main.AddItem(equipped, equipped.Quantity);
            weapons.Content[0] = weapon;
        }
    }
}
