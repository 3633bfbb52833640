/*
 * Fills the daily bonus screen and closes it. On Start, each tile gets a title key, its balance
 * and a received state, the gold balance is shown, and an analytics event records the current day.
 * Closing clears the day counter once it is above 6, marks the screen as not needing to be shown,
 * and unloads the "Daily Bonus" scene.
 */
using GALMEZA.Services.DailyBonus;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace GameUI.DailyBonus
{
    public class DailyBonusUIController : MonoBehaviour
    {
        [SerializeField]
        private DailyBonusContentView[] _views;

        [SerializeField]
        private Text _coinsLabel;

        private const string localizationBaseKey = "day";

        private void Start()
        {
            SetViews();
            _coinsLabel.text = Wallet.Gold.ToString();
        }

        private void SetViews()
        {
            DevToDev.CustomEventParams parameters = new DevToDev.CustomEventParams();
            parameters.AddParam(localizationBaseKey, DailyBonusData.CurrentDay);
            DevToDev.Analytics.CustomEvent("Daily bonus display", parameters);
            for (int i = 0; i < _views.Length; i++)
            {
                // Tile i gets the key "day" plus i+1 and the balance for index i. Example: with
                // CurrentDay 3, the tiles titled day1 to day3 are marked received and the rest are
                // not.
                _views[i].SetTitle(localizationBaseKey + (i + 1).ToString()).SetCost(DailyBonusData.GetBalance(i)).SetState(i < DailyBonusData.CurrentDay);
            }
        }

        private const string SCENE_NAME = "Daily Bonus";

        public void Btn_close()
        {
            if (DailyBonusData.CurrentDay > 6)
            {
                DailyBonusData.ClearDay();
            }
            DailyBonusData.SetNeedToShowState(false);
            SceneManager.UnloadScene(SCENE_NAME);
        }

        public void Btn_recieve()
        {
            Btn_close();
        }

        public void Btn_openStore()
        {
            // The store is opened by clicking a button found by the name "ShopButton", and only
            // then is this scene unloaded.
            GameObject shopButton = GameObject.Find("ShopButton");
            if (shopButton != null)
            {
                Button btn = shopButton.GetComponent<Button>();
                btn.onClick.Invoke();
            }
            Btn_close();
        }
    }
}
