using System.IO;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void FirstSceneAddsTheMainMenuAtStart()
        {
            Start();
            Engine.Frames(2);
            Assert.True(SceneManager.GetSceneByName(Scenes.First).isLoaded);
            Assert.True(SceneManager.GetSceneByName("MainMenu").isLoaded);
            Assert.Contains("MenuLoader [LoadAdditiveAtStart]", new Commands().Run("ls"));
        }

        [Fact]
        public void GameSceneUnloadsTheLoadingSceneAtStart()
        {
            Start("loadingScene");
            SceneManager.LoadScene("GameScene", LoadSceneMode.Additive);
            Engine.Frames(3);
            Assert.False(SceneManager.GetSceneByName("loadingScene").isLoaded);
            Assert.True(SceneManager.GetSceneByName("GameScene").isLoaded);
        }

        [Fact]
        public void GameSceneShowsTheNonCreativeLayout()
        {
            Start("GameScene");
            Assert.False(Find("GameUI/Creative").activeSelf);
            Assert.True(Find("GameUI/NotCreative").activeSelf);
        }

        [Fact]
        public void QuitEndsTheGameAndSavesThePrefs()
        {
            Start();
            PlayerPrefs.SetInt("Level", 3);
            Find<ApplicationManager>("ApplicationManager").Quit();
            Engine.Frame();
            Assert.True(Engine.HasQuit);
            Assert.Contains("Level", File.ReadAllText(Path.Combine(DataPath, "PlayerPrefs.json")));
        }

        [Fact]
        public void ClearKeysWipesEveryPref()
        {
            Start();
            PlayerPrefs.SetString("Language", "en-GB");
            new GameObject("Wipe", typeof(ClearKeys));
            Engine.Frame();
            Assert.False(PlayerPrefs.HasKey("Language"));
        }
    }
}
