// Localization in the game scene: the language dropdown in the settings dialog (opened from the game canvas), a title that
// localizes itself, and the log of missing and empty keys; the main menu's language dropdown is made by the same helper.
using System.Collections.Generic;
using System.Linq;
using LocalizationHelpers;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void GameLocalization()
        {
            GameObject dialog = Commands.Find("GameUI/Settings/_dialog");
            dialog.SetActive(false);
            MakeButton(Commands.Find("GameUI/GameCanvas"), "Settings", "Settings", At<SettingsController>("GameUI/Settings").OpenDialog);
            MakeButton(dialog, "Close", "Close", () => dialog.SetActive(false));
            Text title = MakeLabel(dialog, "Title", "");
            Set(Set(Set(title.gameObject.AddComponent<LocalizedText>(), "_label", title), "_localizationCategory", "Game."), "_localizationKey", "Language");
            Languages(new GameObject("Localization", typeof(LocalizationLogger)), dialog, Commands.Find("GameUI"));
        }

        /// <summary>Adds Localization to owner, with a language dropdown under dropdownParent (a flag per option) and its fonts; it relabels
        /// the texts under textsRoot but those that localize themselves (as its editor tools leave the list).</summary>
        static void Languages(GameObject owner, GameObject dropdownParent, GameObject textsRoot)
        {
            var localization = owner.AddComponent<Localization>();
            var dropdown = Child(dropdownParent, "Language").AddComponent<Dropdown>();
            dropdown.captionText = MakeLabel(dropdown.gameObject, "Label", "");
            dropdown.captionImage = Child(dropdown.gameObject, "Flag").AddComponent<Image>();
            dropdown.options = new List<Dropdown.OptionData>
            {
                new Dropdown.OptionData("en-GB", Resources.Load<Sprite>("Flags/en-GB")), new Dropdown.OptionData("ru", Resources.Load<Sprite>("Flags/ru"))
            };
            dropdown.onValueChanged.AddListener(_ => localization.SetLocale(dropdown));
            Set(localization, "dd", dropdown);
            Set(localization, "en", Resources.Load<Font>("Fonts/Latin"));
            Set(localization, "ru", Resources.Load<Font>("Fonts/Cyrillic"));
            localization.allTexts = textsRoot.GetComponentsInChildren<Text>(true).Where(t => t.GetComponent<LocalizedText>() == null).ToArray();
        }
    }
}
