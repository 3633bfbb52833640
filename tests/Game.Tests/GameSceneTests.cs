/*
 * Loads the game scene straight from the test, after building the ContentManager and its download
 * indicator that the scene's loading waits for, then runs hundreds of frames and checks that
 * nothing was logged as an exception. The new-game test also waits for the island scene and checks
 * that the water bar has started to drain. The save test damages the player, quits, resets and
 * re-registers the engine, loads the saved game, and checks that health and its bar come back.
 */
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class GameSceneTests : GameTest
    {
        /// <summary>
        /// Starts the game scene as the menu does: over the content manager that the first scene
        /// keeps alive (DontDestroyOnLoad), which adds the menu and which the world loading waits for.
        /// </summary>
        static void LoadGame(bool isNewGame)
        {
            MySingleton.isNewGame = isNewGame;
            MySingleton.saveID = 0;
            var content = new GameObject("ContentManager").AddComponent<ContentManager>();
            content.indicatior = new GameObject("Indicator").AddComponent<ContentDownloadIndicator>();
            Scenes.Parts(content.indicatior, "_canvas", "_progress", "_title", "_message", "_playButton");
            content.indicatior.transform.SetParent(content.transform);
            SceneManager.LoadScene("GameScene");
            Engine.Frame();
        }

        [Fact]
        public void NewGameRunsWithoutException()
        {
            LoadGame(true);
            // The island loads in the background, so real-time frames run until it has loaded
            // before the 600 game frames.
            FramesUntil(() => SceneManager.GetSceneByName("island_1000").isLoaded);
            Engine.Frames(600);

            NoExceptions();
            Assert.True(InterfaceController.Instance.gameCanvas.activeInHierarchy);
            // A water fill below 1 shows that the stat drains over those frames.
            Assert.True(InterfaceController.Instance.waterImage.fillAmount < 1f);
        }

        [Fact]
        public void SavedGameRestoresThePlayersHealth()
        {
            LoadGame(true);
            Engine.Frames(60);
            PlayerStats.instance.GetDamage(30f);
            Engine.Quit();

            // Quit ends the engine, so it is reset and the scenes registered again before the
            // saved game loads from the same data folder.
            Engine.Reset();
            Scenes.Register();
            LoadGame(false);
            Engine.Frames(600);

            NoExceptions();
            // 100 health minus the 30 damage gives 70, and the bar shows 0.7 to three decimals.
            Assert.Equal(70f, PlayerStats.instance.Health.CurrentValue);
            Assert.Equal(0.7f, InterfaceController.Instance.hpImage.fillAmount, 3);
        }
    }
}
