/*
 * Holds the game's inventory stores and builds the inventory grid from them. The inventory store
 * is opened lazily and created first on a new game, while the crafting, item-data and cooking
 * stores open on first use with an empty second key. Slot building clears the container, then
 * spawns one pooled slot per non-empty stack that passes the category filter, then pads with empty
 * slots up to the capacity. Items with a running recovery timer are kept in a lock list that is
 * updated every frame, writing the remaining time to their slots and releasing them once the timer
 * passes.
 */
using System;
using System.Collections.Generic;
using GameEvents;
using GameItems;
using GameItems.Recipes;
using GALMEZA.Patterns;
using UnityEngine;
using UnityEngine.UI;

public partial class InventoryDB : Singleton<InventoryDB>
{
    #region Database Name
    public static string DatabaseKey = string.Empty;
    // @ Inventory Database
    public static string inventoryTableName = "InventoryDB_Record";
    // @ itemsDatabase
    public static string itemsDBName = "Items";
    // @ Inventory Database
    [Space(10)]
    [Header("DataBases")]
    public const string INVENTORY_DB_KEY = "ForestSurvivior_Inventory";

    /// <summary>
    /// Copied from MySingleton.isNewGame in Awake and cleared after the first connection, so only
    /// the first open on a new game creates the database.
    /// </summary>
    static bool isCreateNewDB;
    static DataService _inventoryDB;
    /// <summary>
    /// Opens the inventory store on first access and raises onInventoryDBInit each time a new
    /// connection is made, including after DisposeInventoryDb has cleared it.
    /// </summary>
    public static DataService inventoryDB
    {
        get
        {
            if (_inventoryDB == null)
            {
                Debug.LogWarning("Inventory Not Found... Conecting to " + MySingleton.saveID + ".");
                if (isCreateNewDB)
                {
                    // ConnectInventoryDB sets the field before calling CreatDatabase through this
                    // property, so the nested read returns that instance and does not re-enter
                    // this branch.
                    ConnectInventoryDB();
                    isCreateNewDB = false;
                }
                else
                {
                    _inventoryDB = new DataService(INVENTORY_DB_KEY, MySingleton.saveID.ToString());
                }

                if (onInventoryDBInit != null)
                    onInventoryDBInit();
            }
            return _inventoryDB;

        }
    }

    public static void DisposeInventoryDb()
    {
        _inventoryDB = null;
    }
    public static event Action onInventoryDBInit;
    public const string DB_NEWCRAFT_KEY = "_craft";
    static DataService _new_craftDB;
    public static DataService new_craftDB
    {
        get { return _new_craftDB ?? (_new_craftDB = new DataService(DB_NEWCRAFT_KEY, string.Empty)); }
    }
    public const string DB_ITEMS_KEY = "_ItemDataDB";
    static DataService _itemsDB;

    public static DataService itemsDB
    {
        get { return _itemsDB ?? (_itemsDB = new DataService(DB_ITEMS_KEY, string.Empty)); }
    }
    public const string DB_COOK_KEY = "ForestSurvivior_Cook";

    public static DataService _cookDB;
    public static DataService cookDB
    {
        get { return _cookDB ?? (_cookDB = new DataService(DB_COOK_KEY, string.Empty)); }
    }

    #endregion


    /// <summary>
    /// An item under recovery, with up to three slots that show its countdown; any slot reference
    /// may be null and is then skipped.
    /// </summary>
    public class LockItem
    {
        public int Id { get; set; }
        public BaseSlot CurrentInventorySlot { get; set; }
        public BaseSlot CurrentFastSlot { get; set; }
        public BaseSlot CurrentInventoryFastSlot { get; set; }
    }
    #region Filter
    public const bool USE_STACKS = true;

    int _inventoryFilter;

    public int InventoryFilter
    {
        get { return _inventoryFilter; }
        // Analytics are sent only when the value changes; the field is assigned either way.
        set
        {
            if (_inventoryFilter != value)
            {
                MySingleton.Instance.Analytics.SendEvent("Interface", "Set Inventory Filter " + value, "Fishing", 1);
            }
            _inventoryFilter = value;
        }
    }

