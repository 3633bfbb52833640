/*
 * Instance creates one EventManager the first time it is read and keeps it for the rest of the
 * run, since nothing resets the private field. Every subscriber and raiser therefore reaches the
 * same events. Each event is field-like, so only the raiser methods here can fire it. The bar
 * raisers wrap their float in a new FloatValue with this manager as sender. AddFastSlot packs its
 * id and count into a new ItemData before raising.
 */
using System;
using AI;
using GameItems;
using UnityEngine;

namespace GameEvents
{
    // Game-wide event hub: a raiser method for each event, subscribers add themselves through Instance.
    public class EventManager
    {
        /// <summary>
        /// A subscriber destroyed without removing its handler stays referenced here and is still
        /// called when the event fires.
        /// </summary>
        private static EventManager _instance;

        public static EventManager Instance
        {
            get
            {
                // Only the first read finds null; later reads return the same object, so handlers
                // are never lost to a replacement.
                if (_instance == null)
                {
                    _instance = new EventManager();
                }
                return _instance;
            }
        }

        // Items
        public event Action<int> onEat;
        public event Action<int> onFeeding;
        public event Action<int> onEquip;
        public event Action<ItemData> onUnequip;
        public event Action<int> OnEquipedItemBreak;
        /// <summary>
        /// The first int is an item id, the second a count, following the raisers' parameter names.
        /// </summary>
        public event Action<int, int> onItemAdded;
        public event Action<int, int> onItemRefresh;
        public event Action<int, int> OnDeleteStack;
        /// <summary>
        /// Handlers get the previous bonus first and the new one second, in AddCapacityBonus's
        /// order.
        /// </summary>
        public event Action<int, int> OnAddCapacityBonus;
        /// <summary>
        /// The bool is the beganRecover value passed to UpdateLockItems.
        /// </summary>
        public event Action<int, bool> OnUpdateLockItems;
        public event Action<InventoryDB_Record[], ItemSource> OnChangeItemRecord;
        /// <summary>
        /// Handlers get the ItemData that AddFastSlot builds, not the raw id and count.
        /// </summary>
        public event Action<ItemData> addFastSlot;
        public event Action<int> onShopItemBuy;
        public event Action<int> onItemPlaced;
        public event Action<int> onItemSelectedToPlace;
        public event Action<int> OnSetupItemDescription;

        // Interface
        public event Action<int> onCraftSlotCreated;
        public event Action<int> onCraftItemInfoSet;
        public event Action<int> onInventoryCategoryCreated;
        /// <summary>
        /// Fired by RaiseOnCookButton with the chosen dish's item id.
        /// </summary>
        public event Action<int> onCookButton;
        public event Action onActiveTab;
        public event Action<bool> onMapOpened;
        public event Action<bool> onFastUsageOpened;
        public event Action<GameObject> onSlotChosen;
        public event Action<GameObject> onChestOpen;
        public event Action<DB_Chest> onChestRefresh;
        public event Action<bool> setSoundEnabled;

        // Player stats bars
        public event EventHandler<FloatValue> updateInterfaceEat;
        /// <summary>
        /// Like updateInterfaceEat, these bar events use the EventHandler pattern: the sender is
        /// this manager and the value is in FloatValue.val.
        /// </summary>
        public event EventHandler<FloatValue> updateInterfaceHealth;
        public event EventHandler<FloatValue> updateInterfaceArmorHealth;
        public event EventHandler<FloatValue> updateInterfaceMadness;
        public event EventHandler<FloatValue> updateInterfaceWater;
        public event EventHandler<FloatValue> updateInterfaceBeastHunger;
        public event EventHandler<FloatValue> updateInterfaceBeastHealth;
        public event Action<bool> updateInterfaceArmorIcon;
        /// <summary>
        /// Carries the value passed to UpdateInterfaceTime, named rotation there.
        /// </summary>
        public event Action<float> updateInterfaceTime;
        /// <summary>
        /// Arguments arrive as madness, eat, health, water, the order of UpdateAllStats, which
        /// differs from the order the bar events are declared in.
        /// </summary>
        public event Action<float, float, float, float> OnUpdateStats;

        // Player actions and world
        public event Action onAttackStart;
        public event Action onAttackComplete;
        public event Action onStartFishing;
        public event Action<bool> onFinishFishing;
        public event Action<SmartAI> OnTameBeast;
        public event Action OnSelectBrokenTameRod;
        public event Action DismissPet;
        public event Action dryLense;
        public event Action nextDay;

