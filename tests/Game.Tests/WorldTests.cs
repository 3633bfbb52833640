/*
 * Runs the whole game through its scenes the way a player would: the content check and bundle
 * download, island streaming as the player moves, resource sources with their drops, respawns and
 * saved state, building placement, the day clock, the sky and the music. Tests start either
 * online, with a bundle server opened by Serve(8080) only inside a using block, or offline. They
 * act through UI taps, MoveTo and direct calls, and wait with FramesUntil or Engine.Wait. Most end
 * with NoExceptions.
 */
using System;
using System.IO;
using System.Linq;
using AssetBundles;
using GameItems;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The world's jobs: content download, islands, sources, placing, the clock, sounds and the small world scripts.</summary>
    public class WorldTests : GameTest
    {
        /// <summary>
        /// Title is the content manager's status text. Panel is the prefix of the shared dialog
        /// whose _message, _okButton and _cancelButton the tests read and tap.
        /// </summary>
        const string Title = "ContentManager/Indicator/Canvas/Title", Panel = "GameUI/ErrorDialog/_panel/";

        /// <summary>The player waits on the first scene until the content is checked, then starts a new game on the first island.</summary>
        static void NewGame(bool online)
        {
            // Online, the game must first report "Version Valid" before Play and New Game are
            // tapped. Offline, the parameterless NewGame is used. Both paths then wait for the
            // island.
            if (online)
            {
                Start();
                FramesUntil(() => Find<Text>(Title).text == "Version Valid");
                Tap("ContentManager/Indicator/Canvas/Play");
                Tap("Menu/NewGame");
                Play(5);
            }
            else NewGame();
            WaitForTheIsland();
        }

        /// <summary>
        /// Only x changes, at a fixed height of 10. The island tests move between x = 0, 200, 400
        /// and 500.
        /// </summary>
        static void MoveTo(float x) { PlayerStats.instance.transform.position = new Vector3(x, 10f, 0f); }

        [Fact]
        public void ContentDownloadSavesTheConfigAndItsFilesAndLoadsTheManifest()
        {
            // The server lives only for this block, so every check after it reads what the
            // download saved or left in memory.
            using (Serve(8080))
            {
                Start();
                FramesUntil(() => Find<Text>(Title).text == "Version Valid");
            }
            string server = Path.Combine(Servers.Program.Files, "madnessBundles/1.07-12/Properties/");
            // The server's globalMap.xml is saved as _globalMap.xml, which is the same key and
            // value pair the editor writes into its test config.
            Assert.Equal(File.ReadAllText(server + "globalMap.xml"), File.ReadAllText(DataPath + "/_globalMap.xml"));
            Assert.Equal(2, JsonUtility.FromJson<Config>(File.ReadAllText(DataPath + "/config")).version);
            // Version 2 is stored both in the saved config and in PlayerPrefs.
            Assert.Equal(2, PlayerPrefs.GetInt("version"));
            Assert.True(ContentManager.connected);
            Assert.NotNull(AssetBundleManager.AssetBundleManifestObject);
            Tap("ContentManager/Indicator/Canvas/Play");
            Assert.False(Find("ContentManager/Indicator/Canvas").activeSelf);
            NoExceptions();
        }

        [Fact]
        public void NearIslandsLoadAfterTheQuestionAndFarOnesUnload()
        {
            using (Serve(8080))
            {
                NewGame(online: true);
                // At x = 200 the game asks before loading the new island, and nothing loads until
                // OK is tapped.
                MoveTo(200f);
                FramesUntil(() => Find("GameUI/ErrorDialog/_panel").activeSelf);
                Assert.Equal("Congratulations! You have found new island. Do you want to load it?", Find<Text>(Panel + "_message").text);
                Assert.False(Loaded("island_2000"));
                Tap(Panel + "_okButton");
                FramesUntil(() => Loaded("island_2000"));
                // At x = 500 the first island unloads. Back at 0 it returns and island_2000
                // unloads.
                MoveTo(500f);
                FramesUntil(() => !Loaded("island_1000"));
                MoveTo(0f);
                FramesUntil(() => Loaded("island_1000") && !Loaded("island_2000"));
            }
            NoExceptions();
        }

        [Fact]
        public void IslandAlreadyLoadedLeavesTheQueueAndFreesThePlayer()
        {
            NewGame(online: false);
            PlayerStats.PlayerStart(); // the level starts again with its island loaded
            // The repeated request for an island that is already loaded must leave the queue and
            // give back control, so the character controller ends up enabled.
            FramesUntil(() => LocationManager_v2.instance.ToLoadScenes.Count == 0);
            Assert.True(PlayerAnimator.Instance.charMain.charContr.enabled);
        }

        /// <summary>
        /// Deals damage with the given tool from the player's position at a fixed hit point. It
        /// returns the source so that its health can be checked.
        /// </summary>
        static EnvironmentItemSource Hit(string source, float damage, DamageType tool)
        {
            var target = Find<EnvironmentItemSource>(source);
            target.GetDamage(damage, tool, PlayerStats.instance.transform, Vector3.one);
            return target;
        }

        [Fact]
        public void SourcesTakeTheirBalanceRowByTheirCleanedName()
        {
            NewGame(online: false);
            Engine.Frame();
            var pine = Find<EnvironmentItemSource>("Pine (3)");
            // The name "Pine (3)" is cleaned to "Pine". That balance row gives a tree with 100
            // health, DropPeriod 20 and DropsPerObj 5, dropping Tree and Stick.
            Assert.Equal(("Pine", DamageType.Tree, 100f, 100f, 20, 5), (pine.SourceName, pine.objectType, pine.Health.CurrentValue, pine.Health.MaxValue, pine.DropPeriod, pine.DropsPerObj));
            Assert.Equal(new[] { "Tree", "Stick" }, pine.core.items.Select(i => BalanceManager.IdToName(i.id)));
            var stone = Find<EnvironmentItemSource>("Stone");
            Assert.Equal((DamageType.Rock, 150f, 0.2f), (stone.objectType, stone.Health.MaxValue, stone.DamageReduce.CurrentValue));
            // Renaming to "Bush(Clone)" and calling UpdateValues switches the same object to the
            // Bush row, so a "(Clone)" suffix is cleaned too.
            stone.name = "Bush(Clone)";
            stone.UpdateValues();
            Assert.Equal(("Bush", DamageType.Bush, 30f), (stone.SourceName, stone.objectType, stone.Health.MaxValue));
            NoExceptions();
        }

        [Fact]
        public void EditorGivesASourceTheIdOfItsTypeAndInstance()
        {
            NewGame(online: false);
            var pine = Find<EnvironmentItemSource>("Pine (3)");
            pine.UpdateID();
            // The id is the digit 3 followed by the transform's instance id, parsed as one int.
            Assert.Equal(int.Parse("3" + pine.transform.GetInstanceID()), pine.UniqueId);
        }

        [Fact]
        public void HarvestingDropsEachPeriodSinksRocksAndFellsTrees()
        {
            NewGame(online: false);
            Engine.Frame();
            // With its own tool the pine takes the full 30 (100 → 70), and 30 damage crosses one
            // period of 20, so one Tree drops.
            Assert.Equal(70f, Hit("Pine (3)", 30, DamageType.Tree).Health.CurrentValue);
            Assert.Equal(1, Count(AllItems.Tree));
            // A rock tool counts only half, so 30 becomes 15 and health goes 70 → 55. The total of
            // 45 then crosses 40, dropping a second Tree.
            Assert.Equal(55f, Hit("Pine (3)", 30, DamageType.Rock).Health.CurrentValue);
            Assert.Equal(2, Count(AllItems.Tree));
            // Five more brings the total to 50, which is short of 60, so there is no third drop.
            Hit("Pine (3)", 5, DamageType.Tree);
            Assert.Equal(2, Count(AllItems.Tree));

            float y = Find("Stone").transform.position.y;
            // The stone's 0.2 reduction turns 50 damage into 40, so health goes 150 → 110.
            Assert.Equal(110f, Hit("Stone", 50, DamageType.Rock).Health.CurrentValue);
            // The stone sinks by half the share of its health lost: 0.5 × 40 / 150 ≈ 0.133.
            Assert.Equal(y - 0.5f * 40f / 150f, Find("Stone").transform.position.y, 4);
            Assert.Equal(1, Count(AllItems.SharpStone));

            Hit("Pine (3)", 500, DamageType.Tree);
            Assert.False(Find("Pine (3)").activeSelf);
            // A felled pine deactivates both its scene object and the Managers/Pine/Pine object.
            // It is recorded as deactivated with a 3600 s timer.
            Assert.False(Find("Managers/Pine/Pine").activeSelf);
            Assert.Equal(3600f, LocationManager_v2.instance.GetTableLocal<PG.EnvironmentStates.EnvironmentItemDeactivated>().Single().SpawnTimer);
            NoExceptions();
        }

        [Fact]
        public void BrokenSourcesComeBackAfterTheirTimers()
        {
            NewGame(online: false);
            Engine.Frame();
            Vector3 bush = Find("Bush").transform.position;
            Hit("Bush", 100, DamageType.Bush);
            Hit("Pine (3)", 500, DamageType.Tree);
            Engine.Frame();
            Assert.Null(Find("Bush"));
            Time.timeScale = 1000f;
            // At a time scale of 1000, the waits of 1.7, 1.9 and 3.7 s in total bracket the bush's
            // timer of about 1800 s and the pine's 3600 s. The fixed step is raised to match and
            // is reset in finally.
            Time.fixedDeltaTime = 10f;
            try
            {
                Engine.Wait(1.7f);
                Assert.Null(Find("Bush"));
                Engine.Wait(0.2f);
                // The bush comes back at its old place with id 3001 and its full 30 health.
                Assert.Equal((bush, 3001, 30f), (Find("Bush").transform.position, Find<EnvironmentItemSource>("Bush").UniqueId, Find<EnvironmentItemSource>("Bush").Health.CurrentValue));
                Assert.False(Find("Pine (3)").activeSelf);
                Engine.Wait(1.8f);
            }
            finally { Time.fixedDeltaTime = 0.02f; }
            Assert.True(Find("Pine (3)").activeSelf);
            Assert.Equal(100f, Find<EnvironmentItemSource>("Pine (3)").Health.CurrentValue);
            NoExceptions();
        }

        [Fact]
        public void EnvironmentStateIsSavedAndRestoredOnContinue()
        {
            NewGame(online: false);
            Engine.Frame();
            Hit("Pine (3)", 30, DamageType.Tree);
            Hit("Stone", 500, DamageType.Rock);
            Hit("Bush", 100, DamageType.Bush);
            Engine.Frames(30);
            Continue();
            WaitForTheIsland();
            Engine.Frame();
            // The partial damage, the deactivated stone and the destroyed bush all come back as
            // they were after Continue.
            Assert.Equal(70f, Find<EnvironmentItemSource>("Pine (3)").Health.CurrentValue);
            Assert.False(Find("Stone").activeSelf);
            Assert.Null(Find("Bush"));
            var gone = LocationManager_v2.instance.GetTableLocal<PG.EnvironmentStates.EnvironmentItemDestroyed>().Single();
            Assert.Equal(3001, gone.UniqueID);
            // The destroyed bush keeps its id 3001. Its timer, from about 1800, has run down only
            // by the few seconds before the reload.
            Assert.InRange(gone.SpawnTimer, 1795f, 1799.5f);
            NoExceptions();
        }

        [Fact]
        public void FelledTreeStaysDownAfterAReload()
        {
            NewGame(online: false);
            Engine.Frame();
            Hit("Pine (3)", 500, DamageType.Tree);
            Engine.Frames(30);
            Continue();
            WaitForTheIsland();
            Engine.Frame();
            Assert.False(Find("Pine (3)").activeSelf);
            Assert.InRange(LocationManager_v2.instance.GetTableLocal<PG.EnvironmentStates.EnvironmentItemDeactivated>().Single().SpawnTimer, 3590f, 3599.5f);
            NoExceptions();
        }

        /// <summary>An older game scene: the first streaming (LocationManager), seeing that many segments, and a player with a rigid body.</summary>
        static void OlderStreaming(float visibility)
        {
            // The handler is added before the game scene loads and acts only for GameScene.
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.name != "GameScene") return;
                Find<LocationManager_v2>("Managers").enabled = false;
                PlayerStats.instance.gameObject.AddComponent<Rigidbody>();
                GameObject world = Scenes.Child(Find("Managers"), "LocationManager");
                // The child is kept inactive while LocationManager is added and its fields are
                // set. Its Awake and OnEnable therefore run only on reactivation, with
                // segmentScale and visibility already in place.
                world.SetActive(false);
                world.AddComponent<LocationManager>().segmentScale = 100f;
                world.GetComponent<LocationManager>().visibility = visibility;
                world.SetActive(true);
            };
        }

        [Fact]
        public void OlderStreamingLoadsCellsFromBundlesAndFogsADeclinedIsland()
        {
            OlderStreaming(1.5f);
            using (Serve(8080))
            {
                NewGame(online: true);
                // With segments of 100 and a visibility of 1.5, only nearby cells such as 0_0 load
                // at the start.
                FramesUntil(() => Loaded("0_0"));
                MoveTo(400f);
                FramesUntil(() => Find("GameUI/ErrorDialog/_panel").activeSelf);
                // Declining the question puts a fog at the player's spot at x = 400 and leaves
                // neither 0_0 nor 4_0 loaded.
                Tap(Panel + "_cancelButton");
                FramesUntil(() => Find("GlobalFog(Clone)") != null);
                Assert.Equal(new Vector3(400f, 0f, 0f), Find("GlobalFog(Clone)").transform.position);
                Assert.False(Loaded("0_0") || Loaded("4_0"));
                MoveTo(0f); // the world still changes after the question was declined
                FramesUntil(() => Loaded("0_0"));
            }
            Assert.Equal(new[] { "island_2000" }, LocationManager.instance.notLoadBundles);
            NoExceptions();
        }

        [Fact]
        public void OlderStreamingLoadsEveryIslandInViewAtTheStart()
        {
            OlderStreaming(5f);
            using (Serve(8080))
            {
                NewGame(online: true);
                // With a visibility of 5, the view reaches cell 4_0 from the start, and
                // island_2000 loads without any dialog being tapped.
                FramesUntil(() => Loaded("4_0"));
            }
            Assert.True(Loaded("island_2000"));
        }

        [Fact]
        public void BundleSceneWaitsForTheManifestAndOffersARetryAfterAnError()
        {
            NewGame(online: false);
            ContentManager content = ContentManager.Instance;
            // Started offline, the load cannot reach the server and offers a retry.
            content.StartCoroutine(content.LoadSceneAnync("island_2000", "island_2000", LoadSceneMode.Additive));
            FramesUntil(() => Find("GameUI/ErrorDialog/_panel").activeSelf);
            Assert.Equal("Cannot connect to destination host. Do you want to retry download?", Find<Text>(Panel + "_message").text);
            Engine.Frames(5);
            Assert.DoesNotContain(Log.Lines, l => l.Contains("LoadSceneAnync island_2000")); // nothing loads before the retry
            Assert.False(Loaded("island_2000"));
            using (Serve(8080))
            {
                // OK retries now that the server is up. Afterwards the manifest is loaded and the
                // dialog is closed.
                Tap(Panel + "_okButton");
                FramesUntil(() => Loaded("island_2000"));
            }
            Assert.NotNull(AssetBundleManager.AssetBundleManifestObject);
            Assert.False(Find("GameUI/ErrorDialog/_panel").activeSelf);
            NoExceptions();
        }

        [Fact]
        public void BundleListEntryShowsItsTitleAndLoadsTheSelectedBundle()
        {
            Start();
            var slots = new[] { new GameObject("Slot0").AddComponent<ContentSlot>(), new GameObject("Slot1").AddComponent<ContentSlot>() };
            foreach (ContentSlot slot in slots) Scenes.Parts(slot, "title", "indicator");
            slots[0].UpdateSlot(new Bundle { name = "island_2000", link = "http://127.0.0.1:8080/" });
            slots[1].UpdateSlot("island_1000", "island_1000", "");
            Assert.Equal("island_2000", Find<Text>("Slot0/title").text);
            slots[0].SetActiveThis();
            // Selecting the first slot starts loading its bundle. Selecting the second moves the
            // indicator to it.
            Assert.True(AssetBundleManager.IsBundleLoading("island_2000"));
            slots[1].SetActiveThis();
            Assert.Equal((false, true), (Find<Image>("Slot0/indicator").enabled, Find<Image>("Slot1/indicator").enabled));
        }

        [Fact]
        public void EditorWritesATestConfig()
        {
            Start();
            Find<ContentManager>("ContentManager").CreateConfig();
            Pair pair = JsonUtility.FromJson<Config>(File.ReadAllText(DataPath + "/ContentManagerConfigTEST.txt")).configs.Single();
            Assert.Equal(("Properties/globalMap.xml", "_globalMap.xml"), (pair.key, pair.value));
        }

        [Fact]
        public void PlacingABuildingPreviewsItThenPlacesItAndTakesOneFromTheInventory()
        {
            NewGame(online: false);
            int wall = (int)AllItems.WoodenWall;
            InventoryDB.inventoryDB.AddItem(wall, 2);
            var signals = new System.Collections.Generic.List<string>();
            // The player's signal is taken from the scene's Zenject container so the test can see
            // that placing reports itself.
            Find<Zenject.SceneContext>("SceneContext").Container.Resolve<PlayerSignal>().Listen((action, id) => signals.Add(action + " " + id));
            PlacingItemSystem.Instance.Place(wall);
            Engine.Frames(2);
            GameObject preview = PlacingItemSystem.Instance.PlacingItem;
            Assert.True(Find("GameUI/placing").activeSelf);
            Assert.True(preview.GetComponent<Collider>().isTrigger);
            Vector3 ahead = PlayerStats.instance.transform.position + PlayerStats.instance.transform.forward * 10f;
            // The preview starts as a trigger, 10 units ahead of the player at a height of 10.
            Assert.Equal(new Vector3(ahead.x, 10f, ahead.z), preview.transform.position);
            // of two boxes on the camera's line, the nearer takes it
            Transform eye = Camera.main.transform;
            new GameObject("Far", typeof(BoxCollider)).transform.position = eye.position + eye.forward * 12f;
            var near = new GameObject("Near", typeof(BoxCollider)).transform;
            near.position = eye.position + eye.forward * 6f;
            Engine.Frames(2);
            // With two boxes on the camera's forward line, the preview moves to the nearer one,
            // ending within 0.6 horizontally.
            Assert.True(Vector3.Scale(preview.transform.position - near.position, new Vector3(1f, 0f, 1f)).magnitude < 0.6f);

            Tap("GameUI/placing/Accept");
            // Accepting makes the collider solid, takes one of the two walls, sends PlaceItem with
            // the id and adds the object to the saved objects. It then starts a new preview at
            // once.
            Assert.False(preview.GetComponent<Collider>().isTrigger);
            Assert.Equal(1, Count(AllItems.WoodenWall));
            Assert.Equal(new[] { "PlaceItem " + wall }, signals);
            Assert.Contains(preview, SaveController.instance.objects);
            GameObject next = PlacingItemSystem.Instance.PlacingItem;
            Assert.True(next != null && next != preview && next.activeSelf);

            Tap("GameUI/placing/Cancel");
            // Cancelling hides only the new preview and the placing UI. The placed wall stays, and
            // the wall count does not change.
            Assert.False(next.activeSelf || Find("GameUI/placing").activeSelf);
            Assert.True(preview.activeSelf);
            Assert.Equal(1, Count(AllItems.WoodenWall));
            Assert.DoesNotContain("[Log] placingItem == null", Log.Lines); // the first item's placing stopped when the next began
            NoExceptions();
        }

        [Fact]
        public void PlacingRefusesAnOccupiedSpotAndSnapsToACombinePoint()
        {
            NewGame(online: false);
            int wall = (int)AllItems.WoodenWall;
            InventoryDB.inventoryDB.AddItem(wall, 3);
            var rules = Resources.Load<PlaceItem>("Items/WoodenWall");
            // The loaded wall rules are changed so that placing checks collisions, needs a wall
            // combine point and counts as a matrix part.
            rules.isCheckCollisions = rules.requierCombine = rules.isMatrixPart = true;
            rules.buildingType = BuildingTypes.Wall;
            rules.combineBuildName.Add(CombinedPoints.Wall);
            Transform player = PlayerStats.instance.transform;
            GameObject standing = SmartPool.Instance.Spawn(wall, player.position + player.forward * 10f, Quaternion.identity);
            PlacingItemSystem.Instance.Place(wall);
            Engine.Frames(2);
            Tap("GameUI/placing/Accept");
            // A pooled wall already standing 10 units ahead makes the first Accept fail with a
            // tip.
            Assert.Equal("Cant Place Here", Find<Text>("GameUI/Tips/_text").text);
            SmartPool.Instance.Despawn(standing);
            Tap("GameUI/placing/Accept");
            // With that wall despawned, Accept still fails, this time in the dialog, and all 3
            // walls remain.
            Assert.Equal("Cant Place Here", Find<Text>(Panel + "_message").text);
            Assert.Equal(3, Count(AllItems.WoodenWall));

            // a foundation five metres ahead offers a wall point, turned a quarter
            var foundation = new GameObject("Foundation", typeof(BoxCollider)).AddComponent<PlaceItem>();
            foundation.transform.position = Camera.main.transform.position + player.forward * 6f;
            var point = Scenes.Child(foundation.gameObject, "WallPoint").AddComponent<PlaceItem>();
            point.gameObject.AddComponent<BoxCollider>().isTrigger = true;
            point.transform.position = Camera.main.transform.position + player.forward * 5f;
            (point.placingID, point.buildingType, point.deltaRotation) = (CombinedPoints.Wall, BuildingTypes.Trigger, new Vector3(0f, 90f, 0f));
            Engine.Frames(2);
            GameObject preview = PlacingItemSystem.Instance.PlacingItem;
            Assert.Equal(point.transform.position, preview.transform.position);
            // The preview snaps exactly to the point and takes its turn.
            Assert.Equal(90f, preview.transform.eulerAngles.y, 3);
            Tap("GameUI/placing/Accept");
            // Placing on the point uses one wall and gives matrixId 1.
            Assert.Equal((2, 1), (Count(AllItems.WoodenWall), preview.GetComponent<PlaceItem>().matrixId));
            Assert.Contains(preview, SaveController.instance.objects);
            NoExceptions();
        }

        [Fact]
        public void GameClockRunsADayPerDayLengthAndItsDateIsSavedWithTheGame()
        {
            DateTime timer = default;
            // The timer is taken when GameScene loads and is set 10 real seconds ahead, as the 25
            // s check below bears out.
            SceneManager.sceneLoaded += (scene, mode) => { if (scene.name == "GameScene") timer = SunController.Instance.GetGameTimerTime(10f); };
            NewGame(online: false);
            SunController sun = SunController.Instance;
            Assert.False(sun.CompareTimer(timer));
            DateTime start = sun.Cycle.DateTime;
            Engine.Wait(60f);
            // 60 real seconds move the game clock 36 minutes, which works out to a 24-hour day
            // every 2400 real seconds.
            Assert.Equal(36.0, (sun.Cycle.DateTime - start).TotalMinutes, 0);
            Assert.True(sun.CompareTimer(timer));
            // A timer made 25 ahead has 25 real seconds left, so the argument is in real seconds.
            Assert.Equal(25.0, sun.GetRealRemainedTimerTime(sun.GetGameTimerTime(25f)).TotalSeconds, 1);

            sun.DayLengthSeconds = 90;
            start = sun.Cycle.DateTime;
            Engine.Wait(9f);
            // With a 90 s day, 9 s is a tenth of a day, which is 2.4 hours.
            Assert.Equal(2.4, (sun.Cycle.DateTime - start).TotalHours, 1);

            DateTime saved = sun.Cycle.DateTime;
            Continue();
            Assert.InRange((SunController.Instance.Cycle.DateTime - saved).TotalMinutes, -1, 1);
            NoExceptions();
        }

        [Fact]
        public void PauseHeldAtAHigherPriorityOutlastsLowerReleases()
        {
            Start();
            SunController.SetTimeScale(0f, 2);
            SunController.SetTimeScale(0f);
            Assert.Equal(0f, Time.timeScale);
            // A release at the lower priority leaves the priority-2 pause in force. Only the
            // priority-2 release restores a time scale of 1.
            SunController.SetTimeScale(1f);
            Assert.Equal(0f, Time.timeScale);
            SunController.SetTimeScale(1f, 2);
            Assert.Equal(1f, Time.timeScale);
        }

        [Fact]
        public void SkyFollowsTheTimeOfDayAndLightsTheNearestFire()
        {
            NewGame(online: false);
            Engine.Frame();
            Assert.False(SunController.IsNight);
            // In daytime the fog's green is about 0.525 and the time pointer stands at 90°. A day
            // time of 2300 is night, with darker fog.
            Assert.Equal(0.525, RenderSettings.fogColor.g, 0.01);
            Assert.Equal(90f, InterfaceController.Instance.timePointer.rotation.eulerAngles.z, 0);
            SunController.Instance.CurrentDayTime = 2300f;
            Engine.Frame();
            Assert.True(SunController.IsNight);
            Assert.InRange(RenderSettings.fogColor.g, 0.05f, 0.2f);

            var fire = new GameObject("Campfire").AddComponent<SimpleGameFire>();
            fire.transform.position = new Vector3(3f, 10f, 3f);
            Scenes.Parts(fire, "light");
            fire.IsFire = true;
            // Lighting the fire twice must register it only once, since a single unlighting below
            // leaves the list empty.
            fire.IsFire = true;
            Engine.Frame();
            var globals = (System.Collections.Generic.Dictionary<string, Vector4>)typeof(Shader).GetField("s_GlobalVectors", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            // The lit fire's position is published as the global shader vector _Point, with w 0.
            // The test reads it from the shader globals by reflection.
            Assert.Equal(new Vector4(3f, 10f, 3f, 0f), globals["_Point"]);
            fire.IsFire = false;
            Assert.Empty(DayTime.Instance.SimplGameFires);
            Assert.False(Find("Campfire/light").activeSelf);
            NoExceptions();
        }

        [Fact]
        public void MusicFollowsThePlaceAndTimeAndTheVolumeSliderSetsTheVolume()
        {
            NewGame(online: false);
            AudioSource music = Find<AudioSource>("Managers");
            Engine.Wait(2f);
            Assert.Equal("jungleDay", music.clip.name);
            // Each case sets the player's height and the day time: a height of 7 gives the beach
            // clip, −5 gives underwater, and 2300 at a height of 10 gives the night jungle.
            foreach (var (y, dayTime, clip) in new[] { (7f, 600f, "beach"), (-5f, 600f, "underwater"), (10f, 2300f, "jungleNight") })
            {
                PlayerStats.instance.transform.position = new Vector3(0f, y, 0f);
                SunController.Instance.CurrentDayTime = dayTime;
                Engine.Wait(2f);
                Assert.Equal(clip, music.clip.name);
            }
            Tap("GameUI/GameCanvas/Settings");
            // The slider is set through a console command whose reply is empty. The value reaches
            // both the master volume and AudioListener.
            Assert.Equal("", new Commands().Run("set GameUI/Settings/_dialog/Volume 0.3"));
            Assert.Equal((0.3f, 0.3f), (MySingleton.Instance.masterVolume, AudioListener.volume));
            GameEvents.EventManager.Instance.OnEat(1);
            // The eat event plays eatSound as a one-shot on the music source, which the test reads
            // back through a private field by reflection.
            Assert.Equal("eatSound", ((AudioClip)typeof(AudioSource).GetField("m_LastOneShot", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(music)).name);
            NoExceptions();
        }
    }
}
