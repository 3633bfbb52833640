// The tutorials: the new-game cutscene (added over the game scene), the first tutorial "TutorialEvolve" (the game scene with
// the tutorial island: boat, lion, cave, cube) and the older intro "Intro" (the game scene with its stand-up, camera
// flight, tip panels and sensitivity prompt); and the items the helper and the cutscene spawn that AllItems does not name.
using Cutscenes;
using GameItems;
using RootMotion.FinalIK;
using StandIn;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        // The chest the cutscene leaves on the beach, and walls and roofs the helper knows (item rows 200, 85, 94, 75, 81, 122, 123).
        static readonly string[] TutorialItems = { "CaneChest", "StoneWall", "MetalWall", "StoneRoof", "MetalRoof", "WoodenRoofCorner", "StoneRoofCorner" };

        /// <summary>
        /// The item prefabs are made before any of the three scenes is registered.
        /// </summary>
        static partial void RegisterTutorial()
        {
            // The foreach variable is a fresh variable on each pass, so each builder lambda sees
            // its own name. For example, only the CaneChest prefab gets the chest component.
            foreach (string name in TutorialItems)
                Engine.MakePrefab(name, go =>
                {
                    go.AddComponent<BoxCollider>();
                    // The id is looked up by name through BalanceManager rather than cast from
                    // AllItems, because AllItems has no entry for these items.
                    go.AddComponent<PlaceItem>().items = new[] { new Item { id = BalanceManager.NameToId(name), count = 1 } };
                    // Only the chest gets storage, with a capacity of 20; the walls and roofs get
                    // just the collider and PlaceItem.
                    if (name == "CaneChest") go.AddComponent<DB_Chest>().capacity = 20;
                }, "Items/" + name);

            Engine.RegisterScene("NewGameCutscene", NewGameCutsceneObjects);

            // Both tutorial scenes first build the game scene and then add their own objects,
            // which look up the objects that build made.
            Engine.RegisterScene("TutorialEvolve", () =>
            {
                GameSceneForTutorial();
                TutorialIsland();
            });

            Engine.RegisterScene("Intro", () =>
            {
                GameSceneForTutorial();
                IntroObjects();
            });
        }

        static void GameSceneForTutorial()
        {
            // The flag is true only while s_GameScene runs. The finally resets it even if the
            // build throws, so a later plain game scene build does not inherit it.
            s_BuildingTutorial = true;
            try { s_GameScene(); }
            finally { s_BuildingTutorial = false; }
            new GameObject("LevelLoader", typeof(LevelLoader));
        }

        /// <summary>The player comes out of the sea (z −25) up the beach to the chest (z 3), which holds a fishing rod.</summary>
        static void NewGameCutsceneObjects()
        {
            // The cutscene's own player, camera and chest are built here, separate from the game
            // scene's.
            var root = new GameObject("NewGameCutscene");
            var cutscene = root.AddComponent<NewGameCutscene>();

            GameObject body = Child(root, "Player");
            body.transform.position = new Vector3(0f, 10f, -25f);
            var player = body.AddComponent<Player_Scr>();
            player.anim = body.AddComponent<Animator>();
            Animators.Define(player.anim, new AnimatorState("StandUp", "Up", 1.5f));
            var camera = Child(root, "Camera");
            camera.AddComponent<Camera>();
            // The camera starts at y 11.6, which is 1.6 above the body at y 10. That matches the
            // FPS point's local height of 1.6, though it is 0.2 further back than that point.
            camera.transform.position = new Vector3(0f, 11.6f, -25f);
            player.cameraTrans = camera.transform;
            GameObject fps = Child(body, "FPS");
            fps.transform.localPosition = new Vector3(0f, 1.6f, 0.2f);
            GameObject twoLegs = Child(body, "TwoLegs");
            twoLegs.transform.localPosition = new Vector3(0f, 1.2f, -2.5f);
            // The camera points are in order: first person first, then the TwoLegs point 1.2 up
            // and 2.5 behind the body.
            Set(player, "_cameraPoints", new[] { fps.transform, twoLegs.transform });
            Set(player, "_rightHandIK", Child(body, "RightHandIK").AddComponent<FullBodyBipedIK>());

            GameObject chest = Child(root, "Chest");
            chest.transform.position = new Vector3(0f, 10f, 3f);
            Animators.Define(chest.AddComponent<Animator>(), new AnimatorState("Open", "Open", 1f));
            player.boxTrans = chest.transform;
            GameObject loot = Child(chest, "Loot");
            loot.AddComponent<DB_Core>().items = new[] { new Item { id = (int)AllItems.CaneFishingRod, count = 1 } };
            GameObject standAt = Child(root, "ChestPlayerPos");
            // The stand spot at z 1.5 is 1.5 in front of the chest at z 3, on the side the player
            // walks up from (z −25).
            standAt.transform.position = new Vector3(0f, 10f, 1.5f);
            GameObject spot = Child(root, "CaneChestSpawnSpot");
            // Vector3 is a struct, so the spawn spot gets a copy of the chest's position at build
            // time and does not follow the chest if it moves later.
            spot.transform.position = chest.transform.position;
            GameObject trash = Child(root, "ChestTrash");
            Child(trash, "Planks");
            Child(trash, "Rope");
            GameObject canvas = Child(root, "FakeCanvas");
            canvas.AddComponent<Canvas>();
            // The fake canvas and the trash with its Planks and Rope children are only handed
            // over; the canvas starts hidden.
            canvas.SetActive(false);

            Set(cutscene, "_cutscenePlayer", player);
            Set(cutscene, "_chestPlayerPos", standAt.transform);
            Set(cutscene, "_fakeChestWithLoot", loot);
            Set(cutscene, "_fakeCanvas", canvas);
            Set(cutscene, "_chestTrash", trash);
            Set(cutscene, "_caneChestSpawnSpot", spot);
        }

        /// <summary>
        /// The tutorial island (the island's zone spans z −30…70): the boat brings the player from the sea (z −45); from the landing
        /// point (z 0) the way leads past the lion's zone (z 15, the lion at z 30) to the cave (entrance z 40, falling rock z 45,
        /// the cube z 55), then back to the boat.
        /// </summary>
        static void TutorialIsland()
        {
            // This runs after GameSceneForTutorial, so the lookup of GameUI and the later Find
            // paths depend on objects that build created.
            var face = At<InterfaceController>("GameUI");
            var island = new GameObject("TutorialIsland");
            var core = island.AddComponent<TutorialCore>();

            GameObject boat = Box(island, "Boat", new Vector3(0f, 10f, -45f), new Vector3(2f, 1f, 4f), false);
            var gameBoat = boat.AddComponent<GameBoat>();
            // The seat is half a unit above the boat's pivot. The Player, which must already
            // exist, is moved onto it so the tutorial starts in the boat.
            Transform seat = Point(boat, "Seat", new Vector3(0f, 10.5f, -45f));
            Set(gameBoat, "_seat", seat);
            Commands.Find("Player").transform.position = seat.position;
            // The exit at z −42 is 3 ahead of the boat toward the island.
            Set(gameBoat, "_exit", Point(boat, "Exit", new Vector3(0f, 10f, -42f)));
            // The zone is centred at z 20 and is 100 deep, so it spans z −30…70 and x −50…50. The
            // boat at z −45 starts outside it.
            Box(island, "IslandZone", new Vector3(0f, 10f, 20f), new Vector3(100f, 30f, 100f), true).AddComponent<TutorialTrigger>();
            core.DropDot = Point(island, "DropDot", new Vector3(0f, 10f, 0f));

            GameObject lion = Box(island, "Lion", new Vector3(0f, 10f, 30f), new Vector3(1f, 1.5f, 2f), false);
            var creep = lion.AddComponent<TutorialCreep_Scr>();
            // The lion is built with the same pieces a creep uses: its box collider as the rigid
            // collider, animators, a NavMeshAgent, and an empty drop list rather than null.
            creep.Health = new GALMEZA.Reusable.RangedFloatValue(0f, 30f, 30f);
            creep.objectType = DamageType.Animal;
            creep.rigidCollider = lion.GetComponent<BoxCollider>();
            ((BoxCollider)creep.rigidCollider).center = new Vector3(0f, 0.75f, 0f); // the body stands on the ground, the pivot at its feet
            creep.creepAnimator = lion.AddComponent<Animator>();
            creep.creepAnim = lion.AddComponent<Animation>();
            creep.selfTrans = lion.transform;
            creep.navMesh = lion.AddComponent<NavMeshAgent>();
            creep.dropPrafabs = new GameObject[0];
            core.lionScr = creep;

            // Each zone is a 10 × 4 × 3 trigger from Zone, so it is 3 deep along the path. For
            // example, CubeZone covers z 53.5…56.5.
            Zone(island, "LionZone", TriggerScript.TriggerType.LionAgression, new Vector3(0f, 10f, 15f));
            Zone(island, "CaveEntrance", TriggerScript.TriggerType.Crouch, new Vector3(0f, 10f, 40f));
            Zone(island, "RockFall", TriggerScript.TriggerType.RockFall, new Vector3(0f, 10f, 48f));
            Zone(island, "CubeZone", TriggerScript.TriggerType.CubeEnter, new Vector3(0f, 10f, 55f));
            // The rock starts 4 above its target point at z 45; the core is given both points.
            Set(core, "rock", Point(island, "Rock", new Vector3(0f, 14f, 45f)));
            Set(core, "targetPosition", Point(island, "RockDown", new Vector3(0f, 10f, 45f)));
            // The cube at z 56 lies inside CubeZone and holds one SharpStone. Its items are set
            // before Init is called.
            var cube = Box(island, "Cube", new Vector3(0f, 10f, 56f), new Vector3(0.5f, 0.5f, 0.5f), false).AddComponent<DB_Core>();
            cube.items = new[] { new Item { id = (int)AllItems.SharpStone, count = 1 } };
            cube.Init(true);
            GameObject cavePath = Child(island, "PathToCave");
            // The cave path starts hidden and is only handed to the core.
            cavePath.SetActive(false);
            Set(core, "pathToCave", cavePath);

            // Each camera list is a pair of points: one high and far, one closer to the subject it
            // frames.
            core.islandOverviewPoints = new[] { Point(island, "Overview0", new Vector3(-20f, 30f, -10f)), Point(island, "Overview1", new Vector3(20f, 30f, 50f)) };
            core.targetsForCam_0 = new[] { Point(island, "LionView0", new Vector3(5f, 13f, 20f)), Point(island, "LionView1", new Vector3(2f, 12f, 25f)) };
            core.targetsForCam_2 = new[] { Point(island, "CaveView0", new Vector3(5f, 13f, 30f)), Point(island, "CaveView1", new Vector3(2f, 12f, 36f)) };
            core.targetsForCam_3 = new[] { Point(island, "BoatView0", new Vector3(5f, 15f, -10f)), Point(island, "BoatView1", new Vector3(2f, 13f, -40f)) };

            // the interface the tutorial hides, highlights and fades: the game screen's parts and its own hint hand and backdrop
            GameObject gameCanvas = face.gameCanvas;
            Set(core, "GameCanvas", gameCanvas);
            Set(core, "InventoryCanvas", face.PlayerCanvas);
            Set(core, "InventoryTab", face.InventroyTab);
            // These parts are found by path under GameUI, so renaming them in the game scene build
            // breaks these lookups.
            Set(core, "CraftTab", Commands.Find("GameUI/PlayerCanvas/CraftTab"));
            Set(core, "CookingCanvas", Commands.Find("GameUI/PlayerCanvas/CookingTab"));
            Set(core, "craftButton", Commands.Find("GameUI/PlayerCanvas/CraftTab/craftButton"));
            Set(core, "targetInfo", Commands.Find("GameUI/GameCanvas/TargetInfo"));
            Set(core, "statsPanel", Child(gameCanvas, "StatsPanel"));
            Set(core, "pauseButton", Child(gameCanvas, "PauseButton"));
            Set(core, "fastButtons", Child(gameCanvas, "FastButtons"));
            Set(core, "fasetUsage", Commands.Find("GameUI/GameCanvas/_openFastUsage"));
            Set(core, "CrouchButton", face.crouchToggle.gameObject);
            // The backdrop image and the gesture hand are new objects that start hidden, and the
            // core receives their transforms.
            GameObject back = Child(gameCanvas, "Back");
            back.AddComponent<Image>();
            back.SetActive(false);
            Set(core, "back", back.transform);
            GameObject hand = Child(face.gameObject, "GestureHand");
            hand.SetActive(false);
            Set(core, "gestureRoot", hand.transform);

            // the item panel closes with its close button
            var description = At<ItemDescription>("GameUI/PlayerCanvas/ItemDescription");
            // ItemDescription needs a child named panel. Transform.Find returns null otherwise,
            // and reading .gameObject would then throw.
            MakeButton(description.transform.Find("panel").gameObject, "Close", "Close", description.CloseDescription);
        }

        /// <summary>The older intro: the player stands up, the third-person camera flies to the head, tip panels, the sensitivity prompt and the settings.</summary>
        static void IntroObjects()
        {
            var face = At<InterfaceController>("GameUI");
            var intro = new GameObject("Intro").AddComponent<TutorialSystem>();
            // The chained assignment sets all three flags to true.
            intro.isUpAtStart = intro.doTutorial = intro.setSettings = true;
            // The Player's Animator comes from the game scene build; GetComponent returns null if
            // there is none.
            Animators.Add(Commands.Find("Player").GetComponent<Animator>(), new AnimatorState("laying", "Start", 2f));
            Animators.Define(At<SettingsController>("GameUI/Settings").TPCamera.gameObject.AddComponent<Animator>(), new AnimatorState("ToHead", "FirstPlayer", 2f));

            // The first entry of the interface's Panels serves as the sensitivity prompt. It
            // starts hidden, and its slider passes each value to UserControl's ChangeSensetivity.
            GameObject sensetivity = face.Panels[0];
            sensetivity.SetActive(false);
            intro.sensetivityCanvas = sensetivity;
            var slider = Child(sensetivity, "Sensetivity").AddComponent<Slider>();
            slider.onValueChanged.AddListener(At<UserControl>("Managers").ChangeSensetivity);
            MakeButton(sensetivity, "Ok", "OK", () => intro.SetSensetivityFlag(true));
            GameObject settings = At<Transform>("GameUI/Settings/_dialog").gameObject;
            // The handlers run in the order given: the flag is set first, then the settings dialog
            // is hidden.
            MakeButton(settings, "Ok", "OK", () => intro.SetSettingsFlag(true), () => settings.SetActive(false));

            // Three tip panels are built. Each Next button calls NextStep(1), and the lambda
            // captures only intro, not the loop index.
            intro.panels = new GameObject[3];
            for (int i = 0; i < intro.panels.Length; i++)
            {
                intro.panels[i] = Child(face.gameObject, "TipPanel" + i);
                intro.panels[i].SetActive(false);
                MakeButton(intro.panels[i], "Next", "Next", () => intro.NextStep(1));
            }
            // It is an empty array, not null, so there is nothing to deactivate.
            intro.playerFirstDeativate = new GameObject[0];
        }

        /// <summary>
        /// The position is set in world space, so the box lands there whatever the parent's
        /// position. The size is the collider's extent around the pivot.
        /// </summary>
        static GameObject Box(GameObject parent, string name, Vector3 position, Vector3 size, bool trigger)
        {
            GameObject go = Child(parent, name);
            go.transform.position = position;
            var box = go.AddComponent<BoxCollider>();
            box.size = size;
            box.isTrigger = trigger;
            return go;
        }

        /// <summary>
        /// A bare marker whose world position is all that matters.
        /// </summary>
        static Transform Point(GameObject parent, string name, Vector3 position)
        {
            GameObject go = Child(parent, name);
            go.transform.position = position;
            return go.transform;
        }

        /// <summary>
        /// Every zone gets the same 10 × 4 × 3 trigger box; only the trigger type and the position
        /// differ.
        /// </summary>
        static void Zone(GameObject parent, string name, TriggerScript.TriggerType type, Vector3 position)
        {
            Set(Box(parent, name, position, new Vector3(10f, 4f, 3f), true).AddComponent<TriggerScript>(), "_type", type);
        }
    }
}
