/*
 * Teleports the player to the default position after a channel and then a cooldown, both measured
 * on SunController's game clock. SetTeleportation shows a confirm dialog only once the clock has
 * passed the unlock time. Confirming resumes time and starts the channel coroutine, which any
 * movement input cancels. When the channel completes it teleports, sets the unlock time ahead and
 * runs a second coroutine that tints the button and shows an mm:ss countdown. The unlock time is
 * saved and loaded as XML.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using System;
using System.Collections;
using static GALMEZA.Patterns.Base;
using GALMEZA.Patterns;

public class TeleportManager : Singleton<TeleportManager>
{
    #region Fields

    /// <summary>
    /// Given in real seconds and turned into a game-clock time through GetGameTimerTime, so the
    /// wait stays 15 real seconds at any day length.
    /// </summary>
    public const int TELEPORTATION_DELAY = 15;//seconds
    /// <summary>
    /// A cooldown of 30 real minutes, converted the same way.
    /// </summary>
    public const int TELEPORTATION_BLOCK = 1800;//seconds
    public const string TELEPORTATION_UNLOCK_KEY = "TELEPORTATION_UNLOCK_TIME"; 

    [SerializeField] Image _teleportationImage;
    [SerializeField] Text _teleportationTimer;
    [SerializeField] Color _imageUnlockColor = Color.white;
    [SerializeField] Color _imageLockColor = Color.red;
    /// <summary>
    /// Handles to the running coroutines, so that starting again stops the previous run first.
    /// </summary>
    IEnumerator _teleportation;
    IEnumerator _blockTeleportation;

    /// <summary>
    /// A default DateTime is the earliest possible value, so until a load or a teleport sets it,
    /// CompareTimer reports the cooldown as over.
    /// </summary>
    DateTime _unlockTime = new DateTime();
    DateTime _teleportTime = new DateTime();

    void OnEnable()
    {
        SaveController.onSaveID += SaveUnlockTime;
        SaveController.onLoad += OnLoad;
    }

    void OnDisable()
    {
        SaveController.onSaveID -= SaveUnlockTime;
        SaveController.onLoad -= OnLoad;
    }

    void OnLoad()
    {
        LoadUnlockTime(MySingleton.saveID);
    }

    #endregion

    #region Core

    public void SetTeleportation()
    {
        // While the cooldown is still running nothing is shown.
        if (SunController.Instance.CompareTimer(_unlockTime))
        {
            ShowTeleportationMessage();
        }
    }

    public void StartTeleportation()
    {
        _teleportTime = SunController.Instance.GetGameTimerTime(TELEPORTATION_DELAY);

        if (_teleportation != null) StopCoroutine(_teleportation);
        _teleportation = Teleportation();
        StartCoroutine(_teleportation);
    }

    public void ShowTeleportationMessage()
    {
        string tip = Localization.GetTip("Teleport");

        ErrorDialog.Instance.SetError(tip,
                                        () =>
                                        {
                                            InterfaceController.Instance.SetActivePanel(InterfaceController.Instance.gameCanvas);
                                            // Clears a pause at priority 0. A higher-priority
                                            // pause still pending keeps time stopped.
                                            SunController.SetTimeScale(1f, 0);
                                            StartTeleportation();
                                            ErrorDialog.Instance.SetActive(false);
                                        }
                                        );
    }

    IEnumerator Teleportation()
    {
        CrossHairIndicator.Instance.SetActiveFillСircle(true);

        while (!SunController.Instance.CompareTimer(_teleportTime))
        {
            // Subtracting deltaTime/15 each frame empties a full circle in about 15 seconds,
            // although the loop itself ends on the game clock.
            CrossHairIndicator.Instance.FillСircle.fillAmount -= Time.deltaTime / TELEPORTATION_DELAY;

            float vertInput = CnControls.CnInputManager.GetAxis("Vertical");
            float horInput = CnControls.CnInputManager.GetAxis("Horizontal");
            // Any non-zero axis cancels: the player is not teleported and no cooldown starts.
            if (Math.Abs(vertInput) > 0 || Math.Abs(horInput) > 0)
            {
                CrossHairIndicator.Instance.SetActiveFillСircle(false);
                _teleportation = null;
                yield break;
            }
            yield return null;
        }

        CrossHairIndicator.Instance.SetActiveFillСircle(false);
        Teleport();

        // The cooldown is counted from the moment of teleporting.
        _unlockTime = SunController.Instance.GetGameTimerTime(TELEPORTATION_BLOCK);
        BlockTeleportationButton();
        _teleportation = null;
    }

    public void Teleport()
    {
        PlayerStats.instance.SetDefaultPosition();
    }

    public void BlockTeleportationButton()
    {
        if (_blockTeleportation != null) StopCoroutine(_blockTeleportation);
        _blockTeleportation = BlockTeleportation();
        StartCoroutine(_blockTeleportation);
    }
    #endregion

    #region Additional

    public void SetLockState(bool state)
    {
        // True shows the lock colour, false the unlock colour.
        _teleportationImage.color = state ? _imageLockColor : _imageUnlockColor;
    }

    IEnumerator BlockTeleportation()
    {
        UpdateLock(true);
       
        while (!SunController.Instance.CompareTimer(_unlockTime))
        {
            // Remaining real time, shown from its Minutes and Seconds parts, so 1800 seconds left
            // reads 30:00. The text is rebuilt every frame until the clock passes the unlock time.
            TimeSpan dTime = SunController.Instance.GetRealRemainedTimerTime(_unlockTime);
            string minutes = dTime.Minutes.ToString("00");
            string outputTime = minutes + ":" + dTime.Seconds.ToString("00");
            SetTimer(outputTime);

            yield return null;
        }

        UpdateLock(false);
        _blockTeleportation = null;
    }

    void UpdateLock(bool state)
    {
        SetLockState(state);
        SetActiveTimerText(state);
    }

    public void SaveUnlockTime(int saveID)
    {
        string unlockTimeXml = XmlSerial.GetXML(_unlockTime);
        SaveController.instance.WriteKey<string>(TELEPORTATION_UNLOCK_KEY, unlockTimeXml, saveID);
    }

    public void LoadUnlockTime(int saveID)
    {
        string unlockTimeXml = SaveController.GetKey<string>(TELEPORTATION_UNLOCK_KEY, saveID);

        // With no saved key the unlock time is set to now, so teleporting is available at once.
        if (string.IsNullOrEmpty(unlockTimeXml))
        {
            _unlockTime = SunController.Instance.Cycle.DateTime;
        }
        else
        {
            _unlockTime = XmlSerial.GetObjectFromXML<DateTime>(unlockTimeXml);
        }

        // A saved unlock time still ahead resumes the countdown and the locked look.
        if (!SunController.Instance.CompareTimer(_unlockTime))
        {
            BlockTeleportationButton();
        }
    }

    public void SetActiveTimerText(bool state)
    {
        if (_teleportationTimer != null)
        {
            // Both the object and the component are switched, so the timer text appears only when
            // both are on.
            _teleportationTimer.gameObject.SetActive(state);
            _teleportationTimer.enabled = state;
        }
    }

    public void SetTimer(string timer)
    {
        if (_teleportationTimer != null)
        {
            _teleportationTimer.text = timer;
        }
    }
    #endregion
}
