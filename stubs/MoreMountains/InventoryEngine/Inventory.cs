// Stand-in for the MoreMountains Inventory Engine (Inventory, InventoryItem, SerializedInventory,
// MMInventoryEvent): not the real library.
using System;
using System.Collections.Generic;
using UnityEngine;
using MoreMountains.Tools;

namespace MoreMountains.InventoryEngine
{
    public enum ItemClasses { Neutral, Weapon, Armor, Consumable }

    public class InventoryItem : ScriptableObject
    {
        public string ItemID;
        public string ItemName;
        public ItemClasses ItemClass;
        public int Quantity = 1;
        public string Description;
        public int MaximumStack = 1;
        public Sprite Icon;
        public virtual bool Use() { return true; }
        public static bool IsNull(InventoryItem item) { return item == null || string.IsNullOrEmpty(item.ItemID); }
    }

    [Serializable]
    public class SerializedInventory
    {
        public int NumberOfRows;
        public int NumberOfColumns;
        public string InventoryName = "Inventory";
        public string[] ContentType;
        public int[] ContentQuantity;
    }

    public class Inventory : MonoBehaviour
    {
        public InventoryItem[] Content;
        public virtual bool AddItem(InventoryItem itemToAdd, int quantity) { return true; }
        public virtual void EmptyInventory() { }
        public virtual void FillSerializedInventory(SerializedInventory serializedInventory) { }
        public virtual void SaveInventory() { }
        public virtual void ExtractSerializedInventory(SerializedInventory serializedInventory) { }
        public virtual void ResizeArray(int newSize) { }
        public virtual List<int> InventoryContains(string searchedItemID) { return null; }
    }

    public enum MMInventoryEventType { Pick, Select, Click, Move, UseRequest, ItemUsed, EquipRequest, ItemEquipped, UnEquipRequest, ItemUnEquipped, Drop, Destroy, Error, Redraw, ContentChanged, InventoryOpens, InventoryCloseRequest, InventoryCloses, InventoryLoaded }

    public struct MMInventoryEvent
    {
        public MMInventoryEventType InventoryEventType;
        public string TargetInventoryName;
        public InventoryItem EventItem;
        public int Quantity;
        public int Index;

        public static void Trigger(MMInventoryEventType eventType, object slot, string targetInventoryName, InventoryItem eventItem, int quantity, int index)
        {
            MMEventManager.TriggerEvent(new MMInventoryEvent { InventoryEventType = eventType, TargetInventoryName = targetInventoryName, EventItem = eventItem, Quantity = quantity, Index = index });
        }
    }
}
