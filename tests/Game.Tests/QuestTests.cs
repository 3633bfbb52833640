/*
 * Tests drive the quest system through a running new game and check what the player and the
 * developer can see. They start or reload a game, then tap the quest button, add or remove
 * inventory items, change player stats, fire craft, inventory and player signals by name, or
 * invoke editor menu commands on QUEST_UTIL and QuestTester. After each step they check active
 * quests, per-condition progress strings, quest states, rewards, the tip text and the observer
 * objects under "Quests". The helpers at the top look up scene objects again on every read, so
 * each test reads from the game that NewGame or Continue has just set up.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core.QuestSystem;
using Core.QuestSystem.Configuration;
using Core.QuestSystem.Data;
using Core.QuestSystem.Observers;
using Core.QuestSystem.Tests;
using GameEvents;
using GameItems;
using Host;
using Newtonsoft.Json;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Xunit;

namespace Game.Tests
{
    /// <summary>The quests of the shipped config (Resources/Quests) in a new game.</summary>
    public class QuestTests : GameTest
    {
        /// <summary>
        /// Each property finds its object by scene path on every read rather than caching it, so
        /// nothing taken before NewGame, Continue or LoadSc is reused.
        /// </summary>
        static QuestGameManager Manager { get { return Find<QuestGameManager>("Quests"); } }
        static QuestTracker Tracker { get { return Find<QuestTracker>("Quests"); } }
        static DiContainer Container { get { return Find<SceneContext>("SceneContext").Container; } }
        static string Tip { get { return Find<Text>("GameUI/Tips/_text").text; } }

        /// <summary>
        /// Returns null when the quest is not active; the tests use that null to show a quest was
        /// removed or never given.
        /// </summary>
        static QuestUnit Active(int id) { return Manager.ActiveQuests.FirstOrDefault(q => q.ID == id); }
        /// <summary>
        /// The condition index is its position in the quest's Conditions list, and progress reads
        /// as "done/required". This throws if the quest is not active or the condition has no
        /// "progress" entry yet.
        /// </summary>
        static string Progress(int id, int condition) { return Active(id).Conditions[condition].AdditionalData["progress"]; }

        /// <summary>An editor context-menu command, as the developer runs it.</summary>
        static void Menu(Component tool, string method)
        {
            // Looks up a parameterless instance method by its exact name, public or private, and
            // calls it. If no such method exists, GetMethod returns null and the call throws, so
            // the test fails.
            tool.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[0], null).Invoke(tool, null);
        }

        static void NewGameWithQuestOne()
        {
            NewGame();
            // Tapping the quest button in a new game gives quest 1, as the first test shows.
            Tap("GameUI/GameCanvas/QuestButton");
        }

        [Fact]
        public void QuestButtonGivesTheFirstQuestOnceAndLightsTheMarker()
        {
            NewGame();
            // In a fresh game, the tracker holds quests 1 to 6 and every one is still New.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, Enumerable.Range(1, 6).Where(id => Tracker.GetQuest(id).State == QuestState.New));
            var added = new List<int>();
            // Records each added quest ID in order, so a second add of quest 1 would show up as a
            // duplicate.
            QuestGameManager.OnQuestAdded += q => added.Add(q.ID);
            var marker = Find<Image>("GameUI/GameCanvas/QuestButton/_newInfoImage");
            Assert.False(marker.enabled);

            Tap("GameUI/GameCanvas/QuestButton");
            Assert.Equal(new[] { 1 }, added);
            Assert.True(marker.enabled);
            Assert.Equal("New quest", Tip);
            // Observer objects are named by quest ID, action and condition index; here quest 1 has
            // a Craft observer for condition 0 and a Harvest observer for condition 1.
            Assert.NotNull(Find("Quests/!QuestObserver1Craft0"));
            Assert.NotNull(Find("Quests/!QuestObserver1Harvest1"));

            // A second tap must not give quest 1 again; it only turns the new-quest marker off.
            Tap("GameUI/GameCanvas/QuestButton");
            Assert.Equal(new[] { 1 }, added);
            Assert.Single(Manager.ActiveQuests);
            Assert.False(marker.enabled);
            NoExceptions();
        }

        [Fact]
        public void GatheringAndCraftingCompleteTheFirstQuestAndItsRewardsApplyOnce()
        {
            NewGameWithQuestOne();
            QuestUnit quest = Active(1);
            Assert.Equal("0/1", Progress(1, 0));
            Assert.Equal("0/3", Progress(1, 1));

            InventoryDB.inventoryDB.AddItem(41, 2, ItemSource.Null);
            InventoryDB.inventoryDB.AddItem(38, 3, ItemSource.Null);
            OpenCraftTab();
            var craft = CraftManager.instance;
            craft.SetInfo(23);
            craft.CraftItem();
            // Crafting reaches its observer a few frames later, so the test waits instead of
            // asserting at once.
            FramesUntil(() => Progress(1, 0) == "1/1");
            Assert.Equal("0/3", Progress(1, 1));
            Assert.Equal(QuestState.InProgress, quest.State);
            InterfaceController.Instance.SetActivePanel(Find("GameUI/GameCanvas"));
            // With one of the two conditions done (1/1 and 0/3), the quest reports 0.5.
            Assert.Equal(0.5f, quest.GetProgress(), 3);
            Assert.Equal("Quests.Q1Title", quest.GetTitle());
            // The reward text is compared exactly, including its trailing newline.
            Assert.Equal("10\n", quest.GetRewardInfo());
            // the config's own condition keeps no progress
            Assert.False(Container.Resolve<QuestDataController>().Configuration[0].Conditions[0].AdditionalData.ContainsKey("progress"));

            InventoryDB.inventoryDB.AddItem(46, 2, ItemSource.Null);
            // Adding 2 then 2 more gives 2/3 and then 3/3, so the count stops at the required
            // number.
            Assert.Equal("2/3", Progress(1, 1));
            InventoryDB.inventoryDB.AddItem(46, 2, ItemSource.Null);
            Assert.Equal("3/3", Progress(1, 1));
            Assert.Equal(QuestState.Complete, quest.State);
            Assert.Equal("Quest complete", Tip);

            int gold = Wallet.GetCurrency("GOLD");
            // The command runs twice, but gold rises by 10 only once. The quest moves to
            // RewardApplied and quest 2 becomes active as New.
            Menu(Find<QUEST_UTIL>("Quests"), "ApplyRewards");
            Menu(Find<QUEST_UTIL>("Quests"), "ApplyRewards");
            Assert.Equal(gold + 10, Wallet.GetCurrency("GOLD"));
            Assert.Equal(QuestState.RewardApplied, quest.State);
            Assert.Equal(QuestState.New, Active(2).State);
            NoExceptions();
        }

        [Fact]
        public void QuestButtonClaimsACompletedQuestWhichPaysAndGivesTheNext()
        {
            NewGameWithQuestOne();
            var marker = Find<Image>("GameUI/GameCanvas/QuestButton/_newInfoImage");
            int gold = Wallet.GetCurrency("GOLD");
            // Signals are fired directly with a name, an object ID and a count as strings. A
            // single "46","3" event fills the 3/3 condition.
            Container.Resolve<CraftSignal>().Fire("CompleteCraft", "23", "1");
            Container.Resolve<InventorySignal>().Fire("GetItem", "46", "3");
            Assert.Equal(QuestState.Complete, Active(1).State);
            Assert.True(marker.enabled);

            // Tapping while quest 1 is complete claims it: it pays 10 gold, leaves the active
            // list, counts as complete in the tracker and hands out quest 2.
            Tap("GameUI/GameCanvas/QuestButton");
            Assert.Equal(gold + 10, Wallet.GetCurrency("GOLD"));
            Assert.Null(Active(1));
            Assert.True(Tracker.IsComplete(1));
            Assert.Equal(QuestState.New, Active(2).State);
            Assert.False(marker.enabled);
            NoExceptions();
        }

        [Fact]
        public void EquippingAndHoldingCompleteTheNextQuestsOfTheChain()
        {
            NewGame();
            // The manager adds quest 2 directly, without the quest button.
            Manager.AddQuest(Tracker.GetQuest(2));
            InventoryDB.inventoryDB.AddItem(23, 1, ItemSource.Null);
            EventManager.Instance.OnEquip(23);
            Assert.Equal("1/1", Progress(2, 0));
            Assert.Equal(QuestState.Complete, Active(2).State);
            int exp = PlayerStats.experience;
            // ApplyReward returns true on the first claim, adds 20 experience and starts quest 3
            // at 0/2.
            Assert.True(Manager.ApplyReward(Active(2)));
            Assert.Equal(exp + 20, PlayerStats.experience);
            Assert.Equal("0/2", Progress(3, 0));

            // what is held counts, not what was got: meat eaten meanwhile is gone
            InventoryDB.inventoryDB.AddItem(31, 1, ItemSource.Null);
            Assert.Equal("1/2", Progress(3, 0));
            InventoryDB.inventoryDB.RemoveItem(31, 1);
            // After the removal only item 36 is held, so progress stays 1/2. Had every gain been
            // summed, it would read 2/2 here.
            InventoryDB.inventoryDB.AddItem(36, 1, ItemSource.Null);
            Assert.Equal("1/2", Progress(3, 0));
            InventoryDB.inventoryDB.AddItem(31, 1, ItemSource.Null);
            Assert.Equal(QuestState.Complete, Active(3).State);
            Assert.True(Manager.ApplyReward(Active(3)));
            // A second claim of the same quest returns false, and item 37 is given only once.
            Assert.False(Manager.ApplyReward(Active(3)));
            Assert.Equal(1, InventoryDB.inventoryDB.GetRecord(37).count);
            NoExceptions();
        }

        [Fact]
        public void LowHealthGivesTheRestQuestAndSleepingCompletesIt()
        {
            NewGame();
            PlayerStats.instance.Health.CurrentValue = 20f;
            // The rest quest appears within some frames of health dropping, while the camp quest
            // is not given yet.
            FramesUntil(() => Active(4) != null);
            Assert.Null(Active(6));
            // Sleeping completes quest 4 at once, with no frames waited.
            PlayerStats.instance.Sleep();
            Assert.Equal(QuestState.Complete, Active(4).State);
            Assert.Equal("Quest complete", Tip);

            // hunger gives the camp quest; only a construction's craft counts for its category
            PlayerStats.instance.Eat.CurrentValue = 100f;
            FramesUntil(() => Active(6) != null);
            var craft = Container.Resolve<CraftSignal>();
            craft.Fire("CompleteCraft", "23", "1");
            // Crafting item 23 leaves the camp condition at 0/1, while item 11 fills it.
            Assert.Equal("0/1", Progress(6, 0));
            craft.Fire("CompleteCraft", "11", "1");
            Assert.Equal("1/1", Progress(6, 0));
            NoExceptions();
        }

        [Fact]
        public void ReachingLevelTwoGivesTheTamingQuestAndTamingCompletesIt()
        {
            NewGame();
            // Adding 30 experience gives quest 5 in the same step, with no frame wait.
            PlayerStats.experience += 30;
            Assert.Equal(QuestState.New, Active(5).State);
            var boar = Object.Instantiate(Resources.Load<GameObject>("NewAnimals/Boar")).GetComponent<AI.SmartAI>();
            // A boar is instantiated from Resources and tamed to fill the taming condition.
            PlayerStats.instance.ChooseTamedBeast(boar);
            Assert.Equal(QuestState.Complete, Active(5).State);
            NoExceptions();
        }

        [Fact]
        public void GiverWithAFalseTriggerDoesNotGiveItsQuestOnceThatEventHappened()
        {
            NewGame();
            // The Tame event happens before level 2. Even though "GetLevel2" is then recorded,
            // quest 5 is not given.
            Container.Resolve<PlayerSignal>().Fire("Tame", "5");
            PlayerStats.experience += 30;
            Assert.True(Container.Resolve<EventAggregator>().IsEventExist("GetLevel2"));
            Assert.Null(Active(5));
            NoExceptions();
        }

        [Fact]
        public void QuestTesterCompletesTheChainAndCompletedQuestsAreNotGivenAgain()
        {
            NewGame();
            int gold = Wallet.GetCurrency("GOLD");
            // The tester is looked up only after one frame has run following LoadSc.
            Menu(Find<QUEST_UTIL>("Quests"), "LoadSc");
            Engine.Frame();
            var tester = Find<QuestTester>("QuestTester");
            // Check completes quests 1 to 3 and empties the active list. Only quest 1's 10 gold
            // and a single item 37 are paid out.
            Menu(tester, "Check");
            Assert.Empty(Manager.ActiveQuests);
            Assert.True(Tracker.IsComplete(1) && Tracker.IsComplete(2) && Tracker.IsComplete(3));
            Assert.Equal(gold + 10, Wallet.GetCurrency("GOLD"));
            Assert.Equal(1, InventoryDB.inventoryDB.GetRecord(37).count);

            // Neither the tester's giver nor the quest button gives back a quest from the
            // completed chain.
            Menu(tester, "CheckGiver");
            Tap("GameUI/GameCanvas/QuestButton");
            Assert.Empty(Manager.ActiveQuests);

            // a repeatable quest is not remembered: its giver gives it again
            Scenes.Set(tester, "_questID", 4);
            Menu(tester, "CheckGiver");
            // The tracker does not record quest 4 as complete, and after the second giver run the
            // active list is empty.
            Assert.False(Tracker.IsComplete(4));
            Menu(tester, "CheckGiver");
            Assert.Empty(Manager.ActiveQuests);

            Scenes.Set(tester, "_questID", 6);
            // The quest is left active in Complete state, not claimed.
            Menu(tester, "PutQuestAndCompleteIt");
            Assert.Equal(QuestState.Complete, Active(6).State);
            NoExceptions();
        }

        [Fact]
        public void QuestUtilitiesLogConfigsInTheShippedFormAndFireTheirSignals()
        {
            NewGame();
            var util = Find<QUEST_UTIL>("Quests");
            Log.Lines.Clear();
            Menu(util, "GenerateQuestConfig");
            Menu(util, "GenerateQuestGivers");
            var config = JsonConvert.DeserializeObject<List<QuestConfig>>(Log.Lines[0].Substring("[Log] ".Length));
            Assert.Equal(ActionType.Eat, config[0].Conditions[0].QuestAction);
            Assert.Equal("3", config[0].Conditions[0].AdditionalData["Count"]);
            var builder = Container.Resolve<QuestBuilder>();
            // A quest built from the generated config reports two reward lines, "10\n10".
            Assert.Equal("10\n10", builder.GetQuest(config[0]).GetRewardInfo());
            Assert.True(JsonConvert.DeserializeObject<List<QuestGiverConfig>>(Log.Lines[1].Substring("[Log] ".Length))[0].Triggers["newTrigger"]);

            // Each push command must register its event in the aggregator.
            Menu(util, "PushEatEvent");
            Menu(util, "PushPlaceEvent");
            var events = Container.Resolve<EventAggregator>();
            Assert.True(events.IsEventExist("Eat") && events.IsEventExist("PlaceItem"));
            NoExceptions();
        }

        [Fact]
        public void ActiveAndCompletedQuestsAreSavedWithTheGame()
        {
            NewGameWithQuestOne();
            // Quest 2 is claimed and removed. Quest 3 reaches 2/2 with two of item 31 and is
            // claimed but stays active. Quest 1's item condition stands at 2/3 when the game is
            // saved and continued.
            Manager.AddQuest(Tracker.GetQuest(2));
            EventManager.Instance.OnEquip(23);
            Manager.ApplyReward(Active(2));
            Manager.RemoveQuest(Active(2));
            InventoryDB.inventoryDB.AddItem(31, 2, ItemSource.Null);
            Manager.ApplyReward(Active(3));
            Container.Resolve<InventorySignal>().Fire("GetItem", "46", "2");
            Continue();

            Assert.Equal(QuestState.InProgress, Active(1).State);
            Assert.Equal(QuestState.RewardApplied, Active(3).State);
            // After the reload, a quest whose reward was applied gets no observer back.
            Assert.Null(Find("Quests/!QuestObserver3HasItem0"));
            Assert.Null(Active(2));
            Assert.True(Tracker.IsComplete(2));
            Container.Resolve<InventorySignal>().Fire("GetItem", "46", "1");
            // The saved 2 plus this 1 gives 3/3, so progress survives the reload.
            Assert.Equal("3/3", Progress(1, 1));
            Container.Resolve<CraftSignal>().Fire("CompleteCraft", "23", "1");
            Assert.Equal(QuestState.Complete, Active(1).State);
            NoExceptions();
        }

        [Fact]
        public void ConditionCountsAddUpAndReloadedConfigsReplaceTheQuests()
        {
            NewGame();
            // Quest 9 has five conditions, so an observer's name includes its list position, as in
            // Eat at 2 and Timer at 3. The craft condition accepts item 23 or 27 and needs 2 in
            // total.
            var config = new QuestConfig { ID = 9, Conditions = { new QuestCondition { QuestAction = ActionType.Craft, ObjectIDs = { 23, 27 }, AdditionalData = { ["Count"] = "2" } },
                new QuestCondition { QuestAction = ActionType.GetItem, ObjectIDs = { 46 }, AdditionalData = { ["Count"] = "4" } },
                new QuestCondition { QuestAction = ActionType.Eat }, new QuestCondition { QuestAction = ActionType.Timer }, new QuestCondition { QuestAction = ActionType.Unlock } } };
            var quest = Container.Resolve<QuestBuilder>().GetQuest(config);
            Manager.AddQuest(quest);
            Assert.IsType<UseQuestObserver>(Find("Quests/!QuestObserver9Eat2").GetComponent<QuestAbstractObserver>());
            Assert.IsType<TimerQuestObserver>(Find("Quests/!QuestObserver9Timer3").GetComponent<QuestAbstractObserver>());

            var craft = Container.Resolve<CraftSignal>();
            craft.Fire("CompleteCraft", "23", "1");
            craft.Fire("CompleteCraft", "27", "1");
            // One craft of each listed item adds up to 2/2 and sets "c_complete" to "1".
            Assert.Equal("2/2", quest.Conditions[0].AdditionalData["progress"]);
            Assert.Equal("1", quest.Conditions[0].AdditionalData["c_complete"]);
            var inventory = Container.Resolve<InventorySignal>();
            inventory.Fire("GetItem", "46", "3");
            inventory.Fire("GetItem", "46", "0");
            // Fires for 3 and then 0 leave the condition at 3/4, which is stored as a fraction of
            // 0.75.
            Assert.Equal("3/4", quest.Conditions[1].AdditionalData["progress"]);
            Assert.Equal(0.75f, float.Parse(quest.Conditions[1].AdditionalData["progress_percent"]), 3);
            Container.Resolve<PlayerSignal>().Fire("Eat", "5");
            // The Eat signal writes nothing into the Eat condition's data. The quest stays
            // InProgress, and the config's own condition stays untouched.
            Assert.Empty(quest.Conditions[2].AdditionalData);
            Assert.Equal(QuestState.InProgress, quest.State);
            Assert.False(config.Conditions[0].AdditionalData.ContainsKey("progress"));

            QuestUnit before = Tracker.GetQuest(1);
            Container.Resolve<QuestDataController>().LoadConfigs();
            // Reloading the configs replaces the tracker's quest objects. The quest button then
            // hands out the new instance.
            Assert.NotSame(before, Tracker.GetQuest(1));
            Tap("GameUI/GameCanvas/QuestButton");
            Assert.Same(Tracker.GetQuest(1), Active(1));
            NoExceptions();
        }

        [Fact]
        public void ListHelpersPickFromTheListAndTellEmptyOnes()
        {
            var list = new List<int> { 3, 5, 7 };
            // PeekRandomItem returns a member without removing it, while PopRandomItem removes the
            // one it returns, taking 3 items down to 2.
            Assert.Contains(list.PeekRandomItem(), list);
            int popped = list.PopRandomItem();
            Assert.DoesNotContain(popped, list);
            Assert.Equal(2, list.Count);
            // IsNullOrEmpty is called on a null list and returns true instead of throwing. Peeking
            // an empty list gives the default value, 0, and a HashSet can be peeked too.
            Assert.True(new List<int>().IsNullOrEmpty() && ((List<int>)null).IsNullOrEmpty());
            Assert.Equal(0, new List<int>().PeekRandomItem());
            Assert.Contains(new HashSet<int> { 4 }.PeekRandomItem(), new[] { 4 });
        }
    }
}
