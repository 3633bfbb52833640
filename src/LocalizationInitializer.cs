/*
 * Caches the value of every key in the default language once per process, so Localization can fall
 * back to it when the current language's value is empty.
 */
using UnityEngine;
using SmartLocalization;
using System.Collections.Generic;

public class LocalizationInitializer : MonoBehaviour {

    private static readonly string DEFAULT_LANGUAGE = "en-GB";

    /// <summary>
    /// Static and filled only once; it stays empty if no language manager exists at the first
    /// Awake, and GetValue then returns false with a null value.
    /// </summary>
    private static Dictionary<string, string> _defaultValues = new Dictionary<string, string>();

    public static bool GetValue(string key, out string value)
    {
        if (_defaultValues.Count > 0)
        {
            return _defaultValues.TryGetValue(key, out value);
        }

        value = null;
        return false;
    }

	protected void Awake () {
        // The default language is loaded before caching so the cached values are its values; if it
        // is unsupported, whatever culture is loaded gets cached instead.
        if (LanguageManager.Instance.IsCultureSupported(DEFAULT_LANGUAGE))
        {
            LanguageManager.Instance.ChangeLanguage(DEFAULT_LANGUAGE);
        }

        InitDefaultLanguageValues();
	}

    private static void InitDefaultLanguageValues()
    {
        // Later Awakes, e.g. after a scene reload, keep the first snapshot.
        if (_defaultValues.Count > 0)
        {
            return;
        }

        if (LanguageManager.HasInstance)
        {
            List < string > keys = LanguageManager.Instance.GetAllKeys();
            foreach (var key in keys)
            {
                _defaultValues.Add(key, LanguageManager.Instance.GetTextValue(key));
            }
        }
    }
}
