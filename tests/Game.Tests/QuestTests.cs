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
        static QuestGameManager Manager { get { return Find<QuestGameManager>("Quests"); } }
        static QuestTracker Tracker { get { return Find<QuestTracker>("Quests"); } }
        static DiContainer Container { get { return Find<SceneContext>("SceneContext").Container; } }
        static string Tip { get { return Find<Text>("GameUI/Tips/_text").text; } }

        static QuestUnit Active(int id) { return Manager.ActiveQuests.FirstOrDefault(q => q.ID == id); }
        static string Progress(int id, int condition) { return Active(id).Conditions[condition].AdditionalData["progress"]; }

        /// <summary>An editor context-menu command, as the developer runs it.</summary>
        static void Menu(Component tool, string method)
        {
            tool.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new System.Type[0], null).Invoke(tool, null);
        }

        static void NewGameWithQuestOne()
        {
            StartTests.NewGame();
            StartTests.Tap("GameUI/GameCanvas/QuestButton");
        }

        [Fact]
        public void QuestButtonGivesTheFirstQuestOnceAndLightsTheMarker()
        {
            StartTests.NewGame();
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6 }, Enumerable.Range(1, 6).Where(id => Tracker.GetQuest(id).State == QuestState.New));
            var added = new List<int>();
            QuestGameManager.OnQuestAdded += q => added.Add(q.ID);
            var marker = Find<Image>("GameUI/GameCanvas/QuestButton/_newInfoImage");
            Assert.False(marker.enabled);

            StartTests.Tap("GameUI/GameCanvas/QuestButton");
            Assert.Equal(new[] { 1 }, added);
            Assert.True(marker.enabled);
            Assert.Equal("New quest", Tip);
            Assert.NotNull(Find("Quests/!QuestObserver1Craft0"));
            Assert.NotNull(Find("Quests/!QuestObserver1Harvest1"));

            StartTests.Tap("GameUI/GameCanvas/QuestButton");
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
            var face = InterfaceController.Instance;
            face.SetActivePanel(face.PlayerCanvas);
            face.SetActiveTab(Find("GameUI/PlayerCanvas/CraftTab"));
            var craft = Find<CraftManager>("GameUI/PlayerCanvas/CraftTab");
            craft.SetInfo(23);
            craft.CraftItem();
            FramesUntil(() => Progress(1, 0) == "1/1");
            Assert.Equal("0/3", Progress(1, 1));
            Assert.Equal(QuestState.InProgress, quest.State);
            face.SetActivePanel(Find("GameUI/GameCanvas"));
            Assert.Equal(0.5f, quest.GetProgress(), 3);
            Assert.Equal("Quests.Q1Title", quest.GetTitle());
            Assert.Equal("10\n", quest.GetRewardInfo());
            // the config's own condition keeps no progress
            Assert.False(Container.Resolve<QuestDataController>().Configuration[0].Conditions[0].AdditionalData.ContainsKey("progress"));

            InventoryDB.inventoryDB.AddItem(46, 3, ItemSource.Null);
            Assert.Equal("3/3", Progress(1, 1));
            Assert.Equal(QuestState.Complete, quest.State);
            Assert.Equal("Quest complete", Tip);

            int gold = Wallet.GetCurrency("GOLD");
            Menu(Find<QUEST_UTIL>("Quests"), "ApplyRewards");
            Menu(Find<QUEST_UTIL>("Quests"), "ApplyRewards");
            Assert.Equal(gold + 10, Wallet.GetCurrency("GOLD"));
            Assert.Equal(QuestState.RewardApplied, quest.State);
            Assert.Equal(QuestState.New, Active(2).State);
            NoExceptions();
        }
    }
}
