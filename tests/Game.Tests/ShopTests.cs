/*
 * Tests the in-game market through its UI: category listing and sale copies, coin purchases behind
 * a confirm dialog, refusals, the bag-capacity bonus, free items, the gold offer, real-money
 * packs, in-app amount parsing, the one-time wipe reward and a comics analytics event. Most tests
 * open a new game through OpenMarket and find ShopSlot cells by their displayed name. They press
 * the cells' buttons through ITappable, then check Wallet.Gold, item counts and the recorded
 * analytics hits and events. The constructor clears both recorded lists, so each test's Contains
 * checks see only its own entries.
 */
using System.Linq;
using GALMEZA.Services.InApp;
using GameItems;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ShopTests : GameTest
    {
        const string Market = "GameUI/PlayerCanvas/MarketTab";

        /// <summary>
        /// xUnit creates a new instance for every test, so this clearing runs before each one.
        /// </summary>
        public ShopTests()
        {
            GoogleAnalytics.Hits.Clear();
            StandIn.Analytics.Events.Clear();
        }

        /// <summary>A new game with this much gold; the player opens the market with the game's shop button.</summary>
        static void OpenMarket(int gold)
        {
            NewGame();
            Wallet.AddCurrency(Wallet.GOLD, gold);
            Tap("GameUI/GameCanvas/ShopButton");
        }

        static string[] Names(string container)
        {
            // Names come back in hierarchy order, which is the order the assertions list them in.
            return Find(Market + "/" + container).GetComponentsInChildren<global::ShopSlot>().Select(s => s.Name.text).ToArray();
        }

        static global::ShopSlot Cell(string name)
        {
            // Searches from the parent of Resources, so it covers every category and the Sale
            // copy. First throws if no cell shows the name, and a name in two places resolves to
            // the earlier one in the hierarchy.
            return Find(Market + "/Resources").transform.parent.GetComponentsInChildren<global::ShopSlot>().First(s => s.Name.text == name);
        }

        /// <summary>
        /// Used for components found by code rather than by path.
        /// </summary>
        static void Press(Component control) { ((ITappable)control.GetComponent<Button>()).Tap(); }


        [Fact]
        public void MarketListsTheShopByCategoryWithSaleCopies()
        {
            OpenMarket(0);
            Assert.Equal(new[] { "Sticks", "Sharp stones", "Wood" }, Names("Resources"));
            Assert.Equal(new[] { "Stone axe" }, Names("Weapons"));
            Assert.Equal(new[] { "Hide armour" }, Names("Armor"));
            Assert.Equal(new[] { "Roasted meat" }, Names("Food"));
            Assert.Equal(new[] { "Tent" }, Names("Constructions"));
            Assert.Equal(new[] { "Survival kit", "Bag capacity" }, Names("Other"));
            var sale = Find(Market + "/Sale").GetComponentInChildren<global::ShopSlot>();
            Assert.Equal("Stone axe", sale.Name.text);
            Assert.Equal("100", sale.CostText.text);
            // 100 less 20 % is 100 × 0.8 = 80, the sale price charged below.
            Assert.Equal("80", Find<Text>(Market + "/Sale/ShopSlot/_discountPrice").text);
            Assert.Equal("20 %", Find<Text>(Market + "/Sale/ShopSlot/_discountText").text);
            Assert.True(Find(Market + "/Sale/ShopSlot/_imageRibbon").activeSelf);
            Assert.False(Find(Market + "/Resources/ShopSlot/_imageRibbon").activeSelf);
            // The x5 matches the five sticks a single purchase delivers.
            Assert.Equal("x5", Cell("Sticks").Count.text);
            Assert.Contains("Event Shop | Open | Market | 300", GoogleAnalytics.Hits);

            // cells read their names again when the market opens in another language
            Find<InterfaceController>("GameUI").SetActivePanel(InterfaceController.GAME_CANVAS);
            Tap("GameUI/GameCanvas/Settings");
            // Language 1 is the Russian one, as the names checked next show.
            Assert.Equal("", new Host.Commands().Run("set GameUI/Settings/_dialog/Language 1"));
            Tap("GameUI/GameCanvas/ShopButton");
            Assert.Equal(new[] { "Палки", "Острые камни", "Дерево" }, Names("Resources"));
            NoExceptions();
        }

        [Fact]
        public void BuyingWithCoinsAsksToConfirmThenPaysAndDelivers()
        {
            OpenMarket(100);
            int sticks = Count(AllItems.Stick);
            // Pressing only opens the confirm dialog. Gold is charged on OK.
            Press(Cell("Sticks"));
            Assert.Equal("Are you sure?", Dialog());
            Assert.Equal(100, Wallet.Gold);
            Tap("GameUI/ErrorDialog/_panel/_okButton");
            Assert.Null(Dialog());
            // 100 − 10 = 90, the price also recorded in the purchase event.
            Assert.Equal(90, Wallet.Gold);
            Assert.Equal(sticks + 5, Count(AllItems.Stick));
            Assert.Contains("InAppPurchase Stick Shop x1 10 coins", StandIn.Analytics.Events);

            // the discounted axe costs its sale price; cancelling buys nothing
            Press(Cell("Stone axe"));
            Tap("GameUI/ErrorDialog/_panel/_cancelButton");
            Assert.Equal(90, Wallet.Gold);
            Press(Cell("Stone axe"));
            Tap("GameUI/ErrorDialog/_panel/_okButton");
            // 90 − 80 = 10: the axe costs its sale price.
            Assert.Equal(10, Wallet.Gold);
            Assert.Equal(1, Count(AllItems.MakeshiftStoneAxe));

            // the bag, opened from the market, shows what was bought
            Tap("GameUI/PlayerCanvas/Close");
            Tap("GameUI/bagTransform");
            Assert.Equal(new[] { "1", "5", "1" }, Find("GameUI/PlayerCanvas/InventoryTab/Slots").GetComponentsInChildren<InventorySlot>().Select(c => c.countText.text));
            NoExceptions();
        }

        [Fact]
        public void ShopRefusesWhatThePlayerCannotPayOrAlreadyOwns()
        {
            OpenMarket(300);
            // The tent costs 200: 300 leaves 100, which is then too little for a second one.
            Press(Cell("Tent"));
            Tap("GameUI/ErrorDialog/_panel/_okButton");
            Assert.Equal(100, Wallet.Gold);
            Press(Cell("Tent"));
            Assert.Equal("Not enough gold!", Dialog());
            Tap("GameUI/ErrorDialog/_panel/_okButton");
            Assert.Equal(100, Wallet.Gold);
            Assert.Equal(1, Count(AllItems.Tent));

            // the survival kit is sold once: a second tap does nothing
            Wallet.AddCurrency(Wallet.GOLD, 400);
            Press(Cell("Survival kit"));
            Tap("GameUI/ErrorDialog/_panel/_okButton");
            Assert.Equal(250, Wallet.Gold);
            int medKits = Count(AllItems.MedKit);
            Press(Cell("Survival kit"));
            // A second press opens no dialog and charges nothing.
            Assert.Null(Dialog());
            Assert.Equal(250, Wallet.Gold);
            Assert.Equal(medKits, Count(AllItems.MedKit));
            NoExceptions();
        }

        [Fact]
        public void CapacityBonusGrowsTheBagInsteadOfAddingItems()
        {
            OpenMarket(300);
            int bonus = PlayerStats.instance.CapacityBonus;
            int lastSeen = -1, nowSeen = -1;
            System.Action<int, int> seen = (last, now) => { lastSeen = last; nowSeen = now; };
            GameEvents.EventManager.Instance.OnAddCapacityBonus += seen;
            try
            {
                Press(Cell("Bag capacity"));
                Tap("GameUI/ErrorDialog/_panel/_okButton");
            }
            finally { GameEvents.EventManager.Instance.OnAddCapacityBonus -= seen; }
            // The whole 300 is spent on the bonus.
            Assert.Equal(0, Wallet.Gold);
            Assert.Equal(bonus + 10, PlayerStats.instance.CapacityBonus);
            Assert.Equal((bonus, bonus + 10), (lastSeen, nowSeen));
            // No inventory row with id 0 gains a count, so the bonus adds no item.
            Assert.Equal(0, InventoryDB.inventoryDB.GetTableData().Where(r => r.id == 0).Sum(r => r.count));
            NoExceptions();
        }

        [Fact]
        public void FreeShopItemIsDeliveredWithoutPaying()
        {
            OpenMarket(0);
            int wood = Count(AllItems.Tree);
            // Skips both the price and the dialog and delivers the cell's count of 5.
            Cell("Wood").BuyItemFree();
            Assert.Equal(wood + 5, Count(AllItems.Tree));
            Assert.Equal(0, Wallet.Gold);
            NoExceptions();
        }

        [Fact]
        public void GoldOfferAddsItsItemForItsPriceOrSaysNotEnoughGold()
        {
            OpenMarket(60);
            // The offer is bought at once with no dialog: 60 − 50 = 10.
            Tap(Market + "/GoldOffer");
            Assert.Equal(10, Wallet.Gold);
            Assert.Equal(1, Count(AllItems.MedKit));
            Assert.Contains(GoogleAnalytics.Hits, h => h.StartsWith("Transaction " + (int)AllItems.MedKit + " | items | 50"));
            // 10 gold is less than the 50 price, so the offer is refused and nothing changes.
            Tap(Market + "/GoldOffer");
            Assert.Equal("Not enough gold!", Dialog());
            Assert.Equal(10, Wallet.Gold);
            Assert.Equal(1, Count(AllItems.MedKit));
            NoExceptions();
        }

        [Fact]
        public void RealMoneyPacksAreListedButUnpaidPurchasesGiveNothing()
        {
            OpenMarket(0);
            var packs = Find(Market + "/Gold").GetComponentsInChildren<Shop.ShopItem>();
            Assert.Equal(new[] { "500 gold", "1500 gold", "5000 gold" }, packs.Select(p => p.transform.Find("_title").GetComponent<Text>().text));
            Assert.Equal(new[] { "500", "1500", "5000" }, packs.Select(p => p.transform.Find("_value").GetComponent<Text>().text));
            Assert.True(Find(Market + "/FreeCoins").activeSelf);
            Tap(Market + "/FreeCoins");
            Assert.Contains("CustomEvent Free coins", StandIn.Analytics.Events);

            // While Billing.Paid is false, the purchase fails, logs the product id and leaves the
            // gold unchanged.
            Press(packs[1]);
            Assert.Equal(0, Wallet.Gold);
            Assert.Contains("[Log] Purchase failed: gold_1500", Log.Lines);
            // The finally block restores Paid so later tests stay unpaid.
            Billing.Paid = true;
            try { Press(packs[1]); }
            finally { Billing.Paid = false; }
            Assert.Equal(1500, Wallet.Gold);
            NoExceptions();
        }

        [Fact]
        public void InAppAmountIsTheTitlesDigitsElseTheIds()
        {
            // With no title the amount comes from the id. A title containing a number wins over
            // the id, and the trailing 2 in the title is not part of the result.
            Assert.Equal(500, InAppHelper.GetValue(new UM_InAppProduct { id = "gold_500" }));
            Assert.Equal(1200, InAppHelper.GetValue(new UM_InAppProduct { id = "gold_1000", Title = "1,200 gold (Island 2)" }));
            // A title with no digits gives 0 and the id is not used.
            Assert.Equal(0, InAppHelper.GetValue(new UM_InAppProduct { id = "gold_1000", Title = "Gold pack" }));
        }

        [Fact]
        public void WipeRewardIsOfferedOnceToSavesFromBeforeIt()
        {
            NewGame();
            Relaunch();
            Engine.Frames(2);
            // A fresh save keeps the WIPE key, so no reward is offered.
            Assert.False(Loaded("Wipe Reward"));
            Assert.True(SaveController.IsSaveExist());
            // Deleting the key makes the existing save look older than the reward.
            PlayerPrefs.DeleteKey("WIPE");
            Relaunch();
            Engine.Frames(2);
            Assert.True(Loaded("Wipe Reward"));
            Assert.Contains("Event Compensation | Offer | Wipe Reward | 300", GoogleAnalytics.Hits);
            int gold = Wallet.Gold;
            Tap("WipeReward/Receive");
            Engine.Frame();
            Assert.Equal(gold + 3000, Wallet.Gold);
            // Receiving grants 3000 gold and deletes the save.
            Assert.False(SaveController.IsSaveExist());
            Assert.False(Loaded("Wipe Reward"));
            Assert.Contains("Event Compensation | Received | Wipe Reward | 300", GoogleAnalytics.Hits);

            NewGame();
            Relaunch();
            Engine.Frames(2);
            // A save made after the reward is not offered it again, and the gold stays.
            Assert.False(Loaded("Wipe Reward"));
            Assert.Equal(gold + 3000, Wallet.Gold);
            NoExceptions();
        }

        [Fact]
        public void AnalyticsListenerSendsTheComicsEventsAsHits()
        {
            Engine.Start("Comics");
            var view = Object.FindObjectOfType<GameUI.Comics.ComicsUIView>();
            view.Show(JsonUtility.FromJson<Comics.Data.ComicsData>(Resources.Load<TextAsset>("Comics/Intro").text));
            Engine.Frame();
            Tap("Comics/Skip");
            // The middle field of the hit is empty and its value is 0.
            Assert.Contains("Event Comics | Skip |  | 0", GoogleAnalytics.Hits);
            NoExceptions();
        }
    }
}