    [SerializeField]
    ToggleGroup _categoryTogglesGroup;

    [Header("Array cell number = inventory filter index")]
    [SerializeField]
    Toggle[] _categoryToggles;
    #endregion

    #region Slots
    public static InventorySlot activeSlot;

    public GameObject prefabSlotCook;
    public GameObject prefabSlotCraft;
    public GameObject prefabSlotInventory;
    public GameObject prefabChestInventory;
    public GameObject prefabEmptySlotInventory;
    public GameObject prefabRecepieSlot;

    [SerializeField]
    Text _inventoryCapacityCountText;
    #endregion

    public const string TUTORIAL_INVENTORY = "TutorialInventory";

    public override void Awake()
    {
        base.Awake();
        isCreateNewDB = MySingleton.isNewGame;
    }
    static void ConnectTutorialDB()
    {
        // The field is assigned before the property is read, so the property returns this
        // connection rather than opening the save-specific store.
        _inventoryDB = new DataService(TUTORIAL_INVENTORY, string.Empty);
        inventoryDB.CreatDatabase();
    }

    static void ConnectInventoryDB()
    {
        _inventoryDB = null;

        if (_inventoryDB != null) _inventoryDB.Close();
        _inventoryDB = new DataService(INVENTORY_DB_KEY, MySingleton.saveID.ToString());
        inventoryDB.CreatDatabase();
    }

    /// <summary>
    /// Type 0 needs no workbench; otherwise any enabled workbench of the same type at an equal or
    /// higher level passes, e.g. a need of type 2 level 1 is met by a type 2 level 3 bench.
    /// </summary>
    private bool CheckWorbench(int type, int level)
    {
        if (type == 0) return true;
        foreach (var enabledWorkbench in CraftManager.instance.EnabledWorkbenches)
        {
            if ((int)enabledWorkbench.Type == type && enabledWorkbench.Level >= level) return true;
        }
        return false;
    }

    GameObject TempSlot;

    /// <summary>
    /// Rebuilds the slots under parent from the stack manager's inventory stacks, not from dts or
    /// tableName; itemTypeFilter 0 shows every category.
    /// </summary>
    public void CreatingSlots<T>(DataService dts, string tableName, GameObject prafab, Transform parent, int itemTypeFilter, bool isChest = false) where T : BaseSlot
    {
        Debug.Log("CreatingSlots " + tableName);
        GameItems.ContextMenu.Instance.DisableAndClear();
        InventoryFilter = itemTypeFilter;
        RemovingSlots(parent.gameObject);
        foreach (var inventoryStack in Singleton<BelongingsStackManager>.Instance.InventoryStacks)
        {
            if (inventoryStack.Value.StackCount <= 0) continue;

            // The taming rod is left out of chest views and is registered as a locked item in the
            // normal view.
            if (inventoryStack.Value.ItemID == TamingRod.TAMING_ROD_ID)
            {
                if (isChest)
                {
                    continue;
                }
            }
            var data = BalanceManager.GetItemData(inventoryStack.Value.ItemID);
            if (data == null) continue;

            if (itemTypeFilter != 0 &&
                !data.CompareItemType((ItemTypes)itemTypeFilter)) continue;

            TempSlot = SmartPool.Instance.Spawn(prafab, parent, Vector3.one);
            var lockItem = new LockItem();
            if (inventoryStack.Value.ItemID == TamingRod.TAMING_ROD_ID)
            {
                lockItem = AddToLockedItems(inventoryStack.Value.ItemID);
            }
            // The stack key is passed so the slot can be tied back to its stack in the stack
            // manager.
            TempSlot.GetComponent<BaseSlot>().InitializeSlot(inventoryStack.Value.ItemID, inventoryStack.Value.StackCount, inventoryStack.Value.IsLocked(inventoryStack.Value, inventoryStack.Key),inventoryStack.Key, inventoryStack.Value.isShouldBeLocked());

            // Binding the slot lets the per-frame update write the rod's countdown into it;
            // UpdateRecoveryItems runs once here so the text is set at once.
            if (inventoryStack.Value.ItemID == TamingRod.TAMING_ROD_ID && lockItem != null)
            {
                lockItem.CurrentInventorySlot = TempSlot.GetComponent<BaseSlot>();
                UpdateRecoveryItems();

            }


        }

        // The empty-slot count is capacity minus all stacks, including ones skipped above; with
        // capacity 14 and 10 stacks, 4 empty slots follow. A negative result spawns none.
        CreateOthersSLots(parent, prefabEmptySlotInventory, InventoryCapacity - Singleton<BelongingsStackManager>.Instance.InventoryStacks.Count);

        UpdateInventoryCapacity();
    }


