// Stand-in for the MoreMountains Inventory Engine (Inventory, InventoryItem, SerializedInventory,
// MMInventoryEvent): not the real library. An inventory holds copies of item assets with their
// quantities, stacks them up to their maximum, and turns into / is rebuilt from a SerializedInventory
// (item IDs and quantities). The real engine loads the items of a saved inventory from Resources/Items;
// here an item is found by ID among the item assets the game created.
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

        /// the item assets, as the Resources/Items folder holds them (copies held by inventories are not in it)
        static readonly List<InventoryItem> _assets = new List<InventoryItem>();

        static InventoryItem() { EngineLoop.Resetting += () => _assets.Clear(); }

        public InventoryItem() { _assets.Add(this); }

        public virtual bool Use() { return true; }

        public virtual InventoryItem Copy()
        {
            InventoryItem clone = Instantiate(this);
            _assets.Remove(clone);
            clone.name = name;
            return clone;
        }

        public static bool IsNull(InventoryItem item) { return item == null || string.IsNullOrEmpty(item.ItemID); }

        internal static InventoryItem FindAsset(string itemID) { return _assets.Find(item => item != null && item.ItemID == itemID); }
    }

    [Serializable]
    public class SerializedInventory
    {
        public string[] ContentType;
        public int[] ContentQuantity;
    }

    public class Inventory : MonoBehaviour
    {
        public InventoryItem[] Content;

        protected const string _saveFolderName = "InventoryEngine";
        protected const string _saveFileExtension = ".inventory";

        /// <summary>Adds copies of the item: first onto a stack of it that is not full, then into empty slots;
        /// false when there is no room.</summary>
        public virtual bool AddItem(InventoryItem itemToAdd, int quantity)
        {
            if (itemToAdd == null) return false;
            if (itemToAdd.MaximumStack > 1)
            {
                foreach (int i in InventoryContains(itemToAdd.ItemID))
                {
                    if (Content[i].Quantity >= itemToAdd.MaximumStack) continue;
                    Content[i].Quantity += quantity;
                    int rest = Content[i].Quantity - itemToAdd.MaximumStack;
                    if (rest > 0)
                    {
                        Content[i].Quantity = itemToAdd.MaximumStack;
                        AddItem(itemToAdd, rest);
                    }
                    ContentChanged();
                    return true;
                }
            }
            if (Array.FindIndex(Content, InventoryItem.IsNull) < 0) return false;
            while (quantity > 0)
            {
                int slot = Array.FindIndex(Content, InventoryItem.IsNull);
                if (slot < 0) break;
                Content[slot] = itemToAdd.Copy();
                Content[slot].Quantity = Mathf.Min(quantity, Mathf.Max(1, itemToAdd.MaximumStack));
                quantity -= Content[slot].Quantity;
            }
            ContentChanged();
            return true;
        }

        public virtual void EmptyInventory()
        {
            Content = new InventoryItem[Content.Length];
            ContentChanged();
        }

        public virtual void ResizeArray(int newSize)
        {
            InventoryItem[] content = new InventoryItem[newSize];
            Array.Copy(Content, content, Mathf.Min(newSize, Content.Length));
            Content = content;
        }

        /// <summary>The slots that hold the item with this ID.</summary>
        public virtual List<int> InventoryContains(string searchedItemID)
        {
            var list = new List<int>();
            for (int i = 0; i < Content.Length; i++)
                if (!InventoryItem.IsNull(Content[i]) && Content[i].ItemID == searchedItemID) list.Add(i);
            return list;
        }

        /// <summary>Writes each slot's item ID (null when empty) and quantity.</summary>
        public virtual void FillSerializedInventory(SerializedInventory serializedInventory)
        {
            serializedInventory.ContentType = new string[Content.Length];
            serializedInventory.ContentQuantity = new int[Content.Length];
            for (int i = 0; i < Content.Length; i++)
            {
                if (InventoryItem.IsNull(Content[i])) continue;
                serializedInventory.ContentType[i] = Content[i].ItemID;
                serializedInventory.ContentQuantity[i] = Content[i].Quantity;
            }
        }

        /// <summary>Rebuilds the content from the IDs and quantities: each slot gets a copy of the item asset.</summary>
        public virtual void ExtractSerializedInventory(SerializedInventory serializedInventory)
        {
            if (serializedInventory == null) return;
            Content = new InventoryItem[serializedInventory.ContentType.Length];
            for (int i = 0; i < Content.Length; i++)
            {
                if (string.IsNullOrEmpty(serializedInventory.ContentType[i])) continue;
                InventoryItem asset = InventoryItem.FindAsset(serializedInventory.ContentType[i]);
                if (asset == null)
                {
                    Debug.LogError("Inventory : couldn't find any inventory item with the ID " + serializedInventory.ContentType[i]);
                    continue;
                }
                Content[i] = asset.Copy();
                Content[i].Quantity = serializedInventory.ContentQuantity[i];
            }
        }

        /// <summary>Writes this inventory to MMData/InventoryEngine/&lt;object name&gt;.inventory.</summary>
        public virtual void SaveInventory()
        {
            var serializedInventory = new SerializedInventory();
            FillSerializedInventory(serializedInventory);
            MMSaveLoadManager.Save(serializedInventory, gameObject.name + _saveFileExtension, _saveFolderName);
        }

        protected virtual void ContentChanged()
        {
            MMInventoryEvent.Trigger(MMInventoryEventType.ContentChanged, null, name, null, 0, 0);
        }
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
