// The helper's part of the game scene: the helper with its message panel (a box per position, the highlight and the
// gesture hand; a tap on the panel completes the message), its step tutorials (pet feeding, broken item), and the
// cutscene controller that brings the new-game cutscene, with the player in the rig the cutscene hides.
using System.Collections.Generic;
using System.Linq;
using Cutscenes;
using GameItems;
using GameUI.Helper;
using GameUI.Misc;
using HelperSystem;
using HelperSystem.Tutorials;
using StandIn;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>A new game plays the new-game cutscene (the host's start turns it on; a test of another part starts its games without it).</summary>
        public static bool NewGameCutscene;

        // set while the tutorial scene is built from the game scene's build
        static bool s_BuildingTutorial;

        static partial void GameHelper()
        {
            var ui = Commands.Find("GameUI");
            GameObject root = Child(ui, "Helper");
            var helper = root.AddComponent<HelperController>();
            GameObject panel = Child(root, "Panel");
            panel.AddComponent<Image>();
            panel.AddComponent<Button>().onClick.AddListener(helper.Btn_complete);
            var typers = new List<TextUITyper>();
            foreach (HelperUIPositionType position in System.Enum.GetValues(typeof(HelperUIPositionType)))
                typers.Add(MakeLabel(panel, position.ToString(), "").gameObject.AddComponent<TextUITyper>());
            Set(helper, "_panel", panel);
            Set(helper, "_typers", typers.ToArray());
            GameObject highlight = Child(panel, "Highlight");
            highlight.AddComponent<Image>();
            Set(helper, "_highlight", highlight);
            Set(helper, "_gesture", Child(panel, "Gesture").AddComponent<Animator>());

            // the pet-feeding steps open the inventory with the bag; the broken-item steps follow the first tools
            var feed = Tutorial<BeastFeedTutorial>(root, "BeastFeedTutorial", HelperEventType.PetHungerLess70part0, HelperEventType.PetHungerLess70part1, HelperEventType.PetHungerLess70part2);
            Set(feed, "_inventoryButton", At<InterfaceController>("GameUI").bagTransform.GetComponent<Button>());
            var broken = Tutorial<BrokenItemTutorial>(root, "BrokenItemTutorial", HelperEventType.BrokenItemPart0, HelperEventType.BrokenItemPart1);
            Set(broken, "_trackedItems", new List<AllItems> { AllItems.SharpStone, AllItems.Axe1, AllItems.MakeshiftStoneAxe, AllItems.MakeshiftStoneKnife, AllItems.MakeshiftStonePickaxe });

            if (!NewGameCutscene || s_BuildingTutorial) return;
            new GameObject("Cutscenes", typeof(CutscenesController));
            Commands.Find("Player").transform.SetParent(new GameObject("PlayerRig").transform, false);
        }

        /// <summary>A step tutorial: its messages and events in track order (one message per event, of the same value).</summary>
        static T Tutorial<T>(GameObject root, string name, params HelperEventType[] events) where T : BaseTutorial
        {
            var tutorial = Child(root, name).AddComponent<T>();
            Set(tutorial, "_eventTypes", new List<HelperEventType>(events));
            Set(tutorial, "_messageTypes", events.Select(e => (HelperMessageType)e).ToList());
            Set(tutorial, "_relatedEvents", new List<HelperMessageType>());
            return tutorial;
        }
    }
}
