/*
 * Drives the in-game HUD: stat fill bars, gold counter, day-time pointer, experience label,
 * madness veil, sleep fade, and which panel or player tab is visible. OnEnable subscribes its
 * handlers to EventManager, Wallet, CookingPot, PlayerStats and LanguageManager events, and
 * OnDisable removes the same set, so values are pushed in rather than polled. Gold and experience
 * are also written once on enable, so the HUD is current before any event fires. Panel switches
 * are rebroadcast through onSetActiveInterfacePanel, and a lazily found static instance lets other
 * code reach this object.
 */
using System;
using System.Collections;
using GameCook;
using GameEvents;
using GALMEZA.Patterns;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Awake, OnEnable and OnDisable also run in the editor, so the event subscriptions are made there
/// too.
/// </summary>
[ExecuteInEditMode]
public class InterfaceController : MonoBehaviour
{
    public Toggle runToggle;
    public Toggle crouchToggle;

    [SerializeField] public PlayerControls _playerControls;

    public GameObject gameOverPanel;
    public GameObject healButton;
    public Sprite[] madnessVeils;
    public Image madnessVeilImage;
    public Text goldCountText;

    public RectTransform timePointer;

    public RectTransform bagTransform;
    public Image hpImage;
    public Image armorHpImage;
    public Image armorImage;
    public Image eatImage;
    public Image temperatureImage;
    public Image waterImage;
    [SerializeField]
    private Image petHungerImage;
    [SerializeField]
    private Image petHealthImage;
    [SerializeField]
    private Button dismissPetButton;

    public Image experienceImage;
    public Text experienceText;

    public Image damageIndicator;

    [SerializeField]
    private Image screenFade;

    public Text arrowText;
    public Image torchSlotImage;

    public GameObject sleepIcon;

    public GameObject cookingButton;
    public GameObject upgradeButton;
    public GameObject containerCraft;
    public GameObject containerInventory;
    public GameObject containerCooking;

    [SerializeField] private Image _inventoryButtonLockIcon;
    [SerializeField] public GameObject gameCanvas;
    public GameObject PlayerCanvas;
    public GameObject InventroyTab;
    [SerializeField] private GameObject _marketTab;

    public const byte GAME_CANVAS = 1;
    public const byte PLAYER_CANVAS = 2;

    public GameObject[] Panels;
    public GameObject[] PlayerTabs;
    public Text tabName;
    public GameObject placing;
    protected static InterfaceController instance;

    /// <summary>
    /// Awake sets the instance; before that, the getter searches the scene once and caches what it
    /// finds.
    /// </summary>
    public static InterfaceController Instance
    {
        get { return instance ?? (instance = FindObjectOfType<InterfaceController>()); }
    }

    /// <summary>
    /// Returns without change if either UI element is unassigned. The label is the localized word
    /// for "Level" followed by the level, so level "7" gives that word plus " 7". expFill goes
    /// straight to the bar's 0..1 fill.
    /// </summary>
    public void SetExperience(string level, float expFill)
    {
        if (!experienceText)
            return;
        if (!experienceImage)
            return;
        experienceText.text = string.Format(Localization.GetGameName("Level") + " {0}", level);

        experienceImage.fillAmount = expFill;
    }

    public Image InventoryButtonLock
    {
        get { return _inventoryButtonLockIcon; }
        set { _inventoryButtonLockIcon = value; }
    }

    public event Action<GameObject> onSetActiveInterfacePanel;

    /// <summary>
    /// SetActivePanel raises this after the panels are switched, so listeners see the new
    /// visibility. The null check covers the case of no subscribers.
    /// </summary>
    public void OnSetActiveInterfacePanel(GameObject go)
    {
        if (onSetActiveInterfacePanel != null)
        {
            onSetActiveInterfacePanel(go);
        }
    }

