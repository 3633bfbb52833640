/*
 * Keeps one UI Text in step with the current language. It looks up its category and key through
 * Localization on start, on enable and on every language-change notification. An optional
 * per-language entry can swap the font, and listeners receive the Text after each update that
 * changes the string. Subclasses may override how the string is written.
 */
using SmartLocalization;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace LocalizationHelpers 
{
    [Serializable]
    public class LocalizeTextComponentEvent : UnityEvent<Text> { }

    public class LocalizedText : MonoBehaviour
    {
        /// <summary>
        /// Per-language options, chosen when the current culture code contains LanguageCode, so an
        /// entry "zh" applies to "zh-CN"; the first matching entry wins.
        /// </summary>
        [Serializable]
        internal class LocalizationData
        {
            [Header("main")]
            public string LanguageCode;
            [Header("optional")]
            public Font LocalizationFont;
        }

        [SerializeField]
        private LocalizeTextComponentEvent _localizeEvent;
        [SerializeField, Tooltip("There can be special options for custom languages")]
        private LocalizationData[] _localizationData;

        [SerializeField]
        private string _localizationKey;
        private LocalizationData _currentData;

        [SerializeField]
        private Text _label;
        /// <summary>
        /// Failed lookups return the bare key, so with this set the authored text is kept when no
        /// translation exists.
        /// </summary>
        [SerializeField, Tooltip("don't override text if key == localization result")]
        private bool _dontOverrideIfKeyIsResult = false;

        [SerializeField]
        private string _localizationCategory = "Default.";
        [SerializeField]
        private bool _ignoreEmptyValue = true;

        [ExecuteInEditMode]
        public void Init(Text label, string localizationCategory, string localizationKey)
        {
            _label = label;
            _localizationCategory = localizationCategory;
            _localizationKey = localizationKey;
        }

        [ContextMenu("Init")]
        void Init()
        {
            // Takes the label's current text as the key; the category is reset to "Default." even
            // when no Text is found.
            _label = GetComponent<Text>();
            if (_label)
            {
                _localizationKey = _label.text;
            }
            _localizationCategory = "Default.";
        }

        private void Start()
        {
            SetLocalization();
        }

        private void OnEnable()
        {
            // Subscribes on each enable and unsubscribes on disable, so one handler is attached
            // per enabled period; Start then refreshes once more after the first OnEnable.
            SetLocalization();
            LanguageManager.Instance.OnChangeLanguage += OnLocalizationChangedHandler;
        }

        private void OnDisable()
        {
            if (LanguageManager.HasInstance)
            {
                LanguageManager.Instance.OnChangeLanguage -= OnLocalizationChangedHandler;
            }
        }

        private void SetLocalization()
        {
            SetData();
            string text = Localization.GetValueWithinCategory(_localizationCategory, _localizationKey);

            // Returning here also skips the font change.
            if (_ignoreEmptyValue && string.IsNullOrEmpty(text))
            {
                return;
            }

            if (_currentData != null && _currentData.LocalizationFont != null)
            {
                _label.font = _currentData.LocalizationFont;
            }

            // The font has already been applied, so a per-language font is kept even when the text
            // is left unchanged.
            if (_dontOverrideIfKeyIsResult && text == _localizationKey)
            {
                return;
            }

            SetText(text);
            RaiseOnLocalize(_label);
        }

        protected virtual void SetText(string text)
        {
            _label.text = text;
        }

        private void SetData()
        {
            if (_localizationData == null || _localizationData.Length == 0)
                return;

            // With no entry matching, _currentData becomes null and the label's font is left
            // alone.
            string currentLangCode = LanguageManager.Instance.CurrentlyLoadedCulture.languageCode;

            _currentData = _localizationData.FirstOrDefault(data => currentLangCode.Contains(data.LanguageCode));
        }

        private void OnLocalizationChangedHandler(LanguageManager manager)
        {
            SetLocalization();
        }

        private void RaiseOnLocalize(Text label)
        {
            if(_localizeEvent != null)
            {
                _localizeEvent.Invoke(label);
            }
        }
    }
}