    public void CreateOthersSLots(Transform parent, GameObject prefab, int count)
    {
        for (int i = 0; i < count; i++)
        {
            TempSlot = SmartPool.Instance.Spawn(prefab, parent, Vector3.one);
        }
    }
    /// <summary>
    /// Rounds 14.3 + 0.7 × level + bonus; level 0 with no bonus gives 14, level 5 with bonus 2
    /// gives 19.8, so 20.
    /// </summary>
    public static int InventoryCapacity
    {
        get
        {
            return  (int)Mathf.Round(14.3f + 0.7f * PlayerStats.GetCurrentLevel() + PlayerStats.instance.CapacityBonus);
        }
    }

    /// <summary>
    /// Fills a chest view from the chest table, keeping only records whose handlerId matches this
    /// chest, with the same category filter as the inventory.
    /// </summary>
    public void CreatingSlotsChest<T>(DataService dts, string tableName, GameObject prafab, Transform parent, int itemTypeFilter,DB_Chest ChestDB)
        where T : BaseSlot
    {
        InventoryFilter = itemTypeFilter;
        RemovingSlots(parent.gameObject);

        List<InventoryDB_Record> RecepiesAllocation = dts.GetTableData();
        List<ChestDB_Record> items = dts.GetTableDataChest(tableName);
        foreach (ChestDB_Record item in items)
        {

            if (item.handlerId == ChestDB.chestId)
            {

                if (item.count <= 0) continue;
                var data = BalanceManager.GetItemData(item.id);

                if (itemTypeFilter != 0 &&
                  !data.CompareItemType((ItemTypes)itemTypeFilter)) continue;

                // One record's count is split into stacks by the stack manager, and each stack
                // gets its own slot.
                foreach (var stack in Singleton<BelongingsStackManager>.Instance.GetStackAllocation(
                    item.id, item.count, false))
                {
                    TempSlot = SmartPool.Instance.Spawn(prafab, parent, Vector3.one);
                    var slot = TempSlot.GetComponent<BaseSlot>();
                    // Pooled slots are reused, so lock state is reset before the slot is filled.
                    slot.ResetLockState();
                    slot.InitializeSlot(stack.ItemID, stack.StackCount, item.handlerId);

                }
            }

        }

    }


    public void CreatingSlots<T>(int itemTypeFilter) where T : BaseSlot
    {
        CreatingSlots<T>(inventoryDB, inventoryTableName, prefabSlotInventory,
            InterfaceController.Instance.containerInventory.transform, itemTypeFilter);
    }
    public void CreatingInventorySlots(int itemTypeFilter=0)
    {
        CreatingSlots<InventorySlot>(inventoryDB, inventoryTableName, prefabSlotInventory,
           InterfaceController.Instance.containerInventory.transform, itemTypeFilter);
        EventManager.Instance.RaiseOnInventoryCategoryCreated(itemTypeFilter);
    }
    /// <summary>
    /// A call with no arguments binds here rather than to the overload above, so the current filter
    /// is kept instead of resetting to 0.
    /// </summary>
    public void CreatingInventorySlots()
    {
        CreatingSlots<InventorySlot>(inventoryDB, inventoryTableName, prefabSlotInventory,
          InterfaceController.Instance.containerInventory.transform, InventoryFilter);
		EventManager.Instance.RaiseOnInventoryCategoryCreated(InventoryFilter);
	}

