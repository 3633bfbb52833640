/*
 * Drives the game through its scenes to check that ads wait for the privacy-policy agreement, that
 * the cross-promotion banner is downloaded, picked, cached and shown before the menu ad, and that
 * the rewarded, in-game and pause ads act as their buttons and events promise. Each test serves
 * files on local ports, 8080 for the policy and 8083 for cross-promotion, steps frames until a
 * state appears, then checks UI paths, PlayerPrefs, cached banner files, log lines and the list of
 * ads shown. That list is emptied for each test and again after the start ad, so checks count only
 * the ads the test's own steps bring.
 */
using System;
using System.IO;
using System.Linq;
using Advertise;
using GALMEZA.CrossPromo;
using Servers;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The ads, privacy-policy and cross-promotion jobs, from the first scene and the game scene as the host builds them.</summary>
    public class AdsTests : GameTest
    {
        /// <summary>
        /// Policy ends in a slash because child names such as Text, Policy and Agree are appended
        /// to it; the two banner roots get /Image or /Close appended.
        /// </summary>
        const string Policy = "Verify/PrivacyPolicy/Panel/", Banner = "Verify/CrossPromo/Banner/Root", InGame = "Verify/InGameBanner/Root";
        /// <summary>
        /// Holds the policy version the player agreed to: 1 after agreeing with no server config, 2
        /// after agreeing to a served config of Version 2.
        /// </summary>
        const string AgreedKey = "PrivacyPolicyAgreedVersion";

        /// <summary>
        /// xUnit builds a new instance for every test, so each test starts with no recorded ads.
        /// </summary>
        public AdsTests() { Ads.Shown.Clear(); }

        /// <summary>A server that has none of the files, so that no other program answers on its port.</summary>
        FileServer ServeNothing(int port) { return Serve(port, Directory.CreateDirectory(Path.Combine(DataPath, "empty")).FullName); }

        /// <summary>
        /// Shared by ServerFile and the banner test's copied A.png, so one Serve of this folder
        /// hands out all of them.
        /// </summary>
        string ServerRoot { get { return Path.Combine(DataPath, "server"); } }

        /// <summary>Writes a file that a test's own server serves; returns the server's folder.</summary>
        string ServerFile(string path, string text)
        {
            // The path may hold subfolders such as crosspromo/, so they are made first; the root
            // is returned rather than the file so the result can go straight into Serve.
            string file = Path.Combine(ServerRoot, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
            return ServerRoot;
        }

        /// <summary>
        /// The file is named by Banner_ID, not Banner_File: the config whose entries all point at
        /// A.png is cached as Zero.png, Off.png and Shown.png.
        /// </summary>
        static string Cached(string id) { return Path.Combine(Application.persistentDataPath, "Banners", id + ".png"); }

        /// <summary>
        /// activeInHierarchy is false whenever the object or any parent is inactive, so a hidden
        /// panel root also counts as not shown.
        /// </summary>
        static bool Active(string path) { return Find(path).activeInHierarchy; }

        /// <summary>The player agreed to the policy on an earlier launch.</summary>
        static void Agreed() { PlayerPrefs.SetInt(AgreedKey, 1); }

        /// <summary>Starts as the player who agreed before, and waits for the ad the start shows when there is no banner.</summary>
        void AfterTheStartAd(Action start)
        {
            Agreed();
            // With nothing to download on the cross-promo port, the menu ad shows at once instead
            // of after a closed banner.
            using (ServeNothing(8083))
            {
                start();
                FramesUntil(() => Ads.Shown.Count > 0);
            }
            // Cleared after the server is gone and the start ad is in, so later checks count only
            // ads the caller brings.
            Ads.Shown.Clear();
        }

        [Fact]
        public void FirstLaunchAsksForThePrivacyPolicyAndNoAdShowsBeforeTheAgreement()
        {
            using var server = ServeNothing(8080);
            Start();
            // The ad service starts before any agreement; only showing ads waits for it.
            Assert.Contains("[Log] Advertisement initialized True for YOUR_UNITY_ADS_GAME_ID", Log.Lines);
            // asked before the settings are read: the policy and its text come from Resources
            Assert.True(Active(Policy));
            Assert.StartsWith("Please read the privacy policy.", Find<Text>(Policy + "Text").text);
            // Both a skippable and a rewarded request before the agreement are refused: they log
            // the failure and record no ad.
            AdvertiseService.Instance.ShowSkipableAds("video");
            AdvertiseService.Instance.ShowRewardedVideo(RewardType.ADD_GOLD, "rewardedVideo");
            FramesUntil(() => Log.Lines.Contains("[Log] Privacy policy FAILED"));
            Assert.Empty(Ads.Shown);
            Assert.True(Active(Policy));

            Tap(Policy + "Policy");
            // With no server config giving an agreement link, the Policy button opens the policy
            // file on the 8080 server.
            Assert.Contains("[Log] OpenURL http://127.0.0.1:8080/?file=privacy/PrivacyPolicy.txt", Log.Lines);
            Tap(Policy + "Agree");
            Assert.False(Active(Policy));
            Assert.Contains("[Log] Privacy policy OK", Log.Lines);
            // Version 1 is stored because no served config named a newer one.
            Assert.Equal(1, PlayerPrefs.GetInt(AgreedKey));
            AdvertiseService.Instance.ShowSkipableAds("video");
            Assert.Equal(new[] { "video" }, Ads.Shown);

            // The stored agreement outlives the relaunch, so the panel stays hidden.
            Relaunch();
            Assert.False(Active(Policy));
            NoExceptions();
        }

        [Fact]
        public void ANewerPolicyVersionFromTheServerAsksAgain()
        {
            Agreed();
            // The served Version 2 is above the stored 1, so the agreement has to be given again.
            using (Serve(8080, ServerFile("privacy/PrivacyPolicyConfig.json", "{ \"Version\": 2, \"AgreementLink\": \"https://example.org/privacy\" }")))
            {
                Start();
                // Hidden at first and shown later: the start trusts the stored version, and only
                // the server's answer reopens the panel.
                Assert.False(Active(Policy));
                FramesUntil(() => Active(Policy));
            }
            Assert.False(AdvertiseService.Instance.GetComponent<Core.PrivacyPolicy.PrivacyPolicyController>().IsAgreementConfirmed);
            Tap(Policy + "Policy");
            // The link now comes from AgreementLink in the served config instead of the policy
            // file.
            Assert.Contains("[Log] OpenURL https://example.org/privacy", Log.Lines);
            Tap(Policy + "Agree");
            Assert.Equal(2, PlayerPrefs.GetInt(AgreedKey));
            NoExceptions();
        }

        [Fact]
        public void StartBannerDownloadsShowsAfterTheAgreementAndItsCloseBringsTheMenuAd()
        {
            using (Serve(8080))
            using (Serve(8083))
            {
                Start();
                // The banner is already cached while the panel is open, yet two frames on it is
                // still hidden, since it waits for the agreement.
                FramesUntil(() => Active(Policy) && File.Exists(Cached("Banner")));
                Engine.Frames(2);
                Assert.False(Active(Banner));
                Tap(Policy + "Agree");
                FramesUntil(() => Active(Banner));
            }
            Assert.Equal("Banner", Find<Image>(Banner + "/Image").sprite.name);
            Assert.NotNull(BannerControllerRuntime.Instance);
            // Showing the start banner brings no ad; only closing it brings the mainMenu ad.
            Assert.Empty(Ads.Shown);
            Tap(Banner + "/Close");
            Assert.False(Active(Banner));
            Assert.Equal(new[] { "mainMenu" }, Ads.Shown);
            NoExceptions();
        }

        [Fact]
        public void BannerPickSkipsInactiveZeroWeightAndMissingBannersAndTheCacheKeepsOnlyTheConfigsImages()
        {
            Agreed();
            // Zero has weight 0, Missing names a file the server lacks, and both Off entries are
            // inactive, so Shown is the only banner that can be picked.
            string config = "{ \"Version\": 3, \"Application_ID\": 1, \"Banners\": ["
                + "{ \"Active\": true, \"Banner_ID\": \"Zero\", \"Banner_File\": \"A.png\", \"Banner_Link\": \"z\", \"Percent\": 0 },"
                + "{ \"Active\": true, \"Banner_ID\": \"Missing\", \"Banner_File\": \"none.png\", \"Banner_Link\": \"m\", \"Percent\": 50 },"
                + "{ \"Active\": false, \"Banner_ID\": \"Off\", \"Banner_File\": \"A.png\", \"Banner_Link\": \"o\", \"Percent\": 50 },"
                + "{ \"Active\": false, \"Banner_ID\": \"Off\", \"Banner_File\": \"A.png\", \"Banner_Link\": \"o\", \"Percent\": 50 },"
                + "{ \"Active\": true, \"Banner_ID\": \"Shown\", \"Banner_File\": \"A.png\", \"Banner_Link\": \"https://example.org/shown\", \"Percent\": 50 } ] }";
            ServerFile("crosspromo/BannersConfig.json", config);
            // Every entry but Missing points at this copy of the default banner image.
            File.Copy(Path.Combine(Servers.Program.Files, "crosspromo/Banner.png"), Path.Combine(ServerRoot, "A.png"));
            // A file no entry of the config names; the load has to remove it from the cache.
            Directory.CreateDirectory(Path.GetDirectoryName(Cached("Old")));
            File.WriteAllText(Cached("Old"), "a banner of an older config");
            using (Serve(8083, ServerRoot))
            {
                Start();
                FramesUntil(() => Active(Banner));
                Assert.Equal("Shown", Find<Image>(Banner + "/Image").sprite.name);
                // Inactive and zero-weight banners are still cached because the config lists them;
                // the failed download and the leftover file are absent.
                Assert.True(File.Exists(Cached("Zero")) && File.Exists(Cached("Off")) && File.Exists(Cached("Shown")));
                Assert.False(File.Exists(Cached("Missing")) || File.Exists(Cached("Old")));
                // Tapping the image opens the banner's own link, hides the banner and brings the
                // same menu ad as closing it.
                Tap(Banner + "/Image");
                Assert.Contains("[Log] OpenURL https://example.org/shown", Log.Lines);
                Assert.False(Active(Banner));
                Assert.Equal(new[] { "mainMenu" }, Ads.Shown);

                // the same config again: only the banner missing from the cache is asked for
                Relaunch();
                FramesUntil(() => Active(Banner));
                Assert.Equal(new[] { "[Log] Start load banner :http://127.0.0.1:8083/?file=none.png" }, Log.Lines.Where(l => l.Contains("Start load banner")));
            }
            NoExceptions();
        }

        [Fact]
        public void LocalBannerConfigComesFromResources()
        {
            AfterTheStartAd(() => Start());
            // A second promo loader built by hand, its banner config taken from the Resources path
            // given here and its servers from the running Verify instance.
            var promo = new PromoDirector(true, "", "Configs/CrossPromo/TestBannerConfig", Verify.Instance.PrimaryCrossPromoServer, Verify.Instance.PrimaryBundleServer);
            bool? loaded = null;
            // Stays null unless the loader calls back, so the check below also proves the callback
            // ran.
            promo.SubscribeOnLoad(isLoaded => loaded = isLoaded);
            using (Serve(8083))
            {
                promo.LoadPromo();
                FramesUntil(() => promo.BannersLoaded);
            }
            Assert.True(loaded);
            // The local config names a banner with id Banner, found on the 8083 server.
            Assert.True(File.Exists(Cached("Banner")));
        }

        [Fact]
        public void WithoutTheCrossPromoServerTheMenuAdShowsAtOnce()
        {
            Agreed();
            using (ServeNothing(8083))
            {
                Start();
                FramesUntil(() => Ads.Shown.Count > 0);
            }
            // Only the menu ad shows, and no banner, once the cross-promo download fails.
            Assert.Equal(new[] { "mainMenu" }, Ads.Shown);
            Assert.False(Active(Banner));
            NoExceptions();
        }

        [Fact]
        public void InGameBannerShowsAtTheFirstDeathAndOpensTheBannersLink()
        {
            Agreed();
            using (Serve(8083))
            {
                Start();
                FramesUntil(() => Active(Banner));
            }
            Tap(Banner + "/Close");
            Tap("Menu/NewGame");
            Play(5);
            Assert.False(Active(InGame));
            // Damage far above health kills the player, and the in-game banner must be up by the
            // time this call returns.
            PlayerStats.instance.GetDamage(1000f);
            Assert.True(Active(InGame));
            // Shows reads 2 after the start banner and this in-game one.
            Assert.Equal(2, PlayerPrefs.GetInt("Shows"));
            Assert.Equal("Banner", Find<Image>(InGame + "/Image").sprite.name);
            Tap(InGame + "/Image");
            // The in-game banner opens the link of the banner it shows, from the served config.
            Assert.Contains("[Log] OpenURL https://example.org/promo", Log.Lines);
            Assert.False(Active(InGame));
            NoExceptions();
        }

        [Fact]
        public void RewardedAdsGiveGoldHealthAndRespawn()
        {
            AfterTheStartAd(NewGame);
            Engine.Frames(5);
            PlayerStats player = PlayerStats.instance;
            int gold = Wallet.Gold;
            Tap("GameUI/GameCanvas/ShopButton");
            Tap("GameUI/PlayerCanvas/MarketTab/FreeCoins");
            // The free-coins button adds exactly 5 gold.
            Assert.Equal(gold + 5, Wallet.Gold);

            player.GetDamage(60f);
            float hurt = player.Health.CurrentValue;
            Tap("GameUI/healButton");
            // A heal adds half of maximum health, checked to 3 decimals: with a maximum of 100 and
            // 40 left after the damage, health becomes 90.
            Assert.Equal(hurt + player.Health.MaxValue / 2, player.Health.CurrentValue, 3);

            // Moved away before dying, so a respawn to any other spot shows in the position check.
            player.transform.position = new Vector3(30f, 10f, 30f);
            player.GetDamage(1000f);
            Assert.True(Active("GameUI/gameOverPanel"));
            Tap("GameUI/gameOverPanel/Respawn");
            Assert.False(Active("GameUI/gameOverPanel"));
            Assert.False(MySingleton.Instance.isGameOver);
            Assert.Equal(player.Health.MaxValue, player.Health.CurrentValue);
            Assert.NotEqual(new Vector3(30f, 10f, 30f), player.transform.position);
            // One rewarded ad each for the coins, the heal and the respawn.
            Assert.Equal(new[] { "rewardedVideo", "rewardedVideo", "rewardedVideo" }, Ads.Shown);
            NoExceptions();
        }

        [Fact]
        public void RewardedAdsBringTheMissingIngredientsAndSpeedUpTheCraft()
        {
            AfterTheStartAd(NewGame);
            Engine.Frames(5);
            const string tab = "GameUI/PlayerCanvas/CraftTab/";
            // the craft tab open on the recipe of item 3 (2 of item 41, 2 of item 38)
            OpenCraftTab();
            var craft = GameItems.CraftManager.instance;
            craft.SetInfo(3);
            // Counts are read first because the ad only tops each ingredient up to the 2 the
            // recipe needs: 0 wood becomes 2, while 5 stays 5.
            int wood = InventoryDB.inventoryDB.GetRecord(41).count, stone = InventoryDB.inventoryDB.GetRecord(38).count;
            Tap(tab + "ResourcesForAd");
            Assert.Equal(Math.Max(wood, 2), InventoryDB.inventoryDB.GetRecord(41).count);
            Assert.Equal(Math.Max(stone, 2), InventoryDB.inventoryDB.GetRecord(38).count);

            craft.CraftItem();
            // Two frames let the craft start, so the skip is measured against real progress.
            Engine.Frames(2);
            float progress = craft.CraftProgress;
            Func<int> skips = () => StandIn.Analytics.Events.Count(e => e.StartsWith("CustomEvent Instant craft for ads"));
            int sent = skips();
            Tap(tab + "craftIndicator/SkipForAd");
            // A skip adds at least 60 divided by the item's craftTime: 0.5 for a craftTime of 120.
            Assert.True(craft.CraftProgress >= progress + 60f / BalanceManager.GetItemData(3).craftTime);
            // Each skip sends exactly one analytics event.
            Assert.Equal(sent + 1, skips());
            NoExceptions();
        }

        [Fact]
        public void AdButtonGreysOutWhileNoAdIsReady()
        {
            AfterTheStartAd(NewGame);
            var heal = Find<Button>("GameUI/healButton");
            // The finally restores Ready even when a check fails, so a failing check does not
            // leave ads unready afterwards.
            try
            {
                Ads.Ready = false;
                // The button's state is checked only after 2.1 seconds, both here and after Ready
                // returns.
                Engine.Wait(2.1f);
                Assert.False(heal.interactable);
                // With no ad ready, neither the greyed button nor a direct request records an ad.
                Tap("GameUI/healButton");
                AdvertiseService.Instance.ShowSkipableAds("video");
                Assert.Empty(Ads.Shown);
            }
            finally { Ads.Ready = true; }
            Engine.Wait(2.1f);
            Assert.True(heal.interactable);
        }

        [Fact]
        public void PauseOfAtLeast45SecondsBringsThePauseAdUnlessIgnored()
        {
            AfterTheStartAd(() => Start());
            var ads = AdvertiseService.Instance;
            // The private pause start time is set by reflection so that a long absence needs no
            // real waiting.
            var pauseTime = typeof(AdvertiseService).GetField("_pauseTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // Pausing, moving the pause start 46 seconds back and resuming looks to the service
            // like a 46-second absence.
            Action away = () => { Engine.Pause(true); pauseTime.SetValue(ads, DateTime.Now.AddSeconds(-46)); Engine.Pause(false); };

            // An instant pause and resume is far under 45 seconds and brings no ad.
            Engine.Pause(true);
            Engine.Pause(false);
            Assert.Empty(Ads.Shown);
            away();
            Assert.Equal(new[] { "pause" }, Ads.Shown);

            // the rating prompt may send the player to the store: the next return brings no ad, the one after does
            MoreGames.ShowRateUs(false);
            away();
            Assert.Single(Ads.Shown);
            away();
            Assert.Equal(2, Ads.Shown.Count);

            // Once ignore is set, even a 46-second absence adds no ad.
            ads.SetIgnoreADAfterPause(true);
            away();
            Assert.Equal(2, Ads.Shown.Count);
        }
    }
}
