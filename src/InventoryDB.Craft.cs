using System.Collections.Generic;
using GameItems;
using UnityEngine;

// The craft part of InventoryDB: the craft grid of the items the player can make.
public partial class InventoryDB
{
    /// <summary>
    /// One slot per craftable item of the filter type (0 = all) whose recipe is open at the player's level
    /// and whose workbench stands in the world.
    /// </summary>
    public void CreatingCraftSlots<T>(Transform parent, DataService craftDb, GameObject prefab, ItemTypes filter, int playerLevel) where T : BaseSlot
    {
        RemovingSlots(parent);
        var shown = new HashSet<int>();
        foreach (CraftRecord record in craftDb._connection.Table<CraftRecord>())
        {
            if (!shown.Add(record.item_id)) continue;
            if (record.player_level > playerLevel || !CheckWorbench(record.item_group, record.group_level)) continue;

            var data = BalanceManager.GetItemData(record.item_id);
            if (data == null || filter != ItemTypes.None && !data.CompareItemType(filter)) continue;

            T slot = SmartPool.Instance.Spawn(prefab, parent, Vector3.one).GetComponent<T>();
            slot.InitializeSlot(record.item_id, 0);
            slot.OnlyIcon(true);
        }
    }
}