    public void RemovingSlots(Transform container, bool force = true)
    {
        var childCount = container.childCount;
        // The count is read once and child 0 is despawned on each pass.
        for (int i = 0; i < childCount; i++)
        {
            SmartPool.Instance.Despawn(container.GetChild(0).gameObject);
        }
    }

    public void RemovingSlots(GameObject container)
    {
        RemovingSlots(container.transform);
    }

    void OnEnable()
    {
        EventManager.Instance.onItemAdded += RefreshInvetoryFilter;
        InterfaceController.Instance.onSetActiveInterfacePanel += RefreshOnInventoryOpen;
    }

    void OnDisable()
    {
        EventManager.Instance.onItemAdded -= RefreshInvetoryFilter;
        InterfaceController.Instance.onSetActiveInterfacePanel -= RefreshOnInventoryOpen;
    }

    void OnDestroy()
    {
        if (_inventoryDB != null) _inventoryDB.Close();
        _inventoryDB = null;
    }

    void RefreshOnInventoryOpen(GameObject go)
    {
        if (InterfaceController.Instance.IsPlayerPanel(go))
        {
            Debug.Log("Refresh Invetory With Filter onSetActiveInterfacePanel");
            UpdateToggles();
        }
    }

    public void UpdateToggles()
    {
        if (_categoryToggles == null) return;
        if (!_categoryTogglesGroup)return;
        // Toggles are indexed by filter value; if the toggle is already on, slots are rebuilt
        // here, otherwise only the toggle is switched on.
        if (_categoryToggles[InventoryFilter].isOn)
        {
            CreatingSlots<InventorySlot>(InventoryFilter);
        }
        else
        {
            _categoryToggles[InventoryFilter].isOn = true;
        }
    }

    /// <summary>
    /// The added item's id and count are not used; the whole grid is rebuilt with the current
    /// filter, and only while the inventory tab is active in the hierarchy.
    /// </summary>
    void RefreshInvetoryFilter(int itemID, int count)
    {

        if (InterfaceController.Instance.InventroyTab.activeInHierarchy)
        {
            Debug.Log("Refresh Invetory With Filter onItemAdded");
            CreatingSlots<InventorySlot>(InventoryFilter);
        }

    }
    public void RefreshInventory()
    {
        if (InterfaceController.Instance.InventroyTab.activeInHierarchy)
             CreatingSlots<InventorySlot>(InventoryFilter);
    }

    /// <summary>
    /// Runs every frame so countdown texts stay current and expired locks are released.
    /// </summary>
    void Update()
    {
        UpdateRecoveryItems();
    }

    List<LockItem> _lockedItems;

    public List<LockItem> LockedItems
    {
        get { return _lockedItems ?? (_lockedItems = new List<LockItem>()); }
    }

    public LockItem GetLockItemByID(int id)
    {
        foreach (var lockItem in LockedItems)
        {
            if (lockItem.Id == id)
            {
                return lockItem;
            }

        }
        return null;
    }

    public void AddLockItem(LockItem item)
    {

        LockedItems.Add(item);
        EventManager.Instance.UpdateLockItems(item.Id, true);
    }

    /// <summary>
    /// Only rec.id is used from the argument; the stored record is re-read, its recovery time is
    /// set from RECOVERY_TIME through the game timer, saved, and then the lock is registered.
    /// </summary>
    public void AddLockItem(InventoryDB_Record rec)
    {
        var recoveryTime = SunController.Instance.GetGameTimerTime(RECOVERY_TIME);

        var newItem = new LockItem()
        {
            Id = rec.id
        };
        rec = inventoryDB.GetRecord(rec.id);
        rec.RecoveryTime = recoveryTime;
        inventoryDB.ChangeItem(rec);

        AddLockItem(newItem);
    }


