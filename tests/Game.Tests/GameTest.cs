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

        /// <summary>Runs frames until done() holds, giving the game's background reads (files, 127.0.0.1) real time.</summary>
        protected internal static void FramesUntil(Func<bool> done)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < 20) { Engine.Frame(); System.Threading.Thread.Sleep(2); }
            Assert.True(done());
        }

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
