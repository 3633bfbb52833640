/*
 * Keeps the inventory window's quick slots and the fast panel's slots in step, paired by index,
 * each showing its first item's id with the count not held by locks. Game events drive it: added
 * items refresh counts, lock changes swap count for timer, a new item fills the first free pair,
 * and showing a non-player panel opens the fast panel when it first gains an item. Saving writes
 * the panel's ids as XML under one key; loading feeds each id back through the same add path, then
 * refreshes counts.
 */
using System.Collections.Generic;
using System.Linq;
using GameEvents;
using GameItems;
using GALMEZA.Patterns;
using static GALMEZA.Patterns.Base;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Управляет списком быстрых слотов. Состоит из форм <see cref="AllFastSlots"/> - список всех существующих слотов
/// и <see cref="fastUsageSlots"/> - быстрые слоты, которые хранят данные о типе предмета.
/// </summary>
public class FSManager : Singleton<FSManager>
{
    /// <summary>
    /// Index i here pairs with fastUsageSlots[i], so that array must be at least as long as this
    /// list for the add path to work.
    /// </summary>
    [SerializeField] private List<BaseSlot> AllFastSlots; // Список всех слотов в окне инвентаря.
    [SerializeField] private BaseSlot[] fastUsageSlots; // Слоты, из которых формируется быстрая панель.
    [SerializeField] private Button _openFastUsage; // Кнопка, которая отображает панель быстрого доступа.

    private SavedData _savedData = null;
    private string _xmlTxt = null;
    private const string SAVE_DATA_KEY = "fastSlots";

    /// <summary>
    /// Emptiness as of the last check; UpdateFastUsagePanel compares against it to catch the
    /// empty-to-filled change.
    /// </summary>
    private bool _panelIsEmpty = true; // Если нету предметов, возвращает true.

    /// <summary>
    /// Сохраняет данные о быстрых слотах.
    /// </summary>
    [System.Serializable]
    public sealed class SavedData
    {
        /// <summary>
        /// One entry per fast panel slot in panel order, holding the first item's id or EMPTY_ID.
        /// </summary>
        public SlotSaveData[] slotData = null;
        public const int EMPTY_ID = 0;

        [System.Serializable]
        public struct SlotSaveData
        {
            public int item_id;
        }

        /// <summary>
        /// Rebuilds slotData from scratch on each call, so a reused instance keeps no stale
        /// entries; returns itself for chaining.
        /// </summary>
        public SavedData SetData(BaseSlot[] fastUsageSlots)
        {
            slotData = new SlotSaveData[fastUsageSlots.Length];
            for(int i = 0; i < slotData.Length; i++)
            {
                slotData[i] = new SlotSaveData();
                if (fastUsageSlots[i].items != null && fastUsageSlots[i].items.Length > 0)
                    slotData[i].item_id = fastUsageSlots[i].items[0].id;
                else
                    slotData[i].item_id = EMPTY_ID;
            }
            return this;
        }
    }

    #region MonoBehaviour

    #region New events 08.07.19

    /// <summary>
    /// Each subscription has a matching removal in OnDisable; keeping both lists in step stops a
    /// disabled manager from still reacting.
    /// </summary>
    private void OnEnable()
    {
        EventManager.Instance.addFastSlot += AddSlotToPanel;
        DataService.OnAddItems += RefreshFastSlots;
        SaveController.onLoad += OnLoadHandler;
        SaveController.onSaveID += OnSaveHandler;
        EventManager.Instance.OnUpdateLockItems += UpdateSlot;
        InterfaceController.Instance.onSetActiveInterfacePanel += UpdateFastUsagePanel;
    }

    private void OnDisable()
    {
        EventManager.Instance.addFastSlot -= AddSlotToPanel;
        DataService.OnAddItems -= RefreshFastSlots;
        SaveController.onLoad -= OnLoadHandler;
        SaveController.onSaveID -= OnSaveHandler;
        EventManager.Instance.OnUpdateLockItems -= UpdateSlot;
        InterfaceController.Instance.onSetActiveInterfacePanel -= UpdateFastUsagePanel;
    }

    #endregion

    #endregion

    //--------------------------------------------------------------------------------//

