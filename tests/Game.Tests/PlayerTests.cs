using System.Linq;
using GameEvents;
using GameItems;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The player's jobs (P9) in the game scene the host builds: stats, HUD, weapons, equipment, pet, sleep, teleport.</summary>
    public class PlayerTests : GameTest
    {
        static PlayerStats Player { get { return PlayerStats.instance; } }

        /// <summary>A new game from the menu, the player started.</summary>
        static void NewGame()
        {
            StartTests.NewGame();
            Engine.Frames(5);
        }

        static void Give(AllItems item, int count = 1) { InventoryDB.inventoryDB.AddItem((int)item, count, ItemSource.Null); }

        static int Count(AllItems item)
        {
            InventoryDB_Record record = InventoryDB.inventoryDB.GetRecord((int)item);
            return record == null ? 0 : record.count;
        }

        /// <summary>Equips as the item panel's Equip button does.</summary>
        static void Equip(AllItems item) { Equip((int)item); }

        static void Equip(int id)
        {
            InventoryDB.inventoryDB.AddItem(id, 1, ItemSource.Null);
            EventManager.Instance.OnEquip(id);
        }

        /// <summary>A source of the world in front of the player's eyes.</summary>
        static EnvironmentItemSource Source(string name, float distance)
        {
            var go = new GameObject(name, typeof(BoxCollider));
            go.transform.position = new Vector3(0f, 11.6f, distance + 0.5f);
            var source = go.AddComponent<EnvironmentItemSource>();
            Engine.Frame();
            return source;
        }

        static T Signal<T>() { return Find<Zenject.SceneContext>("SceneContext").Container.Resolve<T>(); }

        /// <summary>A boar of a herd near the player (in front by default).</summary>
        static AI.SmartAI Boar(float x = 0f, float z = 6f)
        {
            var herd = new GameObject("Herd");
            herd.SetActive(false);
            herd.transform.position = new Vector3(x, 10f, z);
            var group = herd.AddComponent<SmartAIGroup>();
            group.CreepToSpawn = Resources.Load<GameObject>("NewAnimals/Boar");
            var nest = new GameObject("Nest", typeof(BoxCollider)) { tag = "Nest" };
            nest.transform.SetParent(herd.transform, false);
            nest.AddComponent<EnvironmentItemSource>();
            herd.SetActive(true);
            group.SpawnAi(group.CreepToSpawn, 1, 0.5f);
            AI.SmartAI boar = group.Ai[0];
            boar.transform.position = new Vector3(x, 10f, z);
            boar.scale = 1f;
            Engine.Frames(2);
            return boar;
        }

        /// <summary>Tames the beast with the rod: weakened first, one blow of the rod fills its taming bar.</summary>
        static AI.SmartAI TamedBoar()
        {
            AI.SmartAI boar = Boar(0f, 2f);
            boar.Health.CurrentValue = 2;
            Equip(AllItems.TamingRod);
            StartTests.Tap("GameUI/GameCanvas/hit");
            Engine.Wait(1f);
            return boar;
        }

        /// <summary>Stands at the lake's shore looking down at the water.</summary>
        static void LookAtTheLake()
        {
            Player.transform.position = new Vector3(0f, 10f, 3f);
            PlayerAnimator.Instance.camTP.newRot.x = 50f;
            Engine.Frames(2);
        }

        [Fact]
        public void SurvivalTickDrainsFoodAndWaterAndAnEmptyStatHurts()
        {
            NewGame();
            Engine.Wait(10f);
            Assert.InRange(Player.Eat.CurrentValue, 1500 - 22, 1500 - 9);
            Assert.InRange(Player.Water.CurrentValue, 1500 - 22, 1500 - 9);
            Assert.Equal(Player.Eat.Percents, Find<Image>("GameUI/eatImage").fillAmount, 3);
            Assert.Equal(Player.Water.Percents, Find<Image>("GameUI/waterImage").fillAmount, 3);

            Player.Water.CurrentValue = 0;
            Engine.Wait(5f);
            Assert.InRange(Player.Health.CurrentValue, 94, 96);
            Assert.Equal(Player.Health.CurrentValue / 100f, Find<Image>("GameUI/hpImage").fillAmount, 3);
            NoExceptions();
        }

        [Fact]
        public void NoMadnessVeilsTheScreenAndDrownsThePlayerUntilHeJumps()
        {
            NewGame();
            Player.Madness.CurrentValue = 0;
            Engine.Wait(1.5f);
            Assert.Equal(PlayerStats.MadnessState.HighMadness, Player.currentMadnessState);
            Image veil = Find<Image>("GameUI/madnessVeilImage");
            Assert.True(veil.enabled);
            Assert.Equal(InterfaceController.Instance.madnessVeils[2], veil.sprite);

            UnityEngine.Random.InitState(1);
            for (int i = 0; i < 30 * 300 && !GameWater.IsUnderWater; i++) Engine.Frame();
            Assert.True(GameWater.IsUnderWater);
            new Commands().Run("key Jump");
            Engine.Frames(2);
            Assert.False(GameWater.IsUnderWater);
            Assert.True(Find<Renderer>("Player/CameraPivot/FPCamera/Lens").enabled);
            NoExceptions();
        }

        [Fact]
        public void HudShowsGoldAndTurnsTheClock()
        {
            NewGame();
            Wallet.AddCurrency("GOLD", 120);
            Assert.Equal("120", Find<Text>("GameUI/goldCountText").text);
            Quaternion before = Find("GameUI/timePointer").transform.rotation;
            Engine.Wait(2f);
            Assert.NotEqual(before, Find("GameUI/timePointer").transform.rotation);
            NoExceptions();
        }

        [Fact]
        public void InventoryButtonOpensThePlayerPanelAndItsTabsShowOneAtATime()
        {
            NewGame();
            int tabs = 0, fast = 0;
            System.Action tab = () => tabs++;
            System.Action<bool> opened = open => fast += open ? 1 : 0;
            EventManager.Instance.onActiveTab += tab;
            EventManager.Instance.onFastUsageOpened += opened;
            try
            {
                StartTests.Tap("GameUI/GameCanvas/InventoryButton");
                Assert.True(Find("GameUI/PlayerCanvas").activeSelf);
                Assert.False(Find("GameUI/GameCanvas").activeSelf);
                StartTests.Tap("GameUI/PlayerCanvas/Tabs/CraftTab");
                Assert.Equal(new[] { false, true, false, false }, InterfaceController.Instance.PlayerTabs.Select(t => t.activeSelf));
                Assert.Equal(1, tabs);
                StartTests.Tap("GameUI/PlayerCanvas/CloseButton");
                Assert.True(Find("GameUI/GameCanvas").activeSelf);
                StartTests.Tap("GameUI/GameCanvas/_openFastUsage");
                Assert.Equal(1, fast);
            }
            finally
            {
                EventManager.Instance.onActiveTab -= tab;
                EventManager.Instance.onFastUsageOpened -= opened;
            }
            NoExceptions();
        }

        [Fact]
        public void ExperienceRaisesTheLevelOncePerLevel()
        {
            NewGame();
            int ups = 0;
            System.Action up = () => ups++;
            PlayerStats.onPlayerLevelUp += up;
            try
            {
                PlayerStats.experience += 30;
                Assert.Equal(2, PlayerStats.GetCurrentLevel());
                Assert.Equal(1, ups);
                Assert.Equal("Level 2", Find<Text>("GameUI/experienceText").text);
                PlayerStats.experience += 100;
                Assert.Equal(5, PlayerStats.GetCurrentLevel());
                Assert.Equal(4, ups);
            }
            finally { PlayerStats.onPlayerLevelUp -= up; }
            NoExceptions();
        }

        [Fact]
        public void DamageEndsTheGameOnceAndTheFirstDeathIsReported()
        {
            NewGame();
            Transform wolf = new GameObject("Wolf (2)").transform;
            Player.GetDamage(50f, DamageType.Animal, wolf);
            Assert.Equal(50f, Player.Health.CurrentValue);
            Assert.Equal(0.5f, Find<Image>("GameUI/hpImage").fillAmount, 3);
            Assert.True(Find<Image>("GameUI/damageIndicator").enabled);
            Assert.False(Find("GameUI/gameOverPanel").activeSelf);
            Player.GetDamage(60f, DamageType.Animal, wolf);
            Player.GetDamage(10f, DamageType.Animal, wolf);
            Assert.True(Find("GameUI/gameOverPanel").activeSelf);
            Assert.Single(Analytics.Events, e => e.StartsWith("CustomEvent Death {reason=Wolf"));
            NoExceptions();
        }

        [Fact]
        public void RespawnRewardRestoresTheStatsAtTheSpawnPlaceAndHealingAddsHalf()
        {
            NewGame();
            Vector3 spawn = Player.spawnPlace;
            Player.transform.position += new Vector3(20f, 0f, 5f);
            Player.Eat.CurrentValue = 10;
            Player.GetDamage(200f);
            Assert.True(Find("GameUI/gameOverPanel").activeSelf);
            // what AdvertiseService's PLAYER_RESPAWN reward does after the video
            Player.SetDefaultStats();
            Player.SetDefaultPosition();
            SaveController.instance.GameOver(false);
            Assert.False(Find("GameUI/gameOverPanel").activeSelf);
            Assert.Equal(spawn, Player.transform.position);
            Assert.Equal(100f, Player.Health.CurrentValue);
            Assert.Equal(1500f, Player.Eat.CurrentValue);
            Player.GetDamage(70f);
            Player.HealUp();
            Assert.Equal(80f, Player.Health.CurrentValue);
            Player.GetDamage(200f);
            Assert.True(Find("GameUI/gameOverPanel").activeSelf);
            NoExceptions();
        }

        [Fact]
        public void EatingAFoodRaisesTheStatsAndUsesIt()
        {
            NewGame();
            string signal = null;
            System.Action<string, string> listen = (action, value) => signal = action + " " + value;
            Signal<PlayerSignal>().Listen(listen);
            Give(AllItems.RoastedMeat, 2);
            Player.Eat.CurrentValue = 1000;
            Player.Water.CurrentValue = 1000;
            Player.GetDamage(50f);
            EventManager.Instance.OnEat((int)AllItems.RoastedMeat);
            Assert.Equal(1035f, Player.Eat.CurrentValue);
            Assert.Equal(995f, Player.Water.CurrentValue);
            Assert.Equal(55f, Player.Health.CurrentValue);
            Assert.Equal(1, Count(AllItems.RoastedMeat));
            Assert.Equal("Eat 37", signal);
            NoExceptions();
        }

        [Fact]
        public void TamingRodTamesAWeakBeastWhichThenGoesHungryFedAndDismissed()
        {
            NewGame();
            Assert.Equal(2f, TamingRod.Instance.Durability.MaxValue);
            PlayerStats.experience += 30;
            Assert.Equal(3f, TamingRod.Instance.Durability.CurrentValue);
            string signal = null;
            System.Action<string, string> listen = (action, value) => signal = action == "Tame" ? value : signal;
            Signal<PlayerSignal>().Listen(listen);

            AI.SmartAI boar = TamedBoar();
            Assert.Equal(boar, Player.TamedBeast);
            Assert.True(boar.InLove);
            Assert.Equal("4", signal);
            Assert.Equal(0, Count(AllItems.TamingRod));
            Assert.Equal(WeaponType.Null, PlayerAttack.instance.WeaponType);

            Engine.Wait(3f);
            Assert.True(Player.BeastHunger.Percents < 1f);
            float hunger = Player.BeastHunger.CurrentValue;
            boar.Health.CurrentValue = 10;
            Give(AllItems.Banana, 2);
            EventManager.Instance.OnFeeding((int)AllItems.Banana);
            Assert.Equal(hunger + 15, Player.BeastHunger.CurrentValue);
            Assert.Equal(12f, boar.Health.CurrentValue);
            Assert.Equal(1, Count(AllItems.Banana));

            StartTests.Tap("GameUI/petHealthImage");
            StartTests.Tap("GameUI/dismissPetButton");
            Assert.Null(Player.TamedBeast);
            Assert.Equal(1, Count(AllItems.TamingRod));
            Assert.Equal(3f, TamingRod.Instance.Durability.CurrentValue);
            NoExceptions();
        }

        [Fact]
        public void AutoFeederFeedsAHungryPetAndAStarvedPetDies()
        {
            NewGame();
            AI.SmartAI boar = TamedBoar();
            Give(AllItems.AutoFeed);
            Give(AllItems.Banana);
            Player.BeastHunger.CurrentValue = Player.BeastHunger.MaxValue * 0.3f;
            Engine.Wait(5.1f);
            Assert.Equal(0, Count(AllItems.Banana));
            Player.BeastHunger.CurrentValue = 0;
            Engine.Wait(1.1f);
            Assert.Null(Player.TamedBeast);
            Assert.True(boar.isDie);
            NoExceptions();
        }

        [Fact]
        public void BowShootsAnArrowThatHomesOnTheBoarWhileTheBowBends()
        {
            NewGame();
            Equip(AllItems.MakeshiftWoodenBow);
            Give(AllItems.MakeshiftWoodenArrows, 4);
            EventManager.Instance.OnEquip((int)AllItems.MakeshiftWoodenArrows);
            AI.SmartAI boar = Boar(0f, 8f);
            float hp = boar.Health.CurrentValue;
            StartTests.Tap("GameUI/GameCanvas/hit");
            var bend = Find<SkinnedMeshRenderer>("Player/_weaponPoint/MakeshiftWoodenBow(Clone)/String");
            float most = 0f;
            for (int i = 0; i < 20; i++) { Engine.Frame(); most = Mathf.Max(most, bend.GetBlendShapeWeight(0)); }
            Assert.Equal(100f, most);
            Engine.Wait(2f);
            Assert.Equal(hp - 22, boar.Health.CurrentValue);
            Assert.Equal(3, Count(AllItems.MakeshiftWoodenArrows));
            Assert.Equal(78, InventoryDB.inventoryDB.GetRecord((int)AllItems.MakeshiftWoodenBow).durability);
            NoExceptions();
        }

        [Fact]
        public void ArrowStopsAtAWallAndIsPutAway()
        {
            NewGame();
            Equip(AllItems.MakeshiftWoodenBow);
            Give(AllItems.MakeshiftWoodenArrows, 2);
            EventManager.Instance.OnEquip((int)AllItems.MakeshiftWoodenArrows);
            var wall = new GameObject("Wall", typeof(BoxCollider));
            wall.transform.position = new Vector3(0f, 11f, 1.3f);
            wall.transform.localScale = new Vector3(4f, 4f, 0.2f);
            StartTests.Tap("GameUI/GameCanvas/hit");
            ArrowScript arrow = null;
            for (int i = 0; i < 30 && arrow == null; i++) { Engine.Frame(); arrow = Object.FindObjectOfType<ArrowScript>(); }
            Engine.Wait(4f);
            Assert.False(arrow.gameObject.activeSelf);
            Assert.InRange(arrow.transform.position.z, 0.4f, 1.2f);
            NoExceptions();
        }

        [Fact]
        public void TorchLightsUpAndBurnsDown()
        {
            NewGame();
            Equip(BalanceManager.NameToId("Torch"));
            StartTests.Tap("GameUI/GameCanvas/hit");
            GameObject light = Find("Player/_weaponPoint/Torch(Clone)/Light");
            Assert.True(light.activeSelf);
            Engine.Wait(3.05f);
            Assert.Equal(117, InventoryDB.inventoryDB.GetRecord(BalanceManager.NameToId("Torch")).durability);
            Assert.Equal(117f / 120f, Find<Image>("GameUI/GameCanvas/weaponDurability").fillAmount, 3);
            NoExceptions();
        }

        [Fact]
        public void RodCastIntoTheLakeLandsAFishOnATapAtTheBite()
        {
            NewGame();
            Equip(AllItems.CaneFishingRod);
            Equip(BalanceManager.NameToId("FishingHook"));
            LookAtTheLake();
            int bites = 0;
            System.Action bite = () => bites++;
            Fishing.FishingSystem.OnTutorialWaitTap += bite;
            try
            {
                StartTests.Tap("GameUI/GameCanvas/hit");
                Engine.Wait(1.6f);
                Assert.False(PlayerAnimator.Instance.CanLook);
                for (int i = 0; i < 30 * 7 && bites == 0; i++) Engine.Frame();
                Assert.Equal(1, bites);
                int exp = PlayerStats.experience;
                StartTests.Tap("GameUI/GameCanvas/hit");
                Assert.Equal(exp + 5, PlayerStats.experience);
                Assert.True(PlayerAnimator.Instance.CanLook);
                Engine.Wait(1.1f);
                Assert.Equal(58, InventoryDB.inventoryDB.GetRecord((int)AllItems.CaneFishingRod).durability);
                // the rod can be cast again
                StartTests.Tap("GameUI/GameCanvas/hit");
                Engine.Wait(1.6f);
                Assert.False(PlayerAnimator.Instance.CanLook);
            }
            finally { Fishing.FishingSystem.OnTutorialWaitTap -= bite; }
            NoExceptions();
        }

        [Fact]
        public void BucketFetchesWaterFromTheLakeOnly()
        {
            NewGame();
            Equip(AllItems.Bucket);
            StartTests.Tap("GameUI/GameCanvas/hit");
            Engine.Wait(1f);
            Assert.Equal(0, Count(AllItems.Water));
            LookAtTheLake();
            StartTests.Tap("GameUI/GameCanvas/hit");
            Engine.Wait(1f);
            Assert.Equal(1, Count(AllItems.Water));
            Assert.Equal(80, InventoryDB.inventoryDB.GetRecord((int)AllItems.Bucket).durability);
            NoExceptions();
        }

        [Fact]
        public void CrosshairTurnsRedAndMovesOntoABeastInReach()
        {
            NewGame();
            Equip(AllItems.MakeshiftStoneSpear);
            Image cross = Find<Image>("GameUI/GameCanvas/CrossHair/root/_image");
            Engine.Frame();
            Assert.Equal(Color.white, cross.color);
            AI.SmartAI boar = Boar(0.6f, 2f);
            Assert.Equal(Color.red, cross.color);
            Vector3 at = SettingsController.Instance.FPCamera.WorldToScreenPoint(boar.transform.position + Vector3.up);
            Assert.Equal(at.x, cross.transform.position.x, 1);
            Assert.Equal(at.y, cross.transform.position.y, 1);
            Object.Destroy(boar.transform.parent.gameObject);
            Engine.Frames(2);
            Assert.Equal(Color.white, cross.color);
            Assert.Equal(new Vector3(640f, 360f, 0f), cross.transform.position);
            NoExceptions();
        }

        [Fact]
        public void AttackButtonSwingsTheAxeAtTheTreeAndShowsItsBarsForFiveSeconds()
        {
            NewGame();
            Equip(AllItems.Axe1);
            string signal = null;
            System.Action<string, string, string> listen = (action, target, weapon) => signal = action + " " + target + " " + weapon;
            Signal<AttackSignal>().Listen(listen);
            EnvironmentItemSource pine = Source("Pine", 1f);
            StartTests.Tap("GameUI/GameCanvas/hit");
            Engine.Wait(1f);
            Assert.Equal(100f - 16f, pine.Health.CurrentValue);
            Assert.Equal("Attack " + pine.SourceId + " 3", signal);
            Assert.Equal(98, InventoryDB.inventoryDB.GetRecord((int)AllItems.Axe1).durability);
            Image bar = Find<Image>("GameUI/GameCanvas/TargetInfo/fillBar");
            Assert.True(bar.enabled);
            Assert.Equal(0.84f, bar.fillAmount, 3);
            Assert.Equal("Tree", Find<Text>("GameUI/GameCanvas/TargetInfo/targetName").text);
            Engine.Wait(5f);
            Assert.False(bar.enabled);
            NoExceptions();
        }

        [Fact]
        public void WeaponSlotShowsTheWearAndIsClearedWhenTheWeaponBreaks()
        {
            NewGame();
            Equip(AllItems.Axe1);
            Image slot = Find<Image>("GameUI/GameCanvas/weaponSlotImage");
            Image fill = Find<Image>("GameUI/GameCanvas/weaponDurability");
            Assert.Equal(Color.white, slot.color);
            Assert.Equal(1f, fill.fillAmount);
            EquipSystem.Instance.DisDurability(40, WeaponType.Axe);
            Assert.Equal(0.6f, fill.fillAmount, 3);
            EquipSystem.Instance.DisDurability(60, WeaponType.Axe);
            Assert.Equal(Color.clear, slot.color);
            Assert.Equal(0f, fill.fillAmount);
            Assert.Equal(0, Count(AllItems.Axe1));
            Assert.Equal(WeaponType.Null, PlayerAttack.instance.WeaponType);
            NoExceptions();
        }

        [Fact]
        public void EquippedItemsShowOnTheDollAndASlotTapTakesThemOff()
        {
            NewGame();
            Equip(AllItems.Axe1);
            Equip((int)AllItems.MakeshiftWoodenArrows);
            StartTests.Tap("GameUI/GameCanvas/InventoryButton");
            EquipSlot weapon = Find<EquipSlot>("GameUI/PlayerCanvas/InventoryTab/EquipWeapon");
            Assert.Equal((int)AllItems.Axe1, weapon.items[0].id);
            Assert.True(Find("GameUI/PlayerCanvas/InventoryTab/ManDoll/WearWeapon").activeSelf);
            Assert.Equal((int)AllItems.MakeshiftWoodenArrows, Interface_Equip.Instance.GetEquipedItemID(EquipReference.Supply));
            StartTests.Tap("GameUI/PlayerCanvas/InventoryTab/EquipWeapon");
            Assert.Empty(weapon.items);
            Assert.False(Find("GameUI/PlayerCanvas/InventoryTab/ManDoll/WearWeapon").activeSelf);
            Assert.False(EquipSystem.Instance.equipedItems.ContainsKey(EquipReference.Weapon));
            Assert.Equal(WeaponType.Null, PlayerAttack.instance.WeaponType);
            Assert.Equal(1, Count(AllItems.Axe1));
            Interface_Equip.Instance.UpdateBodyView(false);
            Assert.All(Interface_Equip.Instance.slots, slot => Assert.False(slot.gameObject.activeSelf));
            NoExceptions();
        }

        [Fact]
        public void ArmourRaisesMaxHealthAndReducesDamageUntilTakenOff()
        {
            NewGame();
            Equip(49);
            Assert.Equal(120f, Player.Health.MaxValue);
            Assert.Equal(100.4f, Player.Health.CurrentValue, 3);
            Assert.Equal(-0.5f, PlayerStats.runSpeedAdditive);
            Assert.Equal(1f, Find<Image>("GameUI/armorImage").fillAmount);
            Player.GetDamage(20f);
            Assert.Equal(83.4f, Player.Health.CurrentValue, 3);
            StartTests.Tap("GameUI/GameCanvas/InventoryButton");
            StartTests.Tap("GameUI/PlayerCanvas/InventoryTab/EquipArmour");
            Assert.Equal(100f, Player.Health.MaxValue);
            Assert.Equal(0f, Player.DamageReduce.CurrentValue, 3);
            Assert.Equal(0f, PlayerStats.runSpeedAdditive);
            Assert.Equal(0f, Find<Image>("GameUI/armorImage").fillAmount);
            NoExceptions();
        }

        [Fact]
        public void GenderSwapsBodyAndDollAndTheTattooTakesItsColour()
        {
            NewGame();
            Player.SetWomanModel();
            Assert.True(Find("GameUI/PlayerCanvas/InventoryTab/WomanDoll").activeSelf);
            Assert.False(Find("GameUI/PlayerCanvas/InventoryTab/ManDoll").activeSelf);
            Assert.True(Find<Renderer>("Player/WomanBody/Mesh").enabled);
            Assert.False(Find<Renderer>("Player/ManBody/Mesh").enabled);
            Player.SetTattooColor(new Vector3(1f, 0f, 0f));
            Color tattoo = new Color(1f, 0f, 0f, 255f);
            Assert.Equal(tattoo, Find<Image>("GameUI/PlayerCanvas/InventoryTab/WomanDoll/Tattoo").color);
            Assert.Equal(tattoo, Find<Renderer>("Player/WomanBody/Mesh").material.GetColor("_EmissiveColor"));
            NoExceptions();
        }

        [Fact]
        public void MadnessStateIsSavedAndReadBackOnLoad()
        {
            NewGame();
            Player.Madness.CurrentValue = 0;
            Engine.Wait(1.1f);
            Engine.Quit();
            Engine.Reset(true);
            Start();
            StartTests.Tap("Menu/Load");
            PlayerStats.MadnessState loaded = PlayerStats.MadnessState.Calm;
            System.Action read = () => loaded = PlayerStats.instance.currentMadnessState;
            SaveController.levelLoaded += read;
            try
            {
                StartTests.Tap("LoadPanel/Slot0");
                StartTests.Play(10);
            }
            finally { SaveController.levelLoaded -= read; }
            Assert.Equal(PlayerStats.MadnessState.HighMadness, loaded);
            NoExceptions();
        }

        [Fact]
        public void JoystickWalksRunsAndCrouchesAndTheTouchPadTurnsTheView()
        {
            NewGame();
            var commands = new Commands();
            float z = Player.transform.position.z;
            commands.Run("axis Vertical 1");
            Engine.Wait(1f);
            Assert.InRange(Player.transform.position.z - z, 1.4f, 1.51f);
            StartTests.Tap("GameUI/runToggle");
            z = Player.transform.position.z;
            Engine.Wait(1f);
            Assert.InRange(Player.transform.position.z - z, 2.9f, 3.01f);
            StartTests.Tap("GameUI/runToggle");
            StartTests.Tap("GameUI/crouchToggle");
            z = Player.transform.position.z;
            Engine.Wait(1f);
            Assert.InRange(Player.transform.position.z - z, 0.7f, 0.76f);
            commands.Run("axis Vertical 0");
            commands.Run("key Jump");
            Assert.True(Player.transform.position.y > 10.1f);
            Engine.Wait(2f);
            Assert.Equal(10f, Player.transform.position.y, 2);
            commands.Run("axis Mouse X 1");
            Engine.Wait(0.5f);
            commands.Run("axis Mouse X 0");
            Assert.Equal(60f, Find("Player/CameraPivot").transform.eulerAngles.y, 0);
            Engine.Wait(1f);
            Assert.Equal(60f, Player.transform.eulerAngles.y, 0);
            InterfaceController.Instance._playerControls.SetAcive(false);
            Assert.False(Find("GameUI/GameCanvas/joystick").activeSelf);
            NoExceptions();
        }

        [Fact]
        public void DivingSwitchesToSwimmingAndComingUpWetsTheLens()
        {
            NewGame();
            var swimIK = Find<RootMotion.FinalIK.FullBodyBipedIK>("Player/SwimIK");
            var bodyIK = Find<RootMotion.FinalIK.FullBodyBipedIK>("Player/BodyIK");
            Player.transform.position = new Vector3(0f, 6f, 0f);
            Engine.Wait(1f);
            Assert.True(Player.GetComponent<Animator>().GetBool("Swim"));
            Assert.False(Find<Rigidbody>("Player/Body").useGravity);
            Assert.Equal(2, Find<CapsuleCollider>("Player/Body").direction);
            Assert.True(swimIK.solver.IKPositionWeight > 0.99f && bodyIK.solver.IKPositionWeight < 0.01f);
            Assert.InRange(Player.transform.position.y, 5.9f, 6f);
            Player.transform.position = new Vector3(0f, 10f, 0f);
            Engine.Wait(1f);
            Assert.False(Player.GetComponent<Animator>().GetBool("Swim"));
            Assert.True(Find<Rigidbody>("Player/Body").useGravity);
            Assert.True(swimIK.solver.IKPositionWeight < 0.01f && bodyIK.solver.IKPositionWeight > 0.99f);

            var lens = Find<AquaLens>("Player/CameraPivot/FPCamera/Lens");
            var material = (Material)typeof(AquaLens).GetField("airLensMaterial", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(lens);
            var textures = (System.Collections.Generic.Dictionary<string, Texture>)typeof(Material)
                .GetField("m_Textures", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(material);
            Engine.Wait(1f);
            Assert.True(Find<Renderer>("Player/CameraPivot/FPCamera/Lens").enabled);
            Engine.Wait(0.6f);
            Assert.Equal(lens.sprayFrames[3], textures["_Normal"]);
            Assert.Equal(lens.sprayFramesCutout[3], textures["_CutoutReferenceTexture"]);
            Engine.Wait(1.2f);
            Assert.False(Find<Renderer>("Player/CameraPivot/FPCamera/Lens").enabled);
            Assert.True(material.GetFloat("_Cutout") <= 0f);

            typeof(Control.SwimController).GetMethod("GetOthersBipeds", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(Player.GetComponent<Control.SwimController>(), null);
            var others = (System.Collections.Generic.List<RootMotion.FinalIK.FullBodyBipedIK>)typeof(Control.SwimController)
                .GetField("_otherBipeds", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Player.GetComponent<Control.SwimController>());
            Assert.Equal(new[] { bodyIK }, others);
            NoExceptions();
        }

        [Fact]
        public void HeadCameraTouchingAWallUnbendsTheLook()
        {
            NewGame();
            var wall = new GameObject("Wall", typeof(BoxCollider));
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
            NewGame();
            string signal = null;
            System.Action<string, string> listen = (action, value) => signal = action == "Sleep" ? value : signal;
            Signal<PlayerSignal>().Listen(listen);
            var bed = Object.Instantiate(Resources.Load<GameObject>("Items/Bed"), new Vector3(0.5f, 10f, 0.5f), Quaternion.identity);
            Player.GetDamage(60f);
            SunController.Instance.CurrentDayTime = 1000;
            bed.GetComponent<SleepingPlace>().Use();
            Engine.Frames(2);
            Assert.Equal(40f, Player.Health.CurrentValue);
            SunController.Instance.CurrentDayTime = 100;
            System.DateTime date = SunController.Instance.Cycle.DateTime;
            Engine.Frames(2);
            StartTests.Tap("GameUI/GameCanvas/use");
            Engine.Wait(1.2f);
            Assert.True(Find<Image>("GameUI/screenFade").enabled);
            Engine.Wait(1.5f);
            Assert.Equal(100f, Player.Health.CurrentValue);
            Assert.Equal(750f, Player.Madness.CurrentValue);
            Assert.Equal("1", signal);
            Assert.True((SunController.Instance.Cycle.DateTime - date).TotalSeconds > 800 * 1440);
            Engine.Wait(1.5f);
            Assert.False(Find<Image>("GameUI/screenFade").enabled);
            NoExceptions();
        }

        [Fact]
        public void TeleportConfirmedBringsThePlayerHomeAfterFifteenStillSecondsThenCoolsDown()
        {
            NewGame();
            Vector3 home = Player.spawnPlace;
            Player.transform.position = new Vector3(30f, 10f, 30f);
            StartTests.Tap("GameUI/GameCanvas/Teleport");
            StartTests.Tap("GameUI/ErrorDialog/_okButton");
            Engine.Wait(5f);
            new Commands().Run("axis Vertical 1");
            Engine.Frames(2);
            new Commands().Run("axis Vertical 0");
            Engine.Wait(15f);
            Assert.NotEqual(home, Player.transform.position);
            Player.transform.position = new Vector3(30f, 10f, 30f);
            StartTests.Tap("GameUI/GameCanvas/Teleport");
            StartTests.Tap("GameUI/ErrorDialog/_okButton");
            Assert.True(Find("GameUI/GameCanvas/CrossHair/" + Find<CrossHairIndicator>("GameUI/GameCanvas/CrossHair").FillСircle.name).activeSelf);
            Engine.Wait(15.1f);
            Assert.Equal(home, Player.transform.position);
            Assert.Equal(Color.red, Find<Image>("GameUI/GameCanvas/Teleport/_teleportationImage").color);
            Assert.Equal("29:59", Find<Text>("GameUI/GameCanvas/Teleport/_teleportationTimer").text);
            StartTests.Tap("GameUI/GameCanvas/Teleport");
            Assert.False(Find("GameUI/ErrorDialog/_panel").activeSelf);

            Engine.Quit();
            Engine.Reset(true);
            Start();
            StartTests.Tap("Menu/Load");
            StartTests.Tap("LoadPanel/Slot0");
            StartTests.Play(10);
            Assert.True(Find("GameUI/GameCanvas/Teleport/_teleportationTimer").activeSelf);
            Assert.Equal(Color.red, Find<Image>("GameUI/GameCanvas/Teleport/_teleportationImage").color);
            NoExceptions();
        }

        [Fact]
        public void MapButtonOpensTheMapAndCloseClosesIt()
        {
            NewGame();
            var opened = new System.Collections.Generic.List<bool>();
            System.Action<bool> listen = opened.Add;
            EventManager.Instance.onMapOpened += listen;
            try
            {
                StartTests.Tap("GameUI/GameCanvas/MapButton");
                Assert.True(Find("GameUI/Map").activeSelf);
                StartTests.Tap("GameUI/Map/Close");
                Assert.False(Find("GameUI/Map").activeSelf);
            }
            finally { EventManager.Instance.onMapOpened -= listen; }
            Assert.Equal(new[] { true, false }, opened);
            NoExceptions();
        }

        [Fact]
        public void MapCameraFollowsThePlayer()
        {
            NewGame();
            Player.transform.position = new Vector3(12f, 10f, -7f);
            Engine.Frame();
            Assert.Equal(new Vector3(12f, 70f, -7f), Find("MapCamera").transform.position);
            NoExceptions();
        }
    }
}
