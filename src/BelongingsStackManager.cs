/*
 * Keeps the player's inventory as a dictionary of stacks, each holding up to STACK_COUNT_MAX units
 * of one item and keyed by an integer that works like a position. Stacks are built from the
 * inventory database on load, either from a record's stored XML stack list or by splitting its
 * count, and WriteStackInfo writes them back. Item changes arrive through events and go through
 * UpdateStacks into AddToStacks or RemoveFromStacks. Removals renumber keys to 0..n-1, then
 * ArrangeUnlocked merges unlocked stacks into earlier ones before lock counts and the UI are
 * refreshed. Lock state is asked of each stack together with its key, so key order matters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GALMEZA.Patterns;
using GameItems;
using GameItems.EquipmentEnums;
using System.Linq;

public class BelongingsStackManager : Singleton<BelongingsStackManager>
{
    /// <summary>
    /// Keys are stack positions: after any deletion they are renumbered from 0 in enumeration
    /// order, and new stacks take the current maximum key plus one.
    /// </summary>
    private Dictionary<int, InventoryStack> _inventoryStacks;

    public const int STACK_COUNT_MAX = 20;

    public Dictionary<int, InventoryStack> InventoryStacks
    {
        get
        {
            // Built lazily from the database on first read; CreateStackOnLoad assigns the field
            // before filling it, so its own reads through this property do not recurse.
            if (_inventoryStacks == null)
                CreateStackOnLoad();
            return _inventoryStacks;
        }
        set
        {
            _inventoryStacks = value;
        }
    }

	public bool InventoryIsFull
	{
		get
		{
            // Counts stacks, not items, and is true only once the stack count exceeds capacity:
            // with capacity 10, ten stacks is not full and eleven is.
            return InventoryStacks.Count > InventoryDB.InventoryCapacity;
        }
	}

	public void OnEnable()
	{
        // Each of the five handlers added here is removed again in OnDisable, so repeated enable
        // and disable cycles do not pile up subscriptions.
        InventoryDB.onInventoryDBInit += CreateStackOnLoad;
        PlayerStats.onPlayerLevelUp += OnPlayerLevelUpHandler;
		GameEvents.EventManager.Instance.OnDeleteStack += DeleteStack;
		GameEvents.EventManager.Instance.OnChangeItemRecord += UpdateStacks;
        GameEvents.EventManager.Instance.OnAddCapacityBonus += OnAddCapacityBonusHandler;
    }


    public void OnDisable()
	{
		PlayerStats.onPlayerLevelUp -= OnPlayerLevelUpHandler;
		InventoryDB.onInventoryDBInit -= CreateStackOnLoad;
		GameEvents.EventManager.Instance.OnDeleteStack -= DeleteStack;
		GameEvents.EventManager.Instance.OnChangeItemRecord -= UpdateStacks;
        GameEvents.EventManager.Instance.OnAddCapacityBonus -= OnAddCapacityBonusHandler;

    }

	/// <summary>
	/// Создать стэки из базы для первых загрузок игры.
	/// </summary>
    public void CreateStackOnLoad()
    {
        // Discards all current stacks; records with a count of zero or below get no stacks at all.
        _inventoryStacks = new Dictionary<int, InventoryStack>();

        var records = InventoryDB.inventoryDB.GetTableData().Where(x => x != null && x.count > 0).ToList();

        // Records with stored stacks come first, so the new stacks of those without take keys past them.
        foreach (var record in records.OrderBy(x => string.IsNullOrEmpty(x.StackInfo))){
            var stackInfo = record.StackInfo;
            // Stored stacks keep their saved keys; if two records saved the same key,
            // Dictionary.Add throws.
            InventoryStackToDic(record.id, stackInfo, record.count);
        }

        // Saved keys and generated keys arrive out of order, so the dictionary is rebuilt in
        // ascending key order before the database recounts locks.
        SortStacks();
        InventoryDB.inventoryDB.UpdateDBLockCounts();
        // Without an argument only the inventory button's full indicator is updated.
        UpdateGameUI();
    }

    /// <summary>
    /// Конвертирует словарь в строку для записи в базу данных.
    /// </summary>
    public string InventoryStackToString(int itemID)
    {
        // Each StackInfo stores the stack's dictionary key as ID, so reloading restores the same
        // keys; an item with no stacks yields an empty string, which CreateStackOnLoad treats as
        // having no stored layout.
        var curStacks = InventoryStacks.Where(x => x.Value != null && x.Value.ItemID == itemID).ToList();
        if (curStacks.Count <= 0) return string.Empty;

        var tempStacks = new List<StackInfo>();
        foreach (var item in curStacks) {
            var t = new StackInfo
            {
                ID = item.Key,
                Count = item.Value.StackCount,
                IsBlockable = item.Value.IsBlockable
            };
            tempStacks.Add(t);
        }

        return GetStackString(tempStacks);
    }

    /// <summary>
    /// Создаёт записи по стэкам предметов в словарь исходя из значения в базе.
    /// </summary>
    private void InventoryStackToDic(int itemID, string stacksStr, int count)
	{
		// With no stored layout the count is split into fresh stacks of up to 20 marked not
		// blockable, so AddToStacks never tops them up.
		if (string.IsNullOrEmpty (stacksStr)) {
            CreateInventoryStacks(itemID, count, false);
			return;
		}

		var stacks = GetStacksInfo (stacksStr);

		foreach (var item in stacks) {
			// Null entries from the deserialized list are skipped; the count argument is not used
			// on this path, the stored per-stack counts are.
			if (item == null) continue;
			var t = new InventoryStack
			{
				ItemID = itemID,
				StackCount = item.Count,
                IsBlockable = item.IsBlockable
            };
			InventoryStacks.Add(item.ID, t);
		}
	}

	/// <summary>
	/// Сортировка стеков по их первоначальному индексу.
	/// </summary>
	private void SortStacks()
	{
		// Builds a new dictionary by inserting entries in ascending key order; the stack objects
		// themselves are reused.
		var orderedStacks = InventoryStacks.OrderBy(key => key.Key);
		InventoryStacks = orderedStacks.ToDictionary(keyItem => keyItem.Key, valueItem=> valueItem.Value);
	}

	/// <summary>
	/// Записать значения из неупорядоченного словаря в базу данных
	/// </summary>
	public void WriteStackInfo()
    {
		var dbRecords = InventoryDB.inventoryDB.GetTableData();

		// Every record is rewritten, including those whose item now has no stacks, which get an
		// empty string.
		foreach (var dbrec in dbRecords) {
			dbrec.StackInfo = InventoryStackToString(dbrec.id);
		}
	}

    /// <summary>
    /// Проверить количество заблокированых предметов и записать в базу данных.
    /// </summary>
    /// <param name="itemID">Item I.</param>
    public void UpdateLockedCountDB(int itemID)
	{
        var dbrecord = InventoryDB.inventoryDB.GetRecord(itemID);
        // A recount above the stored LockCount means more units are locked than before, so a
        // localized full-inventory tip is shown before the new value is saved.
        int counted = GetItemLockedCount(itemID);
        if (counted > dbrecord.LockCount){
            string tip = Localization.GetTip("Inventory is full!");
            TipsController.instance.SetTip(tip);
        }
		dbrecord.LockCount = counted;
        InventoryDB.inventoryDB.ChangeItem(dbrecord);
        UpdateGameUI();
	}

    /// <summary>
    /// Проверяет количество заблокированных предметов в словаре.
    /// </summary>
    public int GetItemLockedCount(int itemID)
    {
        // Sums units, not stacks: a locked stack of 20 and a locked stack of 5 give 25. Each stack
        // is judged by IsLocked with its own key.
        var stacks = InventoryStacks.Where(x => x.Value != null && x.Value.ItemID == itemID).ToList();

        int lockedCount = 0;
        if (stacks.Count == 0) return lockedCount;

        foreach (var item in stacks) {
            if (item.Value.IsLocked(item.Value, item.Key))
                lockedCount += item.Value.StackCount;
        }
        return lockedCount;
    }

    /// <summary>
    /// Обновить словарь стэков по содержимомму базы данных.
    /// </summary>
    public void UpdateStacks(int itemID, int count)
	{
		// A count of zero goes to RemoveFromStacks, which removes nothing but still renumbers keys
		// and refreshes.
		if (count > 0) {
			AddToStacks (itemID, count);
		} else {
			RemoveFromStacks (itemID, count);
		}
	}

    public void UpdateStacks(InventoryDB_Record[] items, ItemSource source)
    {
        foreach (var item in items)
        {
            if (item.count > 0)
            {
                // Shop and free shop purchases always open new non-blockable stacks and skip the
                // lock recount; any other source tops up existing blockable stacks first through
                // AddToStacks.
                switch (source)
                {
                    case ItemSource.Shop:
                        CreateInventoryStacks(item.id, item.count, false);
                        break;
                    case ItemSource.FreeShopPurchase:
                        CreateInventoryStacks(item.id, item.count, false);
                        break;
                    default:
                        AddToStacks(item.id, item.count);
                        break;
                }
            }
            else
            {
                RemoveFromStacks(item.id, item.count);
            }
        }
    }

    /// <summary>
    /// Нарастить текущие стэки предметами.
    /// </summary>
    public void AddToStacks(int itemID, int count)
    {
        // Example: existing blockable stacks of 18 and 15 with count 10 fill to 20 (2 used) and 20
        // (5 used), leaving 3 for one new blockable stack. Stacks already at 20 or not blockable
        // are skipped, and filling follows dictionary order.
        var currentStacks = InventoryStacks.Where(x => x.Value != null && x.Value.ItemID == itemID).ToList();
        if (currentStacks.Count > 0) {
            foreach (var item in currentStacks) {
                if (item.Value.StackCount >= STACK_COUNT_MAX) continue;
                if (!item.Value.IsBlockable) continue;

                var difference = STACK_COUNT_MAX - item.Value.StackCount;
                difference = difference >= count ? count : difference;
                item.Value.StackCount += difference;
                count -= difference;
            }
        }

        if (count > 0) {
            CreateInventoryStacks(itemID, count);
        }

        // Recounting locks after growth can raise the locked total and trigger the full-inventory
        // tip.
        UpdateLockedCountDB(itemID);
    }

    public void AddToStack(int stackID, int count)
    {
        // A missing key yields a default pair whose Value is null, so the call does nothing.
        var stack = InventoryStacks.FirstOrDefault(x => x.Key == stackID);
        if (stack.Value == null)return;
        if (stack.Value.StackCount >= STACK_COUNT_MAX) return;

        var difference = STACK_COUNT_MAX - stack.Value.StackCount;
        // Units beyond the cap are dropped: a stack of 17 given 5 ends at 20 and the other 2 are
        // neither returned nor placed elsewhere. Lock counts and UI are not refreshed here.
        difference = difference >= count ? count : difference;
        stack.Value.StackCount += difference;
    }

    public int TryAddToStacks(int itemID, int count, int sourceStackID, Dictionary<int, InventoryStack> repository)
    {
        // Only stacks in the given dictionary with a key below sourceStackID are candidates, so
        // units only move toward lower keys. Returns what did not fit: a source count of 7 with an
        // earlier stack at 16 moves 4 and returns 3. No stacks are created.
        var currentStacks = repository.Where(x => x.Value != null && x.Value.ItemID == itemID && x.Key < sourceStackID).ToList();
        if (currentStacks.Count > 0)
        {
            foreach (var item in currentStacks)
            {
                if (item.Value.StackCount >= STACK_COUNT_MAX) continue;
                if (!item.Value.IsBlockable) continue;

                var difference = STACK_COUNT_MAX - item.Value.StackCount;
                difference = difference >= count ? count : difference;
                item.Value.StackCount += difference;
                count -= difference;
            }
        }
        return count;
    }

    /// <summary>
    /// Отнять определённое количество предметов от текущих стэков.
    /// </summary>
    public void RemoveFromStacks(int itemID, int count)
	{
		// Smallest stacks come first so partial stacks empty before full ones: stacks of 3 and 20
		// with count 5 become 0 (marked for removal) and 18.
		var currentStacks = InventoryStacks
			.Where (x => x.Value != null && x.Value.ItemID == itemID).OrderBy(item => item.Value.StackCount).ToList();

		if (currentStacks.Count <= 0)
			return;

		var pendingRemoveIDs = new List<int>();

		// UpdateStacks passes removal counts as zero or negative, so the sign is dropped here.
		count = Mathf.Abs(count);

		foreach (var item in currentStacks) {
			if (item.Value.StackCount <= 0) continue;
            // Locked stacks keep their units unless the item has the taming rod ID; if fewer
            // unlocked units exist than count, the rest is not taken from anywhere.
            if (item.Value.IsLocked(item.Value, item.Key) && itemID != TamingRod.TAMING_ROD_ID) continue;

            var difference = item.Value.StackCount >= count ? count : item.Value.StackCount;
			item.Value.StackCount -= difference;
			count -= difference;
			if (item.Value.StackCount <= 0) {
				pendingRemoveIDs.Add(item.Key);
			}
		}

        // Emptied stacks are deleted first, so keys are renumbered before UpdateStacks merges and
        // refreshes.
        DeleteInventoryStacks(pendingRemoveIDs);
        UpdateStacks();
    }

    public void RemoveFromStack(int stackID, int count)
    {
        var stack = InventoryStacks.FirstOrDefault(x => x.Key == stackID);
        if (stack.Value == null)return;

        if (stack.Value.StackCount <= 0)
            return;

        var pendingRemoveIDs = new List<int>();
        count = Mathf.Abs(count);

        // Removes at most what the stack holds: a stack of 4 asked for 10 becomes 0 and is
        // deleted.
        var difference = stack.Value.StackCount >= count ? count : stack.Value.StackCount;
        stack.Value.StackCount -= difference;

        if (stack.Value.StackCount <= 0) {
            pendingRemoveIDs.Add(stack.Key);
        }

        DeleteInventoryStacks(pendingRemoveIDs);
        // The local pair still references the stack object after deletion, so its ItemID stays
        // readable for the lock recount.
        UpdateLockedCountDB(stack.Value.ItemID);
        UpdateStacks();
    }

    /// <summary>
    /// Delete records in inventory stack.
    /// </summary>
    /// <param name="removeIDs">Remove identifiers.</param>
    private void DeleteInventoryStacks(List<int> removeIDs)
    {
        foreach(int id in removeIDs){
            InventoryStacks.Remove(id);
        }

        //shift the previous records.
        var tempDic = new Dictionary<int, InventoryStack>();
        // Renumbers survivors 0..n-1 in enumeration order: deleting key 1 from keys 0, 1, 2, 3
        // turns 2 and 3 into 1 and 2, so a key held from before this call may now name another
        // stack.
        foreach (var item in InventoryStacks) {
            tempDic.Add(tempDic.Count, item.Value);
        }
        InventoryStacks = tempDic;
    }

    /// <summary>
    /// Удалить определённый стэк из словаря.
    /// </summary>
    /// <param name="stackKey">Stack key.</param>
    /// <param name="count">Count.</param>
    public void DeleteStack(int stackKey, int count)
	{
        // Event handler; the stack is only deleted when count reaches its size, otherwise it is
        // only reduced.
        RemoveFromStack(stackKey, count);
    }

	/// <summary>
	/// Создаёт новые записи в сторе стэков.
	/// </summary>
	/// <param name="itemID">Item I.</param>
	/// <param name="count">Count.</param>
	private void CreateInventoryStacks (int itemID,int count, bool isBlockable = true)
	{
		var allocation = GetStackAllocation (itemID, count, isBlockable);
		foreach(var item in allocation){
			// Each new key is the current maximum plus one, or 0 for an empty dictionary: with
			// keys 0 to 4, two new stacks get 5 and 6.
			InventoryStacks.Add(InventoryStacks.Keys.DefaultIfEmpty(-1).Max() + 1, item);
		}
	}

	/// <summary>
	/// Получить значения для распределения предметов по стэкам.
	/// </summary>
	/// <returns>The stack allocation.</returns>
	/// <param name="itemID">Item I.</param>
	/// <param name="count">Count.</param>
	public List<InventoryStack> GetStackAllocation (int itemID, int count, bool isBlockable = true)
	{
		var stackList = new List<InventoryStack> ();
		var stack = new InventoryStack ();

		// Full stacks split off while more than 20 remain, then the remainder forms one last
		// stack: 45 gives 20, 20, 5 and 40 gives 20, 20. Zero or negative counts give an empty
		// list.
		for (; count > STACK_COUNT_MAX; count -= STACK_COUNT_MAX) {
			stack = new InventoryStack ();
			stack.ItemID = itemID;
			stack.StackCount = STACK_COUNT_MAX;
            stack.IsBlockable = isBlockable;
			stackList.Add (stack);
		}
		if (count > 0) {
			stack = new InventoryStack ();
			stack.ItemID = itemID;
			stack.StackCount = count;
            stack.IsBlockable = isBlockable;
			stackList.Add (stack);
		}
		return stackList;
	}

	/// <summary>
	/// Обновить информацию в баре снаряжения и в фаст слотах.
	/// </summary>
	/// <param name="refreshInventory">If set to <c>true</c> refresh inventory.</param>
	public void UpdateGameUI(bool refreshInventory = false)
	{
		if (refreshInventory) {
            // Only the equipment interface is checked for existence; the fast slot and inventory
            // singletons are called directly.
            if (Interface_Equip.Instance)
			    Interface_Equip.Instance.Refresh ();
			FSManager.Instance.RefreshFastSlots ();
			InventoryDB.Instance.RefreshInventory ();
		}

		// Runs whether or not refreshInventory is set.
		InterfaceController.Instance.UpdateInventoryButton (InventoryIsFull);
	}

    public void OnAddCapacityBonusHandler(int lastBonus, int newBonus)
    {
        // The bonus values are not used; any capacity change just reruns the merge and refresh.
        UpdateStacks();
    }

    public void OnPlayerLevelUpHandler()
    {
        UpdateStacks();
    }

	public string GetStackString(List<StackInfo> stacks)
	{
		// Serializes the whole stack list to one XML string; GetStacksInfo reverses it.
		return GALMEZA.Patterns.Base.XmlSerial.GetXML<List<StackInfo>>(stacks);
	}

	public List<StackInfo> GetStacksInfo(string stackInfo)
	{
		// Malformed XML yields an empty list instead of an exception, so that record loads with no
		// stacks.
		return GALMEZA.Patterns.Base.XmlSerial.GetObjectFromXML<List<StackInfo>>(stackInfo);
	}

    /// <summary>
    /// Merges each unlocked stack into earlier stacks of the same item, then deletes those left
    /// empty. Example: keys 0 (item A, 15, blockable), 1 (item B) and 2 (item A, 4, unlocked) move
    /// 4 into key 0, which reaches 19, and key 2 is deleted.
    /// </summary>
    public void ArrangeUnlocked()
    {
        if (_inventoryStacks == null)return;
        int arrangeCnt = 0;
        List<int> emptiedKeys = new List<int>();
        foreach (var item in _inventoryStacks) {
            if (item.Key - arrangeCnt < 0)
            {
                // With keys running from 0 without gaps this cannot be reached; if it is, the
                // method stops without deleting anything.
                Debug.LogError("ArrangeUnlocked: something going wrong");
                return;
            }
            // Lock state is asked with the key the stack will have once the already-emptied stacks
            // are removed and renumbered, which is why arrangeCnt is subtracted.
            if (!item.Value.IsLocked(item.Value, item.Key-arrangeCnt))
            {
                int result = TryAddToStacks(item.Value.ItemID, item.Value.StackCount, item.Key, _inventoryStacks);
                // Only a stack's count changes inside the loop, not the dictionary itself, so
                // enumeration stays valid; removal waits until after the loop.
                item.Value.StackCount = result;
                if (item.Value.StackCount == 0)
                {
                    emptiedKeys.Add(item.Key);
                    arrangeCnt++;
                }
            }
        }
        DeleteInventoryStacks(emptiedKeys);
    }

    public void UpdateStacks()
    {
        // Merging changes which stacks exist, so the lock recount and the full UI refresh must
        // come after it.
        ArrangeUnlocked();
        InventoryDB.inventoryDB.UpdateDBLockCounts();
        UpdateGameUI(true);
    }
}

/// <summary>
/// Serialized form of one stack inside a record's StackInfo XML; ID holds the stack's dictionary
/// key.
/// </summary>
public class StackInfo
{
	public int ID{ get; set;}
	public int Count{ get; set;}
    public bool IsBlockable{ get; set; }
}