    #region Public Methods

    /// <summary>
    /// Обновляет количество предметов в инвентаре на слотах.
    /// </summary>
    private void UpdateFastUsageInventory()
    {
        foreach (var slot in AllFastSlots)
        {
            // Empty slots are skipped because items[0] is read below. A slot stays usable only
            // with at least one unlocked unit: count 3 with LockCount 3 gives 0 and disables it.
            if (slot.isEmpty) continue;
            var dbRecord = InventoryDB.inventoryDB.GetRecord(slot.items[0].id);
            slot.SetInteractive(dbRecord.count - dbRecord.LockCount >= 1);
        }
    }
    /// <summary>
    /// Обновляет панель быстрого инвентаря.
    /// </summary>
    public void RefreshFastSlots()
    {
        UpdateFastUsageInventory();
        // Slots with no items or a non-positive id are skipped; the rest are re-initialised with
        // count minus LockCount and passed to AddToLockedItems.
        foreach (var item in fastUsageSlots)
        {
            if (item.items == null) continue;
            if (item.items.Length < 1) continue;
            if (item.items[0].id <= 0) continue;
            var record = InventoryDB.inventoryDB.GetRecord(item.items[0].id);
            item.InitializeSlot(item.items[0].id, record.count - record.LockCount);
            item.SetInteractive(record.count - record.LockCount > 0);
            Singleton<InventoryDB>.Instance.AddToLockedItems(item.items[0].id);
        }
    }
    /// <summary>
    /// Обновляет слот в быстром инвентаре на котором содержится заблокированный предмет.
    /// </summary>
    /// <param name="id">Id предмета.</param>
    /// <param name="state">Состояние слота: активто/неактивно.</param>
    public void UpdateSlot(int id, bool state)
    {
        // Only the first panel slot and the first inventory slot holding the id change, since each
        // loop breaks on its match. Locking shows the timer, hides the count in the panel, and
        // stores the matched slot on the lock item as CurrentFastSlot or CurrentInventoryFastSlot;
        // unlocking hides the timer and stops without touching the lock item.
        foreach (var item in fastUsageSlots)
        {
            if (item.items == null || item.items.Length < 1) continue;
            if (item.items[0].id <= 0 || item.items[0].id != id) continue;
            item.SetLockState(state);
            item.SetActiveTimerText(state);
            item.SetActiveCountText(!state);
            if (!state) break;
            var lockItem = Singleton<InventoryDB>.Instance.GetLockItemByID(item.items[0].id);
            lockItem.CurrentFastSlot = item;
            break;
        }
        foreach (var item in AllFastSlots)
        {
            if (item.items == null || item.items.Length < 1) continue;
            if (item.items[0].id <= 0 || item.items[0].id != id) continue;
            item.SetLockState(state);
            item.SetActiveTimerText(state);
            if (!state) break;
            var lockItem = Singleton<InventoryDB>.Instance.GetLockItemByID(item.items[0].id);
            lockItem.CurrentInventoryFastSlot = item;
            break;
        }
    }
    /// <summary>
    /// Добавляет предмет в список быстрого использования, когда игрок дважды кликает по предмету в инвентаре.
    /// </summary>
    /// <param name="slot">Данные предмета: id и количество.</param>
    public void AddSlotToPanel(ItemData slot)
    {
        Debug.Log("[AddSlotToPanel] ");
        // An id already shown in any inventory slot is not added again.
        if (IsContains(slot.id)) return;
        MySingleton.Instance.Analytics.SendEvent("Interface", "FastUsagePanel AddSlot " + DB_Core.IdToName(slot.id), "FSP", 1);
        // The first empty inventory slot and the panel slot at the same index are filled together
        // with the given count; if no slot is empty, nothing is placed. A locked item switches the
        // inventory slot to its timer.
        foreach (var item in AllFastSlots)
        {
            if (!item.isEmpty) continue;
            fastUsageSlots[AllFastSlots.IndexOf(item)].SetEmpty(false);
            fastUsageSlots[AllFastSlots.IndexOf(item)].InitializeSlot(slot.id, slot.count);
            fastUsageSlots[AllFastSlots.IndexOf(item)].SetInteractive(slot.count > 0);
            item.InitializeSlot(slot.id, slot.count);
            var lockItem = Singleton<InventoryDB>.Instance.GetLockItemByID(slot.id);
            if (lockItem == null) break;
            lockItem.CurrentInventoryFastSlot = item;
            item.SetActiveTimerText(true);
            item.SetActiveCountText(false);
            break;
        }
    }

