// The quest test scene (QUEST_UTIL's "load scene add" loads it over the game): a quest tester injected from the game scene's context.
using Core.QuestSystem.Tests;
using StandIn;
using UnityEngine;
using Zenject;

namespace Host
{
    public static partial class Scenes
    {
        static partial void RegisterQuestTest()
        {
            Engine.RegisterScene("questTest", () =>
            {
                new GameObject("SceneContext", typeof(SceneContext)).GetComponent<SceneContext>().ParentContractNames.Add("GameScene");
                Set(new GameObject("QuestTester", typeof(QuestTester)).GetComponent<QuestTester>(), "_questID", 1);
            });
        }
    }
}