    public static void SetActive(GameObject go, bool state)
    {
        if (go != null)
        {
            go.SetActive(state);
        }
        else
        {
            Debug.LogError("InterfaceController: panel " + go + " not found");
        }
    }

    /// <summary>
    /// False when no market tab is assigned; otherwise the tab must be active itself and all of its
    /// parents must be active too.
    /// </summary>
    public bool IsMarketActive()
    {
        if (_marketTab == null) return false;
        return _marketTab.activeSelf && _marketTab.activeInHierarchy;
    }

    void Awake()
    {
        instance = this;
    }

    void OnEnable()
    {
        Wallet.OnCurrencyChanged += OnGoldChangedHandler;
        // Pushes the current gold balance at once. It only updates the text if this literal equals
        // Wallet.GOLD, which the handler checks.
        OnGoldChangedHandler("GOLD");
        CookingPot.onCookingTriggerEnter += SetActiveCookButton;
        CookingPot.onCookingTriggerExit += SetInactiveCookButton;
        EventManager.Instance.updateInterfaceEat += UpdateInterfaceEat;
        EventManager.Instance.updateInterfaceHealth += UpdateInterfaceHealth;
        EventManager.Instance.updateInterfaceArmorHealth += UpdateInterfaceArmorHealth;
        EventManager.Instance.updateInterfaceMadness += UpdateInterfaceTemperature;
        EventManager.Instance.updateInterfaceWater += UpdateInterfaceWater;
        EventManager.Instance.updateInterfaceTime += UpdateInterfaceTime;
        EventManager.Instance.updateInterfaceBeastHunger += UpdateInterfaceBeastHunger;
        EventManager.Instance.updateInterfaceBeastHealth += UpdateInterfaceBeastHealth;
        EventManager.Instance.updateInterfaceArmorIcon += UpdateInterfaceArmorIcon;
        PlayerStats.playerStart += PlayerStart;
        UpdateExpView();
        
        // Without a LanguageManager the subscription is skipped, and the label is then not
        // refreshed on later language changes.
        if (LanguageManager.HasInstance == true)
        {
            LanguageManager.Instance.OnChangeLanguage += OnLocalizationChangedHandler;
        }
    }
    
    private void OnLocalizationChangedHandler(LanguageManager manager)
    {
        UpdateExpView();
    }
    
    private void UpdateExpView()
    {
        // Exceptions from the PlayerStats lookups are logged and swallowed, so OnEnable still goes
        // on to the language subscription.
        try
        {
            SetExperience(PlayerStats.GetCurrentLevel().ToString(), PlayerStats.GetExpToNextLevelUI(PlayerStats.experience));
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }
    }

    void RefreshDaysCounter()
    {
        Debug.Log("RefreshDaysCounter");
    }

    /// <summary>
    /// Removes exactly the subscriptions added in OnEnable; leaving any of them would keep calling
    /// into a disabled or destroyed HUD.
    /// </summary>
    void OnDisable()
    {
        Wallet.OnCurrencyChanged -= OnGoldChangedHandler;
        CookingPot.onCookingTriggerEnter -= SetActiveCookButton;
        CookingPot.onCookingTriggerExit -= SetInactiveCookButton;
        EventManager.Instance.updateInterfaceTime -= UpdateInterfaceTime;
        EventManager.Instance.updateInterfaceEat -= UpdateInterfaceEat;
        EventManager.Instance.updateInterfaceHealth -= UpdateInterfaceHealth;
        EventManager.Instance.updateInterfaceArmorHealth -= UpdateInterfaceArmorHealth;
        EventManager.Instance.updateInterfaceMadness -= UpdateInterfaceTemperature;
        EventManager.Instance.updateInterfaceWater -= UpdateInterfaceWater;
        EventManager.Instance.updateInterfaceBeastHunger -= UpdateInterfaceBeastHunger;
        EventManager.Instance.updateInterfaceBeastHealth -= UpdateInterfaceBeastHealth;
        EventManager.Instance.updateInterfaceArmorIcon -= UpdateInterfaceArmorIcon;
        PlayerStats.playerStart -= PlayerStart;
        
        if (LanguageManager.HasInstance == true)
        {
            LanguageManager.Instance.OnChangeLanguage -= OnLocalizationChangedHandler;
        }
    }

