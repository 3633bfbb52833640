// The market tab of the game scene: the coin shop (ShopManager fills a cell per shop entry into its category, discounted
// entries again into the sale row), the real-money packs from the billing, the free-coins button, and one gold offer cell.
using GameItems;
using Shop;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void GameShop()
        {
            GameObject market = At<Transform>("GameUI/PlayerCanvas/MarketTab").gameObject;

            // a coin-shop cell: name, price, count, icon, the discount badge; a tap asks to confirm and buys
            GameObject slot = Engine.MakePrefab("ShopSlot", go =>
            {
                var cell = go.AddComponent<ShopSlot>();
                Parts(cell, "Name", "CostText", "Count", "Icon", "_discountText", "_discountPrice", "_discountObj", "_imageRibbon", "_oldCostLine");
                cell.transform.Find("_discountObj").gameObject.SetActive(false);
                cell.transform.Find("_imageRibbon").gameObject.SetActive(false);
                cell.transform.Find("_oldCostLine").GetComponent<Image>().enabled = false;
                PersistentListeners.Add(go.AddComponent<Button>().onClick, cell.BuyThis);
            });
            // a real-money pack: title and gold; a tap buys it through the billing
            GameObject product = Engine.MakePrefab("ShopItem", go =>
            {
                var item = go.AddComponent<ShopItem>();
                Parts(item, "_title", "_value");
                PersistentListeners.Add(go.AddComponent<Button>().onClick, item.Buy);
            });

            var shop = market.AddComponent<ShopManager>();
            shop.resourcesPrefab = slot;
            Set(shop, "_productPrefab", product);
            shop.resContainer = Child(market, "Resources").transform;
            shop.weaponContainer = Child(market, "Weapons").transform;
            shop.armorContainer = Child(market, "Armor").transform;
            shop.foodContainer = Child(market, "Food").transform;
            shop.constructionContainer = Child(market, "Constructions").transform;
            shop.otherContainer = Child(market, "Other").transform;
            shop.saleContrainer = Child(market, "Sale").transform;
            shop.container = Child(market, "Gold").transform;
            Button freeCoins = MakeButton(market, "FreeCoins", "Free coins");
            freeCoins.onClick.AddListener(AnalyticsEvent<DevToDevAnalyticsEvent>(freeCoins.gameObject, "Free coins", "", "", "manual").BtnSend);
            freeCoins.gameObject.SetActive(false);
            RewardedAdButton(freeCoins.gameObject, RewardType.ADD_GOLD);
            Set(shop, "_freeCoinsBtn", freeCoins.gameObject);
            AnalyticsEvent<SendAnalyticsEvent>(market, "Shop", "Open", "Market", "onEnable");

            // a fixed offer: a med kit for 50 gold, bought at once
            var offer = SlotParts(Child(market, "GoldOffer").AddComponent<GameItems.ShopSlot>());
            Parts(offer, "itemImage", "priceText");
            offer.items = new[] { new Item { id = (int)AllItems.MedKit, count = 1 } };
            offer.price = 50;
            offer.priceText.text = "50";
            offer.gameObject.AddComponent<Button>().onClick.AddListener(offer.BuyThis);
        }

        /// <summary>An analytics event component as the editor sets it: what it sends and when (start, onEnable, manual…).</summary>
        static T AnalyticsEvent<T>(GameObject go, string category, string action, string label, string when) where T : SendAnalyticsEvent
        {
            var sender = go.AddComponent<T>();
            sender.category = category;
            sender.action = action;
            sender.label = label;
            var type = typeof(SendAnalyticsEvent).GetField("type", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            type.SetValue(sender, System.Enum.Parse(type.FieldType, when));
            return sender;
        }
    }
}
