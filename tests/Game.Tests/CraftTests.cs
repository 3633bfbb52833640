/*
 * Drives crafting and cooking through the game's own UI by tapping hierarchy paths, on a new game
 * started on the base class's fresh engine. OpenCraft opens the craft tab, picks an item and
 * records every CraftSignal into _signals, so a test can assert the exact signals its scenario
 * raised. Shown and TapSlot read or choose slots under a root by their first item id. Tests check
 * inventory counts, wallet gold, dialog and tip texts, and the CraftManager singleton's running
 * state and progress, with Engine.Wait moving game time forward. The multiplayer test clears its
 * flags in a finally block, so later tests run offline.
 */
using System.Collections.Generic;
using System.Linq;
using GameItems;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zenject;

namespace Game.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so _signals starts empty in every test.
    /// </summary>
    public class CraftTests : GameTest
    {
        /// <summary>
        /// Prefix for every craft-tab path below; each path joined to it is relative to the craft
        /// tab object.
        /// </summary>
        const string Tab = "GameUI/PlayerCanvas/CraftTab/";
        /// <summary>
        /// Each entry is "action id count", as the listener in OpenCraft formats it; tests compare
        /// the whole list, so any extra signal makes them fail.
        /// </summary>
        readonly List<string> _signals = new List<string>();

        /// <summary>
        /// Reads the singleton on each access, so after Relaunch and a load it returns the manager
        /// of the reloaded game.
        /// </summary>
        static CraftManager Craft { get { return CraftManager.instance; } }
        /// <summary>
        /// Collects every BaseSlot under root, names each by its first item id cast to AllItems,
        /// and sorts the names alphabetically, so assertions don't depend on the slots' layout
        /// order.
        /// </summary>
        static string[] Shown(string root) { return Find(root).GetComponentsInChildren<BaseSlot>().Select(s => ((AllItems)s.items[0].id).ToString()).OrderBy(n => n).ToArray(); }
        /// <summary>
        /// First throws when no slot under root holds that item, so an item that isn't offered
        /// fails the test at the tap itself.
        /// </summary>
        static void TapSlot(string root, AllItems item) { Tap(Find(root).GetComponentsInChildren<BaseSlot>().First(s => s.items[0].id == (int)item)); }

        /// <summary>A new game with the craft tab open (the bag opens the player's menu, then the craft tab's button), the item chosen, its CraftSignals recorded.</summary>
        void OpenCraft(AllItems item = AllItems.Axe1)
        {
            NewGame();
            // The listener is added after NewGame, so signals raised while the game starts are not
            // recorded.
            Find<SceneContext>("SceneContext").Container.Resolve<CraftSignal>().Listen((action, id, count) => _signals.Add(action + " " + id + " " + count));
            Tap("GameUI/bagTransform");
            Tap("GameUI/PlayerCanvas/Tabs/Craft");
            // Choosing the slot selects the recipe that the craft button and the multiplier
            // buttons then act on.
            TapSlot(Tab + "Slots", item);
        }

        static GameObject PlaceNearPlayer(AllItems item)
        {
            // Spawns the item from the pool one unit in front of the player, close enough for the
            // checks that look for a nearby pot or workbench.
            var go = SmartPool.Instance.Spawn((int)item, PlayerStats.instance.transform.position + Vector3.forward, Quaternion.identity);
            go.GetComponent<PlaceItem>().Place(false);
            // Two frames let per-frame checks see the placed object before the caller asserts, as
            // the cooking button, nearestPot and EnabledWorkbenches checks do.
            Engine.Frames(2);
            return go;
        }

        [Fact]
        public void CraftCategoriesOfferTheItemsUpToThePlayersLevelAndASlotShowsItsRecipe()
        {
            OpenCraft();
            // At level 1 the default category lists these nine items, sorted by Shown.
            Assert.Equal(new[] { "Axe1", "Bucket", "CookingFire", "MakeshiftStoneAxe", "MakeshiftStoneSpear", "MakeshiftWoodenArrows", "MakeshiftWoodenBow", "Tent", "WorkTable" },
                Shown(Tab + "Slots"));
            // The Constructions category narrows the list to the three buildings.
            Tap(Tab + "Categories/Constructions");
            Assert.Equal(new[] { "CookingFire", "Tent", "WorkTable" }, Shown(Tab + "Slots"));
            TapSlot(Tab + "Slots", AllItems.Tent);
            Assert.Equal("Tent", Find<Text>(Tab + "nameRes").text);
            // The recipe root holds one slot per ingredient of the chosen item, so Tent needs
            // sticks and trees.
            Assert.Equal(new[] { "Stick", "Tree" }, Shown(Tab + "recepieRoot"));
            Assert.True(Find(Tab + "craftButton").activeSelf);
            // Raising experience alone adds Bed to the list that is already open, with no tap, so
            // the slot list follows the player's level as it changes.
            PlayerStats.experience = 30;
            Assert.Equal(new[] { "Bed", "CookingFire", "Tent", "WorkTable" }, Shown(Tab + "Slots"));
            NoExceptions();
        }

        [Fact]
        public void RecipeShowsTheTimeAndEachIngredientNeededAgainstTheOwnedCountTimesTheMultiplier()
        {
            OpenCraft();
            Give(AllItems.Stick, 7);
            TapSlot(Tab + "Slots", AllItems.Tent);
            // Rows are sorted by item id, so the first row here is Stick and the second is Tree.
            RecepieSlot[] rows = Find(Tab + "recepieRoot").GetComponentsInChildren<RecepieSlot>().OrderBy(r => r.items[0].id).ToArray();
            // Pairs of needed and owned: 6 sticks needed with 7 owned, and 4 trees needed with 0
            // owned.
            Assert.Equal(new[] { "6", "7", "4", "0" }, rows.SelectMany(r => new[] { r.countText.text, r.inventoryCount.text }));
            // A row turns red only when the owned count is below the need: 7 ≥ 6 stays white, 0 <
            // 4 is red.
            Assert.Equal(new[] { Color.white, Color.red }, rows.Select(r => r.image.color));
            Assert.Equal("Time : 15", Find<Text>(Tab + "craftTimeText").text);

            // At multiplier 2 each need doubles (6→12, 4→8) and so does the time (15→30); owning 7
            // sticks is now short of 12, so both rows turn red.
            Tap(Tab + "craftButton/MultiplierUp");
            rows = Find(Tab + "recepieRoot").GetComponentsInChildren<RecepieSlot>().OrderBy(r => r.items[0].id).ToArray();
            Assert.Equal(new[] { "12", "8" }, rows.Select(r => r.countText.text));
            Assert.Equal(new[] { Color.red, Color.red }, rows.Select(r => r.image.color));
            Assert.Equal("2", Find<Text>(Tab + "craftButton/multiplierText").text);
            Assert.Equal("Time : 30", Find<Text>(Tab + "craftTimeText").text);
            // GetNeededItems returns only the ingredients still short at that multiplier: at 2
            // both are short, at 1 only Tree is.
            Assert.Equal(new[] { "Stick", "Tree" }, CraftManager.GetNeededItems((int)AllItems.Tent, Craft.craftTable, 2).Select(r => ((AllItems)r.id).ToString()));
            Assert.Equal(new[] { "Tree" }, CraftManager.GetNeededItems((int)AllItems.Tent, Craft.craftTable, 1).Select(r => ((AllItems)r.id).ToString()));
            Tap(Tab + "craftButton/MultiplierDown");
            // Two taps down from 2 stop at 1, so the multiplier never goes below 1.
            Tap(Tab + "craftButton/MultiplierDown");
            Assert.Equal("1", Find<Text>(Tab + "craftButton/multiplierText").text);
            NoExceptions();
        }

        [Fact]
        public void CraftTakesTheIngredientsAndGivesTheProductAfterTheCraftTime()
        {
            OpenCraft();
            Give(AllItems.Stick, 3);
            Give(AllItems.SharpStone, 2);
            Tap(Tab + "craftButton");
            // The ingredients leave the inventory as soon as the craft starts (3−2 sticks, 2−2
            // sharp stones), while the axe only arrives at the end.
            Assert.Equal(new[] { 1, 0, 0 }, new[] { Count(AllItems.Stick), Count(AllItems.SharpStone), Count(AllItems.Axe1) });
            // While crafting, the progress indicator replaces the craft button.
            Assert.True(Find(Tab + "craftIndicator").activeSelf);
            Assert.False(Find(Tab + "craftButton").activeSelf);
            // Between 4.5 s and 5.5 s of game time the axe appears, which brackets this recipe's
            // craft time.
            Engine.Wait(4.5f);
            Assert.Equal(0, Count(AllItems.Axe1));
            Engine.Wait(1f);
            Assert.Equal(1, Count(AllItems.Axe1));
            Assert.False(Craft.IsCrafting);
            Assert.False(Find(Tab + "craftIndicator").activeSelf);
            // A completed craft raises exactly one CompleteCraft signal, with the product id and
            // the count made.
            Assert.Equal(new[] { "CompleteCraft 3 1" }, _signals);
            Assert.Equal("Axe1 craft completed!", Find<Text>("GameUI/Tips/_text").text);
            NoExceptions();
        }

        [Fact]
        public void CancelGivesTheIngredientsBack()
        {
            OpenCraft(AllItems.Tent);
            Give(AllItems.Stick, 12);
            Give(AllItems.Tree, 8);
            Tap(Tab + "craftButton/MultiplierUp");
            Tap(Tab + "craftButton");
            // Tent at multiplier 2 takes all 12 sticks and 8 trees at once.
            Assert.Equal(0, Count(AllItems.Stick) + Count(AllItems.Tree));
            // The multiplier buttons are hidden while a craft runs, so the count can't change
            // mid-craft.
            Assert.False(Find(Tab + "craftButton/MultiplierUp").activeInHierarchy);
            Engine.Wait(3f);
            Tap(Tab + "craftIndicator/Cancel");
            // Cancelling returns every ingredient taken for both tents and yields no tent.
            Assert.Equal(new[] { 12, 8, 0 }, new[] { Count(AllItems.Stick), Count(AllItems.Tree), Count(AllItems.Tent) });
            Assert.False(Craft.IsCrafting);
            Assert.True(Find(Tab + "craftButton").activeSelf);
            // The cancel signal carries the product id and the multiplier of the cancelled craft.
            Assert.Equal(new[] { "CancelCraft 45 2" }, _signals);
            // Waiting past the whole 30 s craft still yields no tent, so a cancelled craft doesn't
            // complete later.
            Engine.Wait(30f);
            Assert.Equal(0, Count(AllItems.Tent));
            NoExceptions();
        }

        [Fact]
        public void CraftIsRefusedWithoutRemovingAnythingWhenShortOnlyLockedOrAtAColdPot()
        {
            OpenCraft();
            Give(AllItems.Stick, 1);
            Tap(Tab + "craftButton");
            // Short on ingredients, the craft isn't started; a dialog offers to buy the missing
            // ones, with the price in gold inside the text.
            Assert.Equal("Not enough resources! Do you wanna Buy it? You need only10gold to buy all needed resources!", Dialog());
            Tap("GameUI/ErrorDialog/_panel/_cancelButton");
            // Cancel closes the dialog with nothing bought and no craft started.
            Assert.Null(Dialog());

            // stacks past the bag's capacity (15 at level 1) are locked
            foreach (AllItems item in new[] { AllItems.Banana, AllItems.Chips, AllItems.Meat, AllItems.Mushroom, AllItems.Water, AllItems.Tree, AllItems.Bucket,
                AllItems.FoodCon, AllItems.Antibiotic, AllItems.MedKit, AllItems.RawBeef, AllItems.RawMeet, AllItems.BadWater, AllItems.FreshWater })
                Give(item, 1);
            Give(AllItems.Stick, 1);
            Give(AllItems.SharpStone, 2);
            Tap(Tab + "craftButton");
            // With enough sticks and stones in total but some stacks lying past the capacity, the
            // craft is refused with this tip instead.
            Assert.Equal("Resources unavailable, unlock inventory slot", Find<Text>("GameUI/Tips/_text").text);

            // Removing three stacks brings the inventory back under the capacity, so the
            // ingredients are usable again.
            InventoryDB.inventoryDB.RemoveItem((int)AllItems.Banana, 1);
            InventoryDB.inventoryDB.RemoveItem((int)AllItems.Chips, 1);
            InventoryDB.inventoryDB.RemoveItem((int)AllItems.Meat, 1);
            PlaceNearPlayer(AllItems.CookingFire);
            // With a pot nearby at warmth 4, the craft is refused silently: no dialog, no craft,
            // and both ingredients stay at 2.
            CraftManager.nearestPot.Warm.CurrentValue = 4f;
            Tap(Tab + "craftButton");
            Assert.Null(Dialog());
            Assert.False(Craft.IsCrafting);
            Assert.Equal(new[] { 2, 2 }, new[] { Count(AllItems.Stick), Count(AllItems.SharpStone) });
            NoExceptions();
        }

        [Fact]
        public void MissingIngredientsAreBoughtForGoldAtTheMultiplier()
        {
            OpenCraft();
            Give(AllItems.Stick, 1);
            Tap(Tab + "craftButton/MultiplierUp");
            Tap(Tab + "craftButton");
            // At multiplier 2, Axe1 needs 4 sticks and 4 sharp stones, so 3 sticks and 4 stones
            // are missing; the offer rises from 10 to 22 gold.
            Assert.Equal("Not enough resources! Do you wanna Buy it? You need only22gold to buy all needed resources!", Dialog());
            Tap("GameUI/ErrorDialog/_panel/_okButton");
            // Accepting with no gold shows this message and buys nothing.
            Assert.Equal("Not enough gold!", Dialog());
            Assert.Equal(1, Count(AllItems.Stick));

            Wallet.AddCurrency(Wallet.GOLD, 30);
            Tap(Tab + "craftButton");
            Tap("GameUI/ErrorDialog/_panel/_okButton");
            Assert.Null(Dialog());
            // With 30 gold the purchase costs 22 (30−22 = 8) and tops both ingredients up to
            // exactly the 4 each that multiplier 2 needs.
            Assert.Equal(new[] { 8, 4, 4 }, new[] { Wallet.Gold, Count(AllItems.Stick), Count(AllItems.SharpStone) });
            Assert.Equal(new[] { Color.white, Color.white }, Find(Tab + "recepieRoot").GetComponentsInChildren<RecepieSlot>().Select(r => r.image.color));
            Tap(Tab + "craftButton");
            // After the purchase the same tap starts the craft, as nothing is short any more.
            Assert.True(Craft.IsCrafting);
            NoExceptions();
        }

        [Fact]
        public void ServerCraftRefusedKeepsTheNotEnoughGoldMessageAndCancelledGivesItsOwnIngredientsBack()
        {
            // Turned on before the server starts; the finally below turns both flags off even when
            // an assert fails.
            MySingleton.isMultiplayerEnabled = true;
            try
            {
                // The local server is disposed at the end of the using block, before the flags are
                // cleared.
                using (new Servers.MultiplayerServer(System.IO.Path.Combine(Application.streamingAssetsPath, "verify.json")))
                {
                    OpenCraft(AllItems.Tent);
                    FramesUntil(() => MySingleton.isMultiplayer); // the settings file is read in the background
                    Tap(Tab + "craftButton");
                    // The server's reply comes in the background, so frames run until the dialog
                    // shows instead of asserting right after the tap.
                    FramesUntil(() => Dialog() != null);
                    Tap("GameUI/ErrorDialog/_panel/_okButton");
                    // With no ingredients and no gold, the server path ends with the same "Not
                    // enough gold!" message as the offline purchase.
                    Assert.Equal("Not enough gold!", Dialog());

                    Give(AllItems.Stick, 6);
                    Give(AllItems.Tree, 4);
                    Tap(Tab + "craftButton");
                    // The server confirms the craft in the background, and only then are the
                    // ingredients gone.
                    FramesUntil(() => Craft.IsCrafting);
                    Assert.Equal(0, Count(AllItems.Stick) + Count(AllItems.Tree));
                    Tap(Tab + "craftIndicator/Cancel");
                    // The refund after Cancel also arrives asynchronously, so the test waits for
                    // the sticks to return before checking both counts.
                    FramesUntil(() => Count(AllItems.Stick) > 0);
                    Assert.Equal(new[] { 6, 4 }, new[] { Count(AllItems.Stick), Count(AllItems.Tree) });
                }
            }
            finally { MySingleton.isMultiplayerEnabled = MySingleton.isMultiplayer = false; }
            NoExceptions();
        }

        [Fact]
        public void SkipForAnAdOrForGoldAddsAMinuteToTheCraft()
        {
            OpenCraft(AllItems.WorkTable);
            Give(AllItems.Tree, 36);
            Give(AllItems.Stick, 24);
            // Five taps raise the multiplier to 6, which matches 36 trees and 24 sticks (6 and 4
            // per table).
            for (int i = 0; i < 5; i++) Tap(Tab + "craftButton/MultiplierUp");
            Tap(Tab + "craftButton");
            Engine.Wait(30f);
            // the ad's reward (AdvertiseService's SKIP_CRAFT callback) calls Skip
            Craft.Skip();
            Assert.InRange(Craft.CraftProgress, 0.74f, 0.77f);
            // The skip is logged as an analytics event carrying the item name and the player's
            // level.
            Assert.Contains(Log.Lines, l => l.Contains("CustomEvent Instant craft for ads {item=WorkTable, level=1}"));

            Tap(Tab + "craftIndicator/SkipForGold");
            // Skipping for gold asks first, and without gold it only shows the refusal while the
            // craft keeps running.
            Assert.Equal("Speed up crafting for gold?", Dialog());
            Tap("GameUI/ErrorDialog/_panel/_okButton");
            Assert.Equal("Not enough gold!", Dialog());
            Assert.True(Craft.IsCrafting);

            Wallet.AddCurrency(Wallet.GOLD, 7);
            Tap(Tab + "craftIndicator/SkipForGold");
            Tap("GameUI/ErrorDialog/_panel/_okButton");
            // With 7 gold the skip costs 5 (7−5 = 2) and completes the craft; two frames let the
            // six tables arrive and the craft end.
            Engine.Frames(2);
            Assert.Null(Dialog());
            Assert.Equal(new[] { 2, 6 }, new[] { Wallet.Gold, Count(AllItems.WorkTable) });
            Assert.False(Craft.IsCrafting);
            NoExceptions();
        }

        [Fact]
        public void CookButtonNearAPotCooksTheChosenDishWithThePotsWarmth()
        {
            NewGame();
            var face = InterfaceController.Instance;
            Assert.False(face.cookingButton.activeSelf);
            PlaceNearPlayer(AllItems.CookingFire);
            // The cooking button shows only while a pot is near the player, so it appears once the
            // fire is placed.
            Assert.True(face.cookingButton.activeSelf);
            Give(AllItems.Meat, 2);
            Tap("GameUI/cookingButton");
            Assert.True(Find("GameUI/PlayerCanvas/CookingTab").activeInHierarchy);
            // With meat in the bag the cooking tab lists these two dishes, sorted by name.
            Assert.Equal(new[] { "FreshWater", "RoastedMeat" }, Shown("GameUI/PlayerCanvas/CookingTab/Slots"));
            TapSlot("GameUI/PlayerCanvas/CookingTab/Slots", AllItems.RoastedMeat);
            Assert.Equal("RoastedMeat", Find<Text>("GameUI/PlayerCanvas/CookingTab/_dishName").text);
            float warm = CraftManager.nearestPot.Warm.CurrentValue;
            Tap("GameUI/PlayerCanvas/CookingTab/Cook");
            // Cooking takes one meat and gives one roasted meat at once, with no timer as a craft
            // has.
            Assert.Equal(new[] { 1, 1 }, new[] { Count(AllItems.Meat), Count(AllItems.RoastedMeat) });
            // Each cooking uses about 3 of the pot's warmth (between 2.9 and 3).
            Assert.InRange(CraftManager.nearestPot.Warm.CurrentValue, warm - 3f, warm - 2.9f);
            // The warm bar then reads 0.96 to 0.98 of full.
            Assert.InRange(Find<Image>("GameUI/PlayerCanvas/CookingTab/_warmBar").fillAmount, 0.96f, 0.98f);
            NoExceptions();
        }

        [Fact]
        public void CookingAtAColdPotOrWithoutIngredientsFailsAndOffersTheMarket()
        {
            NewGame();
            PlaceNearPlayer(AllItems.CookingFire);
            Give(AllItems.Meat, 1);
            Tap("GameUI/cookingButton");
            TapSlot("GameUI/PlayerCanvas/CookingTab/Slots", AllItems.RoastedMeat);
            // At warmth 2 the pot is too cold, and the cook reports "Not enough ingredients!" even
            // though the meat is there.
            CraftManager.nearestPot.Warm.CurrentValue = 2f;
            Tap("GameUI/PlayerCanvas/CookingTab/Cook");
            Assert.Equal("Not enough ingredients!", Dialog());
            Assert.Equal(new[] { 1, 0 }, new[] { Count(AllItems.Meat), Count(AllItems.RoastedMeat) });
            Tap("GameUI/ErrorDialog/_panel/_okButton");
            Assert.Null(Dialog());
            // Confirming the failed-cook dialog opens the market tab.
            Assert.True(Find("GameUI/PlayerCanvas/MarketTab").activeSelf);

            CraftManager.nearestPot.Warm.CurrentValue = 50f;
            Tap("GameUI/cookingButton");
            TapSlot("GameUI/PlayerCanvas/CookingTab/Slots", AllItems.FreshWater);
            Tap("GameUI/PlayerCanvas/CookingTab/Cook");
            Assert.Equal("Not enough ingredients!", Dialog());
            // Fresh water without its ingredients fails with the same message, and nothing is
            // made.
            Assert.Equal(0, Count(AllItems.FreshWater));

            // Twenty units away there is no pot in reach, so after two frames the button hides and
            // nearestPot becomes null.
            PlayerStats.instance.transform.position += Vector3.right * 20f;
            Engine.Frames(2);
            Assert.False(InterfaceController.Instance.cookingButton.activeSelf);
            Assert.Null(CraftManager.nearestPot);
            NoExceptions();
        }

        [Fact]
        public void PlacedWorkbenchOffersItsCraftsUntilItIsPickedUp()
        {
            OpenCraft();
            PlayerStats.experience = 30;
            // Experience 30 alone doesn't unlock the wall, so it depends on a workbench.
            Assert.DoesNotContain("WoodenWall", Shown(Tab + "Slots"));
            GameObject table = PlaceNearPlayer(AllItems.WorkTable);
            // A placed WorkTable registers one enabled workbench of type Wood at level 1.
            Assert.Equal("Wood 1", string.Join(",", Craft.EnabledWorkbenches.Select(b => b.Type + " " + b.Level)));
            // The open list isn't rebuilt when a workbench is added, so the tab is tapped again to
            // refresh it.
            Tap("GameUI/PlayerCanvas/Tabs/Craft");
            Assert.Contains("WoodenWall", Shown(Tab + "Slots"));
            Assert.Contains("WoodenRoof", Shown(Tab + "Slots"));

            // the use button takes the table down, as the player does
            Tap("GameUI/PlayerCanvas/Close");
            Tap("GameUI/GameCanvas/use");
            // Taking the table down with the use button takes about a second, after which it is
            // gone and back in the inventory.
            Engine.Wait(1.1f);
            Assert.False(table.activeSelf);
            Assert.Equal(1, Count(AllItems.WorkTable));
            Assert.Empty(Craft.EnabledWorkbenches);
            Tap("GameUI/bagTransform");
            Tap("GameUI/PlayerCanvas/Tabs/Craft");
            Assert.DoesNotContain("WoodenWall", Shown(Tab + "Slots"));
            // Placing and taking down raise exactly one AddWorkbench and one RemoveWorkbench
            // signal.
            Assert.Equal(new[] { "AddWorkbench 1|1 0", "RemoveWorkbench 1|1 0" }, _signals);
            NoExceptions();
        }

        [Fact]
        public void RunningCraftIsSavedAndResumesAtItsProgressInTheContinuedGame()
        {
            OpenCraft(AllItems.Tent);
            Give(AllItems.Stick, 12);
            Give(AllItems.Tree, 8);
            Tap(Tab + "craftButton/MultiplierUp");
            Tap(Tab + "craftButton");
            // 12 s of the 30 s two-tent craft gives progress 0.4, which the save stores as
            // snapshotCraftTime.
            Engine.Wait(12f);
            Relaunch();
            // Relaunch saves the running craft under CACHED_CRAFT_DATA, where the stored progress
            // is readable.
            Assert.Contains("<snapshotCraftTime>0.4", SaveController.GetKey<string>("CACHED_CRAFT_DATA", 0));
            Tap("Menu/Load");
            Tap("LoadPanel/Slot0");
            Play(5);
            Assert.True(Craft.IsCrafting);
            // The loaded game resumes the craft at the stored progress (0.4, plus up to 0.02 for
            // the frames of the load).
            Assert.InRange(Craft.CraftProgress, 0.4f, 0.42f);
            // The ingredients taken before the save are not given back on load.
            Assert.Equal(0, Count(AllItems.Stick));
            Engine.Wait(17f);
            Assert.Equal(0, Count(AllItems.Tent));
            Engine.Wait(1.5f);
            // 12 s + 17 s stays short of 30 s, and 1.5 s more completes both tents.
            Assert.Equal(2, Count(AllItems.Tent));

            Relaunch();
            // Once the craft has completed, the next launch finds no cached craft data.
            Assert.Equal("", SaveController.GetKey<string>("CACHED_CRAFT_DATA", 0));
            NoExceptions();
        }
    }
}
