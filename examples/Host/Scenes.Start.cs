// The scenes of the game's start: the first scene (content check, it adds the main menu), the main menu with its save slots, and the loading screen.
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        // The save slots the menu offers (a new game plays in slot 0).
        const int SaveSlots = 3;

        static void RegisterStart()
        {
            // ContentManager keeps itself and its download screen (DontDestroyOnLoad) and adds "MainMenu" in Awake;
            // Verify reads StreamingAssets/verify.json and tells ContentManager whether to check the content server;
            // NetworkController (kept too) then connects the rating server.
            Engine.RegisterScene(First, () =>
            {
                var content = new GameObject("ContentManager");
                var indicator = Child(content, "Indicator").AddComponent<ContentDownloadIndicator>();
                var canvas = Child(indicator.gameObject, "Canvas");
                canvas.AddComponent<Canvas>();
                canvas.SetActive(false);
                var play = MakeButton(canvas, "Play", "Play", () => indicator.SetCanvas(false));
                play.gameObject.SetActive(false);
                Set(indicator, "_canvas", canvas);
                Set(indicator, "_progress", Child(canvas, "Progress").AddComponent<Image>());
                Set(indicator, "_title", MakeLabel(canvas, "Title", ""));
                Set(indicator, "_message", MakeLabel(canvas, "Message", ""));
                Set(indicator, "_playButton", play.gameObject);
                content.AddComponent<ContentManager>().indicatior = indicator;
                new GameObject("Verify", typeof(Verify));
                new GameObject("NetworkController", typeof(NetworkController));
                new GameObject("ApplicationManager", typeof(ApplicationManager));
                var fps = new GameObject("FPSManager");
                Set(fps.AddComponent<GALMEZA.GameManagement.FPSManager>(), "toUpdate", new[] { MakeLabel(fps, "Text", "") });
            });

            Engine.RegisterScene("MainMenu", () =>
            {
                var loader = new GameObject("LevelLoader").AddComponent<LevelLoader>();
                var menu = new GameObject("Menu", typeof(Canvas));
                var loadPanel = new GameObject("LoadPanel", typeof(Canvas));
                loadPanel.SetActive(false);
                MakeButton(menu, "NewGame", "New game", () => loader.NewGame("GameScene"));
                MakeButton(menu, "Tutorial", "Tutorial", () => loader.NewGame("TutorialEvolve"));
                MakeButton(menu, "Intro", "Intro", () => loader.NewGame("Intro"));
                MakeButton(menu, "Load", "Load game", () => loadPanel.SetActive(true));
                var low = Child(menu, "LowGraphics").AddComponent<Toggle>();
                low.onValueChanged.AddListener(loader.SetLow);
                MakeLabel(low.gameObject, "Text", "Low graphics");
                MakeButton(menu, "Exit", "Exit", loader.ExitGame);

                for (int id = 0; id < SaveSlots; id++)
                {
                    var slot = Child(loadPanel, "Slot" + id);
                    slot.AddComponent<Image>();
                    var load = slot.AddComponent<LoadSlot>();
                    slot.AddComponent<Button>().onClick.AddListener(load.Loading);
                    Set(load, "saveID", id);
                    Set(load, "_slotDataText", MakeLabel(slot, "Title", ""));
                    Set(load, "dataText", MakeLabel(slot, "Time", ""));
                    MakeButton(slot, "Delete", "Delete", load.Delete);
                }
                MakeButton(loadPanel, "Back", "Back", () => loadPanel.SetActive(false));

                MessageBox(new GameObject("ErrorDialog", typeof(Canvas)));

                Languages(new GameObject("Localization", typeof(LocalizationInitializer)), menu, menu);
                // back from a game the menu arrives through the loading screen (StartLevelLoading adds it), which it then removes
                new GameObject("LoadingUnloader", typeof(UnloadAtStart));
                // offers the wipe reward once, when saves from before it exist (the "Wipe Reward" scene, Scenes.Shop.cs)
                new GameObject("Compensation", typeof(Compensation.CompensationController));
            });

            // StartLevelLoading adds LevelLoader.LevelToLoad and fills the bar; the loaded scene's UnloadAtStart removes this scene.
            Engine.RegisterScene("loadingScene", () =>
            {
                var loading = new GameObject("Loading", typeof(Canvas));
                var bar = Child(loading, "Bar").AddComponent<Image>();
                bar.fillAmount = 0f;
                loading.AddComponent<StartLevelLoading>().loadBarFillImage = bar;
            });
        }

        static Text MakeLabel(GameObject parent, string name, string text)
        {
            var label = Child(parent, name).AddComponent<Text>();
            label.text = text;
            return label;
        }

        /// <summary>A new child button with its label, calling the handlers in order.</summary>
        static Button MakeButton(GameObject parent, string name, string text, params UnityAction[] calls)
        {
            Button button = Hook(Child(parent, name), calls);
            MakeLabel(button.gameObject, "Text", text);
            return button;
        }

        /// <summary>The game's message box (ErrorDialog) on the object: its text and OK and Cancel buttons on its panel, hidden until a message comes.</summary>
        static void MessageBox(GameObject go)
        {
            var dialog = go.AddComponent<ErrorDialog>();
            GameObject panel = Child(go, "_panel");
            Set(dialog, "_panel", panel);
            Set(dialog, "_message", MakeLabel(panel, "_message", ""));
            Set(dialog, "_okButton", MakeButton(panel, "_okButton", "OK"));
            Set(dialog, "_cancelButton", MakeButton(panel, "_cancelButton", "Cancel"));
            panel.SetActive(false);
        }

        /// <summary>The object's button (added if it has none) calling the handlers in order, as the editor hooks them.</summary>
        static Button Hook(GameObject go, params UnityAction[] calls)
        {
            Button button = go.GetComponent<Button>() ?? go.AddComponent<Button>();
            foreach (UnityAction call in calls) button.onClick.AddListener(call);
            return button;
        }
    }
}