    /// <summary>
    /// Hides the sleep icon and blends the full-screen fade from clear to color and back. The
    /// weight is sin(pi*i/time): 0 at the start, 1 at half time, and back toward 0 at the end. With
    /// time 2 and i 1, the screen is fully color. A time of 0 or less skips the loop, so the fade
    /// is only switched on and off.
    /// </summary>
    public IEnumerator InterfaceSleep(float time, Color color)
    {
        sleepIcon.SetActive(false);
        screenFade.enabled = true;
        var i = 0.0f;
        while (i < time)
        {
            screenFade.color = Color.Lerp(Color.clear, color, Mathf.Sin(Mathf.PI * i / time));
            yield return null;
            i += Time.deltaTime;
        }
        screenFade.enabled = false;
    }

    /// <summary>
    /// Handles PlayerStats.playerStart by showing the game canvas and starting the madness veil
    /// loop; each event starts another loop.
    /// </summary>
    void PlayerStart()
    {
        SetActivePanel(gameCanvas);
        StartCoroutine(MadnessVeil());
    }

    IEnumerator MadnessVeil()
    {
        // 10 matches no handled state, so the first pass always applies the veil for the current
        // state.
        var madnessState = 10;
        
        var pulsationSize = madnessVeilImage.transform.localScale;
        
        while (true)
        {
            if (madnessState != (int)PlayerStats.instance.currentMadnessState)
            {
                madnessState = (int)PlayerStats.instance.currentMadnessState;
                // State 0 hides the veil, and states 1 to 3 show madnessVeils[0] to [2]. Any other
                // value leaves the image as it is.
                switch (madnessState)
                {
                    case 0:
                        madnessVeilImage.enabled = false;
                        break;
                    case 1:
                        if (madnessVeilImage != madnessVeils[0])
                        {
                            madnessVeilImage.sprite = madnessVeils[0];
                            madnessVeilImage.enabled = true;
                        }
                        break;
                    case 2:
                        if (madnessVeilImage != madnessVeils[1])
                        {
                            madnessVeilImage.sprite = madnessVeils[1];
                            madnessVeilImage.enabled = true;
                        }
                        break;
                    case 3:
                        if (madnessVeilImage != madnessVeils[2])
                        {
                            madnessVeilImage.sprite = madnessVeils[2];
                            madnessVeilImage.enabled = true;
                        }
                        break;
                }
            }

            if (madnessVeilImage.enabled)
            {
                // Sin(Time.time)/10 stays within -0.1..0.1 and is added to the starting x and y
                // scale. With a starting scale of 1, the veil peaks at 1.1 and bottoms at 0.9,
                // while z is kept.
                var pulsationDelta = Mathf.Sin(Time.time) / 10;
                madnessVeilImage.transform.localScale = new Vector3(pulsationSize.x + pulsationDelta, pulsationSize.y + pulsationDelta, pulsationSize.z);
            }
            
            yield return new WaitForEndOfFrame();
        }
    }

    void OnGoldChangedHandler(string currency)
    {
        if (currency != Wallet.GOLD)
            return;
        goldCountText.text = Wallet.GetCurrency(currency).ToString();
    }

    void SetInactiveCookButton(CookingPot pot)
    {
        cookingButton.SetActive(false);
    }

    void SetActiveCookButton(CookingPot pot)
    {
        cookingButton.SetActive(true);
    }

    /// <summary>
    /// True shows the placing UI and hides the player controls; false does the reverse.
    /// </summary>
    public void LockAttack(bool state)
    {
        placing.SetActive(state);
        _playerControls.controls.SetActive(!state);
    }

