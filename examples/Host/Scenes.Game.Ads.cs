// The game scene's rewarded-ad buttons (AdButton): each asks AdvertiseService for its reward, and greys out while no ad is ready.
// The market's free-coins button (Scenes.Game.Shop.cs) is one of them (ADD_GOLD).
using Advertise;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        const string RewardedPlacement = "rewardedVideo";

        static partial void GameAds()
        {
            var face = At<InterfaceController>("GameUI");
            RewardedAdButton(face.healButton, RewardType.HEAL_UP);
            RewardedAdButton(Child(face.gameOverPanel, "Respawn"), RewardType.PLAYER_RESPAWN);
            RewardedAdButton(Child(Commands.Find("GameUI/PlayerCanvas/CraftTab/craftIndicator"), "SkipForAd"), RewardType.SKIP_CRAFT);
            RewardedAdButton(Child(Commands.Find("GameUI/PlayerCanvas/CraftTab"), "ResourcesForAd"), RewardType.ADD_RESOURCES);
        }

        static void RewardedAdButton(GameObject go, RewardType reward)
        {
            Button button = Hook(go);
            var ad = go.AddComponent<AdButton>();
            Set(ad, "_checkRewardAvailability", true);
            Set(ad, "_button", button);
            Set(ad, "_placementID", RewardedPlacement);
            button.onClick.AddListener(() => ad.ShowRewarded((int)reward));
        }
    }
}
