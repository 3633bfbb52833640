// The daily-bonus window, a scene shown over the game: seven day cards (title, gold, received marks), the player's gold and the close/receive/store buttons.
using GameUI.DailyBonus;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterDailyBonus()
        {
            Engine.RegisterScene("Daily Bonus", () =>
            {
                var root = new GameObject("DailyBonus", typeof(Canvas));
                var window = root.AddComponent<DailyBonusUIController>();
                // Seven cards are named Day1 to Day7, and card i goes into views[i], so index 0 is
                // the first day.
                var views = new DailyBonusContentView[7];
                for (int i = 0; i < views.Length; i++)
                {
                    var card = Child(root, "Day" + (i + 1));
                    views[i] = card.AddComponent<DailyBonusContentView>();
                    // The field names are passed exactly as the components spell them,
                    // "_recievedBG" included.
                    Set(views[i], "_titleLabel", MakeLabel(card, "Title", ""));
                    Set(views[i], "_costLabel", MakeLabel(card, "Cost", ""));
                    Set(views[i], "_recievedBG", Child(card, "Received"));
                    Set(views[i], "_recievedConfirmImage", Child(card, "Check"));
                }
                // The controller gets its cards in day order, along with the coins label.
                Set(window, "_views", views);
                Set(window, "_coinsLabel", MakeLabel(root, "Coins", ""));
                // The three buttons call the window's own handlers for close, receive and store.
                MakeButton(root, "Close", "Close", window.Btn_close);
                MakeButton(root, "Receive", "Receive", window.Btn_recieve);
                MakeButton(root, "Store", "Store", window.Btn_openStore);
            });
        }
    }
}
