using EZCameraShake;
using GALMEZA.CrossPromo;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class OutsideLibraryScriptTests : GameTest
    {
        [Fact]
        public void CameraShakesByDistanceAndOnTheShiftKey()
        {
            Start();
            var camera = new GameObject("Camera", typeof(CameraShaker));
            var player = new GameObject("Player");
            var quake = new GameObject("Quake").AddComponent<ShakeByDistance>();
            quake.Player = player;
            player.transform.position = new Vector3(5, 0, 0);
            Engine.Frames(2);
            var shake = (CameraShakeInstance)typeof(ShakeByDistance).GetField("_shakeInstance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(quake);
            Assert.Equal(0.5f, shake.ScaleMagnitude, 3);
            Object.Destroy(quake.gameObject);
            new GameObject("Keys").AddComponent<ShakeOnKeyPress>();
            Engine.Frames(2);
            Vector3 rest = camera.transform.localPosition;
            Feed.Tap("LeftShift");
            Engine.Frames(3);
            Assert.NotEqual(rest, camera.transform.localPosition);
        }

        [Fact]
        public void AdminPanelCyclesShadersSetsTheHourAndTogglesParts()
        {
            Start();
            new GameObject("Sky").AddComponent<TOD_Sky>();
            var admin = new GameObject("Admin");
            var water = new GameObject("Water");
            var panel = new GameObject("FPSTEST").AddComponent<FPSTEST>();
            var shaders = new Shader[40];
            for (int i = 0; i < shaders.Length; i++) shaders[i] = Resources.Load<Shader>("Shaders/S" + i);
            var text = new GameObject("ShaderName", typeof(Text)).GetComponent<Text>();
            var mat = Resources.Load<Material>("Materials/Ground");
            foreach (var (field, value) in new (string, object)[] { ("Admincanvas", admin), ("water", water), ("shaders", shaders), ("shadersText", text), ("mat", mat) })
                Scenes.Set(panel, field, value);
            panel.SendMessage("Awake");
            Assert.False(admin.activeSelf);
            panel.SetNextShader(3);
            Assert.Equal("3S3", text.text);
            Assert.Same(shaders[3], mat.shader);
            var slider = new GameObject("Hour", typeof(Slider)).GetComponent<Slider>();
            slider.maxValue = 24;
            slider.value = 18;
            panel.SetTimeOfDay(slider);
            Assert.Equal(18f, TOD_Sky.Instance.Cycle.Hour);
            panel.SwapWaterEnable();
            Assert.False(water.activeSelf);
        }

        [Fact]
        public void InGameBannerShowsFirstTimeAndOpensItsUrl()
        {
            Start();
            var banner = new GameObject("Banner").AddComponent<BannerControllerRuntime>();
            var root = Scenes.Child(banner.gameObject, "Root");
            var button = Scenes.Child(root, "Click").AddComponent<Button>();
            Scenes.Set(Scenes.Set(Scenes.Set(banner, "_mainImage", root.AddComponent<Image>()), "_clickButton", button), "_root", root);
            banner.Init(Resources.Load<Sprite>("Banners/Promo"), "https://example.org/game");
            Assert.False(root.activeSelf);
            banner.Show();
            Assert.True(root.activeSelf);
            Assert.Equal(2, PlayerPrefs.GetInt("Shows"));
            Log.Take();
            ((ITappable)button).Tap();
            Assert.Contains("[Log] OpenURL https://example.org/game", Log.Take());
            Assert.False(root.activeSelf);
        }

        [Fact]
        public void SimpleEncodingRoundTrips()
        {
            Assert.Equal("wood 12", SimpleEcoding.Decode(SimpleEcoding.Encode("wood 12")));
            Assert.Equal("stone", SimpleEcoding.Decrypt(SimpleEcoding.Encrypt("stone", "key"), "key"));
        }
    }
}