    /// <summary>
    /// Обновляет данные о проверке наличия предметов в быстром инвентаре.
    /// </summary>
    /// <param name="go">Активируемая панель интерфейса.</param>
    public void UpdateFastUsagePanel(GameObject go)
    {
        // The player panel neither triggers the check nor updates _panelIsEmpty.
        if (InterfaceController.Instance.IsPlayerPanel(go))
            return;
        bool isEmpty = CheckEmptyPanel();
        // The button is clicked only on the empty-to-filled change: last check empty, now one
        // item, button active, so the panel opens; later calls with items already present do not
        // reopen it.
        if (_openFastUsage.isActiveAndEnabled && _panelIsEmpty && !isEmpty)
        {
            _openFastUsage.onClick.Invoke();
        }
        _panelIsEmpty = isEmpty;
    }

    /// <summary>
    /// Проверяет, есть ли в инвентаре данные, метод возвращает true, если все слоты пусты.
    /// </summary>
    /// <returns></returns>
    public bool CheckEmptyPanel()
    {
        foreach (var item in AllFastSlots)
        {
            if (!item.isEmpty) return false;
        }

        return true;
    }

    #endregion

    //--------------------------------------------------------------------------------//

    #region Private Methods

    /// <summary>
    /// Проверяет наличие предмета.
    /// </summary>
    /// <param name="id">Id предмета.</param>
    /// <returns></returns>
    private bool IsContains(int id)
    {
        // Looks at the inventory slots, while InFastSlots looks at the panel slots; both compare
        // only each slot's first item.
        return AllFastSlots.Any(obj => obj.items != null && obj.items.Length > 0 && obj.items[0].id == id);
    }

    public bool InFastSlots(int id)
    {
        return fastUsageSlots.Any(obj => obj.items != null && obj.items.Length > 0 && obj.items[0].id == id);
    }


    /// <summary>
    /// Сохраняет конфигурацию слотов.
    /// </summary>
    /// <param name="id"></param>
    private void OnSaveHandler(int id)
    {
        if (_savedData == null)
            _savedData = new SavedData();

        _savedData.SetData(fastUsageSlots);

        var xmlData = XmlSerial.GetXML(_savedData);
        // The XML goes under the fixed key for the given save id.
        SaveController.instance.WriteKey(SAVE_DATA_KEY, xmlData, id);
        Debug.Log("saved");
    }

    /// <summary>
    /// Загружает конфигурацию слотов из памяти.
    /// </summary>
    private void OnLoadHandler()
    {
        // Reads from the save chosen by MySingleton.saveID; a missing or empty string leaves the
        // slots as they are.
        var key = SaveController.GetKey<string>(SAVE_DATA_KEY, MySingleton.saveID);
        if (string.IsNullOrEmpty(key))
        {
            Debug.Log("empty str");
            return;
        }
        var loadedData = XmlSerial.GetObjectFromXML<SavedData>(key);

        if (loadedData == null)
        {
            Debug.LogError("loadedData == null");
            return;
        }

        for (int i = 0; i < loadedData.slotData.Length; i++)
        {
            var id = loadedData.slotData[i].item_id;
            // Ids of zero (EMPTY_ID) or below mark empty slots.
            if (id == 0 || id < 0)
            {
                continue;
            }
            var record = InventoryDB.inventoryDB.GetRecord(id);
            var slot = new ItemData();
            slot.id = id;
            slot.count = record.count - record.LockCount;
            // Each id lands in the first free slot rather than its saved index, and ids already
            // present are ignored.
            AddSlotToPanel(slot);
        }
        
        // Setting the baseline here keeps the loaded items from counting as a new empty-to-filled
        // change that would open the panel on the next interface switch.
        _panelIsEmpty = CheckEmptyPanel();
        RefreshFastSlots();
    }

    #endregion
}
