/*
 * Runs the crafting panel: choosing an item fills its name, icon, time and ingredient slots, and
 * the ingredient counts are scaled by a batch multiplier. Starting a craft checks the ingredients
 * against inventory and chests, takes them, and runs the Craft coroutine, which moves
 * CraftProgress forward each frame and then hands over the product. In multiplayer, start, cancel
 * and finish go through NetworkController, and the server replies come back through the OnServer,
 * CancelCraft and FromServer methods. The fields crafting, lastSlotID, multiplier and craftTime
 * are shared by all these paths. A nearby cooking pot, tracked by trigger events, adds a warmth
 * check, and the running craft is written to and restored from the save slot.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Craft;
using GameCook;
using GALMEZA.Patterns;
using static GALMEZA.Patterns.Base;
using RootMotion;
using SmartLocalization;
using SQLite4Unity3d;
using UnityEngine;
using GameEvents;
using UnityEngine.UI;
using Zenject;
namespace GameItems
{
    /// <summary>
    /// Works as a scene singleton: Awake stores the instance, and ExecuteInEditMode makes Awake and
    /// OnEnable run in the editor as well, outside play mode.
    /// </summary>
    [ExecuteInEditMode]
    public class CraftManager : MonoBehaviour
    {
        /// <summary>
        /// Localization key for the label text that UpdateCraftTimeText puts in front of the time
        /// value.
        /// </summary>
        private const string TIME_LOCALIZATION_KEY = "Game.Time"; 
        private static CraftManager _instance;

        [Inject]
        private CraftSignal _craftSignal;
        /// <summary>
        /// Results of CheckIngridients; CraftItem(int, int) picks what to do from them.
        /// </summary>
        public enum CraftItemMessages
        {
            /// <summary>
            /// The nearby pot is colder than the item's craftTime; CraftItem does nothing.
            /// </summary>
            CanNotCraft,
            /// <summary>
            /// Every resource can be covered by unlocked inventory plus chests, and the take-plan
            /// dictionaries are filled.
            /// </summary>
            CanCraft,
            /// <summary>
            /// Even the full inventory count, locked items included, plus chests is too small for
            /// some resource.
            /// </summary>
            BuyIngredients,
            /// <summary>
            /// Enough exists only when locked inventory items are counted, so the player is asked
            /// to free slots.
            /// </summary>
            UnlockInventorySlot
        }

        [Header("Item Info")]
        [SerializeField] private Text nameRes = null;
        [SerializeField] private Image icon = null;
        /// <summary>
        /// Item shown in the panel; 0 means nothing is selected yet, which makes CreatSlots pick a
        /// default item.
        /// </summary>
        [SerializeField] private int lastSlotID = 0;
        /// <summary>
        /// Parent of the craft item slots; SetDefaultCraftItem reads its first child.
        /// </summary>
        [SerializeField] private Transform craftRoot = null;
        /// <summary>
        /// Parent of the ingredient slots that RecepieSlots clears and rebuilds.
        /// </summary>
        [SerializeField] private Transform recepieRoot = null;

        [Header("Craft Indicators")]
        [SerializeField] private Image craftIndicator = null;
        [SerializeField] private Image craftFill = null;
        [SerializeField] private Text craftTextTime = null;
        [SerializeField] private GameObject craftButton = null;

        [Header("Craft Multiplier")]
        [SerializeField] private int multiplier = 0;
        [SerializeField] private Text multiplierText = null;
        [SerializeField] private Text craftTimeText = null;

        /// <summary>
        /// Time for one batch of lastSlotID, read from BalanceManager in SetInfo.
        /// </summary>
        private float craftTime;
        /// <summary>
        /// Raw time value last passed to UpdateCraftTimeText, kept so the label can be rebuilt
        /// after a language change.
        /// </summary>
        private string _actualUICraftTime;

        private int filter = 0;
        /// <summary>
        /// Item of the running craft; Cancel, Skip and OnSaveHandler read it.
        /// </summary>
        private int craftingID = 0;
        /// <summary>
        /// Filter last passed to CreatSlots, used again when the player levels up.
        /// </summary>
        private int _lastSlotFilter;
        /// <summary>
        /// Set at the start of Craft and cleared by FinishCraft; OnSaveHandler saves a craft only
        /// while it is non-null.
        /// </summary>
        private CraftSaveData _savedData;
        private string _itemName;
        /// <summary>
        /// Gold price of SkipForGold.
        /// </summary>
        private const int SKIP_CRAFT_GOLD = 5;

        private SQLite4Unity3d.TableQuery<CraftRecord> _craftTable;
        public const string workbanckKey = "WORKBENCH";
        /// <summary>
        /// Handle of the running Craft coroutine; non-null means IsCrafting, and FinishCraft stops
        /// it and clears it.
        /// </summary>
        private IEnumerator crafting;
        /// <summary>
        /// Total duration of the running craft, per-batch time times count, used as the divisor for
        /// progress.
        /// </summary>
        private float _craftTime;
        private List<BalanceManager.ShopResource> _shopRes;
        private int _summaryCost;
        /// <summary>
        /// Pot the player stands at, or null. When it is set, the ingredient checks need its Warm
        /// value to be at least the item's craftTime.
        /// </summary>
        public static CookingPot nearestPot;
        /// <summary>
        /// Kept after the first pot entry, so only one UpdateCooking loop is ever started.
        /// </summary>
        private IEnumerator _updateCooking;
        private const string SAVE_DATA_KEY = "CACHED_CRAFT_DATA";
        private List<WorkbenchState> _enabledWorkbenches = new List<WorkbenchState>();
        /// <summary>
        /// Filled by CheckIngridients and used by SetCraft(int): resource id mapped to the amount
        /// taken from inventory; the next dictionary holds the amount taken from chests.
        /// </summary>
        private Dictionary<int, int> _craftTableInv = new Dictionary<int, int>();
        private Dictionary<int, int> _crafTableChest = new Dictionary<int, int>();
        /// <summary>
        /// Seconds that one boost skips, turned into a fraction of _craftTime in
        /// BoostCraftProgress.
        /// </summary>
        private float _boostTime = 60f;

        /// <summary>
        /// Returns the instance cached by Awake, or looks one up in the scene on first use.
        /// </summary>
        public static CraftManager instance
        {
            get {
                return _instance ?? (_instance = FindObjectOfType<CraftManager>());
            }
        }

        /// <summary>
        /// Fraction, from 0 toward 1, of the running craft. Craft and BoostCraftProgress both write
        /// it.
        /// </summary>
        public float CraftProgress { get; private set; }

        public List<WorkbenchState> EnabledWorkbenches
        {
            get { return _enabledWorkbenches;}
            set { _enabledWorkbenches = value; }
        }

        public bool IsCrafting
        {
            get { return crafting != null; }
        }

        /// <summary>
        /// SetInfo raises this on every call, even while a craft runs and the panel itself is not
        /// changed.
        /// </summary>
        public static event System.Action <int> setInfo;
        public void SetInfoEvent(int item)
        {
            if (setInfo != null)
            {
                setInfo(item);
            }
        }

        /// <summary>
        /// Fetches the craft records once and fetches them again if the cache is null or returns no
        /// rows. Each Where on the query runs a new lookup.
        /// </summary>
        public SQLite4Unity3d.TableQuery <CraftRecord> craftTable
        {
            get
            {
                if (_craftTable == null || !_craftTable.Any())
                {
                    Debug.Log("Getting craft table");
                    _craftTable = InventoryDB.new_craftDB._connection.Table<CraftRecord>();
                }
                return _craftTable;
            }
        }

        private void Awake()
        {
            _instance = this;
            // Hides indicator, recipe and button until an item is selected.
            SetActive(false);
        }

        /// <summary>
        /// Every subscription here is removed in OnDisable, so enabling the component again does
        /// not subscribe twice.
        /// </summary>
        private void OnEnable()
        {
            CookingPot.onCookingTriggerEnter += SetCookingPotTriggerEnter;
            CookingPot.onCookingTriggerExit += SetCookingPotTriggerExit;
            PlayerStats.onPlayerLevelUp += CreatSlots;
            EventManager.Instance.onCookButton += this.CookButton;
            EventManager.Instance.onActiveTab += this.ContinueCraft;
            SaveController.onLoad += OnLoadHandler;
            SaveController.onSaveID += OnSaveHandler;

            if (LanguageManager.HasInstance)
            {
                LanguageManager.Instance.OnChangeLanguage += OnLocalizationChangedHandler;
            }
        }

        private void OnDisable()
       {
            CookingPot.onCookingTriggerEnter -= SetCookingPotTriggerEnter;
            CookingPot.onCookingTriggerExit -= SetCookingPotTriggerExit;
            PlayerStats.onPlayerLevelUp -= CreatSlots;
            EventManager.Instance.onCookButton -= this.CookButton;
            EventManager.Instance.onActiveTab -= this.ContinueCraft;
            SaveController.onLoad -= OnLoadHandler;
            SaveController.onSaveID -= OnSaveHandler;

            if (LanguageManager.HasInstance)
            {
                LanguageManager.Instance.OnChangeLanguage -= OnLocalizationChangedHandler;
            }

        }

        /// <summary>
        /// Rebuilds the time and name labels in the new language from the stored raw values.
        /// </summary>
        private void OnLocalizationChangedHandler(LanguageManager languageManager)
        {
            UpdateCraftTimeText(_actualUICraftTime);
            SetResNameText(_itemName);
        }

        /// <summary>
        /// Adds each workbench and fires a signal whose payload is type and level joined by a bar,
        /// so type 2 at level 1 gives "2|1".
        /// </summary>
        public void AddWorkBench(WorkbenchState[] workbench)
        {
            foreach (var t in workbench)
            {
                EnabledWorkbenches.Add(t);
                _craftSignal.Fire("AddWorkbench", ((int) t.Type) + "|" + t.Level, "0");
            }
        }

        /// <summary>
        /// Removes the first matching entry for each workbench and fires the matching signal.
        /// </summary>
        public void RemoveWorkBench(WorkbenchState[] workbench)
        {
            foreach (var t in workbench)
            {
                EnabledWorkbenches.Remove(t);
                _craftSignal.Fire("RemoveWorkbench", ((int) t.Type) + "|" + t.Level, "0");
            }
        }

        /// <summary>
        /// Adds the change, raises the result to at least 1, then refreshes the label, the time and
        /// the recipe slots. With multiplier 3, AddMultiplier(-3) gives 0, which becomes 1;
        /// AddMultiplier(0) only refreshes.
        /// </summary>
        public void AddMultiplier(int value)
        {
            multiplier += value;
            if (multiplier < 1) multiplier = 1;
            multiplierText.text = multiplier.ToString();
            // Shows the time for all batches, so 30 per batch with multiplier 2 shows "60".
            UpdateCraftTimeText((craftTime * multiplier).ToString());
            RecepieSlots(this.lastSlotID);
        }

        /// <summary>
        /// Refreshes the ingredient slots only when an item is selected.
        /// </summary>
        public void RecepieSlots()
        {
            if (this.lastSlotID != 0)
            {
                this.RecepieSlots(lastSlotID);
            }
        }

        /// <summary>
        /// Turns the value's bytes, in machine byte order, into 32 bits; bit 0 is the lowest bit of
        /// the first byte, so on little-endian 5 sets bits 0 and 2.
        /// </summary>
        public static System.Collections.BitArray ToBitArray(int value)
        {
            return new System.Collections.BitArray(System.BitConverter.GetBytes(value));
        }

        public void CreatSlots()
        {
            CreatSlots(_lastSlotFilter);
        }

        /// <summary>
        /// InventoryDB rebuilds the craft slots for the item type and current player level; a
        /// default item is selected when none is, then listeners are told which filter was built.
        /// </summary>
        public void CreatSlots(int slotFilter)
        {
            Debug.Log("Creat Craft Slots");
            this.filter = slotFilter;
            GALMEZA.Patterns.Singleton<InventoryDB>.Instance.CreatingCraftSlots<CraftSlot>(craftRoot, InventoryDB.new_craftDB, GALMEZA.Patterns.Singleton<InventoryDB>.Instance.prefabSlotCraft, (ItemTypes) slotFilter, PlayerStats.GetCurrentLevel());
            _lastSlotFilter = slotFilter;

            if (lastSlotID == 0)
            {
                SetDefaultCraftItem();
            }

            EventManager.Instance.RaiseOnCraftSlotsCreated(slotFilter);
        }

        /// <summary>
        /// Raises setInfo first, then leaves the panel alone while a craft is running so it keeps
        /// showing the running item.
        /// </summary>
        public void SetInfo(int itemID)
        {
            SetInfoEvent(itemID);

            if (crafting != null)
            {
                return;
            }

            _itemName = DB_Core.IdToName(itemID);

            // Hides everything; SetCraft(true) below shows the recipe and button again only if the
            // item has a recipe.
            this.SetActive(false);
            lastSlotID = itemID;

            if (lastSlotID != 0)
            {
                // With item 0, craftTime keeps the value of the previous item.
                craftTime = BalanceManager.GetItemData(lastSlotID).craftTime;
            }
            UpdateCraftTimeText(craftTime.ToString());

            // Resets the multiplier to 1 through the clamp in AddMultiplier, which also rebuilds
            // the recipe slots before the rebuild below.
            AddMultiplier(-multiplier);
            SetResNameText(_itemName);
            icon.sprite = DB_Core.GetItemSprite(lastSlotID);
            icon.color = Color.white;
            RecepieSlots(itemID);
            if (craftTable.Count(item => item.item_id == itemID) != 0)
            {
                this.SetCraft(true);
            }
            EventManager.Instance.RaiseOnCraftInfoSet(itemID);
        }

        private void SetResNameText(string itemName)
        {
            nameRes.text = Localization.GetItemName(itemName);
        }

        private void UpdateCraftTimeText(string value)
        {
            _actualUICraftTime = value;
            craftTimeText.text = Localization.GetValueWithinCategory(TIME_LOCALIZATION_KEY) + " : " + value;
        }

        /// <summary>
        /// Needs craftRoot to have a first child with a CraftSlot whose items list is not empty.
        /// </summary>
        public void SetDefaultCraftItem()
        {
            int itemID = craftRoot.GetChild(0).GetComponent<CraftSlot>().items[0].id;
            this.SetInfo(itemID);
        }

        /// <summary>
        /// Clears the ingredient area, then spawns one slot per recipe line with res_count times
        /// multiplier, so 2 per batch at 3 batches shows 6.
        /// </summary>
        private void RecepieSlots(int itemID)
        {
            GALMEZA.Patterns.Singleton<InventoryDB>.Instance.RemovingSlots(recepieRoot, true);
            foreach (CraftRecord craftRecord in craftTable.Where(x => x.item_id == itemID))
            {
                GameObject go = SmartPool.Instance.Spawn(GALMEZA.Patterns.Singleton<InventoryDB>.Instance.prefabRecepieSlot);

                go.transform.SetParent(recepieRoot);
                // SetParent keeps the world scale by default, which can change localScale, so it
                // is set back to 1.
                go.transform.localScale = Vector3.one;

                var slot = go.GetComponent<RecepieSlot>();
                slot.InitializeSlot(craftRecord.res_id, craftRecord.res_count * multiplier);
                slot.SetActiveCountText(true);
            }
        }

        /// <summary>
        /// Collects inventory records for each resource whose inventory count is below res_count
        /// times multi. Chests are not counted, and the list is empty when nothing is short.
        /// </summary>
        public static List<InventoryDB_Record> GetNeededItems(int id, TableQuery<CraftRecord> table, int multi)
        {
            List<InventoryDB_Record> items = InventoryDB.inventoryDB.GetTable<InventoryDB_Record>();
            List<InventoryDB_Record> addItems = new List<InventoryDB_Record>();
            
            foreach (CraftRecord craftRecord in table.Where(x => x.item_id == id))
            {
                if (InventoryDB.inventoryDB.GetRecord(craftRecord.res_id).count < craftRecord.res_count * multi)
                {
                    addItems.AddRange(items.Where(x => x.id == craftRecord.res_id && x.count < craftRecord.res_count * multi).ToList());
                }
            }

            Debug.LogError(addItems.Count);

            return addItems;
        }

        /// <summary>
        /// Used by CookButton: checks pot warmth, throws when the item has no recipe, and returns
        /// false if any resource's inventory count, without chests or locks, is below res_count
        /// times multi.
        /// </summary>
        public static bool CheckCraftIngridients(int id, TableQuery<CraftRecord> table, int multi)
        {
            List<InventoryDB_Record> items = InventoryDB.inventoryDB.GetTable<InventoryDB_Record>();
            ItemData item = BalanceManager.GetItemData(id);

            if (nearestPot && nearestPot.Warm.CurrentValue < item.craftTime)
            {
                return false;
            }

            if (table.Where(x => x.item_id == id).Count() == 0)
            {
                throw new System.Exception(string.Format("Table {0} not found;", id));
            }

            foreach (CraftRecord craftRecord in table.Where(x => x.item_id == id)) {
                if (items.FirstOrDefault(x => x.id == craftRecord.res_id).count < craftRecord.res_count * multi)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Takes the level of the first recipe line and allows items up to one level above the
        /// player: at level 4, player_level 5 passes and 6 fails. First throws when the item has no
        /// recipe.
        /// </summary>
        public bool CanCraft(int itemID)
        {
            var item = craftTable.First(item1 => item1.item_id == itemID);
            if (item.player_level > PlayerStats.GetCurrentLevel() + 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// In multiplayer only the request is sent, and the result comes back through
        /// CraftItemOnServer; in single player the craft is checked and started here.
        /// </summary>
        public void CraftItem()
        {
            if (MySingleton.isMultiplayer)
            {
                NetworkController.Instance.DoCraft(this.lastSlotID, this.multiplier);
            }
            else
            {
                this.CraftItem(this.lastSlotID, this.multiplier);
                MySingleton.Instance.Analytics.SendEvent("Interface", "Craft Start " + DB_Core.IdToName(this.lastSlotID), "Crafting", 1);
            }
        }

        /// <summary>
        /// On success, removes res_count times count of each recipe resource listed in
        /// changedItems, then runs Craft for the server time from zero. On failure, offers to buy
        /// the shortfall of the current selection.
        /// </summary>
        public void CraftItemOnServer(int id, int count, int time, bool isSuccess, List<ItemData> changedItems)
        {
            if (isSuccess)
            {
                foreach (CraftRecord craftRecord in craftTable.Where(x => x.item_id == id))
                {
                    ItemData item = changedItems.FirstOrDefault(item1 => item1.id == craftRecord.res_id);
                    if (item != null)
                    {
                        InventoryDB.inventoryDB.RemoveItem(craftRecord.res_id, craftRecord.res_count * count);
                    }
                }
                
                crafting = Craft(id, time, 0);
                StartCoroutine(crafting);
            }
            else
            {
                var scr = Localization.GetError("Not enough resources!Do you wanna Buy it ? You need only");
                var buyText = Localization.GetError("gold to buy all needed resources!");
                // The cost is computed again inside the callback, so it uses the inventory at the
                // moment of the click.
                ErrorDialog.Instance.SetError(scr + CheckCostOfItems() + buyText, () =>
                {
                    if (Wallet.CanBuy(CheckCostOfItems()))
                    {
                        Wallet.Buy(CheckCostOfItems());
                        AddNessesaryItems();
                    }
                    else
                    {
                        ErrorDialog.Instance.SetError(ErrorDialog.ErrorType.NotEnoughtMoney);
                    }
                });
            }
        }

        /// <summary>
        /// Resumes a craft whose total is endCraftTime times count, starting currentCraftTime
        /// seconds in.
        /// </summary>
        public void ContinueCraft(int id, int count, int endCraftTime, float currentCraftTime)
        {
            this.crafting = this.Craft(id, endCraftTime * count, currentCraftTime);
            this.StartCoroutine(crafting);
        }

        /// <summary>
        /// For each recipe line it decides where the needed count can come from. With 5 in
        /// inventory, 2 of them locked, and 4 in chests: needing 6 takes 3 from inventory and 3
        /// from chests; needing 8 counts as UnlockInventorySlot, since 3 plus 4 is under 8; needing
        /// 10 returns BuyIngredients, since 5 plus 4 is under 10.
        /// </summary>
        public CraftItemMessages CheckIngridients(int id, TableQuery<CraftRecord> table, int multi)
        {
            List<InventoryDB_Record> items = InventoryDB.inventoryDB.GetTable<InventoryDB_Record>();
            var item = BalanceManager.GetItemData(id);

            if (nearestPot && nearestPot.Warm.CurrentValue < item.craftTime)
            {
                return CraftItemMessages.CanNotCraft;
            }

            // Counts resources that are short only because of locked inventory items.
            var free = 0;
            if (table.Where(x => x.item_id == id).Count() == 0)
            {
                throw new System.Exception(string.Format("Table {0} not found;", id));
            }

            // Cleared so an older plan is never used; an early return leaves the plan unfinished,
            // and SetCraft runs only on CanCraft.
            _craftTableInv.Clear();
            _crafTableChest.Clear();
            foreach (CraftRecord craftRecord in table.Where(x => x.item_id == id))
            {
                var invItem = items.FirstOrDefault(x => x.id == craftRecord.res_id);
                var needCount = craftRecord.res_count * multi;
                var invItemCount = invItem.count - invItem.LockCount;
                var chestsCount = InventoryDB.inventoryDB.GetItemInChests(invItem.id);
                if (invItem.count + chestsCount < needCount)
                {
                    return CraftItemMessages.BuyIngredients;
                }

                if (invItemCount + chestsCount < needCount)
                {
                    free++;
                }
                else
                {
                    if (needCount > invItemCount)
                    {
                    _craftTableInv.Add(craftRecord.res_id, invItemCount);
                        _crafTableChest.Add(craftRecord.res_id, needCount - invItemCount);
                    }
                    else
                {
                        _craftTableInv.Add(craftRecord.res_id, needCount);
                    }
                }

            }

            // A shortage caused by locks takes priority over CanCraft, so one such resource blocks
            // the craft.
            return free != 0 ? CraftItemMessages.UnlockInventorySlot : CraftItemMessages.CanCraft;
        }


        public void CraftItem(int id, int multiplier)
        {
            Debug.Log(" sfasdfdasfdasfads count == " + InventoryDB.itemsDB.GetTable<ItemDataDB>().Count);
            if (id <= 0 && id >= InventoryDB.itemsDB.GetTable<ItemDataDB>().Count)
            {
                Debug.LogError("TryCraft() id <= 0");
            }
            
            // CanNotCraft returns without any message to the player.
            switch (CheckIngridients(id, craftTable, multiplier))
            {
                case CraftItemMessages.CanNotCraft:
                    return;
                case CraftItemMessages.CanCraft:
                    SetCraft(id);
                    break;
                case CraftItemMessages.BuyIngredients:
                    SetByingDialog();
                    break;
                case CraftItemMessages.UnlockInventorySlot:
                    SetUnlockTip();
                    break;
            }
        }

        /// <summary>
        /// Uses the plan from the CheckIngridients call just before it, taking items from inventory
        /// and then from chests, and starts the timed craft.
        /// </summary>
        private void SetCraft(int id)
        {
            foreach (KeyValuePair<int, int> keyValuePair in _craftTableInv)
            {
                InventoryDB.inventoryDB.RemoveItem(keyValuePair.Key, keyValuePair.Value);    
            }

            foreach (KeyValuePair<int, int> keyValuePair in _crafTableChest)
            {
                InventoryDB.inventoryDB.RemoveItemFromChests(keyValuePair.Key, keyValuePair.Value);
            }

            // The total duration is per-batch time times batches, so 20 times 3 gives 60.
            crafting = Craft(id, craftTime*multiplier);
            StartCoroutine(crafting);
        }

        private void SetUnlockTip()
        {
            TipsController.instance.SetTip("Resources unavailable, unlock inventory slot");
        }
        /// <summary>
        /// The cost is computed once, before the dialog. Confirming buys the shortfall and closes
        /// the dialog, but it does not start the craft.
        /// </summary>
        private void SetByingDialog()
        {
            var itemsCost = CheckCostOfItems();
            var scr = Localization.GetError("Not enough resources! Do you wanna Buy it? You need only");
            var buyText = Localization.GetError("gold to buy all needed resources!");
            ErrorDialog.Instance.SetError(scr + itemsCost + buyText, () =>
            {
                if (Wallet.CanBuy(itemsCost))
                {
                    Wallet.Buy(itemsCost);
                    DevToDev.CustomEventParams eventParams = new DevToDev.CustomEventParams();
                    eventParams.AddParam("choice", "coins purchase");
                    eventParams.AddParam("level", PlayerStats.GetCurrentLevel());
                    DevToDev.Analytics.CustomEvent("Insufficient resources", eventParams);
                    AddNessesaryItems();
                    ErrorDialog.Instance.SetActive(false);
                }
                else
                {
                    ErrorDialog.Instance.SetError(ErrorDialog.ErrorType.NotEnoughtMoney);
                }

            });
        }

        /// <summary>
        /// Adds _boostTime as a share of the total, so 60 over 240 gives 0.25. Craft reads
        /// CraftProgress every frame, so reaching 1 ends it on the next frame.
        /// </summary>
        public void BoostCraftProgress()
        {
            CraftProgress += _boostTime/_craftTime;
            if (craftTime < 0)
            {
                Skip();
            }
        }
        

        public static event System.Action <int> itemCrafted;

        /// <summary>
        /// Coroutine for one craft: it sets up progress, counts it up each frame until it reaches
        /// 1, adds the product, sends signals and events, then ends itself through FinishCraft.
        /// </summary>
        public IEnumerator Craft(int id, float craftTime, float currentTime = 0)
        {
            // A new save record marks the craft as running, which OnSaveHandler depends on.
            _savedData = new CraftSaveData();
            _craftTime = craftTime;
            CraftProgress = 0;

            //start craft animation
            SetCraft(false);
            craftingID = id;
            // Turns elapsed seconds into a fraction, so resuming at 30 of 120 starts at 0.25.
            float start = currentTime/_craftTime;
            CraftProgress = start;
            float i;
            // i is set to CraftProgress each step, so boosts from BoostCraftProgress also end the
            // loop.
            for (i = start; i < 1; i += Time.deltaTime/_craftTime)
            {
                CraftProgress += Time.deltaTime/_craftTime;
                craftFill.fillAmount = CraftProgress;
                i = CraftProgress;
                // Remaining seconds, cut to a whole number: 120 times (1 minus 0.25) shows 90.
                craftTextTime.text = ((int)(this._craftTime * (1 - i))).ToString();
                yield return null;
            }
            SetCraft(true);

            // Each batch gives 10 for MakeshiftWoodenArrows and 1 for anything else, times the
            // multiplier field, so 3 batches of arrows give 30.
            int itemsCount = (id == BalanceManager.NameToId(AllItems.MakeshiftWoodenArrows.ToString()) ? 10 : 1) * multiplier;
            // In multiplayer the product arrives through FinishCraftFromServer after FinishCraft
            // asks the server.
            if (!MySingleton.isMultiplayer)
            {
                InventoryDB.inventoryDB.AddItem(id, itemsCount, ItemSource.Null);

                Interface_Equip.Instance.Refresh();
                TipsController.instance.SetTip(Localization.GetItemName(DB_Core.IdToName(id)) + Localization.GetTip(" craft completed!"));
                PickupEffect(id, PlayerStats.instance.transform.position + PlayerStats.instance.transform.forward);
                ItemsLogManager.instance.AddLog(id, itemsCount);
            }

            _craftSignal.Fire("CompleteCraft", id.ToString(), itemsCount.ToString());
            DevToDev.CustomEventParams eventParams = new DevToDev.CustomEventParams();
            eventParams.AddParam("item", id);
            eventParams.AddParam("level", PlayerStats.GetCurrentLevel());
            DevToDev.Analytics.CustomEvent("Item creation", eventParams);

            if (itemCrafted != null)
            {
                itemCrafted(id);
            }

            // crafting is still set here, so this call only raises setInfo; the call after
            // FinishCraft clears crafting and really refreshes the panel.
            SetInfo(id);
            yield return null;
            // FinishCraft stops this coroutine itself, so nothing after this point in the
            // coroutine runs.
            FinishCraft(id);
            SetInfo(id);
        }

        /// <summary>
        /// Without the camera from SettingsController no effect is shown; otherwise the world point
        /// is turned into a viewport position for the icon effect.
        /// </summary>
        private void PickupEffect(int id, Vector3 pos)
        {
            if (SettingsController.Instance.GetNPCamera() == null)
            {
                return;
            }
            EffectController.instance.CreateEffect(Effect2DType.MoveIcon, new Effect2DMoveIconArgs()
            {
                ViewportPosition = SettingsController.Instance.GetNPCamera().WorldToViewportPoint(pos),
                Icon = DB_Core.GetItemSprite(id)
            });
        }

        /// <summary>
        /// Same output rule as Craft, using the multiplier the network side keeps.
        /// </summary>
        public void FinishCraftFromServer(ItemDataInfo craftInfo)
        {
            InventoryDB.inventoryDB.AddItem(craftInfo.itemId, (craftInfo.itemId == BalanceManager.NameToId(AllItems.MakeshiftWoodenArrows.ToString()) ? 10 : 1) * NetworkController.Instance.CraftMultipier, ItemSource.Null);
        }

        /// <summary>
        /// Counts how many levels of craftable items lie below id. If A needs B and B needs C, with
        /// C having no recipe: C returns 2, B returns 2, A returns 2. An item with no recipe
        /// returns the count passed in, 0 by default.
        /// </summary>
        public int GetRecepieDeep(int id, int count = 0)
        {
            CraftRecord[] itemCraftTable = craftTable.Where(x => x.item_id == id).ToArray();
            if (itemCraftTable.Length > 0)
            {
                count++;
            }
            int maxDeep = 0;
            foreach (CraftRecord item in itemCraftTable)
            {
                int thisDeep = GetRecepieDeep(item.res_id, count);
                maxDeep = (thisDeep > maxDeep) ? thisDeep : maxDeep;
            }
            count = (maxDeep > count) ? maxDeep : count;
            return count;
        }

        /// <summary>
        /// Single player ends the craft and returns res_count times multiplier of each resource to
        /// inventory, none to chests. Multiplayer only asks the server, and CancelCraft applies the
        /// reply.
        /// </summary>
        public void Cancel()
        {
            if (MySingleton.isMultiplayer)
            {
                NetworkController.Instance.BreakCraft();
            }
            else
            {
                MySingleton.Instance.Analytics.SendEvent("Interface", "Craft Cancel" + DB_Core.IdToName(craftingID), "Crafting", 1);
                FinishCraft(craftingID);
                foreach (CraftRecord craftRecord in craftTable.Where(x => x.item_id == this.craftingID))
                {
                    InventoryDB.inventoryDB.AddItem(craftRecord.res_id, craftRecord.res_count * multiplier, ItemSource.Null);
                }
            }
            
            // The signal fires in both modes.
            _craftSignal.Fire("CancelCraft", craftingID.ToString(), multiplier.ToString());
        }

        /// <summary>
        /// Server reply to a cancel: finds the recipe line of each returned item and gives back
        /// res_count times the network multiplier. First throws if no line matches.
        /// </summary>
        public void CancelCraft(List <ItemDataInfo> breakItems)
        {
            FinishCraft(NetworkController.Instance.CraftItemId);
            foreach (ItemDataInfo item in breakItems)
            {
                CraftRecord cr = craftTable.First(rec => rec.item_id == NetworkController.Instance.CraftItemId && rec.res_id == item.itemId);
                InventoryDB.inventoryDB.AddItem(cr.res_id, cr.res_count * NetworkController.Instance.CraftMultipier, ItemSource.Null);
            }
        }

        /// <summary>
        /// Takes res_count times multiply of every recipe resource from inventory only.
        /// </summary>
        private void RemoveItems(int id, int multiply)
        {
            foreach (CraftRecord craftRecord in craftTable.Where(x => x.item_id == id))
            {
                InventoryDB.inventoryDB.RemoveItem(craftRecord.res_id, craftRecord.res_count * multiply);
            }
        }

        /// <summary>
        /// For each recipe line of the selection that inventory plus chests cannot cover, adds the
        /// shortfall times the shop unit price, which is HP divided by the first file's Cnt, taken
        /// from shop entries matched by item name. Example: 6 needed, 4 owned, HP 10, Cnt 5: cost 2
        /// times 2 = 4.
        /// </summary>
        public int CheckCostOfItems()
        {
            _shopRes = BalanceManager.ShopBalance;
            _summaryCost = 0;
            foreach (CraftRecord craftRecord in craftTable.Where(x => x.item_id == this.lastSlotID))
            {
                InventoryDB_Record item = InventoryDB.inventoryDB.GetRecord(craftRecord.res_id);
                var chestItemCount = InventoryDB.inventoryDB.GetItemInChests(craftRecord.res_id);

                if (craftRecord.res_count * multiplier > item.count + chestItemCount)
                {
                    Debug.Log("item id " + craftRecord.res_id);
                    foreach (BalanceManager.ShopResource shop in _shopRes)
                    {
                        if (shop.Name == item.name)
                        {
                            _summaryCost += (craftRecord.res_count * multiplier - (item.count + chestItemCount)) * (shop.HP / shop.files[0].Cnt);
                            Debug.Log("shop res count  " + shop.Count);
                        }
                    }
                }
            }

            return _summaryCost;
        }

        /// <summary>
        /// Adds exactly the shortfall of each resource, so inventory plus chests then equals the
        /// requirement, and AddMultiplier(0) refreshes the slots.
        /// </summary>
        public void AddNessesaryItems()
        {
            foreach (CraftRecord craftRecord in craftTable.Where(x => x.item_id == this.lastSlotID))
            {
                InventoryDB_Record item = InventoryDB.inventoryDB.GetRecord(craftRecord.res_id);
                var chestItemCount = InventoryDB.inventoryDB.GetItemInChests(craftRecord.res_id);

                if (craftRecord.res_count * multiplier > item.count + chestItemCount)
                {
                    Debug.Log(" there is item id " + item.id + "   name  = "  + item.name);
                    InventoryDB.inventoryDB.AddItem(craftRecord.res_id, craftRecord.res_count * multiplier - (item.count + chestItemCount), ItemSource.Shop);
                }
            }

            this.AddMultiplier(0);
        }

        /// <summary>
        /// Stops and clears the coroutine and the save record, shows the recipe and button again,
        /// and in multiplayer asks the server for the item data.
        /// </summary>
        private void FinishCraft(int id)
        {
            StopCoroutine(crafting);
            crafting = null;
            _savedData = null;
            this.SetCraft(true);
            if (MySingleton.isMultiplayer)
            {
                NetworkController.Instance.GetItemData(id);
            }
        }

        /// <summary>
        /// Sends the analytics event, then applies one boost instead of finishing the craft at
        /// once.
        /// </summary>
        public void Skip()
        {
            DevToDev.CustomEventParams eventParams = new DevToDev.CustomEventParams();
            eventParams.AddParam("item", DB_Core.IdToName(craftingID));
            eventParams.AddParam("level", PlayerStats.GetCurrentLevel());
            DevToDev.Analytics.CustomEvent("Instant craft for ads", eventParams);
            this.BoostCraftProgress();
        }
        /// <summary>
        /// After confirmation and payment, applies one boost of _boostTime seconds.
        /// </summary>
        public void SkipForGold()
        {
            ErrorDialog.Instance.SetError(ErrorDialog.ErrorType.CraftSkip, () =>
            {
                if (Wallet.CanBuy(SKIP_CRAFT_GOLD))
                {
                    Wallet.Buy(SKIP_CRAFT_GOLD);
                    this.BoostCraftProgress();
                    MySingleton.Instance.Analytics.SendEvent("Buy", "Skip Craft" + DB_Core.IdToName(craftingID), "Crafting", 1);
                    DevToDev.CustomEventParams eventParams = new DevToDev.CustomEventParams();
                    eventParams.AddParam("item", DB_Core.IdToName(craftingID));
                    eventParams.AddParam("level", PlayerStats.GetCurrentLevel());
                    DevToDev.Analytics.CustomEvent("Instant craft for coins", eventParams);
                    ErrorDialog.Instance.SetActive(false);
                }
                else
                {
                    ErrorDialog.Instance.SetError(ErrorDialog.ErrorType.NotEnoughtMoney);
                }
            });
        }

        /// <summary>
        /// Ends the running craft; this method adds no product.
        /// </summary>
        public void SkipCraft(int craftId)
        {
            this.FinishCraft(craftId);
        }

        /// <summary>
        /// Shows or hides indicator, recipe and craft button together.
        /// </summary>
        public void SetActive(bool state)
        {
            craftIndicator.gameObject.SetActive(state);
            recepieRoot.gameObject.SetActive(state);
            craftButton.SetActive(state);
        }

        /// <summary>
        /// true is the idle state, with recipe and button shown and the indicator hidden; false is
        /// the crafting state.
        /// </summary>
        public void SetCraft(bool state)
        {
            craftIndicator.gameObject.SetActive(!state);
            recepieRoot.gameObject.SetActive(state);
            craftButton.SetActive(state);
        }

        /// <summary>
        /// Resumes the server's last craft once: the flag is cleared before the coroutine starts.
        /// </summary>
        private void ContinueCraft()
        {
            var network = NetworkController.Instance;
            if (network.ReadyToContinueLastCraft)
            {
                network.ReadyToContinueLastCraft = false;
                this.crafting = this.Craft(network.CraftItemId, network.CraftTime, network.CurrentCraftTime);
                this.StartCoroutine(crafting);
            }
        }

        /// <summary>
        /// Cooking path with one batch: on success it takes pot warmth equal to craftTime, takes
        /// the ingredients from inventory, and adds the product. On failure a dialog can switch to
        /// player tab 3. Either way the pot trigger is raised again.
        /// </summary>
        private void CookButton(int value)
        {
            int itemId = value;
            var itemdata = BalanceManager.GetItemData(itemId);
            if (CheckCraftIngridients(itemId, craftTable, 1))
            {
                nearestPot.Warm.CurrentValue -= itemdata.craftTime;
                foreach (CraftRecord craftRecord in craftTable.Where(x => x.item_id == value))
                {
                    InventoryDB.inventoryDB.RemoveItem(craftRecord.res_id, craftRecord.res_count);
                }

                InventoryDB.inventoryDB.AddItem(itemId, itemId == BalanceManager.NameToId(AllItems.MakeshiftWoodenArrows.ToString()) ? 10 : 1, ItemSource.Null);
            }
            else
            {
                ErrorDialog.Instance.SetError(ErrorDialog.ErrorType.CraftFail, () =>
                {
                    InterfaceController.Instance.SetActiveTab(InterfaceController.Instance.PlayerTabs[3]);
                    ErrorDialog.Instance.SetActive(false);
                });
            }
            CookingPot.OnCookingTriggerEnter(nearestPot);
        }

        /// <summary>
        /// Raises the enter event for the current pot every second while the component runs.
        /// </summary>
        private IEnumerator UpdateCooking()
        {
            while (true)
            {
                if (nearestPot != null)
                {
                    CookingPot.OnCookingTriggerEnter(nearestPot);
                }

                yield return new WaitForSeconds(1);
            }
        }

        private void SetCookingPotTriggerEnter(CookingPot pot)
        {
            nearestPot = pot;

            if (_updateCooking == null)
            {
                _updateCooking = UpdateCooking();
                StartCoroutine(_updateCooking);
            }
        }

        /// <summary>
        /// Clears the pot only when the pot being left is the stored one.
        /// </summary>
        private void SetCookingPotTriggerExit(CookingPot pot)
        {
            if (nearestPot == pot)
            {
                nearestPot = null;
            }
        }

        /// <summary>
        /// Writes an empty string when no craft is running, so loading skips it; otherwise it
        /// stores the id, the progress fraction and the batch count as XML.
        /// </summary>
        private void OnSaveHandler(int saveID)
        {
            if (_savedData == null)
            {
                SaveController.instance.WriteKey<string>(SAVE_DATA_KEY, string.Empty, saveID);
                return;
            }

            _savedData.ID = craftingID;
            // Stores a fraction of the total, not seconds.
            _savedData.snapshotCraftTime = CraftProgress;
            _savedData.Count = multiplier;

            var serStr = XmlSerial.GetXML(_savedData);
            
            SaveController.instance.WriteKey<string>(SAVE_DATA_KEY, serStr, saveID);
        }

        /// <summary>
        /// Single player only. SetInfo loads craftTime and sets the multiplier to 1, then the saved
        /// count replaces it. A fraction of 0.5 with craftTime 40 and 2 batches resumes at 40 of 80
        /// seconds.
        /// </summary>
        private void OnLoadHandler()
        {
            if (MySingleton.isMultiplayer)
            {
                return;
            }

            var serStr = SaveController.GetKey<string>(SAVE_DATA_KEY, MySingleton.saveID);

            if (string.IsNullOrEmpty(serStr))
            {
                Debug.Log("empty str");
                return;
            }

            _savedData = XmlSerial.GetObjectFromXML<CraftSaveData>(serStr);
            SetInfo(_savedData.ID);
            multiplier = _savedData.Count;
            crafting = Craft(_savedData.ID, this.craftTime * multiplier, _savedData.snapshotCraftTime * craftTime * multiplier);
            StartCoroutine(crafting);
        }
    }
}
