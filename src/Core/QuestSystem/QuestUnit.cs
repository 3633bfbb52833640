/*
 * Runtime copy of a quest config that holds the quest's state and raises change events whenever
 * that state is set. The constructor copies the config's fields and builds new dictionaries for
 * condition and quest data, so per-quest writes stay out of the config. Progress, condition
 * completion and localized text are all read from string dictionaries. Equality and hashing use
 * only the ID, so two units built from the same config compare equal.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Core.QuestSystem.Configuration;

namespace Core.QuestSystem
{
    public class QuestUnit : QuestConfig, IEquatable<QuestUnit>
    {
        public QuestUnit(QuestConfig config)
        {
            ID = config.ID;
            // Each condition gets its own AdditionalData dictionary, which holds per-quest keys
            // such as progress_percent and c_complete.
            Conditions = config.Conditions.ConvertAll(c => new QuestCondition { QuestAction = c.QuestAction, ObjectIDs = c.ObjectIDs, AdditionalData = new Dictionary<string, string>(c.AdditionalData) });
            IsRepeatable = config.IsRepeatable;
            Rewards = config.Rewards;
            AdditionalData = new Dictionary<string, string>(config.AdditionalData);

            LocalizationKeys = new Dictionary<string, string>(config.LocalizationKeys);

            // No handler can be attached yet, so this only sets State to New.
            SetState(QuestState.New);
        }

        public QuestState State { get; private set; }
        public event Action OnValuesUpdate;
        public event Action<QuestUnit> OnValuesUpdateUnit;

        public float GetProgress()
        {
            float progress = 0.0f;

            foreach (var item in Conditions)
            {
                if (item.AdditionalData.ContainsKey("progress_percent"))
                {
                    // float.Parse reads the text in the current culture's number format.
                    progress += float.Parse(item.AdditionalData["progress_percent"]);
                }
            }

            // Conditions without progress_percent count as zero: values 50 and 100 over three
            // conditions give 150 / 3 = 50.
            progress /= Conditions.Count;

            return progress;
        }

        public string GetTitle()
        {
            return GetLocalizationText("Title");
        }

        public string GetPhrase()
        {
            return GetLocalizationText("Phrase");
        }

        private string GetLocalizationText(string key)
        {
            string value = string.Empty;

            if (!LocalizationKeys.TryGetValue(key, out value))
            {
                // A missing key falls back to the key itself, so an untranslated title reads
                // Title.
                value = key;
            }

            return value;
        }

        public bool IsComplete(QuestCondition condition)
        {
            // Only the presence of the key matters; its value is never read.
            return condition.AdditionalData.ContainsKey("c_complete");
        }

        /// <summary>
        /// text to display in ui
        /// </summary>
        /// <returns></returns>
        public string GetInfo()
        {
            return string.Empty;
        }

        public string GetRewardInfo()
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i != Rewards.Count; i++)
            {
                sb.Append(Rewards[i].GetInfo());

                // Entries are separated by newlines, with none after the last.
                if (i < Rewards.Count - 1)
                {
                    sb.Append("\n");
                }
            }

            return sb.ToString();
        }

        public void UpdateProgress()
        {
            // Each call sets InProgress and raises both events again, even when the state is
            // already InProgress.
            SetState(QuestState.InProgress);
        }

        public void SetState(QuestState state)
        {
            State = state;
            RaiseOnValuesUpdate();
            RaiseOnValuesUnitUpdate();
        }

        private void RaiseOnValuesUpdate()
        {
            if (OnValuesUpdate != null)
            {
                OnValuesUpdate();
            }
        }

        private void RaiseOnValuesUnitUpdate()
        {
            if (OnValuesUpdateUnit != null)
            {
                OnValuesUpdateUnit(this);
            }
        }

        public static bool operator ==(QuestUnit first, QuestUnit second)
        {
            // Catches the same instance, including both being null, before the null checks below.
            if (object.ReferenceEquals(first, second))
            {
                return true;
            }

            // Casting to object keeps these checks from calling this operator again.
            if ((object)first == null || (object)second == null)
            {
                return false;
            }

            return first.ID == second.ID;
        }

        public static bool operator !=(QuestUnit first, QuestUnit second)
        {
            return !(first == second);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var unit = obj as QuestUnit;

            if (unit == null)
            {
                return false;
            }

            return ID == unit.ID;
        }

        public bool Equals(QuestUnit obj)
        {
            if (obj == null)
            {
                return false;
            }

            return ID == obj.ID;
        }

        public override int GetHashCode()
        {
            // Hashes the ID only, which matches Equals.
            return ID.GetHashCode();
        }
    }
}
