// The debug admin panel (FPSTEST) in the game scene: a button shows and hides its canvas, where buttons cycle the ground's
// shader and switch the sky, water, game canvas, terrain renderer and location off and on, and a slider sets the hour.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void GameAdmin()
        {
            // The panel sits on its own canvas root. The admin canvas is its child, which the
            // Admin button shows and hides.
            var panel = new GameObject("AdminPanel", typeof(Canvas)).AddComponent<FPSTEST>();
            GameObject admin = Child(panel.gameObject, "AdminCanvas");
            admin.AddComponent<Canvas>();
            GameObject terrain = Commands.Find("Terrain");
            // The terrain gets a renderer with the Ground material. That same renderer is in
            // "terrains", and its sharedMaterial is "mat", so the shader buttons change the
            // material the terrain draws with.
            var ground = terrain.AddComponent<MeshRenderer>();
            ground.sharedMaterial = Resources.Load<Material>("Materials/Ground");
            Set(panel, "skyDome", Commands.Find("Sky"));
            Set(panel, "sunControlelr", At<SunController>("Sun"));
            Set(panel, "water", Commands.Find("Water"));
            Set(panel, "canvases", new[] { Commands.Find("GameUI") });
            Set(panel, "terrains", new Renderer[] { ground });
            Set(panel, "location", terrain);
            Set(panel, "Admincanvas", admin);
            // Forty shaders, Ground0 through Ground39, are loaded in index order, and the next and
            // previous buttons step through them.
            Set(panel, "shaders", Enumerable.Range(0, 40).Select(i => Resources.Load<Shader>("Shaders/Ground" + i)).ToArray());
            Set(panel, "mat", ground.sharedMaterial);
            Set(panel, "shadersText", MakeLabel(admin, "ShaderName", ""));

            MakeButton(panel.gameObject, "Admin", "Admin", () => panel.SwapActive(admin));
            // The next button steps the shader by +1 and the previous button by -1.
            MakeButton(admin, "NextShader", "Next shader", () => panel.SetNextShader(1));
            MakeButton(admin, "PreviousShader", "Previous shader", () => panel.SetNextShader(-1));
            var hour = Child(admin, "Hour").AddComponent<Slider>();
            // The slider runs from its default minimum of 0 to 24 and starts at 12. Its value is
            // set before the listener is added, so that setting does not call SetTimeOfDay. The
            // listener passes the slider itself, not the new value.
            hour.maxValue = 24f;
            hour.value = 12f;
            hour.onValueChanged.AddListener(_ => panel.SetTimeOfDay(hour));
            // Each remaining button flips one part of the scene through the panel's swap method.
            MakeButton(admin, "Sky", "Sky", panel.SwapSkyEnable);
            MakeButton(admin, "Water", "Water", panel.SwapWaterEnable);
            MakeButton(admin, "Canvases", "Canvases", panel.SwapCanvases);
            MakeButton(admin, "Terrains", "Terrains", panel.SwapTerrains);
            MakeButton(admin, "Location", "Location", panel.SwapLocation);
        }
    }
}
