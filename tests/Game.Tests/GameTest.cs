using System;
using System.IO;
using System.Linq;
using System.Threading;
using GameItems;
using Host;
using Servers;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>Each test: a fresh persistent-data folder, a fresh engine, and the host's scene registrations.</summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            Directory.CreateDirectory(DataPath);
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);
            Engine.Reset();
            Scenes.Register();
        }

        /// <summary>Starts the game as the host does, in the first scene or the one given.</summary>
        protected static void Start(string scene = Scenes.First)
        {
            Engine.Start(scene);
            Engine.Frame();
        }

        /// <summary>Runs frames until done() holds, giving the game's background reads (files, 127.0.0.1) real time.</summary>
        protected internal static void FramesUntil(Func<bool> done)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < 20) { Engine.Frame(); System.Threading.Thread.Sleep(2); }
            Assert.True(done());
        }

        /// <summary>Runs frames until done() holds, on the game's own clock: at most this many seconds of game time.</summary>
        protected static void Until(Func<bool> done, float seconds)
        {
            for (int i = (int)Math.Ceiling(seconds / Engine.FrameTime - 1e-4); i > 0 && !done(); i--) Engine.Frame();
            Assert.True(done());
        }

        protected static void Tap(string path) { Assert.Equal("", new Commands().Run("tap " + path)); }

        /// <summary>Taps the button on that object (a cell, a slot) as the player does, then runs a frame.</summary>
        protected static void Tap(Component control) { ((ITappable)control.GetComponent<Button>()).Tap(); Engine.Frame(); }

        protected static bool Loaded(string scene) { return SceneManager.GetSceneByName(scene).isLoaded; }

        /// <summary>Runs frames that take their time as on a device (1/30 s each), so the game's background file reads finish meanwhile.</summary>
        protected static void Play(int frames)
        {
            for (int i = 0; i < frames; i++) { Engine.Frame(); Thread.Sleep(33); }
        }

        /// <summary>The player starts the game and taps "New game"; the loading screen brings the game scene.</summary>
        protected static void NewGame()
        {
            Start();
            Tap("Menu/NewGame");
            Play(5);
            Assert.True(Loaded("GameScene"));
        }

        /// <summary>The game is closed and started again on the same device.</summary>
        protected static void Relaunch()
        {
            Engine.Quit();
            Engine.Reset(true);
            Start();
        }

        /// <summary>The game is closed, started again, and the game saved in the first slot is loaded.</summary>
        protected static void Continue()
        {
            Relaunch();
            Tap("Menu/Load");
            Tap("LoadPanel/Slot0");
            Play(5);
        }

        /// <summary>Frames until the island the map names is loaded (the map is read in the background; the player stands still until then).</summary>
        protected static void WaitForTheIsland() { FramesUntil(() => Loaded("island_1000")); }

        /// <summary>A file server on its port (waiting while another program on this machine holds the port).</summary>
        protected static FileServer Serve(int port, string root = null)
        {
            for (var clock = System.Diagnostics.Stopwatch.StartNew(); ; Thread.Sleep(200))
                try { return new FileServer(port, root ?? Servers.Program.Files); }
                catch (System.Net.HttpListenerException) when (clock.Elapsed.TotalSeconds < 60) { }
        }

        /// <summary>The message box's text while it shows, else null.</summary>
        protected static string Dialog() { return Find("GameUI/ErrorDialog/_panel").activeSelf ? Find<Text>("GameUI/ErrorDialog/_panel/_message").text : null; }

        /// <summary>The player's menu open on its craft tab.</summary>
        protected static void OpenCraftTab()
        {
            InterfaceController face = InterfaceController.Instance;
            face.SetActivePanel(face.PlayerCanvas);
            face.SetActiveTab(face.PlayerTabs[1]);
        }

        protected static void Give(AllItems item, int count = 1) { InventoryDB.inventoryDB.AddItem((int)item, count); }
        protected static int Count(AllItems item) { return InventoryDB.inventoryDB.GetRecord((int)item)?.count ?? 0; }

        protected internal static void NoExceptions() { Assert.True(Log.Exceptions.Count == 0, string.Join("\n", Log.Exceptions)); }

        protected static GameObject Find(string path) { return Commands.Find(path); }
        protected static T Find<T>(string path) { return Commands.Find(path).GetComponent<T>(); }

        public void Dispose()
        {
            Engine.Reset();
            Directory.Delete(DataPath, true);
        }
    }
}
