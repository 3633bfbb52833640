/*
 * Keeps a counter for each of four rating types and persists them in PlayerPrefs as one
 * semicolon-joined string. Load, Cache and Drop all walk the counters in the dictionary's key
 * order. Positions in the saved string and in Drop's arguments therefore follow that order.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Rating
{
    public class RatingData
    {
        private const string PREFS_NAME = "rt_data";
        private const char PREFS_SEPARATOR = ';';

        private Dictionary<RatingType, int> _iterators = new Dictionary<RatingType, int>
        {
            {RatingType.VIP, 0},
            {RatingType.SURVIVAL, 0},
            {RatingType.HUNTERS, 0},
            {RatingType.RESOURCE, 0}
        };

        public void Load()
        {
            // Without a saved string, all counters stay at zero.
            if (PlayerPrefs.HasKey(PREFS_NAME))
            {
                var split = PlayerPrefs.GetString(PREFS_NAME).Split(PREFS_SEPARATOR);

                int k = 0;

                foreach (var key in new List<RatingType>(_iterators.Keys))
                {
                    // Cache leaves a trailing separator, so 3;5;0;2; splits into five parts and
                    // the final empty part is never read.
                    _iterators[key] = int.Parse(split[k]);
                    k++;
                }
            }
        }
        public int GetValue(RatingType type)
        {
            return _iterators[type];
        }

        public void AddValue(RatingType type, int incrementValue)
        {
            _iterators[type] += incrementValue;
        }

        public void AddValue(RatingType type)
        {
            _iterators[type]++;
        }

        public void Cache()
        {
            string result = string.Empty;

            foreach (var value in _iterators.Values)
            {
                result += value.ToString() + PREFS_SEPARATOR;
            }

            PlayerPrefs.SetString(PREFS_NAME, result);
        }

        // takes off what the server has saved (in the order of the keys); what was added since stays
        public void Drop(params int[] saved)
        {
            // Needs one entry per counter; for example, VIP at 7 with 5 saved leaves 2.
            int k = 0;

            foreach (var key in new List<RatingType>(_iterators.Keys))
            {
                _iterators[key] -= saved[k];
                k++;
            }

            // Writes the reduced counters back, so a later Load does not bring back the old
            // totals.
            Cache();
        }
    }
}
