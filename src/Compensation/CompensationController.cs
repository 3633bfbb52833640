/*
 * Grants a one-time wipe compensation. On Start, if the "WIPE" flag in PlayerPrefs is not set and
 * a save exists, it loads the "Wipe Reward" scene additively. If no save exists, it sets the flag
 * so later launches skip the check. RecieveCompensation is called from that scene's UI; it sets
 * the flag, adds gold and deletes the save.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using GameItems;

namespace Compensation
{
    public class CompensationController : SingletonMonoBehaviour<CompensationController>
    {
        const string PREFS_NAME = "WIPE";
        const int GOLD_REWARD = 3000;

        private bool _isCompensationRecieved
        {
            get
            {
                // Any stored value other than 1 reads as not received, including the default 0
                // when the key is absent.
                return (PlayerPrefs.GetInt(PREFS_NAME, 0) == 1);
            }

            set
            {
                PlayerPrefs.SetInt(PREFS_NAME, value ? 1 : 0);
                Save();
            }
        }

        private void Save()
        {
        }

        private void Clear()
        {
            PlayerPrefs.DeleteKey(PREFS_NAME);
        }

        private void Start()
        {
            if (_isCompensationRecieved)
                return;

            if (!IsConditionsAvailable())
            {
                // With no save there is nothing to compensate, so the flag is set and later
                // launches return at the first check.
                _isCompensationRecieved = true;
                return;
            }

            ShowCompensationScreen();
        }

        private void ShowCompensationScreen()
        {
            SceneManager.LoadScene("Wipe Reward", LoadSceneMode.Additive);
        }

        public void RecieveCompensation()
        {
            _isCompensationRecieved = true;

            // Adds GOLD_REWARD, 3000, of the "GOLD" currency.
            Wallet.AddCurrency("GOLD", GOLD_REWARD);
            
            // After the save is deleted, IsConditionsAvailable would be false anyway, but the flag
            // set above already stops the screen from showing again.
            SaveController.DeleteSave();
        }

        private bool IsConditionsAvailable()
        {
            if (SaveController.IsSaveExist())
                return true;
            return false;
        }
    }
}