        /// <summary>
        /// Each raiser reads its event once through ?.Invoke. With no handlers nothing happens, and
        /// handlers added or removed during a raise don't change who that raise calls.
        /// </summary>
        public void OnEat(int id) { onEat?.Invoke(id); }
        public void OnFeeding(int id) { onFeeding?.Invoke(id); }
        public void OnEquip(int id) { onEquip?.Invoke(id); }
        public void OnUnequip(ItemData item) { onUnequip?.Invoke(item); }
        public void RaiseOnEquipedItemBreak(int id) { OnEquipedItemBreak?.Invoke(id); }
        public void OnItemAdded(int id, int count) { onItemAdded?.Invoke(id, count); }
        public void OnItemRefresh(int id, int count) { onItemRefresh?.Invoke(id, count); }
        /// <summary>
        /// Raises OnDeleteStack; the first argument is a stack key, not an item id.
        /// </summary>
        public void DeleteFromStack(int stackKey, int count) { OnDeleteStack?.Invoke(stackKey, count); }
        public void AddCapacityBonus(int lastBonus, int newBonus) { OnAddCapacityBonus?.Invoke(lastBonus, newBonus); }
        public void UpdateLockItems(int id, bool beganRecover) { OnUpdateLockItems?.Invoke(id, beganRecover); }
        public void ChangeItemRecord(InventoryDB_Record[] items, ItemSource source) { OnChangeItemRecord?.Invoke(items, source); }
        /// <summary>
        /// A new ItemData is made on every call, and all handlers of that raise share that one
        /// object.
        /// </summary>
        public void AddFastSlot(int id, int count) { addFastSlot?.Invoke(new ItemData { id = id, count = count }); }
        public void OnShopItemBuy(int id) { onShopItemBuy?.Invoke(id); }
        public void RaiseOnItemPlaced(int id) { onItemPlaced?.Invoke(id); }
        public void RaiseOnItemSelectedToPlace(int id) { onItemSelectedToPlace?.Invoke(id); }
        public void RaiseOnSetupItemDescription(int id) { OnSetupItemDescription?.Invoke(id); }

        public void RaiseOnCraftSlotsCreated(int filter) { onCraftSlotCreated?.Invoke(filter); }
        public void RaiseOnCraftInfoSet(int id) { onCraftItemInfoSet?.Invoke(id); }
        public void RaiseOnInventoryCategoryCreated(int filter) { onInventoryCategoryCreated?.Invoke(filter); }
        public void RaiseOnCookButton(int id) { onCookButton?.Invoke(id); }
        // Raised by InterfaceController.SetActiveTab when a player tab is shown.
        public void OnActiveItem() { onActiveTab?.Invoke(); }
        public void RaiseOnMapOpened(bool isOpened) { onMapOpened?.Invoke(isOpened); }
        public void RaiseOnFastUsageOpened(bool isOpened) { onFastUsageOpened?.Invoke(isOpened); }
        public void RaiseOnSlotChosen(GameObject slot) { onSlotChosen?.Invoke(slot); }
        public void OnChestOpen(GameObject chest) { onChestOpen?.Invoke(chest); }
        public void RaiseOnChestRefresh(DB_Chest chest) { onChestRefresh?.Invoke(chest); }
        public void SetSoundEnabled(bool state) { setSoundEnabled?.Invoke(state); }

        /// <summary>
        /// A new FloatValue is made per call, so args kept from an earlier raise still hold the
        /// earlier value.
        /// </summary>
        public void UpdateInterfaceEat(float value) { updateInterfaceEat?.Invoke(this, new FloatValue { val = value }); }
        public void UpdateInterfaceHealth(float value) { updateInterfaceHealth?.Invoke(this, new FloatValue { val = value }); }
        public void UpdateInterfaceArmorHealth(float value) { updateInterfaceArmorHealth?.Invoke(this, new FloatValue { val = value }); }
        public void UpdateInterfaceMadness(float value) { updateInterfaceMadness?.Invoke(this, new FloatValue { val = value }); }
        public void UpdateInterfaceWater(float value) { updateInterfaceWater?.Invoke(this, new FloatValue { val = value }); }
        public void UpdateInterfaceBeastHunger(float value) { updateInterfaceBeastHunger?.Invoke(this, new FloatValue { val = value }); }
        public void UpdateInterfaceBeastHealth(float value) { updateInterfaceBeastHealth?.Invoke(this, new FloatValue { val = value }); }
        public void UpdateInterfaceArmorIcon(bool hasArmor) { updateInterfaceArmorIcon?.Invoke(hasArmor); }
        public void UpdateInterfaceTime(float rotation) { updateInterfaceTime?.Invoke(rotation); }
        public void UpdateAllStats(float madness, float eat, float health, float water) { OnUpdateStats?.Invoke(madness, eat, health, water); }

        public void OnAttackStart() { onAttackStart?.Invoke(); }
        public void OnAttackComplete() { onAttackComplete?.Invoke(); }
        public void OnStartFishing() { onStartFishing?.Invoke(); }
        public void OnFinishFishing(bool success) { onFinishFishing?.Invoke(success); }
        /// <summary>
        /// Handlers get the tamed SmartAI itself.
        /// </summary>
        public void RaiseOnTameBeast(SmartAI beast) { OnTameBeast?.Invoke(beast); }
        public void SelectBrokenTameRod() { OnSelectBrokenTameRod?.Invoke(); }
        public void RaiseOnDismissPet() { DismissPet?.Invoke(); }
        public void RaiseOnDryLense() { dryLense?.Invoke(); }
        public void NextDay() { nextDay?.Invoke(); }

        // Both go to TipsController; TutorialCore hides its static tips with TipsController.instance.SetActive(false).
        public void SetTip(string tip) { TipsController.instance.SetTip(tip); }
        /// <summary>
        /// Same body as SetTip, so a static tip goes through exactly the same call.
        /// </summary>
        public void SetStaticTip(string tip) { TipsController.instance.SetTip(tip); }
    }
}
