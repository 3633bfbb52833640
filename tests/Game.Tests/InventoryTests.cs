/*
 * Tests the inventory database, its stacks, the inventory and quick-use UI, chests, pickups and a
 * few related panels, each on a new game. Game starts that game and adds the given id and count
 * pairs; Stacks renders the stack manager's stacks as "idxcount" in the order its dictionary
 * yields them, and tests compare these strings whole. Cells and Cell read the InventorySlot
 * children shown in the inventory tab, so most tests check both the database counts and what the
 * UI shows after taps. Every new game already holds one taming rod, which is why "125x1" leads the
 * stack strings.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameItems;
using GALMEZA.Patterns;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class InventoryTests : GameTest
    {
        const string Tab = "GameUI/PlayerCanvas/InventoryTab/", Panel = "GameUI/PlayerCanvas/ItemDescription/panel/", Chest = "GameUI/Chest/_panel/";
        /// <summary>
        /// Numeric item ids used with the database; Rod takes the taming rod's id from TamingRod
        /// and ChestId is the item id the chest tests place.
        /// </summary>
        const int Banana = (int)AllItems.Banana, Axe = (int)AllItems.Axe1, Table = (int)AllItems.WorkTable, Rod = TamingRod.TAMING_ROD_ID, ChestId = 50;

        static DataService Db { get { return InventoryDB.inventoryDB; } }
        /// <summary>
        /// The joined form lists each stack's item id and count, so "5x20 5x5" is 25 bananas kept
        /// in two stacks.
        /// </summary>
        static string Stacks { get { return string.Join(" ", Singleton<BelongingsStackManager>.Instance.InventoryStacks.Values.Select(s => s.ItemID + "x" + s.StackCount)); } }
        static InventorySlot[] Cells() { return Find(Tab + "Slots").GetComponentsInChildren<InventorySlot>(); }
        /// <summary>
        /// First throws when no cell shows that id, so a missing item fails the test at the lookup.
        /// </summary>
        static InventorySlot Cell(int id) { return Cells().First(c => c.items[0].id == id); }
        static string Text(string path) { return Find<Text>(path).text; }

        static void Game(params int[] idCount)
        {
            NewGame();
            // Reads the arguments two at a time as id then count; a trailing id with no count
            // would throw.
            for (int i = 0; i < idCount.Length; i += 2) Db.AddItem(idCount[i], idCount[i + 1]);
        }

        [Fact]
        public void NewGameSeedsTheSlotsInventoryWithEveryItemAtZeroButOneTamingRod()
        {
            Game(Banana, 5);
            Relaunch();
            Tap("Menu/NewGame");
            Play(5);
            // The new game writes its inventory to the file named by the key and the slot number
            // 0.
            Assert.True(File.Exists(Path.Combine(DataPath, InventoryDB.INVENTORY_DB_KEY + 0)));
            Assert.Equal(InventoryDB.itemsDB.GetTable<ItemDataDB>().Count, Db.GetTableData().Count);
            // Starting a new game again replaces the earlier game's bananas: every item has a
            // record at 0 except the one taming rod.
            Assert.All(Db.GetTableData(), r => Assert.Equal(r.id == Rod ? 1 : 0, r.count));
            Assert.Equal("125x1", Stacks);
        }

        [Fact]
        public void AddingAndRemovingChangeTheCountsAndRaiseOneEventOnceTheStacksMatch()
        {
            Game();
            var raised = new List<string>();
            System.Action<int, int> added = (id, count) => raised.Add(id + ":" + count + " " + Stacks);
            GameEvents.EventManager.Instance.onItemAdded += added;
            // AddItem returns true for a real amount and false for a count of 0.
            bool zero = Db.AddItem(Banana, 45) && !Db.AddItem(Banana, 0);
            Db.RemoveItem(Banana, 10);
            GameEvents.EventManager.Instance.onItemAdded -= added;
            Assert.True(zero);
            // One event per change, raised after the stacks already match: 45 bananas split into
            // 20+20+5, and removing 10 takes the 5 and then 5 from the second stack, leaving
            // 20+15.
            Assert.Equal(new[] { "5:45 125x1 5x20 5x20 5x5", "5:-10 125x1 5x20 5x15" }, raised);
            Assert.Equal(35, Db.GetRecord(Banana).count);
            Db.AddItem(new InventoryDB_Record { id = Banana, count = 5 });
            // Adding a record of 5 fills the 15 stack to 20, giving 40 in two full stacks.
            Assert.Equal((40, "125x1 5x20 5x20"), (Db.GetRecord(Banana).count, Stacks));

            InventoryDB_Record rod = Db.GetRecord(Rod);
            rod.durability = 3;
            Db.ChangeItem(rod);
            // ChangeItem writes the changed durability into the stored table.
            Assert.Equal(3, Db.GetTable<InventoryDB_Record>().Single(r => r.id == Rod).durability);
            // GetStackAllocation plans the split of 41 bananas at 20 per stack (20+20+1) without
            // changing the inventory.
            Assert.Equal("5x20 5x20 5x1", string.Join(" ", Singleton<BelongingsStackManager>.Instance.GetStackAllocation(Banana, 41).Select(s => s.ItemID + "x" + s.StackCount)));
        }

        [Fact]
        public void StacksPastTheCapacityLockUntilTheLevelGrows()
        {
            // 13 banana stacks plus the taming rod take 14 of the 15 slots; the axes fill the 15th
            // stack with 20, and the 16th stack of 5 is locked.
            Game(Banana, 20 * 13, Axe, 25);
            Assert.Equal(15, InventoryDB.InventoryCapacity);
            Assert.Equal(5, Db.GetRecord(Axe).LockCount);
            Assert.Equal("Inventory is full!", Text("GameUI/Tips/_text"));
            Assert.True(Find("GameUI/_inventoryButtonLockIcon").activeSelf);

            Tap("GameUI/bagTransform");
            Tap(Tab + "Categories/Weapon");
            InventorySlot locked = Cells()[2];
            Assert.True(locked.transform.Find("_lockImage").gameObject.activeSelf);
            Tap(locked);
            // Tapping a locked cell shows this tip, and its panel disables the equip button and
            // labels it BLOCKED.
            Assert.Equal("Unlock the inventory slots or transfer excess items to the chest", Text("GameUI/Tips/_text"));
            Assert.Equal("BLOCKED", Text(Panel + "_equipButton/Text"));
            Assert.False(Find<Button>(Panel + "_equipButton").interactable);

            // One point past level 3's experience raises the capacity to 16, which frees the
            // locked axe stack.
            PlayerStats.experience = (int)PlayerStats.ExpToLevel(3) + 1;
            Assert.Equal(16, InventoryDB.InventoryCapacity);
            Assert.Equal(0, Db.GetRecord(Axe).LockCount);
            Assert.False(Cells()[2].transform.Find("_lockImage").gameObject.activeSelf);
        }

        [Fact]
        public void InventoryShowsACellPerStackOfTheChosenCategoryAndEmptiesToTheCapacity()
        {
            Game(Banana, 25, Axe, 1, Table, 2);
            Tap("GameUI/bagTransform");
            // One cell per stack: the rod, the bananas in 20 and 5, the axe and the tables.
            Assert.Equal(new[] { "1", "20", "5", "1", "2" }, Cells().Select(c => c.countText.text));
            // Empty cells pad the grid up to the capacity of 15.
            Assert.Equal(15, Find(Tab + "Slots").transform.childCount);
            Assert.Equal("5/15", Text(Tab + "_inventoryCapacityCountText"));

            Tap(Tab + "Categories/Consumable");
            Assert.Equal(new[] { Banana, Banana }, Cells().Select(c => c.items[0].id));
            // Within a category the grid holds 12 cells: the capacity of 15 minus the 3 stacks of
            // other categories.
            Assert.Equal(12, Find(Tab + "Slots").transform.childCount);
            Db.AddItem(Banana, 1);
            // One more banana goes into the 5 stack, not into a new one.
            Assert.Equal(new[] { "20", "6" }, Cells().Select(c => c.countText.text));
        }

        [Fact]
        public void CellShowsItsItemWithTheFittingButtonsWhichRaiseTheirEvents()
        {
            Game(Banana, 3, Axe, 1, Table, 1);
            var raised = new List<string>();
            GameEvents.EventManager.Instance.onEat += id => raised.Add("eat " + id);
            GameEvents.EventManager.Instance.onEquip += id => raised.Add("equip " + id);
            Tap("GameUI/bagTransform");
            Assert.False(Find(Panel).activeSelf);

            Tap(Cell(Banana));
            // The chosen cell's background turns yellow, and the panel shows only the buttons that
            // fit the item, such as Eat for food.
            Assert.Equal(Color.yellow, Cell(Banana).backGround.color);
            Assert.Equal("Banana", Text(Panel + "name"));
            Assert.Equal("EatScore15", Text(Panel + "_eatScore"));
            Assert.Equal("EAT", Text(Panel + "_eatButton/Text"));
            Assert.False(Find(Panel + "_equipButton").activeSelf || Find(Panel + "_feedButton").activeSelf);
            Tap(Panel + "_eatButton");
            // Eating closes the panel and uses one banana.
            Assert.False(Find(Panel).activeSelf);
            Assert.Equal(2, Db.GetRecord(Banana).count);

            Tap(Cell(Axe));
            // Choosing another cell returns the previous cell's background to white.
            Assert.Equal(Color.white, Cell(Banana).backGround.color);
            Assert.False(Find(Panel + "_eatButton").activeSelf);
            Tap(Panel + "_equipButton");
            Tap(Cell(Table));
            Tap(Panel + "_placeButton");
            // Place hands the table's object to the placing system rather than placing it at once.
            Assert.Equal("WorkTable", PlacingItemSystem.Instance.PlacingItem.name);
            // Only the eat and equip buttons raise events here, each once, with the item id.
            Assert.Equal(new[] { "eat 5", "equip 3" }, raised);
            NoExceptions();
        }

        [Fact]
        public void DeletingAStackAsksFirstAndTheTamingRodCannotBeDeleted()
        {
            Game(Banana, 25);
            Tap("GameUI/bagTransform");
            // The third cell is the 5-banana stack, after the rod and the 20 stack.
            Tap(Cells()[2]);
            Tap(Panel + "_deleteButton");
            Tap("GameUI/ErrorDialog/_panel/_cancelButton");
            // Cancel in the confirm dialog keeps all 25 bananas.
            Assert.Equal(25, Db.GetRecord(Banana).count);
            Tap(Cells()[2]);
            Tap(Panel + "_deleteButton");
            Tap("GameUI/ErrorDialog/_panel/_okButton");
            // OK deletes only the chosen stack, so 25−5 leaves 20.
            Assert.Equal(20, Db.GetRecord(Banana).count);
            Assert.Equal("125x1 5x20", Stacks);

            Tap(Cell(Rod));
            // The taming rod's panel has no delete button.
            Assert.False(Find(Panel + "_deleteButton").activeSelf);
        }

        [Fact]
        public void QuickUseCellOpensTheContextMenuOfItsItem()
        {
            Game(Banana, 3);
            int eaten = 0;
            GameEvents.EventManager.Instance.onEat += id => eaten = id;
            Tap("GameUI/bagTransform");
            Tap(Cell(Banana));
            Tap(Panel + "_fastUsageButton");
            Tap("GameUI/PlayerCanvas/Close");
            // Putting the bananas on quick use makes the first fast slot show their count.
            Assert.Equal("3", Text("GameUI/GameCanvas/FastSlot0/countText"));

            Tap("GameUI/GameCanvas/FastSlot0");
            Assert.True(Find("GameUI/GameCanvas/FastSlot0/ContextMenu/_eatButton").activeSelf);
            // The fast slot's context menu offers Eat but not another quick-use button.
            Assert.False(Find("GameUI/GameCanvas/FastSlot0/ContextMenu/_fastUsageButton").activeSelf);
            Tap("GameUI/GameCanvas/FastSlot0");
            // A second tap on the fast slot closes its context menu by disabling its canvas.
            Assert.False(Find<Canvas>("ContextMenu").enabled);
            Tap("GameUI/GameCanvas/FastSlot0");
            Tap("GameUI/GameCanvas/FastSlot0/ContextMenu/_eatButton");
            Assert.Equal(Banana, eaten);
            Assert.Equal("2", Text("GameUI/GameCanvas/FastSlot0/countText"));

            Db.RemoveItem(Banana, 2);
            // With no bananas left, the fast slot on the game canvas and its copy in the inventory
            // tab both stop taking taps.
            Assert.False(Find<Button>("GameUI/GameCanvas/FastSlot0").interactable);
            Assert.False(Find<Button>(Tab + "FastSlot0").interactable);
        }

        [Fact]
        public void BrokenTamingRodShowsItsRecoveryTimeAndUnlocksAfterTwoMinutes()
        {
            Game();
            var unlocked = new List<bool>();
            GameEvents.EventManager.Instance.OnUpdateLockItems += (id, state) => unlocked.Add(state);
            // Locking the rod starts its recovery, which the cell shows as a timer in place of the
            // count.
            InventoryDB.Instance.AddLockItem(Db.GetRecord(Rod));
            Tap("GameUI/bagTransform");
            Engine.Frame();
            // One frame into the two-minute lock, the timer reads 1:59.
            Assert.Equal("1:59", Cell(Rod).Timer.text);
            Assert.False(Cell(Rod).countText.gameObject.activeSelf);
            Assert.True(TamingRod.Instance.CheckTameRodInLockedItems(Rod));

            Engine.Wait(119f);
            Assert.True(Cell(Rod).Timer.gameObject.activeSelf);
            // At 119 s the timer still shows, and by 121 s it is gone.
            Engine.Wait(2f);
            Assert.False(Cell(Rod).Timer.gameObject.activeSelf);
            // The lock event is raised twice: true when locked and false when unlocked.
            Assert.Equal(new[] { true, false }, unlocked);
            Assert.False(TamingRod.Instance.CheckTameRodInLockedItems(Rod));
        }

        [Fact]
        public void ChestIsPlacedWithItsOwnIdOpenedAndFilledFromTheInventory()
        {
            Game(ChestId, 1, Banana, 25);
            GameObject opened = null;
            GameEvents.EventManager.Instance.onChestOpen += go => opened = go;
            Tap("GameUI/bagTransform");
            Tap(Cell(ChestId));
            Tap(Panel + "_placeButton");
            PlacingItemSystem.Instance.AcceptPlaceItem();
            var chest = Object.FindObjectOfType<DB_Chest>();
            // Placing the chest creates one chest record whose id equals the placed chest's
            // chestId, and uses up the chest item.
            Assert.Equal(new[] { chest.chestId }, Db.GetTable<ChestInfo_Record>().Select(c => c.id));
            Assert.Equal(0, Db.GetRecord(ChestId).count);

            PlayerStats.instance.transform.position = chest.transform.position + Vector3.back;
            Engine.Frame();
            Tap("GameUI/GameCanvas/use");
            // Standing one unit behind the chest, the use button opens it after about a second and
            // raises onChestOpen with it.
            Engine.Wait(1.1f);
            Assert.Same(chest.gameObject, opened);
            Tap(Chest + "InventorySlots/ChestSlot");
            Assert.Equal(20, Db.GetItemInChests(Banana));
            // Tapping the inventory cell moves its whole 20 stack into the chest, leaving the 5
            // stack.
            Assert.Equal("125x1 5x5", Stacks);
            Assert.Equal(new[] { "20" }, Find(Chest + "ChestSlots").GetComponentsInChildren<ChestSlot>().Select(c => c.countText.text));
            Tap(Chest + "ChestSlots/ChestSlot");
            Assert.Equal(0, Db.GetItemInChests(Banana));
            // Tapping the chest cell brings the 20 back, for 25 again.
            Assert.Equal(25, Db.GetRecord(Banana).count);
            Tap(Chest + "Close");
            // Closing raises onChestOpen with null and marks the chest closed.
            Assert.Null(opened);
            Assert.False(chest.isOpen);
            Tap("GameUI/GameCanvas/use"); // still in reach: it opens again
            Engine.Wait(1.1f);
            Assert.Same(chest.gameObject, opened);
            NoExceptions();
        }

        [Fact]
        public void NewChestTakesAnIdNoOtherChestHas()
        {
            Game();
            GameObject go = SmartPool.Instance.Spawn(ChestId, Vector3.zero, Quaternion.identity);
            int first = go.GetComponent<DB_Chest>().GetInstanceID();
            Db.AddItemToChest(first + 1, 3, 7);
            Db.AddChestDB(first, 20);
            Db.AddChestDB(first + 1, 20);
            go.GetComponent<PlaceItem>().Place(false);
            // Chest records already exist under the instance id and the next id, so the placed
            // chest takes first + 2.
            Assert.Equal(first + 2, go.GetComponent<DB_Chest>().chestId);
        }

        [Fact]
        public void SavedGameBringsBackTheStacksTheQuickUseBarAndTheChests()
        {
            Game(Banana, 20 * 13, Axe, 25, ChestId, 1);
            Tap("GameUI/bagTransform");
            Tap(Tab + "Categories/Weapon");
            // In the Weapon category the second cell is the 20-axe stack, which goes on quick use.
            Tap(Cells()[1]);
            Tap(Panel + "_fastUsageButton");
            GameObject chest = SmartPool.Instance.Spawn(ChestId, new Vector3(0f, 10f, 5f), Quaternion.identity);
            chest.GetComponent<PlaceItem>().Place(false);
            SaveController.instance.objects.Add(chest);
            int chestId = chest.GetComponent<DB_Chest>().chestId;
            Db.AddItemToChest(Banana, 7, chestId);
            string stacks = Stacks;

            Continue();
            // Two save and load cycles in a row must keep the same stacks, locks, quick-use slot
            // and chest.
            Continue();
            Assert.Equal(stacks, Stacks);
            Assert.Equal(5, Db.GetRecord(Axe).LockCount);
            Assert.Equal("20", Text("GameUI/GameCanvas/FastSlot0/countText"));
            Assert.Equal(Axe, Find<FastUsageSlot>("GameUI/GameCanvas/FastSlot0").items[0].id);
            Assert.Equal(chestId, Object.FindObjectOfType<DB_Chest>().chestId);
            Assert.Equal(7, Db.GetItemInChests(Banana));

            // a record read without its stacks (the first one here) gets new stacks after the stored ones
            Db.WriteStackInfo();
            Db.GetRecord(Axe).StackInfo = "";
            Singleton<BelongingsStackManager>.Instance.CreateStackOnLoad();
            // Clearing the axe's stored stacks and rebuilding moves its "3x20 3x5" to the end of
            // the stack list.
            Assert.Equal(stacks.Replace(" 3x20 3x5", "") + " 3x20 3x5", Stacks);
        }

        [Fact]
        public void UseButtonPicksUpThePickupInReachAndLogsIt()
        {
            Game();
            Engine.Frame();
            Assert.True(Find("GameUI/GameCanvas/use").activeSelf);
            Assert.NotNull(Find("Stick/PickupIcon"));
            ((ITappable)Find<Button>("GameUI/GameCanvas/use")).Tap();
            // Tapped directly and then by command in the same frame, the use button still picks up
            // the stick once.
            Tap("GameUI/GameCanvas/use"); // pressed twice in a frame, it picks the stick up once
            Engine.Wait(0.9f);
            Assert.Equal(0, Db.GetRecord((int)AllItems.Stick).count);
            Engine.Wait(0.2f);
            // The pickup takes between 0.9 s and 1.1 s, after which the stick is gone and the use
            // button hides.
            Assert.Equal(1, Db.GetRecord((int)AllItems.Stick).count);
            Assert.Null(Find("Stick"));
            Assert.False(Find("GameUI/GameCanvas/use").activeSelf);
            Assert.Equal("+1", Text("GameUI/GameCanvas/ItemsLog/LogSlot/_countText"));
            Engine.Wait(3f);
            // The "+1" log entry disappears within 3 s, and no second stick is added.
            Assert.Equal(0, Find("GameUI/GameCanvas/ItemsLog").transform.childCount);
            Assert.Equal(1, Db.GetRecord((int)AllItems.Stick).count);
            NoExceptions();
        }

        [Fact]
        public void TapOnTheWorldStartsOnePickupForTheFirstUsableObjectHit()
        {
            Game();
            var near = new GameObject("Near").AddComponent<DB_Core>();
            near.items = new[] { new Item { id = Banana, count = 1 } };
            near.Init(true);
            Scenes.Child(near.gameObject, "Body").AddComponent<BoxCollider>();
            near.transform.position = new Vector3(0f, 11.6f, 1f);
            GameObject far = SmartPool.Instance.Spawn(Resources.Load<GameObject>("Items/Stick"), new Vector3(0f, 11.6f, 2f), Quaternion.identity);
            far.GetComponent<DB_Core>().Init(true);

            // One tap on the near object's screen point picks up the banana and leaves the stick
            // placed one unit further away.
            InteractionController.OnClick(SettingsController.Instance.GetNPCamera().WorldToScreenPoint(near.transform.position));
            Engine.Wait(1.1f);
            Assert.Equal(1, Db.GetRecord(Banana).count);
            Assert.Equal(0, Db.GetRecord((int)AllItems.Stick).count);
        }

        [Fact]
        public void DropsSpawnedTogetherAreCollectedOnceAfterTwoSecondsAndMarkTheBag()
        {
            Game();
            var prefab = Resources.Load<GameObject>("Items/Banana");
            InteractionController.instance.SpawnPickupable(prefab, new Vector3(0f, 10f, 3f), Quaternion.identity);
            InteractionController.instance.SpawnPickupable(prefab, new Vector3(0f, 10f, 3f), Quaternion.identity);
            Engine.Wait(1.9f);
            Assert.False(Find("GameUI/bagTransform/mark").activeSelf);
            Engine.Wait(0.2f);
            Assert.Equal(2, Db.GetRecord(Banana).count);
            // Two drops spawned at once are collected together after about 2 s as a single "+2"
            // log entry.
            Assert.Equal(new[] { "+2" }, Find("GameUI/GameCanvas/ItemsLog").GetComponentsInChildren<Text>().Select(t => t.text));
            Assert.True(Find("GameUI/bagTransform/mark").activeSelf);
            Tap("GameUI/bagTransform");
            // The bag's mark shows new items until the bag is opened.
            Assert.False(Find("GameUI/bagTransform/mark").activeSelf);

            InteractionController.instance.SpawnPickupable(prefab, new Vector3(0f, 10f, 3f), Quaternion.identity);
            Engine.Wait(2.1f);
            // A later drop is collected on its own after the same delay.
            Assert.Equal(3, Db.GetRecord(Banana).count);
        }

        [Fact]
        public void GiftBoxShowsItsPhrasesThenTheItemsThenTheAcceptButton()
        {
            Game();
            var gift = Object.FindObjectOfType<ExclusiveAddingItems>();
            gift.itemsToAdd[Banana] = 3;
            gift.itemsToAdd[Axe] = 1;
            gift.StartCoroutine(gift.Scripting(""));
            Engine.Wait(1.5f);
            // During the first seconds the action text shows one of these four phrases.
            Assert.Contains(Text("GameUI/GiftBox/actionText"), new[] { "Заказыаем в китае.", "Платим налоги.", "Догоняем курьера.", "Жертуем на благоторительность." });
            Assert.False(Find("GameUI/GiftBox/acceptButton").activeSelf);
            Engine.Wait(15f);
            // After the phrases the root shows one cell per gift item with its count, and the
            // accept button appears.
            Assert.Equal(new[] { "3", "1" }, Find("GameUI/GiftBox/root").GetComponentsInChildren<InventorySlot>().Select(c => c.countText.text));
            Assert.Equal("Забирайте!", Text("GameUI/GiftBox/actionText"));
            Assert.True(Find("GameUI/GiftBox/acceptButton").activeSelf);
        }

        [Fact]
        public void SpawnedPhysicalPickupFallsAndCanBePickedUp()
        {
            Game();
            var spawner = new GameObject("Spawner");
            // Kept inactive while the prefab is assigned, so the spawn on activation already has
            // its prefab.
            spawner.SetActive(false);
            spawner.AddComponent<SimpleInstantiateScript>().prefab = Resources.Load<GameObject>("Pickups/Stick");
            spawner.SetActive(true);
            var copy = Object.FindObjectsOfType<DB_Core>().Single(c => c.name == "Stick(Clone)");
            Assert.True(copy.canInteract);
            // The spawned copy can be interacted with and falls under gravity on a solid,
            // non-trigger collider.
            Assert.True(copy.GetComponent<Rigidbody>().useGravity && !copy.GetComponent<Rigidbody>().isKinematic);
            Assert.False(copy.GetComponent<BoxCollider>().isTrigger);
        }

        [Fact]
        public void TickedGetInteractableLogsTheObjectsInteractables()
        {
            Game();
            var go = new GameObject("Bed");
            go.AddComponent<SleepingPlace>();
            var lister = go.AddComponent<GetInteractable>();
            Scenes.Set(lister, "getInteractable", true);
            Log.Take();
            Engine.Frame();
            // With its flag set, the component logs the object's name together with each
            // interactable component on it, here the SleepingPlace.
            Assert.Contains("[Log] Bed (SleepingPlace)", Log.Take());
        }

        [Fact]
        public void StatPanelRefillsTheStatForAHundredGold()
        {
            Game();
            PlayerStats.instance.Health.CurrentValue = 20f;
            Tap("GameUI/bagTransform");
            Tap(Tab + "hpImage");
            Assert.Equal("Health", Text(Panel + "name"));
            // The stat panel shows the current and maximum health.
            Assert.Equal("20 / 100", Text(Panel + "_iconDescription"));
            Tap(Panel + "_refreshButton");
            // Refreshing without gold shows the refusal and changes nothing.
            Assert.Equal("Not enough gold!", Dialog());
            Tap("GameUI/ErrorDialog/_panel/_okButton");

            Wallet.AddCurrency(Wallet.GOLD, 150);
            Tap(Panel + "_refreshButton");
            Tap("GameUI/ErrorDialog/_panel/_okButton");
            Assert.Equal(100f, PlayerStats.instance.Health.CurrentValue);
            // With 150 gold the refresh restores full health and costs 100, leaving 50.
            Assert.Equal(50, Wallet.Gold);

            ItemDescription.Instance.SetValuesDescription("Temperature");
            Wallet.AddCurrency(Wallet.GOLD, 50);
            Tap(Panel + "_refreshButton");
            Tap("GameUI/ErrorDialog/_panel/_okButton");
            // For Temperature, confirming leaves gold at 100, so no gold is taken in that case.
            Assert.Equal(100, Wallet.Gold);
        }
    }
}
