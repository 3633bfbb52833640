/*
 * Provides static lookups of localized strings by category and key on top of the language manager,
 * plus a scene component that restores the saved language on start and switches language on
 * request. Category lookups raise one static event for absent keys and another for empty values.
 * For an empty value they fall back first to the cached default-language value and then to the
 * bare key. Switching language finds scene texts by comparing each one with the previous
 * language's values for the scene's prefix, then replaces the text and font. Context-menu methods
 * attach LocalizedText components to the collected texts and prune the array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LocalizationHelpers;
using SmartLocalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Signature shared by both lookup events: the loaded culture code, the full category-prefixed key,
/// and the active scene's name.
/// </summary>
public delegate void OnFailedGetKeyDelegate(string languageCode, string key, string sceneName);

public class Localization : MonoBehaviour
{
    #region STATIC

    /// <summary>
    /// Cultures for which IsHieroglyphLanguageActive returns true; List.Contains matches whole
    /// strings only, so "ko" does not match a regional code such as "ko-KR".
    /// </summary>
    private static readonly List<string> _hieroglyphLanguages = new List<string> {
        "zh-CN",
        "ja-JP",
        "th-TH",
        "ko"
    };

    /// <summary>
    /// Assigned in Awake, so the last component to wake is the one referenced.
    /// </summary>
    public static Localization instance;
    public static event OnFailedGetKeyDelegate OnGetKeyFailed;
    public static event OnFailedGetKeyDelegate OnGetKeyEmpty;

    /// <summary>
    /// Fallback for the saved language, and the one language for which empty values are not looked
    /// up in LocalizationInitializer's cache.
    /// </summary>
    private const string DEFAULT_LANGUAGE_CODE = "en-GB";
    private const bool _isLanguageChangeAvailable = true;
    /// <summary>
    /// A full key is split only at its first dot, e.g. "Item.Sword.Big" gives category "Item." and
    /// key "Sword.Big".
    /// </summary>
    private static readonly int _keySplitCount = 2;
    private static readonly char _keySplitChar = '.';
    private static readonly char[] _keySplitSeparator = new char[] { _keySplitChar };

    /// <summary>
    /// Filled by CreateListToClean and read by Clean.
    /// </summary>
    [SerializeField]
    private List<Text> _textsToRemove = new List<Text>();
    /// <summary>
    /// Category given to LocalizedText components created by AddLocalizedTextComponent.
    /// </summary>
    [SerializeField]
    private string _textsCategoryForCleaning = "Menu.";

    /// <summary>
    /// SetLocale writes under the same preference key; "en-GB" is returned when nothing has been
    /// saved.
    /// </summary>
    public static string GetCultureCode()
    {
        return PlayerPrefs.GetString("Language", DEFAULT_LANGUAGE_CODE);
    }

    #endregion

    #region Events

    private void Awake()
    {
        instance = this;
        LanguageManager.SetDontDestroyOnLoad();
    }

    [ExecuteInEditMode]
    private void Start()
    {
        // The default culture is loaded first, so SetLocale's text matching compares scene labels
        // with the default language's values.
        if (LanguageManager.Instance.IsCultureSupported(DEFAULT_LANGUAGE_CODE))
        {
            LanguageManager.Instance.ChangeLanguage(DEFAULT_LANGUAGE_CODE);
        }

        if (PlayerPrefs.HasKey("Language"))
        {
            SetLocale(PlayerPrefs.GetString("Language"));
        }

        // Runs after SetLocale so the dropdown reflects the culture actually loaded.
        SetCurrentImage();

        if (dd)
        {
            dd.interactable = true;
        }
    }

    #endregion

    [SerializeField]
    private Font ru;
    [SerializeField]
    private Font en;

    /// <summary>
    /// Texts that SetLocale may rewrite; Clean can leave null entries here until CleanEmpty
    /// compacts the array.
    /// </summary>
    public Text[] allTexts;
    public Transform transf;

    public bool getTexts;

    [SerializeField]
    private Dropdown dd;

    /// <summary>
    /// Selects the dropdown option whose label equals the loaded culture code and copies its image
    /// into the caption, e.g. the option labelled "ru" while ru is loaded; if no label matches, the
    /// dropdown is left as it is.
    /// </summary>
    private void SetCurrentImage()
    {
        if (dd != null)
        {
            for (int i = 0; i < dd.options.Count; i++)
            {
                if (string.Equals(dd.options[i].text, LanguageManager.Instance.CurrentlyLoadedCulture.languageCode))
                {
                    dd.captionImage.sprite = dd.options[i].image;
                    dd.value = i;
                    continue;
                }
            }
        }
    }

    #region API
    /// <summary>
    /// Each wrapper prefixes a fixed category, e.g. GetItemName("Sword") looks up "Item.Sword" and
    /// returns "Sword" when that key is absent.
    /// </summary>
    public static string GetTutorialLane(string engName)
    {
        return GetValueWithinCategory("Tutorial.", engName);
    }

    public static string GetItemName(string engName)
    {
        return GetValueWithinCategory("Item.", engName);
    }

    public static string GetTip(string engName)
    {
        return GetValueWithinCategory("Tips.", engName);
    }

    public static string GetTabName(string engName)
    {
        return GetValueWithinCategory("Tab.", engName);
    }

    public static string GetFishingName(string engName)
    {
        return GetValueWithinCategory("Fishing.", engName);
    }

    public static string GetDescriptionLane(string engName)
    {
        return GetValueWithinCategory("Description.", engName);
    }

    public static string GetQuestNotification(string engName)
    {
        return GetValueWithinCategory("QuestNotification.", engName);
    }

    public static string GetGameName(string engName)
    {
        return GetValueWithinCategory("Game.", engName);
    }

    public static string GetSourceName(string engName)
    {
        return GetValueWithinCategory("SourceName.", engName);
    }

    public static string GetError(string engName)
    {
        return GetValueWithinCategory("Error.", engName);
    }

    /// <summary>
    /// "Category.Value"
    /// </summary>
    public static string GetValueWithinCategory(string fullKey)
    {
        // Splits "Item.Sword" into "Item." and "Sword". A string with no dot yields one part, so
        // parts[1] throws. The catch then looks the whole string up directly and returns the
        // string itself when the value is null or empty. Exceptions from the two-argument overload
        // land in the same catch.
        try
        {
            string[] parts = fullKey.Split(_keySplitSeparator, _keySplitCount);
            string category = parts[0] + _keySplitChar;
            string key = parts[1];
            return GetValueWithinCategory(category, key);
        }
        catch
        {
            string result = LanguageManager.Instance.GetTextValue(fullKey);
            return !string.IsNullOrEmpty(result) ? result : fullKey;
        }
    }

    public static string GetValueWithinCategory(string category, string key)
    {
        // Without a language manager there is nothing to look up, so the key is shown as is.
        if (!LanguageManager.HasInstance)
        {
            return key;
        }

        string fullKey = category + key;
        List<string> allKeys = LanguageManager.Instance.GetKeysWithinCategory(category);
        bool isExist = allKeys.Exists(x => x == fullKey);

        // Key present: its value is returned, or a fallback if the value is empty. Key absent:
        // OnGetKeyFailed fires and the bare key is returned.
        if (isExist)
        {
            string result = LanguageManager.Instance.GetTextValue(allKeys.Find(x => x == category + key));
            if (string.IsNullOrEmpty(result))
            {
                string currentLang = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
                OnGetKeyEmpty?.Invoke(currentLang, fullKey, SceneManager.GetActiveScene().name);
                string resultDefault = string.Empty;
                // The cache is consulted only when another language is current. For example, an
                // empty "Item.Sword" under "ru" returns the cached en-GB value, or "Sword" if that
                // is empty too.
                if (currentLang != DEFAULT_LANGUAGE_CODE)
                {
                    LocalizationInitializer.GetValue(fullKey, out resultDefault);
                }
                result = !string.IsNullOrEmpty(resultDefault) ? resultDefault : key;
            }

            return result;
        }

        OnGetKeyFailed?.Invoke(LanguageManager.Instance.CurrentlyLoadedCulture.languageCode, fullKey, SceneManager.GetActiveScene().name);
        return key;
    }

    /// <summary>
    /// Changes Text labels language relatively to dropdown state
    /// </summary>
    public void SetLocale(Dropdown dropdown)
    {
        // The selected option's label is used as the culture code; after applying it, an analytics
        // event records the chosen code.
        if (dropdown == null)
        {
            return;
        }

        var language = dropdown.options[dropdown.value].text;
        SetLocale(language);

        DevToDev.CustomEventParams eventParams = new DevToDev.CustomEventParams();
        eventParams.AddParam("selected language", language);

        DevToDev.Analytics.CustomEvent("Language switch", eventParams);

    }

    /// <summary>
    /// Changes Text labels language to selected
    /// </summary>
    public void SetLocale(string name)
    {
        // Saved first, so GetCultureCode and the next Start see the choice even if no scene text
        // matches below.
        PlayerPrefs.SetString("Language", name);

        // проверяем активна ли сцена с определенным именем и от этого производим замену префикса Game, Menu, etc
        string prefix;
        // Only keys of the "Menu." category are searched while the MainMenu scene is loaded,
        // otherwise only "Game." keys.
        Scene menuScene = SceneManager.GetSceneByName("MainMenu");
        if (!menuScene.isLoaded) prefix = "Game.";
        else prefix = "Menu.";

        Font curFont;
        // Only "ru" gets its own font; every other language, hieroglyph ones included, uses the en
        // font.
        if (name == "ru")
        {
            curFont = ru;
        }
        else
        {
            curFont = en;
        }

        Debug.Log(LanguageManager.Instance.CurrentlyLoadedCulture.languageCode + " -> " + name);

        // Read before any ChangeLayout call, because the loop below switches languages back and
        // forth and restores this one.
        string prevLang = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;
        if (name != prevLang)
        {
            List<string> keys = LanguageManager.Instance.GetKeysWithinCategory(prefix);

            // пробегаемся по всем ключам. если текст из ключа (на предыдущем этом) равен тексту на этом объекте
            // то это тот самый ключ, что нам нужен
            foreach (var key in keys)
            {
                // A label is identified by equality with a key's value in the previous language.
                // For example, a label showing "Play" matches the key whose old value is "Play",
                // and that key's new-language value replaces it.
                string oldText = LanguageManager.Instance.GetTextValue(key); // это наш оригинальный текст

                // проходим по всем текстам на сцене
                foreach (Text o in allTexts)
                {
                    if (o != null && o.text == oldText) // если текст из ключа равен тексту объекта, то это наш объект
                    {
                        // The new language is loaded just long enough to read this key's value,
                        // then the previous one is restored, so later oldText reads still use the
                        // previous language.
                        LanguageManager.Instance.ChangeLanguage(name);

                        string newText = LanguageManager.Instance.GetTextValue(key); // получаем новый текст, учитывая что перешли в другой язык
                        // An empty translation keeps the old text, but the font is switched
                        // anyway.
                        if (!String.IsNullOrEmpty(newText))
                        {
                            o.text = LanguageManager.Instance.GetTextValue(key);
                        }

                        o.font = curFont;

                        LanguageManager.Instance.ChangeLanguage(prevLang);
                    }
                }
            }
        }
        // Applied even when no label matched or the name equals the current culture.
        LanguageManager.Instance.ChangeLanguage(name);
    }

    public static bool IsHieroglyphLanguageActive()
    {
        // Reads the saved preference rather than the manager's loaded culture.
        return _hieroglyphLanguages.Contains(GetCultureCode());
    }

    #endregion

    #region CLEAN_METHODS

    /// <summary>
    /// Gives each collected text a LocalizedText that uses its current string as the key under the
    /// cleaning category; texts that already have one keep it. Entries must be non-null, so run
    /// CleanEmpty after Clean.
    /// </summary>
    [ContextMenu("AddLocalizedTextComponent")]
    public void AddLocalizedTextComponent()
    {
        foreach (Text o in allTexts)
        {
            var localizedComponent = o.GetComponent<LocalizationHelpers.LocalizedText>();
            if (localizedComponent == null)
            {
                localizedComponent = o.gameObject.AddComponent<LocalizationHelpers.LocalizedText>();
                localizedComponent.Init(o, _textsCategoryForCleaning, o.text);
            }
        }
    }

    [ContextMenu("CreateListToClean")]
    public void CreateListToClean()
    {
        // Rebuilds the list from texts that already carry a LocalizedText, so Clean can take them
        // out of SetLocale's matching.
        _textsToRemove.Clear();
        foreach (Text o in allTexts)
        {
            var localizedComponent = o.GetComponent<LocalizationHelpers.LocalizedText>();
            if (localizedComponent)
            {
                _textsToRemove.Add(o);
            }
        }
    }

    [ContextMenu("Clean")]
    public void Clean()
    {
        // Entries are nulled rather than removed, so the array keeps its length until CleanEmpty.
        for (int i = 0; i != allTexts.Length; i++)
        {
            if (_textsToRemove.Contains(allTexts[i]))
            {
                allTexts[i] = null;
            }
        }
    }

    [ContextMenu("CleanEmpty")]
    public void CleanEmpty()
    {
        foreach (Text o in allTexts)
        {
            // Replaces allTexts with a copy that has no null entries.
            allTexts = allTexts.Where(x => x != null).ToArray();
        }
    }

    #endregion
}
