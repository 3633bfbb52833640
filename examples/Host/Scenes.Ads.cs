// Ads, privacy policy and cross-promotion in the first scene, all on the object that Verify keeps for the whole game (DontDestroyOnLoad),
// since their downloads may answer after the player has left the first scene: the ad service, the privacy policy and its dialog, the start
// banner, and the in-game banner that the start banner hands its picture to.
using Advertise;
using Core.PrivacyPolicy;
using GALMEZA.CrossPromo;
using GALMEZA.CrossPromo.UI;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterAds()
        {
            Engine.AddToScene(First, () =>
            {
                // AdvertiseService finds the privacy policy in its Awake: the policy comes first
                GameObject services = Commands.Find("Verify");
                services.AddComponent<PrivacyPolicyController>();
                services.AddComponent<AdvertiseService>();

                var privacy = Child(services, "PrivacyPolicy");
                privacy.AddComponent<Canvas>();
                var panel = Child(privacy, "Panel");
                panel.SetActive(false);
                var view = privacy.AddComponent<PrivacyPolicyView>();
                Set(view, "_panel", panel);
                Set(view, "_text", MakeLabel(panel, "Text", ""));
                Set(view, "_policyButton", MakeButton(panel, "Policy", "Privacy policy"));
                Set(view, "_agreeButton", MakeButton(panel, "Agree", "Agree"));

                var promo = Child(services, "CrossPromo");
                promo.AddComponent<Canvas>();
                promo.AddComponent<BannerController>();
                var banner = Child(promo, "Banner").AddComponent<BannerView>();
                var root = Child(banner.gameObject, "Root");
                root.SetActive(false);
                var image = Child(root, "Image").AddComponent<Image>();
                Set(banner, "_root", root);
                Set(banner, "_bannerImage", image);
                Set(banner, "_clickButton", image.gameObject.AddComponent<Button>());
                Set(banner, "_closeButton", MakeButton(root, "Close", "X"));

                var inGame = Child(services, "InGameBanner").AddComponent<BannerControllerRuntime>();
                inGame.gameObject.AddComponent<Canvas>();
                var inGameRoot = Child(inGame.gameObject, "Root");
                inGameRoot.SetActive(false);
                var inGameImage = Child(inGameRoot, "Image").AddComponent<Image>();
                Set(inGame, "_root", inGameRoot);
                Set(inGame, "_mainImage", inGameImage);
                Set(inGame, "_clickButton", inGameImage.gameObject.AddComponent<Button>());
                MakeButton(inGameRoot, "Close", "X", inGame.Hide);
            });
        }
    }
}
