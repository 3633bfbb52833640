/*
 * Exercises the game's localization through the running engine: key lookups with category prefixes
 * and fallback to the key, the language dropdowns in the menu and in the in-game settings, the
 * blocked-button label, the editor helpers that attach localized text, and the converter that
 * exports every language to JSON. Each test starts the game through the GameTest base, drives it
 * with Set, Tap and direct language changes, and reads the results from UI components,
 * PlayerPrefs, the analytics event list and the XML logs under the persistent data path. The
 * current language lives in LanguageManager.Instance, and a menu choice is also stored in the
 * "Language" PlayerPrefs entry, which survives Relaunch.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using LocalizationHelpers;
using Newtonsoft.Json;
using SmartLocalization;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static GALMEZA.Patterns.Base;

namespace Game.Tests
{
    public class LocalizationTests : GameTest
    {
        /// <summary>
        /// Drives a UI control through the command console. The reply is empty on success, so any
        /// other text, such as an error message, fails the test at the set itself rather than at a
        /// later assertion.
        /// </summary>
        static void Set(string path, int value) { Assert.Equal("", new Commands().Run("set " + path + " " + value)); }

        /// <summary>
        /// The file argument starts with a slash and is appended straight to persistentDataPath
        /// with no separator added, so the logs are read from directly inside that folder.
        /// </summary>
        static List<LocalizationLogUnit> Logged(string file) { return XmlSerial.ReadXml<List<LocalizationLogUnit>>(Application.persistentDataPath + file); }

        [Fact]
        public void LookUpGivesTheCurrentLanguageOrTheKey()
        {
            Start();
            LanguageManager.Instance.ChangeLanguage("en-GB");
            Assert.Equal("Cooking pot", Localization.GetItemName("CookingPot"));
            // GetItemName("CookingPot") and the qualified key "Item.CookingPot" give the same
            // text, which ties the item lookup to the category form of the key.
            Assert.Equal("Cooking pot", Localization.GetValueWithinCategory("Item.CookingPot"));
            Assert.Equal("Sword", Localization.GetItemName("Sword"));
            // A key with no entry comes back unchanged, not null or empty, so missing text shows
            // its key on screen.
            Assert.Equal("NoCategory", Localization.GetValueWithinCategory("NoCategory"));
            LanguageManager.Instance.ChangeLanguage("ru");
            // The same call gives a different result after the culture change, with no other reset
            // in between.
            Assert.Equal("Котелок", Localization.GetItemName("CookingPot"));
        }

        [Fact]
        public void MenuLanguageDropdownRelabelsTheMenuAndTheChoiceIsKept()
        {
            Start();
            Engine.Frame();
            // Index 1 of the menu dropdown is Russian. Choosing it relabels the menu, swaps in the
            // Cyrillic font, stores the code in PlayerPrefs and sends one analytics event.
            Set("Menu/Language", 1);
            Text newGame = Find<Text>("Menu/NewGame/Text");
            Assert.Equal("Новая игра", newGame.text);
            Assert.Equal("Cyrillic", newGame.font.name);
            Assert.Equal("ru", PlayerPrefs.GetString("Language"));
            Assert.Contains("CustomEvent Language switch {selected language=ru}", StandIn.Analytics.Events);

            // After Relaunch, only the stored PlayerPrefs value can restore the language, the
            // dropdown position and the loaded culture. The frame gives the menu time to apply it.
            Relaunch();
            Engine.Frame();
            Assert.Equal("Выход", Find<Text>("Menu/Exit/Text").text);
            Assert.Equal(1, Find<Dropdown>("Menu/Language").value);
            Assert.Equal("ru", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
        }

        [Fact]
        public void GameSettingsSwitchTheGameTextsAndTheSelfLocalizingTitle()
        {
            NewGame();
            Tap("GameUI/GameCanvas/Settings");
            // The title is self-localizing: it follows each language switch with no further call
            // from the test.
            Text button = Find<Text>("GameUI/GameCanvas/Settings/Text"), title = Find<Text>("GameUI/Settings/_dialog/Title");
            Assert.Equal("Language", title.text);
            Set("GameUI/Settings/_dialog/Language", 1);
            Assert.Equal("Настройки", button.text);
            Assert.Equal("Язык", title.text);
            // Switching back to index 0 must restore the Latin font as well as the English text.
            Set("GameUI/Settings/_dialog/Language", 0);
            Assert.Equal("Settings", button.text);
            Assert.Equal("Latin", button.font.name);
            Assert.Equal("Language", title.text);
            Tap("GameUI/Settings/_dialog/Close");
            Assert.False(Find("GameUI/Settings/_dialog").activeSelf);
            NoExceptions();
        }

        [Fact]
        public void UntranslatedTextFallsBackToEnglishAndMissingOrEmptyKeysAreLoggedOnce()
        {
            NewGame();
            Tap("GameUI/GameCanvas/Settings");
            Set("GameUI/Settings/_dialog/Language", 1);
            // Description.RangeScore exists for Russian but is empty. The English text is shown,
            // and the key goes to the empty-keys log together with the scene it was asked from.
            Assert.Equal("Range", Localization.GetDescriptionLane("RangeScore"));
            // Item.Sword has no Russian entry at all. English is used, and the key goes to the
            // separate missed-keys log.
            Assert.Equal("Sword", Localization.GetItemName("Sword"));
            Assert.Contains(Logged("/emptyLocalizationKeys.txt"), u => u.LanguageCode == "ru" && u.LanguageKey == "Description.RangeScore" && u.SceneName == "GameScene");
            Assert.Single(Logged("/missedLocalizationKeys.txt"), u => u.LanguageCode == "ru" && u.LanguageKey == "Item.Sword");

            // The same lookup is repeated in a new session, still in Russian. Assert.Single then
            // proves that a language and key pair already in the log is not appended again, even
            // across a restart.
            Relaunch();
            Tap("Menu/NewGame");
            Play(5);
            Localization.GetItemName("Sword");
            Assert.Single(Logged("/missedLocalizationKeys.txt"), u => u.LanguageCode == "ru" && u.LanguageKey == "Item.Sword");
        }

        [Fact]
        public void BlockedButtonShowsTheBlockedLabelInRed()
        {
            Start();
            // A bare button with a child Text named Label, which SwappableButton exposes as its
            // Text.
            var go = new GameObject("Craft", typeof(Button));
            Scenes.Child(go, "Label").AddComponent<Text>();
            var swap = go.AddComponent<SwappableButton>();
            // Passing false blocks the button: the label becomes the localized blocked word in the
            // fixed red (174, 42, 42) and the button stops taking input. Passing true restores the
            // given text and interactability.
            swap.SwapAll(false, "Time");
            Assert.Equal("BLOCKED", swap.Text.text);
            Assert.Equal((Color)new Color32(174, 42, 42, 255), swap.Text.color);
            Assert.False(swap.Button.interactable);
            swap.SwapAll(true, "Time");
            Assert.Equal("Time", swap.Text.text);
            Assert.True(swap.Button.interactable);
            // The blocked word is looked up at each SwapAll, so the first swap after a language
            // change already shows it in Russian.
            LanguageManager.Instance.ChangeLanguage("ru");
            swap.SwapAll(false, "Time");
            Assert.Equal("ЗАБЛОКИРОВАНО", swap.Text.text);
        }

        [Fact]
        public void EditorToolsGiveTheMenuTextsLocalizedTextAndCleanThemFromTheList()
        {
            Start();
            Engine.Frame();
            var localization = Find<Localization>("Localization");
            // Order matters. The texts get LocalizedText first, then the clean list is built and
            // cleaned. This leaves allTexts empty while the added components stay on the menu
            // texts and react to the later language change.
            localization.AddLocalizedTextComponent();
            localization.CreateListToClean();
            localization.Clean();
            localization.CleanEmpty();
            Assert.Empty(localization.allTexts);
            LanguageManager.Instance.ChangeLanguage("ru");
            Assert.NotNull(Find<LocalizedText>("Menu/Load/Text"));
            Assert.Equal("Загрузить игру", Find<Text>("Menu/Load/Text").text);
        }

        [Fact]
        public void ConverterExportsEveryLanguageAsJsonToTheDesktopAndReadsItBack()
        {
            Start();
            string cwd = Directory.GetCurrentDirectory();
            // The current directory is moved to DataPath for the converter and restored in
            // finally, so a failed assertion cannot leave later tests running in the wrong
            // directory.
            Directory.SetCurrentDirectory(DataPath);
            try
            {
                var converter = new GameObject("Converter").AddComponent<LocalizationConfigsConverter>();
                converter.Read();
                converter.SaveAsJson();
                // The second argument is rooted, so Path.Combine returns it unchanged and DataPath
                // has no effect on where the export is read from.
                string exported = Path.Combine(DataPath, @"C:\Users\user_a\Desktop\LocalizationFrom.txt");
                var rows = JsonConvert.DeserializeObject<List<LocalizationConfigsConverter.SaveClass>>(File.ReadAllText(exported));
                // The export holds one row per localization key, and each row's Value maps a
                // language name to its text.
                Assert.Equal(LanguageManager.Instance.GetAllKeys().Count, rows.Count);
                var meat = rows.Single(r => r.Key == "Item.Meat").Value;
                Assert.Equal(("Meat", "Мясо"), (meat["English"], meat["Russian"]));
                // The export is copied under the To name so that CreateTables reads the same data
                // back. The step passes if that round trip runs without throwing.
                File.Copy(exported, Path.Combine(DataPath, @"C:\Users\user_a\Desktop\LocalizationTo.txt"));
                converter.CreateTables();
            }
            finally { Directory.SetCurrentDirectory(cwd); }
        }
    }
}
