/*
 * Drives the player in a real game scene: survival stats and HUD, madness and water, the player
 * panel, levels, death and respawn, eating, the taming rod and pet, each tool and weapon,
 * equipment and the dolls, saving, movement, swimming and the wet lens, the head camera, sleep,
 * teleport and the map. Game() is the shared start: a new game, then frames until the character
 * controller is enabled and he stands on the island. Signal resolves Zenject signals from the
 * scene container, Field reads private fields, and Equip adds an item and raises the equip event.
 * Every test ends with NoExceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GameEvents;
using GameItems;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;
using FullBodyBipedIK = RootMotion.FinalIK.FullBodyBipedIK;

namespace Game.Tests
{
    /// <summary>The player's jobs in the game scene the host builds: stats, HUD, weapons, equipment, pet, sleep, teleport.</summary>
    public class PlayerTests : GameTest
    {
        /// <summary>
        /// Path prefix for the in-game HUD canvas that most taps and lookups go through.
        /// </summary>
        const string Hud = "GameUI/GameCanvas/";
        static PlayerStats Player { get { return PlayerStats.instance; } }

        // a new game from the menu, once the world around the player is loaded and he stands on it
        static void Game()
        {
            NewGame();
            WaitForTheIsland();
            FramesUntil(() => PlayerAnimator.Instance.charMain.charContr.enabled);
            Engine.Frames(5);
        }

        /// <summary>
        /// Taps the HUD attack button, then waits for the swing and its effects to play out. The
        /// default of one second is raised where an action takes longer, such as the fishing cast.
        /// </summary>
        static void Hit(float wait = 1f) { Tap(Hud + "hit"); Engine.Wait(wait); }
        /// <summary>
        /// Reads the remaining durability from the inventory record of the given item id.
        /// </summary>
        static int Durability(int id) { return InventoryDB.inventoryDB.GetRecord(id).durability; }
        /// <summary>
        /// Resolves from the scene's SceneContext container, so listeners attach to the same signal
        /// objects the game fires.
        /// </summary>
        static T Signal<T>() { return Find<Zenject.SceneContext>("SceneContext").Container.Resolve<T>(); }
        /// <summary>
        /// Reads a non-public instance field. A wrong name makes GetField return null, so the call
        /// throws.
        /// </summary>
        static object Field(object o, string name) { return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o); }

        // as the item panel's Equip button does
        static void Equip(AllItems item) { Equip((int)item); }
        /// <summary>
        /// The item must be in the inventory before OnEquip. ItemSource.Null gives it with no
        /// source.
        /// </summary>
        static void Equip(int id) { InventoryDB.inventoryDB.AddItem(id, 1, ItemSource.Null); EventManager.Instance.OnEquip(id); }

        /// <summary>
        /// A pine at (0, 11.6, 1.5), within the reach of the attacks in these tests. The frame lets
        /// its start-up code run before it is returned.
        /// </summary>
        static EnvironmentItemSource Pine()
        {
            var go = new GameObject("Pine", typeof(BoxCollider));
            go.transform.position = new Vector3(0f, 11.6f, 1.5f);
            var pine = go.AddComponent<EnvironmentItemSource>();
            Engine.Frame();
            return pine;
        }

        // a grown boar of a new herd
        static AI.SmartAI Boar(float x, float z)
        {
            // The herd is built inactive, so the group and its tagged Nest child are complete
            // before the objects' start-up code runs on SetActive(true).
            var herd = new GameObject("Herd");
            herd.SetActive(false);
            var group = herd.AddComponent<SmartAIGroup>();
            group.CreepToSpawn = Resources.Load<GameObject>("NewAnimals/Boar");
            var nest = new GameObject("Nest", typeof(BoxCollider)) { tag = "Nest" };
            nest.transform.SetParent(herd.transform, false);
            nest.AddComponent<EnvironmentItemSource>();
            herd.SetActive(true);
            // Spawns a single boar, then places it and sets its scale to 1 so it counts as grown.
            group.SpawnAi(group.CreepToSpawn, 1, 0.5f);
            AI.SmartAI boar = group.Ai[0];
            boar.transform.position = new Vector3(x, 10f, z);
            boar.scale = 1f;
            Engine.Frames(2);
            return boar;
        }

        // weakened, it is tamed by one blow of the rod that a new game holds, equipped from its cell
        static AI.SmartAI TamedBoar()
        {
            AI.SmartAI boar = Boar(0f, 2f);
            // With health at 2, a single blow of the rod is enough to tame the boar.
            boar.Health.CurrentValue = 2;
            Tap("GameUI/bagTransform");
            Tap("GameUI/PlayerCanvas/InventoryTab/Slots/InventorySlot");
            Tap("GameUI/PlayerCanvas/ItemDescription/panel/_equipButton");
            Tap("GameUI/PlayerCanvas/Close");
            Hit();
            return boar;
        }

        static void LookAtTheLake()
        {
            // Puts him by the lake and pitches the third-person camera down 50 degrees so the
            // tools aim at the water.
            Player.transform.position = new Vector3(0f, 10f, 3f);
            PlayerAnimator.Instance.camTP.newRot.x = 50f;
            Engine.Frames(2);
        }

        [Fact]
        public void SurvivalTickDrainsFoodAndWaterAnEmptyStatHurtsAndTheHudFollows()
        {
            Game();
            // After ten seconds, Eat has fallen from its starting 1500 into the range 1478 to
            // 1491. The range allows for frame timing.
            Engine.Wait(10f);
            Assert.InRange(Player.Eat.CurrentValue, 1478, 1491);
            Assert.Equal(Player.Eat.Percents, Find<Image>("GameUI/eatImage").fillAmount, 3);
            Assert.Equal(Player.Water.Percents, Find<Image>("GameUI/waterImage").fillAmount, 3);
            // The clock hand's rotation is kept to prove that game time moves on during the wait.
            Quaternion clock = Find("GameUI/timePointer").transform.rotation;
            Player.Water.CurrentValue = 0;
            // Empty water drains health: from 100 to between 94 and 96 in five seconds, about one
            // point a second.
            Engine.Wait(5f);
            Assert.InRange(Player.Health.CurrentValue, 94, 96);
            Assert.Equal(Player.Health.CurrentValue / 100f, Find<Image>("GameUI/hpImage").fillAmount, 3);
            Assert.NotEqual(clock, Find("GameUI/timePointer").transform.rotation);
            Wallet.AddCurrency("GOLD", 120);
            Assert.Equal("120", Find<Text>("GameUI/goldCountText").text);
            // Only GOLD feeds the gold text, so SILVER leaves it at 120.
            Wallet.AddCurrency("SILVER", 7);
            Assert.Equal("120", Find<Text>("GameUI/goldCountText").text);
            NoExceptions();
        }

        [Fact]
        public void LowMadnessVeilsTheScreenAndDrownsThePlayerUntilHeJumps()
        {
            Game();
            // the new game's default stats keep the madness handler
            bool low = false;
            Signal<PlayerSignal>().Listen((action, value) => low |= action == "Madness50");
            // the new-game cutscene takes the player out of the game and back
            Player.gameObject.SetActive(false);
            Engine.Frame();
            Player.gameObject.SetActive(true);
            // The random generator is seeded so the madness effects play out the same way on each
            // run within the loop's bound.
            UnityEngine.Random.InitState(1);
            for (int i = 0; i < 30 * 300 && !GameWater.IsUnderWater; i++)
            {
                // Madness is reset to 60 every frame, holding it in the medium band while the
                // survival tick keeps lowering it.
                Player.Madness.CurrentValue = 60;
                Engine.Frame();
            }
            Assert.Equal(PlayerStats.MadnessState.MediumMadness, Player.currentMadnessState);
            Assert.True(low);
            // Medium madness shows the second veil sprite.
            Assert.Equal(InterfaceController.Instance.madnessVeils[1], Find<Image>("GameUI/madnessVeilImage").sprite);
            Assert.True(GameWater.IsUnderWater);
            // A jump brings him back up out of the water, and the lens renderer is then on.
            new Commands().Run("key Jump");
            Assert.False(GameWater.IsUnderWater);
            Assert.True(Find<Renderer>("Player/CameraPivot/FPCamera/Lens").enabled);
            NoExceptions();
        }

        [Fact]
        public void BagOpensThePlayerPanelWhoseTabsShowOneAtATime()
        {
            Game();
            int tabs = 0, fast = 0;
            Action tab = () => tabs++;
            Action<bool> opened = open => fast += open ? 1 : 0;
            EventManager.Instance.onActiveTab += tab;
            EventManager.Instance.onFastUsageOpened += opened;
            Tap("GameUI/bagTransform");
            Assert.False(Find("GameUI/GameCanvas").activeSelf);
            Tap("GameUI/PlayerCanvas/Tabs/Craft");
            // Of the four tabs, only Craft, the second, is active.
            Assert.Equal(new[] { false, true, false, false }, InterfaceController.Instance.PlayerTabs.Select(t => t.activeSelf));
            Tap("GameUI/PlayerCanvas/Close");
            Assert.True(Find("GameUI/GameCanvas").activeSelf);
            Tap(Hud + "_openFastUsage");
            EventManager.Instance.onActiveTab -= tab;
            EventManager.Instance.onFastUsageOpened -= opened;
            Assert.Equal(2, tabs);
            // fast counts only calls with open true, so 1 means the fast-usage panel was reported
            // opened once.
            Assert.Equal(1, fast);
            NoExceptions();
        }

        [Fact]
        public void ExperienceRaisesTheLevelOncePerLevel()
        {
            Game();
            int ups = 0;
            Action up = () => ups++;
            PlayerStats.onPlayerLevelUp += up;
            // 30 experience reaches level 2 once. A further 100 crosses three more thresholds to
            // level 5, with one event per level, four in total.
            PlayerStats.experience += 30;
            Assert.Equal(1, ups);
            Assert.Equal("Level 2", Find<Text>("GameUI/experienceText").text);
            PlayerStats.experience += 100;
            PlayerStats.onPlayerLevelUp -= up;
            Assert.Equal(5, PlayerStats.GetCurrentLevel());
            Assert.Equal(4, ups);
            NoExceptions();
        }

        [Fact]
        public void DamageEndsTheGameAndTheFirstDeathIsReportedOnceHealingAndRespawnRestore()
        {
            Game();
            // The attacker's transform name is what the death event reports as its reason.
            Transform wolf = new GameObject("Wolf (2)").transform;
            Player.GetDamage(50f, DamageType.Animal, wolf);
            // 50 damage halves the 100 health and shows the damage indicator, but does not end the
            // game.
            Assert.Equal(0.5f, Find<Image>("GameUI/hpImage").fillAmount, 3);
            Assert.True(Find<Image>("GameUI/damageIndicator").enabled);
            Assert.False(Find("GameUI/gameOverPanel").activeSelf);
            Player.HealUp();
            Assert.Equal(100f, Player.Health.CurrentValue);
            Vector3 spawn = Player.spawnPlace;
            // He is moved away and made hungry before dying, so the respawn's return to the spawn
            // point and to 1500 Eat can be seen.
            Player.transform.position += new Vector3(20f, 0f, 5f);
            Player.Eat.CurrentValue = 10;
            Player.GetDamage(110f, DamageType.Animal, wolf);
            // A second hit after death must not report another Death event.
            Player.GetDamage(10f, DamageType.Animal, wolf);
            Assert.True(Find("GameUI/gameOverPanel").activeSelf);
            Assert.Single(StandIn.Analytics.Events, e => e.StartsWith("CustomEvent Death {reason=Wolf"));
            // what AdvertiseService's PLAYER_RESPAWN reward does after the video (the ad itself is in AdsTests)
            Player.SetDefaultStats();
            Player.SetDefaultPosition();
            SaveController.instance.GameOver(false);
            Assert.False(Find("GameUI/gameOverPanel").activeSelf);
            Assert.Equal(spawn, Player.transform.position);
            Assert.Equal(new[] { 100f, 1500f }, new[] { Player.Health.CurrentValue, Player.Eat.CurrentValue });
            // Damage with no type or source still ends the game after a respawn.
            Player.GetDamage(200f);
            Assert.True(Find("GameUI/gameOverPanel").activeSelf);
            NoExceptions();
        }

        [Fact]
        public void EatingAFoodRaisesTheStatsAndUsesIt()
        {
            Game();
            string signal = null;
            Signal<PlayerSignal>().Listen((action, value) => signal = action + " " + value);
            Give(AllItems.RoastedMeat, 2);
            Player.Eat.CurrentValue = 1000;
            Player.Water.CurrentValue = 1000;
            Player.GetDamage(50f);
            EventManager.Instance.OnEat((int)AllItems.RoastedMeat);
            // One RoastedMeat, starting from 1000 food, 1000 water and 50 health, gives +35 food,
            // -5 water and +5 health, and uses one of the two given.
            Assert.Equal(new[] { 1035f, 995f, 55f }, new[] { Player.Eat.CurrentValue, Player.Water.CurrentValue, Player.Health.CurrentValue });
            Assert.Equal(1, Count(AllItems.RoastedMeat));
            Assert.Equal("Eat 37", signal);
            NoExceptions();
        }

        [Fact]
        public void TamingRodTamesAWeakBeastWhichGoesHungryIsFedByHandAndByTheFeederAndStarves()
        {
            Game();
            // The rod's maximum durability is 2 at level 1. Reaching level 2 makes the current
            // durability 3.
            Assert.Equal(2f, TamingRod.Instance.Durability.MaxValue);
            PlayerStats.experience += 30;
            Assert.Equal(3f, TamingRod.Instance.Durability.CurrentValue);
            string tamed = null;
            Signal<PlayerSignal>().Listen((action, value) => tamed = action == "Tame" ? value : tamed);
            AI.SmartAI boar = TamedBoar();
            Assert.Equal(boar, Player.TamedBeast);
            Assert.Equal("4", tamed);
            // While a pet is tamed the rod leaves the inventory. It comes back when the pet dies.
            Assert.Equal(0, Count(AllItems.TamingRod));

            Engine.Wait(3f);
            Assert.True(Player.BeastHunger.Percents < 1f);
            float hunger = Player.BeastHunger.CurrentValue;
            boar.Health.CurrentValue = 10;
            Give(AllItems.Banana, 2);
            // Feeding by hand adds 15 hunger and 2 health to the pet (10 becomes 12) and uses one
            // banana.
            EventManager.Instance.OnFeeding((int)AllItems.Banana);
            Assert.Equal(hunger + 15, Player.BeastHunger.CurrentValue);
            Assert.Equal(12f, boar.Health.CurrentValue);
            Assert.Equal(1, Count(AllItems.Banana));
            Give(AllItems.AutoFeed);
            // At 30 percent hunger, the feeder uses the last banana within about five seconds.
            Player.BeastHunger.CurrentValue = Player.BeastHunger.MaxValue * 0.3f;
            Engine.Wait(5.1f);
            Assert.Equal(0, Count(AllItems.Banana));
            // At zero hunger the pet dies within a second and is released. The rod returns with
            // its durability of 3 kept.
            Player.BeastHunger.CurrentValue = 0;
            Engine.Wait(1.1f);
            Assert.True(boar.isDie);
            Assert.Null(Player.TamedBeast);
            Assert.Equal(1, Count(AllItems.TamingRod));
            Assert.Equal(3f, TamingRod.Instance.Durability.CurrentValue);
            NoExceptions();
        }

        [Fact]
        public void DismissButtonLetsThePetGo()
        {
            Game();
            TamedBoar();
            // Tapping the pet's health image brings up the dismiss button.
            Tap("GameUI/petHealthImage");
            Tap("GameUI/dismissPetButton");
            Assert.Null(Player.TamedBeast);
            Assert.Equal(1, Count(AllItems.TamingRod));
            NoExceptions();
        }

        [Fact]
        public void AttackButtonSwingsTheAxeAtTheTreeShowingItsBarsAndTheAxeWearsOut()
        {
            Game();
            Equip(AllItems.Axe1);
            string signal = null;
            Signal<AttackSignal>().Listen((action, target, weapon) => signal = action + " " + target + " " + weapon);
            EnvironmentItemSource pine = Pine();
            Hit();
            // One axe blow takes 16 of the pine's 100 health, so the target bar fills to 0.84.
            Assert.Equal(100f - 16f, pine.Health.CurrentValue);
            Assert.Equal("Attack " + pine.SourceId + " 3", signal);
            Assert.Equal(98, Durability(3));
            Image bar = Find<Image>(Hud + "TargetInfo/fillBar");
            Assert.Equal(0.84f, bar.fillAmount, 3);
            Assert.Equal("Tree", Find<Text>(Hud + "TargetInfo/targetName").text);
            Assert.True(bar.enabled);
            // After five seconds with no hit, the target bar hides.
            Engine.Wait(5f);
            Assert.False(bar.enabled);
            // Removing the 98 durability that is left breaks the axe: the slot image clears, the
            // item leaves the inventory and the player is unarmed.
            EquipSystem.Instance.DisDurability(98, WeaponType.Axe);
            Assert.Equal(Color.clear, Find<Image>(Hud + "weaponSlotImage").color);
            Assert.Equal(0, Count(AllItems.Axe1));
            Assert.Equal(WeaponType.Null, PlayerAttack.instance.WeaponType);
            NoExceptions();
        }

        [Fact]
        public void BowAimsAtTheBoarAndShootsAnArrowThatHomesOnItWhileTheBowBendsOrStopsAtAWall()
        {
            Game();
            Equip(AllItems.MakeshiftWoodenBow);
            Give(AllItems.MakeshiftWoodenArrows, 3);
            Equip(AllItems.MakeshiftWoodenArrows);
            Image cross = Find<Image>(Hud + "CrossHair/root/_image");
            // The crosshair is white with no target and turns red once the boar is in view.
            Assert.Equal(Color.white, cross.color);
            AI.SmartAI boar = Boar(1f, 8f);
            Assert.Equal(Color.red, cross.color);
            // The crosshair sits on the screen point of the boar's collider centre plus its
            // offset, so it locks onto the beast.
            Vector3 at = SettingsController.Instance.FPCamera.WorldToScreenPoint(boar.rigidCollider.bounds.center + boar.PosCorrector.TransferredChildOffset);
            Assert.Equal(new Vector2(at.x, at.y), (Vector2)cross.transform.position);
            float hp = boar.Health.CurrentValue;
            Tap(Hud + "hit");
            var bend = Find<SkinnedMeshRenderer>("Player/_weaponPoint/MakeshiftWoodenBow(Clone)/String");
            float most = 0f;
            // The string's first blend shape is sampled for 20 frames. Its peak of 100 shows a
            // full draw.
            for (int i = 0; i < 20; i++) { Engine.Frame(); most = Mathf.Max(most, bend.GetBlendShapeWeight(0)); }
            Assert.Equal(100f, most);
            Engine.Wait(2f);
            // The homing arrow deals 22 damage, and the arrow count stays at 3.
            Assert.Equal(hp - 22, boar.Health.CurrentValue);
            Assert.Equal(3, Count(AllItems.MakeshiftWoodenArrows));
            Assert.Equal(78, Durability(29));
            Object.Destroy(boar.transform.parent.gameObject);
            Engine.Frames(2);
            Assert.Equal(Color.white, cross.color);
            // With the boar destroyed, the crosshair turns white and goes back to the screen
            // centre.
            Assert.Equal(new Vector3(640f, 360f, 0f), cross.transform.position);
            // with no beast in sight the arrow flies straight and stops at what it meets
            var wall = new GameObject("Wall", typeof(BoxCollider));
            // A wall 0.2 thick at z 1.3. The arrow must end between z 0.4 and 1.2, stopped before
            // it.
            wall.transform.position = new Vector3(0f, 11f, 1.3f);
            wall.transform.localScale = new Vector3(4f, 4f, 0.2f);
            Tap(Hud + "hit");
            ArrowScript arrow = null;
            // The arrow is found by type within 30 frames of the shot, then checked after four
            // seconds for being inactive.
            for (int i = 0; i < 30 && arrow == null; i++) { Engine.Frame(); arrow = Object.FindObjectOfType<ArrowScript>(); }
            Engine.Wait(4f);
            Assert.False(arrow.gameObject.activeSelf);
            Assert.InRange(arrow.transform.position.z, 0.4f, 1.2f);
            NoExceptions();
        }

        [Fact]
        public void TorchLightsUpAndBurnsDown()
        {
            Game();
            int torch = BalanceManager.NameToId("Torch");
            Equip(torch);
            Tap(Hud + "hit");
            Assert.True(Find("Player/_weaponPoint/Torch(Clone)/Light").activeSelf);
            // 3.05 seconds of burning take 3 from 120 durability, about one a second, and the HUD
            // bar shows 117 out of 120.
            Engine.Wait(3.05f);
            Assert.Equal(117, Durability(torch));
            Assert.Equal(117f / 120f, Find<Image>(Hud + "weaponDurability").fillAmount, 3);
            NoExceptions();
        }

        [Fact]
        public void RodCastIntoTheLakeLandsAFishOnATapAtTheBite()
        {
            Game();
            Equip(AllItems.CaneFishingRod);
            Equip(BalanceManager.NameToId("FishingHook"));
            LookAtTheLake();
            int bites = 0;
            Action bite = () => bites++;
            Fishing.FishingSystem.OnTutorialWaitTap += bite;
            // The longer 1.6-second wait lets the cast finish. While the line is out, looking is
            // locked.
            Hit(1.6f);
            Assert.False(PlayerAnimator.Instance.CanLook);
            // Up to seven seconds of frames are allowed for the bite, which raises the tutorial
            // tap event once.
            for (int i = 0; i < 30 * 7 && bites == 0; i++) Engine.Frame();
            Fishing.FishingSystem.OnTutorialWaitTap -= bite;
            Assert.Equal(1, bites);
            int exp = PlayerStats.experience;
            // Tapping at the bite lands the fish: +5 experience, looking unlocked again, and the
            // rod's record at 58.
            Hit(1.1f);
            Assert.Equal(exp + 5, PlayerStats.experience);
            Assert.True(PlayerAnimator.Instance.CanLook);
            Assert.Equal(58, Durability(9));
            // A new cast locks the look again, so the landing reset the rod's state.
            Hit(1.6f);
            Assert.False(PlayerAnimator.Instance.CanLook);
            NoExceptions();
        }

        [Fact]
        public void BucketFetchesWaterFromTheLakeOnly()
        {
            Game();
            Equip(AllItems.Bucket);
            Hit();
            // Away from the lake, the bucket gets nothing.
            Assert.Equal(0, Count(AllItems.Water));
            LookAtTheLake();
            Hit();
            Assert.Equal(1, Count(AllItems.Water));
            Assert.Equal(80, Durability(8));
            NoExceptions();
        }

        [Fact]
        public void EquipmentShowsOnTheDollOfTheGenderArmourAddsItsBonusesAndSlotTapsTakeThemOff()
        {
            Game();
            const string tab = "GameUI/PlayerCanvas/InventoryTab/";
            // By default the man's doll shows and wears no armour.
            Assert.Equal(new[] { true, false, false }, new[] { "ManDoll", "ManDoll/WearArmour", "WomanDoll" }.Select(d => Find(tab + d).activeSelf));
            Equip(AllItems.Axe1);
            Equip(AllItems.MakeshiftWoodenArrows);
            // Item 49 is worn as armour here, so the doll's armour part appears.
            Equip(49);
            Assert.True(Find(tab + "ManDoll/WearArmour").activeSelf);
            // The armour raises maximum health to 120 and current health to 100.4, fills the
            // armour bar and lowers run speed by 0.5.
            Assert.Equal(new[] { 120f, 100.4f, 1f }, new[] { Player.Health.MaxValue, Player.Health.CurrentValue, Find<Image>("GameUI/armorImage").fillAmount });
            Assert.Equal(-0.5f, PlayerStats.runSpeedAdditive);
            Player.GetDamage(20f);
            // 20 damage takes 17 off, from 100.4 to 83.4, so the armour absorbs 3.
            Assert.Equal(83.4f, Player.Health.CurrentValue, 3);
            Assert.Equal((int)AllItems.MakeshiftWoodenArrows, Interface_Equip.Instance.GetEquipedItemID(EquipReference.Supply));
            Player.SetWomanModel();
            // The woman model swaps both the doll and the body mesh. The equipped weapon moves to
            // her doll.
            Assert.False(Find(tab + "ManDoll").activeSelf || Find<Renderer>("Player/ManBody/Mesh").enabled);
            Assert.True(Find(tab + "WomanDoll/WearWeapon").activeSelf && Find<Renderer>("Player/WomanBody/Mesh").enabled);
            Player.SetTattooColor(new Vector3(1f, 0f, 0f));
            var tattoo = new Color(1f, 0f, 0f, 255f);
            Assert.Equal(tattoo, Find<Image>(tab + "WomanDoll/Tattoo").color);
            Assert.Equal(tattoo, Find<Renderer>("Player/WomanBody/Mesh").material.GetColor("_EmissiveColor"));

            Tap("GameUI/bagTransform");
            // Tapping an equip slot takes that item off.
            Tap(tab + "EquipWeapon");
            Tap(tab + "EquipArmour");
            Assert.Empty(Find<EquipSlot>(tab + "EquipWeapon").items);
            Assert.False(Find(tab + "WomanDoll/WearWeapon").activeSelf);
            Assert.Equal(WeaponType.Null, PlayerAttack.instance.WeaponType);
            // Taking the armour off removes every bonus: maximum health back to 100, no damage
            // reduction, empty armour bar, normal run speed.
            Assert.Equal(new[] { 100f, 0f, 0f }, new[] { Player.Health.MaxValue, Player.DamageReduce.CurrentValue, Find<Image>("GameUI/armorImage").fillAmount });
            Assert.Equal(0f, PlayerStats.runSpeedAdditive);
            Interface_Equip.Instance.UpdateBodyView(false);
            Assert.All(Interface_Equip.Instance.slots, slot => Assert.False(slot.gameObject.activeSelf));
            NoExceptions();
        }

        [Fact]
        public void SavedGameReadsBackTheMadnessStateAndTheRodsWear()
        {
            Game();
            Equip(AllItems.TamingRod);
            Boar(0f, 2f);
            // A blow on a full-health boar wears the rod without taming it. After reloading,
            // durability is 1 of 2, so the bar shows 0.5.
            Hit();
            // With madness at 0, the next stats tick sets the high madness state, which the save
            // must then hold.
            Player.Madness.CurrentValue = 0;
            Engine.Wait(1.1f);
            var loaded = PlayerStats.MadnessState.Calm;
            // raised right after the saved keys are read (onLoad), before the next stats tick
            Action read = () => loaded = Player.currentMadnessState;
            SaveController.levelLoaded += read;
            Continue();
            SaveController.levelLoaded -= read;
            Assert.Equal(PlayerStats.MadnessState.HighMadness, loaded);
            Assert.Equal(1f, TamingRod.Instance.Durability.CurrentValue);
            Assert.Equal(0.5f, Find<Image>(Hud + "weaponDurability").fillAmount);
            NoExceptions();
        }

        [Fact]
        public void SavedGameKeepsTheLevelWithoutALevelUp()
        {
            Game();
            Equip(AllItems.TamingRod);
            PlayerStats.experience += 30;
            StandIn.Analytics.Events.Clear();
            int ups = 0;
            Action up = () => ups++;
            PlayerStats.onPlayerLevelUp += up;
            // Continue reloads the saved level 2 and its effects (inventory capacity 16, rod
            // maximum 3) without raising onPlayerLevelUp or a LevelUp analytics event.
            Continue();
            PlayerStats.onPlayerLevelUp -= up;
            Assert.Equal("Level 2", Find<Text>("GameUI/experienceText").text);
            Assert.Equal(16, InventoryDB.InventoryCapacity);
            Assert.Equal(3f, TamingRod.Instance.Durability.MaxValue);
            Assert.Equal(0, ups);
            Assert.DoesNotContain(StandIn.Analytics.Events, e => e.StartsWith("LevelUp 2"));
            NoExceptions();
        }

        [Fact]
        public void JoystickWalksRunsAndCrouchesAndTheTouchPadTurnsTheView()
        {
            Game();
            var commands = new Commands();
            commands.Run("axis Vertical 1");
            // Each pass measures one second of forward movement: 1.5 walking, 3 with run on, 1.5
            // with run toggled off again, and 0.75 crouched. The range allows 0.1 short of the
            // speed and 0.01 over.
            foreach (var (toggle, speed) in new[] { ("", 1.5f), ("runToggle", 3f), ("runToggle", 1.5f), ("crouchToggle", 0.75f) })
            {
                if (toggle != "") Tap("GameUI/" + toggle);
                float z = Player.transform.position.z;
                Engine.Wait(1f);
                Assert.InRange(Player.transform.position.z - z, speed - 0.1f, speed + 0.01f);
            }
            commands.Run("axis Vertical 0");
            commands.Run("key Jump");
            // The jump lifts him above 10.1 at once, and two seconds later he stands at 10 again.
            Assert.True(Player.transform.position.y > 10.1f);
            Engine.Wait(2f);
            Assert.Equal(10f, Player.transform.position.y, 2);
            // Half a second of Mouse X turns the view. The extra second lets the turn settle, and
            // both the camera pivot and the body end at 60 degrees.
            commands.Run("axis Mouse X 1");
            Engine.Wait(0.5f);
            commands.Run("axis Mouse X 0");
            Engine.Wait(1f);
            Assert.Equal(60f, Find("Player/CameraPivot").transform.eulerAngles.y, 0);
            Assert.Equal(60f, Player.transform.eulerAngles.y, 0);
            // Switching the player controls off hides the joystick.
            InterfaceController.Instance._playerControls.SetAcive(false);
            Assert.False(Find(Hud + "joystick").activeSelf);
            NoExceptions();
        }

        [Fact]
        public void WalkingIntoTheSeaSwitchesToSwimmingDivingAndComingUpWetsTheLensAndTheBeachLeadsOut()
        {
            Game();
            var commands = new Commands();
            var swimIK = Find<FullBodyBipedIK>("Player/SwimIK");
            var bodyIK = Find<FullBodyBipedIK>("Player/BodyIK");
            var swimming = Find<Animator>("Player");
            // the sea lies south: the player turns round and walks down the beach into the water
            commands.Run("axis Mouse X 1");
            Engine.Wait(1.5f);
            commands.Run("axis Mouse X 0");
            commands.Run("axis Vertical 1");
            Until(() => swimming.GetBool("Swim"), 30f);
            Engine.Wait(1f);
            // Swimming turns gravity off and lays the body capsule along its z axis (direction 2),
            // and the swim IK takes over from the body IK.
            Assert.False(Find<Rigidbody>("Player/Body").useGravity);
            Assert.Equal(2, Find<CapsuleCollider>("Player/Body").direction);
            Assert.True(swimIK.solver.IKPositionWeight > 0.99f && bodyIK.solver.IKPositionWeight < 0.01f);
            // taken out of the game and back while he swims, he swims on
            Find("Player").SetActive(false);
            Engine.Frame();
            Find("Player").SetActive(true);

            // looking down he dives; looking up he comes up, and the lens stays wet for a while
            commands.Run("axis Mouse Y -1");
            Engine.Wait(0.5f);
            commands.Run("axis Mouse Y 0");
            Until(() => GameWater.IsUnderWater, 20f);
            commands.Run("axis Mouse Y 1");
            Engine.Wait(1f);
            commands.Run("axis Mouse Y 0");
            Until(() => !GameWater.IsUnderWater, 10f);
            var lens = Find<AquaLens>("Player/CameraPivot/FPCamera/Lens");
            // The lens material comes from a private field, and its texture table from the
            // material's m_Textures, to see which spray frame is showing.
            var material = (Material)Field(lens, "airLensMaterial");
            Engine.Wait(2.6f);
            Assert.True(lens.GetComponent<Renderer>().enabled);
            // 2.6 seconds after surfacing, the fourth spray frame is on the lens. By 3.8 seconds
            // the renderer is off and the cutout is at or below zero.
            Assert.Equal(lens.sprayFrames[3], ((Dictionary<string, Texture>)Field(material, "m_Textures"))["_Normal"]);
            Engine.Wait(1.2f);
            Assert.False(lens.GetComponent<Renderer>().enabled);
            Assert.True(material.GetFloat("_Cutout") <= 0f);
            // a lens turned off while it dries dries again when next asked
            EventManager.Instance.RaiseOnDryLense();
            Engine.Wait(0.5f);
            lens.gameObject.SetActive(false);
            lens.gameObject.SetActive(true);
            EventManager.Instance.RaiseOnDryLense();
            Engine.Wait(4f);
            Assert.False(lens.GetComponent<Renderer>().enabled);

            // looking ahead again he swims back north and walks up the beach
            commands.Run("axis Mouse Y -1");
            Engine.Wait(0.5f);
            commands.Run("axis Mouse Y 0");
            commands.Run("axis Mouse X 1");
            Engine.Wait(1.5f);
            commands.Run("axis Mouse X 0");
            // Up to 60 seconds are allowed to leave the water. On land, gravity and the body IK
            // are back and he stands above y 7.5.
            Until(() => !swimming.GetBool("Swim"), 60f);
            Engine.Wait(1f);
            Assert.True(Find<Rigidbody>("Player/Body").useGravity);
            Assert.True(swimIK.solver.IKPositionWeight < 0.01f && bodyIK.solver.IKPositionWeight > 0.99f);
            Assert.True(Player.transform.position.y > 7.5f);
            NoExceptions();
        }

        [Fact]
        public void HeadCameraTouchingAWallUnbendsTheLook()
        {
            Game();
            var wall = new GameObject("Wall", typeof(BoxCollider));
            // A wall 0.3 ahead at head height makes the head camera unbend within 0.1 seconds.
            // Moving the wall to 5 undoes it.
            wall.transform.position = new Vector3(0f, 11.6f, 0.3f);
            Engine.Wait(0.1f);
            Assert.True(PlayerAnimator.Instance.Unbend);
            wall.transform.position = new Vector3(0f, 11.6f, 5f);
            Engine.Wait(0.1f);
            Assert.False(PlayerAnimator.Instance.Unbend);
            NoExceptions();
        }

        [Fact]
        public void SleepingInABedAtNightSkipsTimeAndRestoresHealth()
        {
            Game();
            string slept = null;
            float madness = 0f;
            // Madness is read as the sleep ends: the survival tick (-2 a second) may run before the assert.
            Signal<PlayerSignal>().Listen((action, value) => { if (action == "Sleep") { slept = value; madness = Player.Madness.CurrentValue; } });
            var bed = Object.Instantiate(Resources.Load<GameObject>("Items/Bed"), new Vector3(0.5f, 10f, 0.5f), Quaternion.identity);
            Player.GetDamage(60f);
            // At day time 1000 the bed does nothing, so health stays at 40 after 60 damage.
            SunController.Instance.CurrentDayTime = 1000;
            bed.GetComponent<SleepingPlace>().Use();
            Engine.Frames(2);
            Assert.Equal(40f, Player.Health.CurrentValue);
            SunController.Instance.CurrentDayTime = 100;
            // At 100 it is night. skipped is the game time 800 ahead, and the sleep must carry the
            // clock past it.
            DateTime date = SunController.Instance.Cycle.DateTime, skipped = SunController.Instance.GetGameTimerTime(800f);
            Engine.Frames(2);
            Tap(Hud + "use");
            // The screen fades within 1.2 seconds. By 2.7 seconds health is full and the sleep
            // signal has been sent, and by 4.2 seconds the fade is gone.
            Engine.Wait(1.2f);
            Assert.True(Find<Image>("GameUI/screenFade").enabled);
            Engine.Wait(1.5f);
            Assert.Equal(100f, Player.Health.CurrentValue);
            Assert.Equal(750f, madness);
            Assert.Equal("1", slept);
            Assert.True(SunController.Instance.Cycle.DateTime > skipped);
            Engine.Wait(1.5f);
            Assert.False(Find<Image>("GameUI/screenFade").enabled);
            NoExceptions();
        }

        [Fact]
        public void TeleportConfirmedBringsThePlayerHomeAfterFifteenStillSecondsThenCoolsDown()
        {
            Game();
            Vector3 home = Player.spawnPlace;
            Player.transform.position = new Vector3(30f, 10f, 30f);
            Tap(Hud + "Teleport");
            Tap("GameUI/ErrorDialog/_panel/_okButton");
            // The first confirmed teleport is cancelled by a two-frame step forward during its
            // countdown.
            Engine.Wait(5f);
            new Commands().Run("axis Vertical 1");
            Engine.Frames(2);
            new Commands().Run("axis Vertical 0");
            Tap(Hud + "Teleport");
            Tap("GameUI/ErrorDialog/_panel/_okButton");
            // A confirmed teleport shows the crosshair's fill circle while he stands still.
            Assert.True(Find<CrossHairIndicator>(Hud + "CrossHair").FillСircle.gameObject.activeSelf);
            Engine.Wait(15.1f);
            Assert.Equal(home, Player.transform.position);
            // After arrival, the button shows the cooldown counting down from 30 minutes, and a
            // tap opens no dialog.
            Assert.Equal("29:59", Find<Text>(Hud + "Teleport/_teleportationTimer").text);
            Tap(Hud + "Teleport");
            Assert.False(Find("GameUI/ErrorDialog/_panel").activeSelf);
            // The cooldown survives a reload: the timer is still shown and the image is red.
            Continue();
            Assert.True(Find(Hud + "Teleport/_teleportationTimer").activeSelf);
            Assert.Equal(Color.red, Find<Image>(Hud + "Teleport/_teleportationImage").color);
            NoExceptions();
        }

        [Fact]
        public void MapButtonOpensTheMapWhoseCameraFollowsThePlayer()
        {
            // a follower that wakes before the player is there follows him, from where it stood, once he comes
            GameObject follower = null;
            // Subscribed before the game starts so the follower is made when the loading scene
            // arrives. The null check creates it once, and DontDestroyOnLoad carries it into the
            // game scene.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
            {
                if (scene.name != "loadingScene" || follower != null) return;
                follower = new GameObject("Follower");
                follower.transform.position = new Vector3(0f, 80f, 0f);
                follower.AddComponent<SimpleFollow>();
                Object.DontDestroyOnLoad(follower);
            };
            Game();
            var opened = new List<bool>();
            Action<bool> listen = opened.Add;
            EventManager.Instance.onMapOpened += listen;
            Tap(Hud + "MapButton");
            Assert.True(Find("GameUI/Map").activeSelf);
            Tap("GameUI/Map/Close");
            EventManager.Instance.onMapOpened -= listen;
            Assert.False(Find("GameUI/Map").activeSelf);
            // Opening reports true and closing reports false, in that order.
            Assert.Equal(new[] { true, false }, opened);
            Player.transform.position = new Vector3(12f, 10f, -7f);
            Engine.Frame();
            // The map camera sits 60 above the player at his x and z. The follower moves to his x
            // and z but stays at the height of 80 it was created with.
            Assert.Equal(new Vector3(12f, 70f, -7f), Find("MapCamera").transform.position);
            Assert.Equal(new Vector3(12f, 80f, -7f), follower.transform.position);
            NoExceptions();
        }
    }
}
