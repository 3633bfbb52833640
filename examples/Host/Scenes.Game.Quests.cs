// The quest system in the game scene: its manager, tracker, stats checker and editor utilities (the first two set on the scene's installer), and the quest button with its new-info marker, which claims the completed quests and reports its opening to the quests.
using Core.QuestSystem;
using GameUI.Quest;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Host
{
    public static partial class Scenes
    {
        static partial void GameQuests()
        {
            var quests = new GameObject("Quests", typeof(QuestGameManager), typeof(QuestTracker), typeof(QuestPlayerStatsChecker), typeof(QUEST_UTIL));
            var installer = At<GameInstaller>("SceneContext");
            Set(installer, "_questGameManager", quests.GetComponent<QuestGameManager>());
            Set(installer, "_questTracker", quests.GetComponent<QuestTracker>());
            // the quest test scene, loaded over this one, resolves through this context
            At<SceneContext>("SceneContext").ContractNames.Add("GameScene");

            var button = MakeButton(At<Transform>("GameUI/GameCanvas").gameObject, "QuestButton", "Quests");
            var notification = button.gameObject.AddComponent<QuestUINotification>();
            Parts(notification, "_newInfoImage");
            At<Image>("GameUI/GameCanvas/QuestButton/_newInfoImage").enabled = false;
            var reporter = button.gameObject.AddComponent<QuestUIReporter>();
            button.onClick.AddListener(quests.GetComponent<QuestGameManager>().ClaimRewards);
            button.onClick.AddListener(notification.HideBtn);
            button.onClick.AddListener(() => reporter.ReportUIEvent("Quests"));
        }
    }
}
