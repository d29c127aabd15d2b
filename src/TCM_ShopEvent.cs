/*
 * Event payload for shop activity, broadcast through MMEventManager, carrying the event type, the
 * shop inventory, the item involved and the coupons left. Trigger refills one shared static
 * instance and broadcasts it instead of building a new struct.
 */
using UnityEngine;
using MoreMountains.Tools;
using MoreMountains.InventoryEngine;

namespace SyviNo
{
	public struct TCM_ShopEvent
	{
		public TCM_ShopEventTypes EventType;
		public Inventory ShopInventory;
		public InventoryItem ShopItem;
        public int RemainingCoupons;

		public TCM_ShopEvent(TCM_ShopEventTypes eventType, Inventory shopInventory, InventoryItem shopItem, int remainingCoupons)
		{
			EventType = eventType;
            ShopInventory = shopInventory;
            ShopItem = shopItem;
			RemainingCoupons = remainingCoupons;
		}

		/// <summary>
		/// Shared by every Trigger call; because the type is a struct, TriggerEvent receives a copy
		/// of its current values.
		/// </summary>
		static TCM_ShopEvent e;
		public static void Trigger(TCM_ShopEventTypes eventType, Inventory shopInventory, InventoryItem shopItem, int remainingCoupons)
		{
			e.EventType = eventType;
            e.ShopInventory = shopInventory;
            e.ShopItem = shopItem;
			e.RemainingCoupons = remainingCoupons;
			MMEventManager.TriggerEvent(e);
		}
	}
}
