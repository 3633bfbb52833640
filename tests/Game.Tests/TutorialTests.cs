/*
 * Plays the helper and tutorial systems through the UI: messages raised by game events, completion
 * kept across sessions, the broken-tool and pet-feeding walkthroughs, the new-game cutscene, the
 * tutorial island, the intro with its tips and sensitivity prompt, and two helper utilities.
 * WaitFor polls frames until the helper panel shows a message's full localized text, Complete then
 * taps it away and checks it is recorded, and Equip moves an item from the bag to the hand. Items
 * are added straight through the inventory database, and the static cutscene flag is reset in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameEvents;
using GameItems;
using HelperSystem;
using HelperSystem.Tutorials;
using HelperSystem.Utils;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class TutorialTests : GameTest, IDisposable
    {
        /// <summary>
        /// Both are paths in the GameUI hierarchy; Panel ends in a slash so that button names can
        /// be appended to it.
        /// </summary>
        const string Helper = "GameUI/Helper/Panel", Panel = "GameUI/PlayerCanvas/ItemDescription/panel/";

        static HelperController Helpers { get { return SingletonMonoBehaviour<HelperController>.Instance; } }
        static DataService Db { get { return InventoryDB.inventoryDB; } }
        /// <summary>
        /// Returns null while the tips text object is missing, so polling comparisons stay false
        /// instead of throwing.
        /// </summary>
        static string Tip { get { return Find("GameUI/Tips/_text") ? Find<Text>("GameUI/Tips/_text").text : null; } }

        /// <summary>
        /// The key is the enum name under the Helper category, for example Helper.DetectResource
        /// for HelperMessageType.DetectResource.
        /// </summary>
        static string Text(HelperMessageType message) { return Localization.GetValueWithinCategory("Helper." + message); }

        /// <summary>Frames until the helper shows the message, typed out in full.</summary>
        static void WaitFor(HelperMessageType message)
        {
            // Because the whole localized text must match, a message that is still being typed out
            // does not count yet; the panel must also be active in the hierarchy.
            FramesUntil(() => Find(Helper).activeInHierarchy && Find(Helper).GetComponentsInChildren<Text>().Any(t => t.text == Text(message)));
        }

        /// <summary>The player reads the message and taps it away.</summary>
        static void Complete(HelperMessageType message)
        {
            WaitFor(message);
            Tap(Helper);
            // The tap on the panel is what has to record the message as complete.
            Assert.True(Helpers.IsComplete(message));
        }

        static void Equip(int id)
        {
            Tap("GameUI/bagTransform");
            // First throws when no slot's first item has the id, so the item must already be in
            // the inventory; the tap opens the description panel that holds the equip button.
            Tap(Find("GameUI/PlayerCanvas/InventoryTab/Slots").GetComponentsInChildren<InventorySlot>().First(c => c.items[0].id == id));
            Tap(Panel + "_equipButton");
            Tap("GameUI/PlayerCanvas/Close");
        }

        void IDisposable.Dispose()
        {
            // The cutscene test turns this static flag on, so it is cleared after every test
            // before the base cleanup runs; xUnit calls Dispose once for each test instance.
            Scenes.NewGameCutscene = false;
            Dispose();
        }

        [Fact]
        public void HelperTurnsGameEventsIntoMessagesShownOnceInConfigOrder()
        {
            NewGame();
            // The listener is kept so the test can read which events are still received after the
            // water stat changes.
            HelperEventListener listener = Helpers.EventListener;
            // the stick lying within reach of the start
            Complete(HelperMessageType.DetectResource);
            Assert.False(Find(Helper).activeSelf);

            Db.AddItem((int)AllItems.MakeshiftStoneAxe, 2);
            Equip((int)AllItems.MakeshiftStoneAxe);
            Complete(HelperMessageType.EquipMeleeWeapon);

            // thirst: the low-water hint first, then the bucket and the water ones, as the config lists them
            PlayerStats.instance.Water.CurrentValue = PlayerStats.instance.Water.MaxValue * 0.2f;
            // Water at 20 percent of its maximum raises the low-water event, and the three
            // messages must then appear one after another in exactly this order.
            Complete(HelperMessageType.StatsLowWater);
            Complete(HelperMessageType.ThirstCreateBucket);
            Complete(HelperMessageType.ThirstPickWater);

            // a stat back to normal clears its events; a complete message is not shown again for the same event
            PlayerStats.instance.Water.SetCurrentToMax();
            Engine.Frame();
            // Refilling clears StatsLowWater while ThirstPickWater stays received; equipping a
            // knife afterwards must show nothing within five frames, because the melee-weapon
            // message is already complete.
            Assert.False(listener.IsRecieved(HelperEventType.StatsLowWater));
            Assert.True(listener.IsRecieved(HelperEventType.ThirstPickWater));
            Db.AddItem((int)AllItems.MakeshiftStoneKnife, 1);
            Equip((int)AllItems.MakeshiftStoneKnife);
            Engine.Frames(5);
            Assert.False(Find(Helper).activeSelf);
            NoExceptions();
        }

        [Fact]
        public void CompleteMessagesStayCompleteInTheNextSession()
        {
            NewGame();
            Complete(HelperMessageType.DetectResource);
            // Continue starts the saved session; once the detection event has arrived again, five
            // more frames pass with the panel still closed, because completion was stored.
            Continue();
            FramesUntil(() => Helpers.EventListener.IsRecieved(HelperEventType.DetectResource));
            Engine.Frames(5);
            Assert.False(Find(Helper).activeSelf);

            // a message taken back from the complete ones shows again
            Helpers.RemoveFromShown(HelperMessageType.DetectResource);
            WaitFor(HelperMessageType.DetectResource);
        }

        [Fact]
        public void BrokenToolOpensTheWholeCraftListAndWalksThroughItsSteps()
        {
            NewGame();
            Complete(HelperMessageType.DetectResource);
            var filters = new List<int>();
            // Every craft slot created reports its filter into the list; the handler is removed in
            // finally so it cannot outlive the test.
            Action<int> created = filters.Add;
            EventManager.Instance.onCraftSlotCreated += created;
            try
            {
                Db.AddItem((int)AllItems.SharpStone, 2);
                Equip((int)AllItems.SharpStone);
                // the hits wear the stone out
                EquipSystem.Instance.DisDurability(1000, PlayerAttack.instance.WeaponType);
                // Wearing the stone out must open the craft list exactly once, with filter 0.
                Assert.Equal(new[] { 0 }, filters);
                Complete(HelperMessageType.BrokenItemPart0);
                Complete(HelperMessageType.BrokenItemPart1);
                // After its two parts, the broken-item tutorial must have disabled itself.
                Assert.False(Find<BrokenItemTutorial>("GameUI/Helper/BrokenItemTutorial").enabled);
                // the craft list picked its first item meanwhile
                Complete(HelperMessageType.CraftItemSelected);

                // the second stone breaks without a word
                Equip((int)AllItems.SharpStone);
                EquipSystem.Instance.DisDurability(1000, PlayerAttack.instance.WeaponType);
                Engine.Frames(5);
                // Still one filter: the second break opens no craft list and shows no message.
                Assert.Single(filters);
                Assert.False(Find(Helper).activeSelf);
            }
            finally { EventManager.Instance.onCraftSlotCreated -= created; }
            NoExceptions();

            // done once, the steps stay off in the next session
            Continue();
            // In the next session the broken-item tutorial starts disabled while the beast-feed
            // tutorial is enabled, so completion is kept for each tutorial separately.
            Assert.False(Find<BrokenItemTutorial>("GameUI/Helper/BrokenItemTutorial").enabled);
            Assert.True(Find<BeastFeedTutorial>("GameUI/Helper/BeastFeedTutorial").enabled);
        }

        [Fact]
        public void HungryPetLeadsToTheBagAndTheFoodThatFeedsIt()
        {
            NewGame();
            Complete(HelperMessageType.DetectResource);
            Db.AddItem((int)AllItems.RawMeet, 2);
            Db.AddItem((int)AllItems.Stick, 2);
            // A boar is spawned a few units from the start and chosen as the tamed beast, which
            // raises the first-tame message.
            var beast = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("NewAnimals/Boar"), new Vector3(3f, 10f, 3f), Quaternion.identity).GetComponent<AI.SmartAI>();
            beast.enabled = false;  // it stands by: its behaviour is the animals' part
            PlayerStats.instance.ChooseTamedBeast(beast);
            Complete(HelperMessageType.PetFirstTame);
            var feed = Find<BeastFeedTutorial>("GameUI/Helper/BeastFeedTutorial");

            // Beast hunger at 60 percent of its maximum starts the feeding steps; completing part
            // 0 has to open the player canvas.
            PlayerStats.instance.BeastHunger.CurrentValue = PlayerStats.instance.BeastHunger.MaxValue * 0.6f;
            Complete(HelperMessageType.PetHungerLess70part0);
            Assert.True(InterfaceController.Instance.PlayerCanvas.activeSelf);
            WaitFor(HelperMessageType.PetHungerLess70part1);
            // a stick is no food; the meat is
            var cells = Find("GameUI/PlayerCanvas/InventoryTab/Slots").GetComponentsInChildren<InventorySlot>();
            // Tapping the stick must not raise the part 2 event, while tapping the raw meat does;
            // the part 1 message is tapped away before part 2 is completed.
            Tap(cells.First(c => c.items[0].id == (int)AllItems.Stick));
            Assert.False(Helpers.EventListener.IsRecieved(HelperEventType.PetHungerLess70part2));
            Tap(cells.First(c => c.items[0].id == (int)AllItems.RawMeet));
            Assert.True(Helpers.EventListener.IsRecieved(HelperEventType.PetHungerLess70part2));
            Tap(Helper);
            Complete(HelperMessageType.PetHungerLess70part2);
            // After the last part, the feeding tutorial must have disabled itself.
            Assert.False(feed.enabled);
            NoExceptions();
        }

        [Fact]
        public void NewGameCutsceneWalksToTheChestAndHandsOverToThePlayer()
        {
            // The static flag sends NewGame through the cutscene scene; Dispose clears it again.
            Scenes.NewGameCutscene = true;
            NewGame();
            FramesUntil(() => Loaded("NewGameCutscene"));
            Engine.Frames(2);
            // While the cutscene runs, the player rig and the game canvas are off, and the
            // cutscene's own Player does the walking.
            Assert.False(Find("PlayerRig").activeSelf);
            Assert.False(InterfaceController.Instance.gameCanvas.activeSelf);
            var walker = Find<Player_Scr>("NewGameCutscene/Player");

            // out of the sea, then the player walks up the beach himself until he has read the hint
            WaitFor(HelperMessageType.TutorialPhase1);
            Assert.True(InterfaceController.Instance.gameCanvas.activeSelf);
            float z = walker.transform.position.z;
            // A full forward axis held for two seconds must carry the walker more than 2 units
            // along z.
            Feed.Axis("Vertical", 1f);
            Engine.Wait(2f);
            Feed.Axis("Vertical", 0f);
            Assert.True(walker.transform.position.z > z + 2f);
            Tap(Helper);
            // on to the chest, where he looks around, puts his hand on it and opens it with the use button
            Complete(HelperMessageType.TutorialPhase2);
            // Completing phase 2 leaves the walker within 2.5 units of the chest; in phase 3 the
            // use button must add exactly one cane fishing rod.
            Assert.True(walker.GetDistanceToChest() <= 2.5f);
            WaitFor(HelperMessageType.TutorialPhase3);
            Tap("GameUI/GameCanvas/use");
            Assert.Equal(1, Db.GetRecord((int)AllItems.CaneFishingRod).count);
            Tap(Helper);

            FramesUntil(() => Find("PlayerRig").activeSelf);
            // The position is read on the frame the rig comes back, one frame before the cutscene
            // scene must be gone, and it has to lie within 0.2 of (0, 10, 1.5).
            Vector3 handedOver = PlayerStats.instance.transform.position;
            Engine.Frame();
            Assert.Null(Find("NewGameCutscene"));
            Assert.True(Vector3.Distance(handedOver, new Vector3(0f, 10f, 1.5f)) < 0.2f);
            // Exactly one placed item with id 200 must exist, and it must be in the save
            // controller's objects.
            PlaceItem chest = UnityEngine.Object.FindObjectsOfType<PlaceItem>().Single(p => p.items[0].id == 200);
            Assert.Contains(chest.gameObject, SaveController.instance.objects);
            WaitFor(HelperMessageType.TutorialPhase4);
            Assert.Contains("Tutorial -2", StandIn.Analytics.Events);
            NoExceptions();

            // a saved game goes on without the cutscene, the chest where it was left
            Continue();
            Assert.False(Loaded("NewGameCutscene"));
            // After Continue, the id-200 item is there once, restored from the save and not placed
            // a second time.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<PlaceItem>(), p => p.items[0].id == 200);
        }

        static Transform Player { get { return PlayerStats.instance.transform; } }

        /// <summary>The player walks there (the island has no paths to follow here).</summary>
        static void WalkTo(float x, float z)
        {
            // Sets the position directly, at height 10, then runs three frames so the game can
            // react to the new spot.
            Player.position = new Vector3(x, 10f, z);
            Engine.Frames(3);
        }

        [Fact]
        public void FirstTutorialGoesFromTheBoatPastTheLionAndTheCaveBackToSeaAndStartsANewGame()
        {
            Start();
            Tap("Menu/Tutorial");
            FramesUntil(() => Tip == "Tap the action button to interact with environment.");
            Transform boat = Find("TutorialIsland/Boat").transform;
            // The player starts as a child of the boat, which starts more than 20 units past z =
            // -45; the use tap must take him off it.
            Assert.Same(boat, Player.parent);
            Assert.True(boat.position.z > -45f + 20f);
            Tap("GameUI/GameCanvas/use");
            Until(() => Tip == "Slide to move.", 160f);
            Assert.Null(Player.parent);

            // one axis is enough to move and to look
            Feed.Axis("Vertical", 1f);
            Until(() => Tip == "Slide to Rotate.", 160f);
            Feed.Axis("Vertical", 0f);
            Feed.Axis("Mouse X", 1f);
            Engine.Wait(1f);
            Feed.Axis("Mouse X", 0f);

            // the lion comes at the player in slow motion and falls to the axe
            WalkTo(0f, 15f);
            Until(() => Tip == "Tap the enemy to attack.", 160f);
            // While the attack tip shows, time runs at TutorialCreep_Scr.endTime, and it must
            // return to 1 only with the lion's health at or below zero.
            Assert.Equal(TutorialCreep_Scr.endTime, Time.timeScale);
            Until(() => Time.timeScale == 1f, 160f);
            Assert.True(Find<TutorialCreep_Scr>("TutorialIsland/Lion").Health.CurrentValue <= 0f);

            // into the cave crouching; the rock falls behind the player; the cube looked at and put away
            Until(() => Tip == "It seems there is a cave forward!", 160f);
            // The four-second wait lets the cave tip pass; the walk to z 40 must turn the crouch
            // toggle on, and the walk to z 48 must drop the rock to (0, 10, 45) behind the player.
            Engine.Wait(4f);
            WalkTo(0f, 40f);
            Until(() => Find<Toggle>("GameUI/crouchToggle").isOn, 160f);
            WalkTo(0f, 48f);
            Assert.Equal(new Vector3(0f, 10f, 45f), Find("TutorialIsland/Rock").transform.position);
            Until(() => Tip == "Take the cube.", 160f);
            WalkTo(0f, 54.5f);
            Tap("GameUI/GameCanvas/use");
            // Taking the cube adds one sharp stone; opening it in the bag and closing both panels
            // moves the tips on.
            Until(() => Db.GetRecord((int)AllItems.SharpStone).count == 1, 160f);
            Tap("GameUI/bagTransform");
            Tap(Find("GameUI/PlayerCanvas/InventoryTab/Slots").GetComponentsInChildren<InventorySlot>().First(c => c.items[0].id == (int)AllItems.SharpStone));
            Tap(Panel + "Close");
            Tap("GameUI/PlayerCanvas/Close");

            // back to the boat and out of the island's waters
            Until(() => Tip == "Leave the cave and come to boat.", 160f);
            WalkTo(boat.position.x + 1.5f, boat.position.z);
            Tap("GameUI/GameCanvas/use");
            Until(() => Tip == "Leave this island.", 160f);
            // The Tutorial pref goes from 0 to 1 only when the player backs out of the island's
            // waters and the game scene loads as a new game.
            Assert.Equal(0f, PlayerPrefs.GetFloat("Tutorial"));
            Feed.Axis("Vertical", -1f);
            Until(() => Loaded("GameScene"), 160f);
            Feed.Axis("Vertical", 0f);
            Assert.Equal(1f, PlayerPrefs.GetFloat("Tutorial"));
            Assert.True(MySingleton.isNewGame);
            Assert.False(Loaded("TutorialEvolve"));
            NoExceptions();
        }

        [Fact]
        public void LionTurnsTheShortWayTowardThePlayer()
        {
            Start();
            Tap("Menu/Tutorial");
            FramesUntil(() => Tip == "Tap the action button to interact with environment.");
            var lion = Find<TutorialCreep_Scr>("TutorialIsland/Lion");
            // facing north, the player a little west of north (heading 349): it turns left across 0, not right round
            lion.transform.rotation = Quaternion.identity;
            // A bare transform stands in for the player, so the target sits at (-3, 0, 15) from
            // the lion: atan2(-3, 15) is about -11.3°, which is 348.7°. After one frame a left
            // turn lies between 348 and 360, while a right turn would show a small positive angle.
            lion.player = new GameObject("Target").transform;
            lion.player.position = lion.transform.position + new Vector3(-3f, 0f, 15f);
            lion.StartCoroutine(lion.IEUpdate());
            Engine.Frame();
            Assert.InRange(lion.transform.eulerAngles.y, 348f, 360f);
        }

        static void StartIntro(bool settings)
        {
            Tap("Menu/Intro");
            FramesUntil(() => Loaded("Intro"));
            // setSettings is set once the Intro scene has loaded and decides whether the settings
            // dialog follows the sensitivity prompt.
            Find<TutorialSystem>("Intro").setSettings = settings;
        }

        [Fact]
        public void OlderIntroStandsUpFliesToTheHeadShowsTipsAndAsksForSensitivity()
        {
            Start();
            StartIntro(true);
            SettingsController settings = SettingsController.Instance;
            // The intro runs on the third-person camera first, with the game canvas off and the
            // Start animator bool false, and then switches to the first-person camera.
            FramesUntil(() => settings.TPCamera.enabled);
            Assert.False(settings.FPCamera.enabled || InterfaceController.Instance.gameCanvas.activeSelf);
            Assert.False(Find<Animator>("Player").GetBool("Start"));
            FramesUntil(() => settings.FPCamera.enabled);
            Assert.False(settings.TPCamera.enabled);

            // the tips page on to the last one; the sensitivity prompt waits for its button
            FramesUntil(() => Find("GameUI/TipPanel0").activeSelf);
            Assert.True(Find("GameUI/SensetivityCanvas").activeSelf);
            Tap("GameUI/TipPanel0/Next");
            Tap("GameUI/TipPanel1/Next");
            Tap("GameUI/TipPanel2/Next");
            // Each Next hides its panel and shows the next one, leaving only the third active;
            // five frames later the sensitivity canvas is still waiting for Ok.
            Assert.Equal(new[] { false, false, true }, new[] { 0, 1, 2 }.Select(i => Find("GameUI/TipPanel" + i).activeSelf));
            Engine.Frames(5);
            Assert.True(Find("GameUI/SensetivityCanvas").activeSelf);
            Tap("GameUI/SensetivityCanvas/Ok");
            Engine.Frame();
            Assert.True(InterfaceController.Instance.gameCanvas.activeSelf);
            // With setSettings true, Ok on the sensitivity prompt must bring back the game canvas
            // and open the settings dialog.
            Assert.True(Find("GameUI/Settings/_dialog").activeSelf);
            Tap("GameUI/Settings/_dialog/Ok");
            Assert.False(Find("GameUI/Settings/_dialog").activeSelf);
            NoExceptions();

            // the next start shows no tips and asks nothing
            Relaunch();
            StartIntro(true);
            FramesUntil(() => SettingsController.Instance.FPCamera.enabled);
            Engine.Frames(5);
            // The second session must skip both the tips and the prompt.
            Assert.False(Find("GameUI/TipPanel0").activeSelf || Find("GameUI/SensetivityCanvas").activeSelf);
        }

        [Fact]
        public void SensitivityIsAskedOnceWithoutTheSettingsStep()
        {
            Start();
            StartIntro(false);
            FramesUntil(() => Find("GameUI/SensetivityCanvas").activeSelf);
            Tap("GameUI/SensetivityCanvas/Ok");
            Engine.Frame();
            // With setSettings false the settings dialog never opens; on the next launch the
            // prompt is skipped and the game canvas is shown.
            Assert.False(Find("GameUI/Settings/_dialog").activeSelf);

            Relaunch();
            StartIntro(false);
            FramesUntil(() => SettingsController.Instance.FPCamera.enabled);
            Engine.Frames(5);
            Assert.False(Find("GameUI/SensetivityCanvas").activeSelf);
            Assert.True(InterfaceController.Instance.gameCanvas.activeSelf);
        }

        [Fact]
        public void HelperUtilsTellTheScreenSideAndTheItemsToEquip()
        {
            // A point in the left quarter of the screen gives 1, and a point in the right quarter
            // gives -1.
            Assert.Equal(1, HelperUtils.GetSide(new Vector3(Screen.width / 4f, 0f, 0f)));
            Assert.Equal(-1, HelperUtils.GetSide(new Vector3(Screen.width * 3 / 4f, 0f, 0f)));
            // The equippable ids are sorted before the comparison, so the order in which
            // GetCanEquipItemsID returns them does not matter.
            Assert.Equal(new[] { (int)AllItems.MakeshiftBoneBow, (int)AllItems.MakeshiftWoodenBow, 49 }, HelperUtils.GetCanEquipItemsID().OrderBy(i => i));
        }
    }
}
