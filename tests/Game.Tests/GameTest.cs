using System;
using System.IO;
using Host;
using StandIn;
using UnityEngine;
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

        /// <summary>Runs frames until the condition holds (file and network reads finish on other threads), at most about 5 s.</summary>
        protected static void FramesUntil(Func<bool> done, int maxFrames = 500)
        {
            for (int i = 0; i < maxFrames && !done(); i++)
            {
                Engine.Frame();
                System.Threading.Thread.Sleep(10);
            }
        }

        protected static GameObject Find(string path) { return Commands.Find(path); }
        protected static T Find<T>(string path) { return Commands.Find(path).GetComponent<T>(); }

        public void Dispose()
        {
            Engine.Reset();
            Directory.Delete(DataPath, true);
        }
    }
}
