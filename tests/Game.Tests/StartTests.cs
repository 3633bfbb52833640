/*
 * Drives the game from its first scene through the main menu: start-up without a network, a new
 * game through the loading screen, the persistent session singleton, level loading, graphics
 * quality, quitting, wiping prefs, mode layouts, the frame counter, the admin panel and freeing
 * assets. Each test begins with Start or NewGame, presses UI buttons by hierarchy path with Tap,
 * and moves time on with Play, Frame or Wait before it checks scenes, objects, prefs and log
 * lines. Relaunch starts a second session within a test, and the tests expect that session to
 * remember the prefs written by the first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void FirstSceneAddsTheMenuAndTakesTheOfflinePath()
        {
            Start();
            Assert.True(Loaded("MainMenu"));
            // ContentManager has to outlive scene loads, so it must sit in the DontDestroyOnLoad
            // scene rather than in the first scene.
            Assert.Equal("DontDestroyOnLoad", Find("ContentManager").scene.name);
            // With no server reachable, the indicator title reports the lost connection; frames
            // run until that text appears before the connection flag and the loaded JSON are read.
            FramesUntil(() => Find<Text>("ContentManager/Indicator/Canvas/Title").text == "Unable to connect to the internet");
            Assert.False(ContentManager.connected);
            Assert.True(Verify.Instance.JsonLoaded);
            Assert.Equal("http://127.0.0.1:8080", ContentManager.SERVER_IP);
            Assert.Equal(1, PlayerPrefs.GetInt("version"));
            Assert.True(Loaded("MainMenu"));
            NoExceptions();
        }

        [Fact]
        public void NewGameLoadsTheGameSceneThroughTheLoadingScreen()
        {
            Start();
            // A non-zero save slot is set first, so the test can show that starting a new game
            // resets saveID to 0.
            MySingleton.saveID = 2;
            Tap("Menu/NewGame");
            Assert.Equal(0, MySingleton.saveID);
            Assert.True(MySingleton.isNewGame);
            Assert.True(Loaded("loadingScene"));
            // Right after the tap only the loading scene is loaded: the menu and the first scene
            // are gone, and the bar starts empty.
            Assert.False(Loaded("MainMenu") || Loaded(Scenes.First));
            Assert.Equal(0f, Find<Image>("Loading/Bar").fillAmount);
            Play(5);
            Assert.True(Loaded("GameScene"));
            Assert.False(Loaded("loadingScene"));
            Assert.Equal("GameScene", SceneManager.GetActiveScene().name);
            NoExceptions();
        }

        [Fact]
        public void SessionSingletonIsOnePersistentObjectAndMarksTheFirstLaunch()
        {
            NewGame();
            MySingleton[] singletons = UnityEngine.Object.FindObjectsOfType<MySingleton>();
            Assert.Single(singletons);
            Assert.Equal("DontDestroyOnLoad", singletons[0].gameObject.scene.name);
            Assert.Same(singletons[0], MySingleton.Instance);
            Assert.Equal(1, PlayerPrefs.GetInt(MySingleton.FIRST_LAUNCH_KEY));
            Assert.Contains(Log.Lines, l => l.Contains("CustomEvent First app launch"));
            Assert.DoesNotContain(Log.Lines, l => l.Contains("[RateUs]"));

            // In the second session the rate-us prompt must appear while the first-launch event is
            // not logged again; the first session showed the opposite for both.
            Relaunch();
            Tap("Menu/NewGame");
            Play(5);
            Assert.Contains(Log.Lines, l => l.Contains("[RateUs]"));
            Assert.DoesNotContain(Log.Lines, l => l.Contains("First app launch"));
        }

        [Fact]
        public void LevelsLoadThroughTheLoadingScreenOrOnTop()
        {
            NewGame();
            // LoadLevel replaces the game with the menu and leaves one ContentManager, while
            // LoadLevelAdditive and LoadAdditiveAtStart put the game scene on top of the menu.
            LevelLoader.LoadLevel("MainMenu");
            Play(3);
            Assert.True(Loaded("MainMenu"));
            Assert.False(Loaded("loadingScene") || Loaded("GameScene"));
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.Single(UnityEngine.Object.FindObjectsOfType<ContentManager>());
            NoExceptions();

            Find<LevelLoader>("LevelLoader").LoadLevelAdditive("GameScene");
            Engine.Frame();
            Assert.True(Loaded("GameScene") && Loaded("MainMenu"));

            Relaunch();
            // The scene name is set before the next frame, so the component's load at start-up
            // uses it.
            Scenes.Set(new GameObject("Adder").AddComponent<LoadAdditiveAtStart>(), "Name", "GameScene");
            Engine.Frame();
            Assert.True(Loaded("GameScene") && Loaded("MainMenu"));
            NoExceptions();
        }

        [Fact]
        public void LowGraphicsLoadsTheLevelAtTheLowestQuality()
        {
            // Level 3 is set before each run so the effect of the low-graphics toggle can be told
            // apart: one tap makes the next load end at level 4, and a second tap turns the
            // forcing off, so level 3 stays.
            QualitySettings.SetQualityLevel(3);
            Start();
            Tap("Menu/LowGraphics");
            Assert.True(SettingsController.forceLow);
            Tap("Menu/NewGame");
            Engine.Frame();
            Assert.Equal(4, QualitySettings.GetQualityLevel());

            QualitySettings.SetQualityLevel(3);
            Relaunch();
            Tap("Menu/LowGraphics");
            Tap("Menu/LowGraphics");
            Assert.False(SettingsController.forceLow);
            Tap("Menu/NewGame");
            Engine.Frame();
            Assert.Equal(3, QualitySettings.GetQualityLevel());
        }

        [Fact]
        public void ExitInTheMenuQuitsAndSavesThePrefs()
        {
            Start();
            PlayerPrefs.SetInt("Level", 3);
            Tap("Menu/Exit");
            Assert.True(Engine.HasQuit);
            // Quitting from the menu must write the prefs to PlayerPrefs.json under the data path;
            // the test reads that file to find the Level key.
            Assert.Contains("Level", File.ReadAllText(Path.Combine(DataPath, "PlayerPrefs.json")));

            // A fresh engine lets HasQuit be checked again, this time for ApplicationManager.Quit
            // called directly, after one frame has run.
            Engine.Reset(true);
            Start();
            Find<ApplicationManager>("ApplicationManager").Quit();
            Engine.Frame();
            Assert.True(Engine.HasQuit);
        }

        [Fact]
        public void ClearKeysWipesEveryPref()
        {
            Start();
            PlayerPrefs.SetString("Language", "en-GB");
            // Adding ClearKeys and running one frame must delete every saved key, checked here
            // with the Language key.
            new GameObject("Wipe", typeof(ClearKeys));
            Engine.Frame();
            Assert.False(PlayerPrefs.HasKey("Language"));
        }

        [Fact]
        public void GameShowsTheLayoutOfItsMode()
        {
            NewGame();
            Assert.False(Find("GameUI/Creative").activeSelf);
            Assert.True(Find("GameUI/NotCreative").activeSelf);

            // isCreative is static, so it is reset in finally to keep later tests in the default
            // mode even when an assertion fails.
            MySingleton.isCreative = true;
            try
            {
                Relaunch();
                Tap("Menu/NewGame");
                Play(5);
                Assert.True(Find("GameUI/Creative").activeSelf);
                Assert.False(Find("GameUI/NotCreative").activeSelf);
            }
            finally { MySingleton.isCreative = false; }
        }

        [Fact]
        public void FrameRateIsCappedAndCountedEveryHalfSecond()
        {
            // The frame rate is left uncapped (-1) first, so the later check proves that Start
            // sets the cap to 60.
            Application.targetFrameRate = -1;
            Start();
            Assert.Equal(60, Application.targetFrameRate);
            // After 0.6 s one half-second count is shown as "N FPS"; the count over the next 0.5 s
            // must fall between 28 and 32.
            Engine.Wait(0.6f);
            Assert.Matches(new Regex(@"^\d+ FPS$"), Find<Text>("FPSManager/Text").text);
            Engine.Wait(0.5f);
            Assert.InRange(int.Parse(Find<Text>("FPSManager/Text").text.Split(' ')[0]), 28, 32);
        }

        [Fact]
        public void AdminPanelCyclesShadersSetsTheHourAndTogglesTheWorld()
        {
            NewGame();
            Assert.False(Find("AdminPanel/AdminCanvas").activeSelf);
            Tap("AdminPanel/Admin");
            // Next, Next, then Previous leaves the terrain one shader on from where it started,
            // and both the label and the terrain material must show it.
            foreach (string button in new[] { "NextShader", "NextShader", "PreviousShader" }) Tap("AdminPanel/AdminCanvas/" + button);
            Assert.Equal("1Ground1", Find<Text>("AdminPanel/AdminCanvas/ShaderName").text);
            Assert.Equal("Ground1", Find<MeshRenderer>("Terrain").sharedMaterial.shader.name);
            // The console command sets the Hour control by its path and must return an empty
            // string; the sky's hour then has to match 7 to one decimal place.
            Assert.Equal("", new Commands().Run("set AdminPanel/AdminCanvas/Hour 7"));
            Assert.Equal(7f, TOD_Sky.Instance.Cycle.Hour, 1);
            // Each of these buttons is tapped once to switch its part off; tapping Canvases a
            // second time brings GameUI back.
            foreach (string button in new[] { "Sky", "Water", "Canvases", "Terrains", "Location" }) Tap("AdminPanel/AdminCanvas/" + button);
            Assert.False(Find("Sky").activeSelf || Find<SunController>("Sun").enabled || Find("Water").activeSelf || Find("GameUI").activeSelf
                || Find<MeshRenderer>("Terrain").enabled || Find("Terrain").activeSelf);
            Tap("AdminPanel/AdminCanvas/Canvases");
            Assert.True(Find("GameUI").activeSelf);
            NoExceptions();
        }

        [Fact]
        public void TickedOptimizeFreesUnusedAssetsOnce()
        {
            Start();
            // The private O flag is ticked before the first frame, and the reflection read after
            // that frame shows the component has cleared it, so the freeing runs once.
            var optimize = Scenes.Set(new GameObject("Optimize").AddComponent<Optimize>(), "O", true);
            Engine.Frame();
            Assert.False((bool)typeof(Optimize).GetField("O", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(optimize));
        }
    }
}
