// The scenes of the game's start: the first scene, the main menu and the loading screen.
using StandIn;
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void RegisterStart()
        {
            Engine.RegisterScene(First, () =>
            {
                new GameObject("ApplicationManager", typeof(ApplicationManager));
                Set(new GameObject("MenuLoader").AddComponent<LoadAdditiveAtStart>(), "Name", "MainMenu");
            });
            Engine.RegisterScene("MainMenu", () => new GameObject("MainMenu"));
            Engine.RegisterScene("loadingScene", () => new GameObject("Loading"));
        }
    }
}
