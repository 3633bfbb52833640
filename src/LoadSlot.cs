/*
 * Drives one save-slot button. When enabled, it shows itself only if its save exists, fills in the
 * save time and slot label, and follows language changes. Its buttons load the save into GameScene
 * or delete it after confirmation.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using SmartLocalization;

using GALMEZA;
using PG.Utils;
using PG.Language;
using PG.Analytics;
using ExplorersAdventure.Actions;
using ExplorersAdventure.Managers;
using Libraries;
using VallaRo.Storage;

public class LoadSlot : SwappableSlot
{
    /// <summary>
    /// Save index this slot stands for; it is passed to SaveController and MySingleton.
    /// </summary>
    [SerializeField]
    private int saveID;

    [SerializeField]
    Text dataText;

    public void Loading()
    {
        MySingleton.Instance.Analytics.SendScreen("Loading Saved Game");
        // Sets the shared save id and clears the new-game flag before switching scenes.
        MySingleton.saveID = saveID;
        MySingleton.isNewGame = false;

        LevelLoader.LoadLevel("GameScene");
    }

    public void Delete()
    {
        StartCoroutine(Del());
    }

    /// <summary>
    /// Waits one frame at a time until an error dialog exists, then asks for confirmation. Confirm
    /// deletes the save, hides this slot and closes the dialog; cancel only closes the dialog.
    /// </summary>
    IEnumerator Del()
    {
        while (!ErrorDialog.Instance)
        {
            yield return null;
        }

        ErrorDialog.Instance.SetError(
                                    Localization.GetError("Are you sure, you want to delete this save?"), 
                                    delegate
                                    {
                                        SaveController.DeleteSave(saveID);
                                        gameObject.SetActive(false);
                                        ErrorDialog.Instance.SetActive(false);
                                    },
                                    delegate 
                                    {
                                        ErrorDialog.Instance.SetActive(false);
                                    });
    }

    void OnEnable()
    {
        // A slot without a save hides itself and returns before subscribing, so only shown slots
        // listen for language changes.
        if (SaveController.IsSaveExist(saveID))
        {
            gameObject.SetActive(true);
            dataText.text = SaveController.GetKey<string>("SaveTime", saveID);

            UpdateSlotText();
            
            SwapImage(saveID, transform.GetComponent<Image>(), ".png");
        }
        else
        {
            gameObject.SetActive(false);
            return;
        }

        if (LanguageManager.HasInstance)
        {
            LanguageManager.Instance.OnChangeLanguage += OnLocalizationChangedHandler;
        }
    }

    /// <summary>
    /// Unsubscribes each time the slot is disabled, matching the subscription in OnEnable.
    /// </summary>
    void OnDisable()
    {
        if (LanguageManager.HasInstance)
            LanguageManager.Instance.OnChangeLanguage -= OnLocalizationChangedHandler;
    }

    void OnLocalizationChangedHandler(LanguageManager manager)
    {
        UpdateSlotText();
    }

    /// <summary>
    /// The label is the localized game name for _saveSlotKey, a space and the save id, so saveID 2
    /// ends in " 2". Nothing happens when no text is assigned.
    /// </summary>
    void UpdateSlotText()
    {
        if (_slotDataText)
        {
            _slotDataText.text = Localization.GetGameName(_saveSlotKey) + " " + saveID.ToString();
        }
    }

    [SerializeField] Text _slotDataText;

    [SerializeField] string _saveSlotKey = "SLOT";
}