    /// <summary>
    /// Each locked item's recovery time is read from the store on every pass, so a time changed
    /// through ChangeItemRecoveryTime takes effect on the next frame.
    /// </summary>
    void UpdateRecoveryItems()
    {
        if (LockedItems.Count == 0) return;
        foreach (var lockItem in LockedItems)
        {
            var timeSpan = SunController.Instance.GetRealRemainedTimerTime(ItemRecoveryTime(lockItem.Id));
            // Only the minutes and seconds parts of the TimeSpan are shown, e.g. 1 min 5 s gives
            // "1:05".
            var str = timeSpan.Minutes + ":" + timeSpan.Seconds.ToString("00");
            if (lockItem.CurrentFastSlot != null)
            {
                lockItem.CurrentFastSlot.SetTimer(str);
            }
            if (lockItem.CurrentInventoryFastSlot != null)
            {
                lockItem.CurrentInventoryFastSlot.SetTimer(str);
            }
            if (lockItem.CurrentInventorySlot != null)
            {
                lockItem.CurrentInventorySlot.SetTimer(str);
            }
            // When the timer has passed, listeners are told the item is unlocked; the inventory
            // slot stays locked only if the whole count is covered by LockCount.
            if (SunController.Instance.CompareTimer((ItemRecoveryTime(lockItem.Id))))
            {

				EventManager.Instance.UpdateLockItems(lockItem.Id, false);
				if (lockItem.CurrentInventorySlot != null)
				{
				    var record = inventoryDB.GetRecord(lockItem.Id);
                    Debug.Log(record.count + " " + record.LockCount);
					lockItem.CurrentInventorySlot.SetLockState(record.count == record.LockCount);
					lockItem.CurrentInventorySlot.SetActiveCountText(true);
				    lockItem.CurrentInventorySlot.SetActiveTimerText(false);
				}

            }


        }
        // Expired entries are removed after the loop, since removing from the list inside the
        // foreach would break its enumeration.
        LockedItems.RemoveAll(item => SunController.Instance.CompareTimer(ItemRecoveryTime(item.Id)));
    }

    /// <summary>
    /// Returns the existing entry for id if there is one; returns null on a new game or when the
    /// stored recovery time has already passed, and otherwise registers a new entry.
    /// </summary>
    public LockItem AddToLockedItems(int id)
    {
        LockItem resultItem = GetLockItemByID(id);
        if (resultItem != null)
        {
            return resultItem;
        }
        if (MySingleton.isNewGame) return null;
         var rec = inventoryDB.GetRecord(id);

		 DateTime recoveryTimer = rec.RecoveryTime;
        if (SunController.Instance.CompareTimer(recoveryTimer))
        {
            return null;
        }
        var newItem = new LockItem()
        {
            Id = id
        };
        AddLockItem(newItem);
        return newItem;
    }

    /// <summary>
    /// Shows used over capacity, e.g. 12 stacks with capacity 14 gives "12/14", and returns that
    /// text.
    /// </summary>
    public string UpdateInventoryCapacity()
    {
        _inventoryCapacityCountText.text =  Singleton<BelongingsStackManager>.Instance.InventoryStacks.Count + "/" + InventoryCapacity;
        return _inventoryCapacityCountText.text;
    }



    public void ChangeItemRecoveryTime(DateTime dayTime, int id)
    {
        var rec = inventoryDB.GetRecord(id);
        rec.RecoveryTime = dayTime;
        inventoryDB.ChangeItem(rec);
    }

    public readonly float RECOVERY_TIME = 120f;


    /// <summary>
    /// Read from the inventory store on every call, with no caching.
    /// </summary>
    public DateTime ItemRecoveryTime(int id)
    {
        var rec = inventoryDB.GetRecord(id);
        return rec.RecoveryTime;
    }

    public bool CheckInLockedItems(int id)
    {
        var result = LockedItems.Find(item => item.Id == id);
        if (result != null)
        {
            return true;
        }
        return false;
    }

}
