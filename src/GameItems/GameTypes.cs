/*
 * Data types for the item system: SQLite-mapped rows for the inventory, chest contents and chest
 * info, a craft row, the ItemPerson equip link and InventoryStack lock rules. Each of the three
 * row types converts explicitly to ItemPerson. The conversion takes the item id and the equip slot
 * from BalanceManager.GetItemData. InventoryDB_Record can also be merged with + when the ids
 * match.
 */
using UnityEngine;
using System;
using SQLite4Unity3d;
using GALMEZA.Patterns;
using UnityEngine.Events;

namespace GameItems
{
    /// <summary>
    /// A struct, so assigning it copies all six fields.
    /// </summary>
    [System.Serializable]
    public struct CraftRecord
    {
        public int item_id { get; set; }
        public int res_id { get; set; }
        public int res_count { get; set; }
        public int player_level { get; set; }
        public byte item_group { get; set; }
        public byte group_level { get; set; }
    }

    [System.Serializable]
    public class InventoryDB_Record
    {
        [PrimaryKey]
        public int id { get; set; }
        public string name { get; set; }
        public int count { get; set; }
        public int durability { get; set; }
        public bool pickuped { get; set; }
        public DateTime RecoveryTime { get; set; }
        public string StackInfo { get; set; }
        public int LockCount { get; set; }
        public static explicit operator ItemPerson(InventoryDB_Record rec)
        {
            ItemPerson item = new ItemPerson();
            item.itemID = rec.id;
            // The slot is the item's equip value from balance data, cast to int.
            item.slotID = (int)BalanceManager.GetItemData(rec.id).equip;
            return item;
        }

        /// <summary>
        /// Removes spaces only, e.g. "Stone Axe" gives "StoneAxe"; a null name throws, because
        /// foreach over a null string does.
        /// </summary>
        public string GetName()
        {
            string s = name;
            string s2 = string.Empty;
            foreach (char c in s)
            {
                if (c != ' ')
                    s2 += c;
            }
            return s2;
        }

        /// <summary>
        /// Changes and returns rec1 itself rather than a new record. Example: counts 3 and 2 give
        /// 5, and pickuped becomes true if either was. Durability is summed, and rec2's name is
        /// used only when rec1's is empty. RecoveryTime, StackInfo and LockCount keep rec1's
        /// values. Records with different ids throw.
        /// </summary>
        public static InventoryDB_Record operator +(InventoryDB_Record rec1, InventoryDB_Record rec2)
        {
            if (rec1.id != rec2.id) throw new Exception("Cant add Records with defferent id");

            rec1.count += rec2.count;
            rec1.durability += rec2.durability;
            rec1.pickuped |= rec2.pickuped;

            if (string.IsNullOrEmpty(rec1.name))
                rec1.name = rec2.name;

            return rec1;
        }
        public override string ToString()
        {
            return string.Format("[InventoryDB_Record: ItemID={0}, name={1},  count={2}, durability={3}", id, name, count, durability);
        }
    }

    [System.Serializable]
    public class ChestDB_Record
    {
        /// <summary>
        /// The string key is the primary key, so several rows can share the same item id.
        /// </summary>
        [PrimaryKey]
        public string keyString { get; set; }
        public int id { get; set; }
        public string name { get; set; }
        public int count { get; set; }
        public int durability { get; set; }
        public bool pickuped { get; set; }
        public int handlerId { get; set; }
        public static explicit operator ItemPerson(ChestDB_Record rec)
        {
            ItemPerson item = new ItemPerson();
            item.itemID = rec.id;
            item.slotID = (int)BalanceManager.GetItemData(rec.id).equip;
            return item;
        }

        public string GetName()
        {
            string s = name;
            string s2 = string.Empty;
            foreach (char c in s)
            {
                if (c != ' ')
                    s2 += c;
            }
            return s2;
        }
        public override string ToString()
        {
            string s = "[InventoryDB_Record: ItemID={0}, name={1},  count={2}, durability={3}, handlerId = {4}";
            return string.Format(s, id, name, count, durability, handlerId);
        }
    }

    [System.Serializable]
    public class ChestInfo_Record
    {
        [PrimaryKey]
        public int id { get; set; }
        public string name { get; set; }
        public int capacity { get; set; }
        public int durability { get; set; }
        public static explicit operator ItemPerson(ChestInfo_Record rec)
        {
            ItemPerson item = new ItemPerson();
            item.itemID = rec.id;
            item.slotID = (int)BalanceManager.GetItemData(rec.id).equip;
            return item;
        }

        public string GetName()
        {
            string s = name;
            string s2 = string.Empty;
            foreach (char c in s)
            {
                if (c != ' ')
                    s2 += c;
            }
            return s2;
        }
        public override string ToString()
        {
            return string.Format("[InventoryDB_Record: ItemID={0}, name = {1}, capacity={2}, durability={3}",
                id, name, capacity, durability);
        }
    }

    [System.Serializable]
    public class ItemPerson
    {
        public ItemPerson() { }
        /// <summary>
        /// Sets the slot from balance data; the parameterless constructor leaves every id at 0.
        /// </summary>
        public ItemPerson(int id)
        {
            itemID = id;
            slotID = (int)BalanceManager.GetItemData(id).equip;
        }
        public int inventoryID { get; set; }
        public int itemID { get; set; }
        public int slotID { get; set; }
        public int userID { get; set; }
        public override string ToString()
        {
            return string.Format("[InventoryDB_Record: ");
        }
    }

    [Serializable]
    public class InventoryStack
    {
        public int ItemID { get; set; }
        public int StackCount { get; set; }
        public bool IsBlockable = true;
        /// <summary>
        /// Looks at the stack argument's item and at this instance's IsBlockable. RupertCoconut and
        /// any item whose name contains "Chest" are never locked. Other stacks lock from index
        /// InventoryDB.InventoryCapacity upward, e.g. with capacity 20, index 19 is open and index
        /// 20 is locked.
        /// </summary>
        public bool IsLocked(InventoryStack stack, int stackID)
        {
            if ((BalanceManager.IdToName(stack.ItemID) != "RupertCoconut" && !(BalanceManager.IdToName(stack.ItemID).Contains("Chest"))))
            {
                return (stackID >= InventoryDB.InventoryCapacity && IsBlockable);
            }
            else
                return false;
        }
        /// <summary>
        /// True only when IsBlockable is false.
        /// </summary>
        public bool isShouldBeLocked()
        {
            return !IsBlockable;
           
        }
    }
}
