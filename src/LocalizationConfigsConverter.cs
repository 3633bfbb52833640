/*
 * Exports every localization key in every supported language to JSON. Read switches the language
 * manager through each supported language and snapshots its key/value pairs into the serialized
 * list. SaveAsJson regroups that snapshot per key into a map from each language's English name to
 * its value, so Read must run first. CreateTables parses a file of the same shape, and Write
 * serializes a given list to a file whose name carries a suffix.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class LocalizationConfigsConverter : MonoBehaviour
{
    [System.Serializable]
    public class LanguageData
    {
        public string Name;
        public List<Pair> Values;

        public LanguageData(string name, List<Pair> values)
        {
            this.Name = name;
            this.Values = values;
        }
    }

    [System.Serializable]
    public class Pair
    {
        public string Key;
        public string Value;

        public Pair(string key, string value)
        {
            this.Key = key;
            this.Value = value;
        }

        public static Pair Get(string key, string value)
        {
            return new Pair(key, value);
        }
    }

    /// <summary>
    /// One exported row: a key and its value in each language, keyed by language name, e.g.
    /// {"Key":"Item.Sword","Value":{"&lt;name&gt;":"&lt;value&gt;"}}.
    /// </summary>
    public class SaveClass
    {
        public string Key;

        public Dictionary<string, string> Value = new Dictionary<string, string>();
    }

    [ExecuteInEditMode]
    [SerializeField]
    private List<LanguageData> _allLocalizations = new List<LanguageData>();

    [ExecuteInEditMode]
    [ContextMenu("Read All")]
    public void Read()
    {
        _allLocalizations.Clear();

        var languages = SmartLocalization.LanguageManager.Instance.GetSupportedLanguages();

        List<string> allKeys = SmartLocalization.LanguageManager.Instance.GetAllKeys();

        foreach (var language in languages)
        {
            // Read leaves the manager on the last language iterated, not the one active before it
            // ran.
            SmartLocalization.LanguageManager.Instance.ChangeLanguage(language);

            List<Pair> pairs = new List<Pair>();

            foreach (var key in allKeys)
            {
                pairs.Add(Pair.Get(key, SmartLocalization.LanguageManager.Instance.GetTextValue(key)));
            }

            _allLocalizations.Add(new LanguageData(language.englishName, pairs));
        }
    }

    [ContextMenu("SaveAsJson")]
    public void SaveAsJson()
    {
        List<string> allKeys = SmartLocalization.LanguageManager.Instance.GetAllKeys();

        List<SaveClass> data = new List<SaveClass>();
        foreach (var key in allKeys)
        {
            SaveClass entry = new SaveClass();
            entry.Key = key;
            foreach (var language in _allLocalizations)
            {
                // Find returns null for a key the snapshot lacks, so the key set must not change
                // between Read and SaveAsJson; Dictionary.Add throws if two languages share a
                // name.
                entry.Value.Add(language.Name, language.Values.Find((x) => { return x.Key == key; }).Value);
            }
            data.Add(entry);
        }

        File.WriteAllText(@"C:\Users\user_a\Desktop\LocalizationFrom.txt", JsonConvert.SerializeObject(data));
    }

    [ContextMenu("CreateTables")]
    public void CreateTables()
    {
        string text = File.ReadAllText(@"C:\Users\user_a\Desktop\LocalizationTo.txt");

        List<SaveClass> list = JsonConvert.DeserializeObject<List<SaveClass>>(text);
    }

    public void Write(string name, List<LocalizationConfigsConverter.SaveClass> toWrire)
    {
        File.WriteAllText(@"C:\Users\user_a\Desktop\LocalizationFrom" + name + ".txt", JsonConvert.SerializeObject(toWrire));
    }
}
