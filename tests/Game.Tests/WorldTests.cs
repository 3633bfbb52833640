using System;
using System.IO;
using System.Linq;
using AssetBundles;
using Host;
using Servers;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>The world's jobs: content download, islands, sources, placing, the clock, sounds and the small world scripts.</summary>
    public class WorldTests : GameTest
    {
        const string Title = "ContentManager/Indicator/Canvas/Title", Dialog = "GameUI/ErrorDialog/";

        static FileServer ContentServer() { return new FileServer(8080, Servers.Program.Files); }

        static bool Loaded(string scene) { return SceneManager.GetSceneByName(scene).isLoaded; }

        /// <summary>The player waits on the first scene until the content is checked, then starts a new game on the first island.</summary>
        static void NewGame(bool online)
        {
            if (online)
            {
                Start();
                FramesUntil(() => Find<Text>(Title).text == "Version Valid");
                StartTests.Tap("ContentManager/Indicator/Canvas/Play");
                StartTests.Tap("Menu/NewGame");
                StartTests.Play(5);
            }
            else StartTests.NewGame();
            FramesUntil(() => Loaded("island_1000"));
        }

        static void MoveTo(float x) { PlayerStats.instance.transform.position = new Vector3(x, 10f, 0f); }

        [Fact]
        public void ContentDownloadSavesTheConfigAndItsFilesAndLoadsTheManifest()
        {
            using (ContentServer())
            {
                Start();
                FramesUntil(() => Find<Text>(Title).text == "Version Valid");
            }
            string server = Path.Combine(Servers.Program.Files, "madnessBundles/1.07-12/Properties/");
            Assert.Equal(File.ReadAllText(server + "globalMap.xml"), File.ReadAllText(DataPath + "/_globalMap.xml"));
            Assert.Equal(2, JsonUtility.FromJson<Config>(File.ReadAllText(DataPath + "/config")).version);
            Assert.Equal(2, PlayerPrefs.GetInt("version"));
            Assert.True(ContentManager.connected);
            Assert.NotNull(AssetBundleManager.AssetBundleManifestObject);
            StartTests.Tap("ContentManager/Indicator/Canvas/Play");
            Assert.False(Find("ContentManager/Indicator/Canvas").activeSelf);
            NoExceptions();
        }

        [Fact]
        public void NearIslandsLoadAfterTheQuestionAndFarOnesUnload()
        {
            using (ContentServer())
            {
                NewGame(online: true);
                MoveTo(200f);
                FramesUntil(() => Find(Dialog + "_panel").activeSelf);
                Assert.Equal("Congratulations! You have found new island. Do you want to load it?", Find<Text>(Dialog + "_message").text);
                Assert.False(Loaded("island_2000"));
                StartTests.Tap(Dialog + "_okButton");
                FramesUntil(() => Loaded("island_2000"));
                MoveTo(500f);
                FramesUntil(() => !Loaded("island_1000"));
                MoveTo(0f);
                FramesUntil(() => Loaded("island_1000") && !Loaded("island_2000"));
            }
            NoExceptions();
        }
    }
}