    /// <summary>
    /// Each tab equal to the argument is activated and raises EventManager.OnActiveItem once, and
    /// all other tabs are hidden. A tab missing from PlayerTabs leaves every tab hidden and raises
    /// nothing.
    /// </summary>
    public void SetActiveTab(GameObject tab)
    {
        foreach (GameObject t in PlayerTabs)
        {
            t.SetActive(t == tab);
            if (t == tab)
            {
                EventManager.Instance.OnActiveItem();
            }
        }
    }

    /// <summary>
    /// A panel missing from Panels hides them all, and the event still fires with that panel.
    /// </summary>
    public void SetActivePanel(GameObject panel)
    {
        foreach (GameObject t in Panels)
        {
            t.SetActive(t == panel);
        }
        
        OnSetActiveInterfacePanel(panel);
    }

    /// <summary>
    /// Toggles the dismiss button, but only shows it while the player has a tamed beast. The check
    /// uses activeInHierarchy, so a button hidden by an inactive parent counts as hidden, and a
    /// call sets it active.
    /// </summary>
    public void ShowHideDismissPetButton()
    {
        if (dismissPetButton.gameObject.activeInHierarchy)
        {
            dismissPetButton.gameObject.SetActive(false);            
        }
        else
        {
            if (PlayerStats.instance.TamedBeast != null)
            {
                dismissPetButton.gameObject.SetActive(true);
            }            
        }
    }

    public bool IsInventoryTab(GameObject panel)
    {
        return panel == InventroyTab;
    }

    public bool IsPlayerPanel(GameObject panel)
    {
        return panel == PlayerCanvas;
    }

    /// <summary>
    /// Indexes Panels directly, so an index outside the array throws.
    /// </summary>
    public void SetActivePanel(int num)
    {
        SetActivePanel(Panels[num]);
    }

    public void Btn_FastUsage(bool isOpen)
    {
        EventManager.Instance.RaiseOnFastUsageOpened(isOpen);
    }

    void UpdateInterfaceEat(object sender, FloatValue fillValue)
    {
        eatImage.fillAmount = fillValue.val;
    }

    void UpdateInterfaceHealth(object sender, FloatValue fillValue)
    {
        hpImage.fillAmount = fillValue.val;
    }

    void UpdateInterfaceArmorHealth(object sender, FloatValue fillValue)
    {
        armorHpImage.fillAmount = fillValue.val;
    }

    /// <summary>
    /// OnEnable wires this to updateInterfaceMadness, so the madness value fills temperatureImage.
    /// </summary>
    void UpdateInterfaceTemperature(object sender, FloatValue fillValue)
    {
        temperatureImage.fillAmount = fillValue.val;
    }

    void UpdateInterfaceBeastHunger(object sender, FloatValue fillValue)
    {
        petHungerImage.fillAmount = fillValue.val;
    }

    void UpdateInterfaceBeastHealth(object sender, FloatValue fillValue)
    {
        petHealthImage.fillAmount = fillValue.val;
    }

    void UpdateInterfaceWater(object sender, FloatValue fillValue)
    {
        waterImage.fillAmount = fillValue.val;
    }

    /// <summary>
    /// Adds 180 degrees around z: an incoming rotation of 0 turns the pointer to 180, and 90 turns
    /// it to 270. Skipped when no pointer is assigned.
    /// </summary>
    void UpdateInterfaceTime(float rotation)
    {
        if (timePointer)
        {
            timePointer.rotation = Quaternion.Euler(0f, 0f, rotation + 180f);
        }
    }

    void UpdateInterfaceArmorIcon(bool value)
    {
        armorImage.fillAmount = value ? 1 : 0;
    }

    /// <summary>
    /// True shows the lock icon over the inventory button.
    /// </summary>
    public void UpdateInventoryButton(bool state)
    {
        _inventoryButtonLockIcon.gameObject.SetActive(state);
    }
}
