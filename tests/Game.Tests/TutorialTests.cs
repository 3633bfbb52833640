using System.Linq;
using GameItems;
using HelperSystem;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class TutorialTests : GameTest
    {
        const string Helper = "GameUI/Helper/Panel";
        static System.Text.StringBuilder s_Out = new System.Text.StringBuilder();
        static void Dump(string what) { s_Out.AppendLine("=== " + what + " frame " + Time.frameCount + " t " + Time.time).AppendLine(string.Join("\n", Log.Take())); System.IO.File.WriteAllText("/tmp/p14/out.txt", s_Out.ToString()); }
        static void Ls(string path) { s_Out.AppendLine(new Commands().Run("ls " + path)); }

        static string Tip { get { return Find<Text>("GameUI/Tips/_text").text; } }
        static Transform PlayerT { get { return PlayerStats.instance.transform; } }

        [Fact]
        public void Scratch()
        {
            try
            {
                Start();
                StartTests.Tap("Menu/Tutorial");
                StartTests.Play(5);
                FramesUntil(() => Tip == "Tap the action button to interact with environment.");
                Dump("boat " + PlayerT.position + " parent " + PlayerT.parent + " tip " + Tip);
                StartTests.Tap("GameUI/GameCanvas/use");
                FramesUntil(() => Tip == "Slide to move.");
                Dump("after flight " + PlayerT.position + " tip " + Tip);
                Feed.Axis("Vertical", 1f); FramesUntil(() => Tip == "Slide to Rotate."); Feed.Axis("Vertical", 0f);
                Dump("moved " + PlayerT.position + " tip " + Tip);
                Feed.Axis("Mouse X", 1f); Engine.Wait(1f); Feed.Axis("Mouse X", 0f);
                Dump("rotated " + PlayerT.position + " tip " + Tip);
                PlayerT.position = new Vector3(0f, 10f, 15f);
                Engine.Wait(1f);
                Dump("lion zone " + Time.timeScale);
                for (int i = 0; i < 20; i++) { Engine.Wait(1f); Dump("lion " + Time.timeScale + " lion at " + Find("TutorialIsland/Lion").transform.position + " hp " + Find<TutorialCreep_Scr>("TutorialIsland/Lion").Health.CurrentValue + " tip " + Tip + " player " + PlayerT.position); }
            }
            finally { System.IO.File.WriteAllText("/tmp/p14/out.txt", s_Out.ToString()); }
        }
    }
}
