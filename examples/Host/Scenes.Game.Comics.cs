// What the daily-bonus window needs in the game scene: the shop button it presses (Btn_openStore finds "ShopButton"), which opens the market tab.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static partial void GameComics()
        {
            var face = At<InterfaceController>("GameUI");
            GameObject market = At<Transform>("GameUI/PlayerCanvas/MarketTab").gameObject;
            MakeButton(At<Transform>("GameUI/GameCanvas").gameObject, "ShopButton", "Shop", () => face.SetActivePanel(face.PlayerCanvas), () => face.SetActiveTab(market));
        }
    }
}
