using Host;
using LocalizationHelpers;
using SmartLocalization;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class LocalizationTests : GameTest
    {
        [Fact]
        public void LookUpGivesTheCurrentLanguageOrTheKey()
        {
            Start();
            LanguageManager.Instance.ChangeLanguage("en-GB");
            Assert.Equal("Cooking pot", Localization.GetItemName("CookingPot"));
            Assert.Equal("Cooking pot", Localization.GetValueWithinCategory("Item.CookingPot"));
            Assert.Equal("Sword", Localization.GetItemName("Sword"));
            LanguageManager.Instance.ChangeLanguage("ru");
            Assert.Equal("Котелок", Localization.GetItemName("CookingPot"));
        }

        [Fact]
        public void SwitchingLanguageSavesItAndRelabelsTheTexts()
        {
            Start("GameScene");
            var label = new GameObject("Clock", typeof(Text)).GetComponent<Text>();
            label.text = "Time";
            var localization = new GameObject("Localization").AddComponent<Localization>();
            localization.allTexts = new[] { label };
            Engine.Frame();
            localization.SetLocale("ru");
            Assert.Equal("ru", PlayerPrefs.GetString("Language"));
            Assert.Equal("ru", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
            Assert.Equal("Время", label.text);
        }

        [Fact]
        public void SavedLanguageIsRestoredAtStart()
        {
            Start();
            PlayerPrefs.SetString("Language", "ru");
            new GameObject("Localization").AddComponent<Localization>().allTexts = new Text[0];
            Engine.Frame();
            Assert.Equal("ru", LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
        }

        [Fact]
        public void InitializerKeepsTheEnglishTexts()
        {
            Start();
            new GameObject("Initializer").AddComponent<LocalizationInitializer>();
            LanguageManager.Instance.ChangeLanguage("ru");
            Assert.True(LocalizationInitializer.GetValue("Item.Meat", out string meat));
            Assert.Equal("Meat", meat);
        }

        [Fact]
        public void LocalizedTextFollowsTheLanguage()
        {
            Start();
            LanguageManager.Instance.ChangeLanguage("en-GB");
            var go = new GameObject("Title", typeof(Text));
            go.SetActive(false);
            go.AddComponent<LocalizedText>().Init(go.GetComponent<Text>(), "Item.", "CookingPot");
            go.SetActive(true);
            Assert.Equal("Cooking pot", go.GetComponent<Text>().text);
            LanguageManager.Instance.ChangeLanguage("ru");
            Assert.Equal("Котелок", go.GetComponent<Text>().text);
        }

        [Fact]
        public void BlockedButtonShowsTheBlockedLabelInRed()
        {
            Start();
            var go = new GameObject("Craft", typeof(Button));
            Scenes.Child(go, "Label").AddComponent<Text>();
            var swap = go.AddComponent<SwappableButton>();
            swap.SwapAll(false, "Time");
            Assert.Equal("BLOCKED", swap.Text.text);
            Assert.Equal((Color)new Color32(174, 42, 42, 255), swap.Text.color);
            Assert.False(swap.Button.interactable);
            swap.SwapAll(true, "Time");
            Assert.Equal("Time", swap.Text.text);
            Assert.True(swap.Button.interactable);
        }
    }
}
