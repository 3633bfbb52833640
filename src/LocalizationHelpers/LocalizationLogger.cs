/*
 * Records localization keys that Localization's events report as missing or empty, keeping one
 * entry per key and culture. Each list is persisted as XML under the persistent data path. Both
 * lists are reloaded from their files on awake, and every new entry rewrites its whole file, so
 * the logs accumulate across sessions. The handlers are attached only while the component is
 * enabled.
 */
using static GALMEZA.Patterns.Base;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace LocalizationHelpers
{
    [Serializable]
    public class LocalizationLogUnit
    {
        public string LanguageCode;
        public string LanguageKey;
        public string SceneName;
    }

    public class LocalizationLogger : SingletonMonoBehaviour<LocalizationLogger>
    {
        private const string MISSED_FILE_NAME = "/missedLocalizationKeys.txt";
        private const string EMPTY_FILE_NAME = "/emptyLocalizationKeys.txt";

        [HideInInspector]
        public List<LocalizationLogUnit> _missedKeys = new List<LocalizationLogUnit>();
        [HideInInspector]
        public List<LocalizationLogUnit> _emptyKeys = new List<LocalizationLogUnit>();

        /// <summary>
        /// Runs from Awake, before OnEnable subscribes, so saved entries are in memory before new
        /// reports are checked against them.
        /// </summary>
        protected override void OnAwake()
        {
            base.OnAwake();

            LoadFile(_emptyKeys, EMPTY_FILE_NAME);
            LoadFile(_missedKeys, MISSED_FILE_NAME);
        }

        private void LoadFile(List<LocalizationLogUnit> keysList, string fileName)
        {
            if (File.Exists(Application.persistentDataPath + fileName))
            {
                var file = XmlSerial.ReadXml<List<LocalizationLogUnit>>(Application.persistentDataPath + fileName);
                // A null or empty result leaves the in-memory list as it is rather than clearing
                // it.
                if (file != null && file.Count > 0)
                {
                    keysList.Clear();
                    keysList.AddRange(file);
                }
            }
        }

        private void OnEnable()
        {
            Localization.OnGetKeyFailed += OnGetKeyFailedHandler;
            Localization.OnGetKeyEmpty += OnGetKeyEmptyHandler;
        }

        private void OnDisable()
        {
            Localization.OnGetKeyFailed -= OnGetKeyFailedHandler;
            Localization.OnGetKeyEmpty -= OnGetKeyEmptyHandler;
        }

        private void OnGetKeyFailedHandler(string languageCode, string key, string sceneName)
        {
            WriteLog(_missedKeys, MISSED_FILE_NAME, languageCode, key, sceneName);
        }

        private void OnGetKeyEmptyHandler(string languageCode, string key, string sceneName)
        {
            WriteLog(_emptyKeys, EMPTY_FILE_NAME, languageCode, key, sceneName);
        }

        private void WriteLog(List<LocalizationLogUnit> keysList, string fileName, string languageCode, string key, string sceneName)
        {
            // Duplicates are judged by key and culture only, so the scene stored is the first one
            // reported; a repeat neither changes the entry nor rewrites the file.
            LocalizationLogUnit unit = keysList.Find(log => log.LanguageKey == key && log.LanguageCode == languageCode);
            if (unit == null)
            {
                LocalizationLogUnit newUnit = new LocalizationLogUnit { LanguageCode = languageCode, LanguageKey = key, SceneName = sceneName };
                AddUnit(keysList, fileName, newUnit);
            }
        }

        private void AddUnit(List<LocalizationLogUnit> keysList, string fileName, LocalizationLogUnit unit)
        {
            keysList.Add(unit);
            Debug.Log("LocalizationLogger Write to: " + Application.persistentDataPath + fileName);
            // Serializes the full list each time, not just the added entry.
            XmlSerial.WriteXml(Application.persistentDataPath + fileName, keysList, false);
        }
    }
}
