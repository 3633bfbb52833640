using System;
using System.Globalization;
using UnityEngine;

namespace GALMEZA.Services.DailyBonus
{
    /// <summary>
    /// The daily bonus, kept in PlayerPrefs: a run of seven days, each paying its gold on the first look at
    /// CurrentDay in a new calendar day. The window starts a new run after the seventh day (ClearDay).
    /// </summary>
    public static class DailyBonusData
    {
        private const string DAY_KEY = "DailyBonusDay";
        private const string DATE_KEY = "DailyBonusDate";
        private const string SHOW_KEY = "DailyBonusShow";

        private static readonly int[] _balance = { 50, 100, 150, 200, 250, 300, 500 };

        /// <summary>
        /// Days received in the current run, today's included. On a new calendar day the next day is
        /// counted, its gold paid and the window marked to be shown.
        /// </summary>
        public static int CurrentDay
        {
            get
            {
                string today = DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                if (PlayerPrefs.GetString(DATE_KEY, string.Empty) != today)
                {
                    int day = PlayerPrefs.GetInt(DAY_KEY, 0);
                    PlayerPrefs.SetString(DATE_KEY, today);
                    PlayerPrefs.SetInt(DAY_KEY, day + 1);
                    Wallet.AddCurrency(Wallet.GOLD, GetBalance(day));
                    SetNeedToShowState(true);
                }
                return PlayerPrefs.GetInt(DAY_KEY, 0);
            }
        }

        /// <summary>The gold of the day (0 = the first); days past the seventh pay the seventh's.</summary>
        public static int GetBalance(int day)
        {
            return _balance[Mathf.Clamp(day, 0, _balance.Length - 1)];
        }

        /// <summary>Starts a new run: the next calendar day is day 1 again.</summary>
        public static void ClearDay()
        {
            PlayerPrefs.SetInt(DAY_KEY, 0);
        }

        public static void SetNeedToShowState(bool state)
        {
            PlayerPrefs.SetInt(SHOW_KEY, state ? 1 : 0);
        }
    }
}
