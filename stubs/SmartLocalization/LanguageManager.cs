// Stand-in for SmartLocalization's LanguageManager, SmartCultureInfo and ChangeLanguageEventHandler: languages and texts read from Resources/SmartLocalization (Languages.txt, <code>.txt), the first listed language loaded at start.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace SmartLocalization
{
    public delegate void ChangeLanguageEventHandler(LanguageManager thisLanguageManager);

    [Serializable]
    public class SmartCultureInfo
    {
        public string languageCode;
        public string englishName;
        public string nativeName;
    }

    public class LanguageManager : MonoBehaviour
    {
        const string Folder = "SmartLocalization/";

        static LanguageManager s_Instance;
        static bool s_DontDestroyOnLoad;

        readonly List<SmartCultureInfo> m_Languages = new List<SmartCultureInfo>();
        readonly List<string> m_Keys = new List<string>();
        readonly Dictionary<string, string> m_Texts = new Dictionary<string, string>();

        public event ChangeLanguageEventHandler OnChangeLanguage;

        public SmartCultureInfo CurrentlyLoadedCulture { get; private set; }

        public static bool HasInstance { get { return s_Instance != null; } }

        public static LanguageManager Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    var go = new GameObject("LanguageManager");
                    s_Instance = go.AddComponent<LanguageManager>();
                    if (s_DontDestroyOnLoad) DontDestroyOnLoad(go);
                    s_Instance.LoadLanguages();
                }
                return s_Instance;
            }
        }

        public static void SetDontDestroyOnLoad()
        {
            s_DontDestroyOnLoad = true;
            if (s_Instance != null) DontDestroyOnLoad(s_Instance.gameObject);
        }

        void LoadLanguages()
        {
            var list = Resources.Load<TextAsset>(Folder + "Languages");
            if (list == null) { Debug.LogError("LanguageManager: no " + Folder + "Languages"); return; }
            foreach (string line in Lines(list.text))
            {
                string[] parts = line.Split('|');
                m_Languages.Add(new SmartCultureInfo { languageCode = parts[0], englishName = parts[1], nativeName = parts[2] });
            }
            if (m_Languages.Count > 0) ChangeLanguage(m_Languages[0]);
        }

        static IEnumerable<string> Lines(string text)
        {
            return text.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.Length > 0);
        }

        public void ChangeLanguage(SmartCultureInfo cultureInfo) { ChangeLanguage(cultureInfo.languageCode); }

        public void ChangeLanguage(string languageCode)
        {
            SmartCultureInfo culture = m_Languages.FirstOrDefault(c => c.languageCode == languageCode);
            var file = culture == null ? null : Resources.Load<TextAsset>(Folder + languageCode);
            if (file == null) { Debug.LogError("LanguageManager: language " + languageCode + " is not supported"); return; }
            m_Keys.Clear();
            m_Texts.Clear();
            foreach (string line in Lines(file.text))
            {
                int eq = line.IndexOf('=');
                string key = line.Substring(0, eq);
                if (!m_Texts.ContainsKey(key)) m_Keys.Add(key);
                m_Texts[key] = line.Substring(eq + 1).Replace("\\n", "\n");
            }
            CurrentlyLoadedCulture = culture;
            OnChangeLanguage?.Invoke(this);
        }

        public bool IsCultureSupported(string languageCode) { return m_Languages.Any(c => c.languageCode == languageCode); }

        public List<SmartCultureInfo> GetSupportedLanguages() { return new List<SmartCultureInfo>(m_Languages); }

        public List<string> GetAllKeys() { return new List<string>(m_Keys); }

        public List<string> GetKeysWithinCategory(string category) { return m_Keys.Where(k => k.StartsWith(category, StringComparison.Ordinal)).ToList(); }

        /// <summary>The text of the key in the loaded language, or null when the key is missing.</summary>
        public string GetTextValue(string key) { return key != null && m_Texts.TryGetValue(key, out string value) ? value : null; }

        public string GetSystemLanguageEnglishName()
        {
            // The name comes from .NET's current UI culture, taken up to its neutral parent (en-GB
            // gives English), where SmartLocalization reads Unity's Application.systemLanguage;
            // the invariant culture gives "Unknown".
            CultureInfo culture = CultureInfo.CurrentUICulture;
            if (!culture.IsNeutralCulture && culture.Parent != CultureInfo.InvariantCulture) culture = culture.Parent;
            return culture.Equals(CultureInfo.InvariantCulture) ? "Unknown" : culture.EnglishName;
        }
    }
}
