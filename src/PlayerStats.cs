/*
 * Tracks a survival player's health, hunger, thirst, madness and a tamed beast's hunger, ticks
 * them once per second in Update, and pushes each value to the interface through
 * GameEvents.EventManager. Madness sets how fast food and water drain each tick, and it drives a
 * slow coroutine that can start drowning or invert the camera controls. Experience is a static
 * total; its setter walks the ExpToLevel thresholds, raises onPlayerLevelUp once for each level
 * crossed and reports level changes to analytics. OnEnable subscribes to item, crafting, fishing,
 * feeding and save events, and OnDisable removes the same handlers. Armor methods add or subtract
 * item bonuses on health, damage reduction and run speed, and GetDamage applies reduced damage,
 * armor wear and a one-time death report.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameItems;
using GameEvents;
using PG.Interfaces.Survival;
using static GALMEZA.Patterns.Base;
using PG.Reusable;
using GALMEZA.Reusable;
using GALMEZA.Patterns;
using Zenject;

/// <summary>
/// The static members (instance, the experience total and the playerStart and playerUpdate events)
/// are shared by all objects of this type, so only the first object to run Awake becomes instance
/// and raises PlayerStart.
/// </summary>
public class PlayerStats : EnvironmentObject, IWater, IEat
{
    /// <summary>
    /// The player can be hit only while health is not exactly zero and IsInside is set; health
    /// below zero also counts as hitable.
    /// </summary>
    public bool IsHitable
    {
        get
        {
            return Health.CurrentValue != 0 && IsInside;
        }
    }

    [Inject] private PlayerSignal _playerSignal;

    [Inject] private InventorySignal _invSignal;

    /// <summary>
    /// Members are ordered from calm to most severe, and OnSaveStats stores the numeric value, so
    /// reordering them changes what a saved state loads as.
    /// </summary>
    public enum MadnessState
    {
        Calm,
        LowMadness,
        MediumMadness,
        HighMadness,
    }
    /// <summary>
    /// Returned by the IsCritical methods, which use a 5% threshold for Critical and a 25%
    /// threshold for Low.
    /// </summary>
    public enum StatsState
    {
        Allright,
        Low,
        Critical,
    }

    /// <summary>
    /// Set in Awake by the first object only; later objects leave it pointing at the first.
    /// </summary>
    public static PlayerStats instance;

    private const float PERCENT_COEFFICIENT = 0.01f;
    
    private bool _isDeathEventSended;
    /// <summary>
    /// Used as the divisor for the health bar and as the point above which health counts as armor
    /// health, so 130 health shows as 1.3 and 30 of it as armor.
    /// </summary>
    public static int baseMaxHealth = 100;
    /// <summary>
    /// Static, so armor run-speed bonuses add up here across objects and stay after this object is
    /// destroyed.
    /// </summary>
    public static float runSpeedAdditive = 0;
    /// <summary>
    /// Starts as an empty lambda so the experience setter can invoke it without a null check.
    /// </summary>
    public static System.Action onPlayerLevelUp = () => { };
    public static float maxStamina = 300;
    public static string PLAYER_STATS_KEY = "PLAYER_STATS";

    #region Static Actions
    private static System.Action _playerStart;
    public static event System.Action playerStart
    {
        add { _playerStart += value; }
        remove { _playerStart -= value; }
    }

    /// <summary>
    /// Stores the instance position as the respawn point before notifying subscribers; with no
    /// subscribers it only logs an error and spawnPlace stays unset.
    /// </summary>
    public static void PlayerStart()
    {
        if (_playerStart == null)
            Debug.LogError("playerStart == null");
        else
        {
            instance.spawnPlace = instance.transform.position;
            _playerStart();
        }
    }
    
    private static System.Action _playerUpdate;
    public static event System.Action playerUpdate
    {
        add { _playerUpdate += value; }
        remove { _playerUpdate -= value; }
    }
    /// <summary>
    /// Called every frame from Update, so an empty subscriber list logs an error every frame.
    /// </summary>
    public static void PlayerUpdate()
    {
        if (_playerUpdate == null)
            Debug.LogError("playerUpdate == null");
        else
            _playerUpdate();
    }
    #endregion

    #region Properties
    GALMEZA.Reusable.RangedFloatValue _water = new GALMEZA.Reusable.RangedFloatValue(0, 1500, 1500);
    public GALMEZA.Reusable.RangedFloatValue Water
    {
        get
        {
            return _water;
        }
        set
        {
            _water = value;
        }
    }
    public GALMEZA.Reusable.RangedFloatValue Madness
    {
        get
        {
            return _madness;
        }
        set
        {
            _madness = value;
        }
    }
    MadnessState _currentState;
    public MadnessState currentMadnessState { get { return _currentState; } }
    public GALMEZA.Reusable.RangedFloatValue Eat
    {
        get
        {
            return _eat;
        }
        set
        {
            _eat = value;
        }
    }
    public GALMEZA.Reusable.RangedFloatValue BeastHunger
    {
        get
        {
            return _beastHunger;
        }
        set
        {
            _beastHunger = value;
        }
    }

    /// <summary>
    /// Health, Water and Eat get new objects, but Madness is reset in place, so the OnValueChange
    /// handler that OnEnable attached to Madness stays on the object in use.
    /// </summary>
    public void SetDefaultStats()
    {
        Health = new RangedFloatValue(0, 100, 100);
        Madness.SetValues(0, 1500, 1500);
        Water = new GALMEZA.Reusable.RangedFloatValue(0, 1500, 1500);
        Eat = new GALMEZA.Reusable.RangedFloatValue(0, 1500, 1500);
        GameWater.WaterLevel = 8;
        
        UpdateBars();
    }
    
    /// <summary>
    /// Refills every stat to its current maximum without changing the ranges, then refreshes the
    /// bars.
    /// </summary>
    public void SetMaxStats()
    {
        Health.SetCurrentToMax();
        Madness.SetCurrentToMax();
        Water.SetCurrentToMax();
        Eat.SetCurrentToMax();
        UpdateBars();
    }

    #endregion

    private AI.SmartAI _tamingBeast, _tamedBeast;

    public float stamina_Level = 150f;

    private float _beast_health_level;

    public Vector3 spawnPlace;

    /// <summary>
    /// The damage indicator field gets an iterator that is not started here; IndicateDamage stops
    /// whatever iterator is stored before it starts a new one.
    /// </summary>
    void Awake()
    {
        if (!instance)
        {
            instance = this;
        }
        StartStatsTick();
        _damageIndicator = IndicateDamage();
        SetDefaultStats();
    }

    /// <summary>
    /// Non-positive damage, including healing, shows nothing; positive damage restarts the fade
    /// from full red so that repeated hits do not run overlapping fades.
    /// </summary>
    public void IndicateDamage(float damage)
    {
        if(damage <= 0)
        {
            return;
        }
        if (_damageIndicator != null)
        {
            StopCoroutine(_damageIndicator);
        }
        _damageIndicator = IndicateDamage();
        StartCoroutine(_damageIndicator);
        
        // Health is divided by the base maximum, not by the current maximum, so 75 health reads
        // 0.75 even when armor has raised the maximum to 150.
        GameEvents.EventManager.Instance.UpdateInterfaceHealth(Health.CurrentValue / (float)baseMaxHealth);
    }
    
    private System.Collections.IEnumerator _damageIndicator;

    /// <summary>
    /// Fades the damage overlay over about one second of frame time and then disables it; the
    /// colour is set after each yield, so the first frame keeps the overlay's existing colour.
    /// </summary>
    public System.Collections.IEnumerator IndicateDamage()
    {
        InterfaceController.Instance.damageIndicator.enabled = true;
        for (var i = 0f; i < 1f; i += Time.deltaTime)
        {
            yield return null;
            // Color.red minus Color.black keeps red at full but has zero alpha, so the lerp fades
            // only the alpha, from 1 down to 0.
            InterfaceController.Instance.damageIndicator.color = Color.Lerp(Color.red, Color.red - Color.black, i);
        }
        InterfaceController.Instance.damageIndicator.enabled = false;
    }

    public AI.SmartAI TamingBeast
    {
        get
        {
            return _tamingBeast;
        }
    }

    public AI.SmartAI TamedBeast
    {
        get
        {
            return _tamedBeast;
        }
    }
    #region Experience

    private static int _experience;

    /// <summary>
    /// Setting a higher value steps through levels one at a time; each step adds the rest of the
    /// current level plus one point and invokes onPlayerLevelUp after _experience has been raised,
    /// so handlers see the new level.
    /// </summary>
    public static int experience
    {
        get
        {
            return _experience;
        }
        set
        {
            int lastLvl = GetCurrentLevel();
            int differenceExp = value - _experience;

            // Trace from 0 to 30: ExpToLevel(2) is about 23.15, so 24 points are added and the
            // level becomes 2; the remaining 6 are below the roughly 25.87 still needed for level
            // 3, and the total ends at 30.
            while (differenceExp > GetExpToNextLevel(_experience))
            {
                differenceExp -= (int)GetExpToNextLevel(_experience) + 1;
                _experience += (int)GetExpToNextLevel(_experience) + 1;
                onPlayerLevelUp();
            }
            _experience += differenceExp;

            int currentLevel = GetCurrentLevel();
            if (currentLevel != lastLvl)
            {
                // Sent once per setter call with the final level, even when one gain crosses
                // several levels; a lower value that drops the level also reaches this branch.
                MySingleton.Instance.Analytics.SendEvent("System","levelUp"+currentLevel,"Player",1);

                var userData = new Dictionary<string, int>();
                userData.Add("coins", Wallet.GetCurrency("GOLD"));
                DevToDev.Analytics.LevelUp(currentLevel, userData);

            }
            
            if (InterfaceController.Instance)
            {
                InterfaceController.Instance.SetExperience(GetCurrentLevel().ToString(),
                    GetExpToNextLevelUI(_experience));
            }
        }
    }
    public const string experienceKey = "EXPERIENCE";

    /// <summary>
    /// Levels 0 and 1 need nothing; level 2 needs 3 * (50 * 2^0.2070683 - 50), about 23.15, and
    /// level 3 needs about 49.87.
    /// </summary>
    public static float ExpToLevel(int level)
    {
        return level > 1 ? 3 * (50 * Mathf.Pow(2, 0.2070683f * (level - 1)) - 50) : 0;
    }

    /// <summary>
    /// Counts upward until the next threshold is above the static total, so 0 experience gives
    /// level 1 (ExpToLevel(1) is 0) and only a negative total gives level 0.
    /// </summary>
    public static int GetCurrentLevel()
    {
        var level = 0;
        while (_experience >= ExpToLevel(level + 1))
        {
            level += 1;
        }
        return level;
    }

    /// <summary>
    /// The level comes from the static total, not from the argument, so the result is correct only
    /// when exp equals _experience, as it does in the setter.
    /// </summary>
    public static float GetExpToNextLevel(int exp)
    {
        return ExpToLevel(GetCurrentLevel() + 1) - exp;
    }

    /// <summary>
    /// Progress within the current level from 0 to 1: at 30 experience, level 2, this is (30 -
    /// 23.15) / (49.87 - 23.15), about 0.26.
    /// </summary>
    public static float GetExpToNextLevelUI(int experience)
    {
        return ((float)experience - ExpToLevel(GetCurrentLevel()))/
               (ExpToLevel(GetCurrentLevel() + 1) - ExpToLevel(GetCurrentLevel()));
    }

    /// <summary>
    /// Uses its own threshold formula, independent of ExpToLevel and of the static total, and never
    /// returns less than 2.
    /// </summary>
    public static int GetPlayerLevel(int experience)
    {
        var level = 2;
        while (experience > (50 * Mathf.Pow(2, 0.2070683f * level)))
        {
            level++;
        }
        return level;
    }

    #endregion

    private int _capacityBonus = 0;

    public int CapacityBonus
    {
        get
        {
            return _capacityBonus;
        }
        set
        {
            _capacityBonus = value;
        }
    }

    /// <summary>
    /// The event receives the old and new bonus, so it is raised before the field is changed.
    /// </summary>
    public void IncreaseCapacityBonus(int count)
    {
        GameEvents.EventManager.Instance.AddCapacityBonus(CapacityBonus, CapacityBonus + count);
        CapacityBonus += count;
        Debug.Log("Capacity Bonus = " + CapacityBonus);
    }

    [SerializeField]
    private bool _isMan = true;

    public bool IsMan
    {
        get
        {
            return _isMan;
        }
        set
        {
            _isMan = value;
        }
    }

    public const string TATTOO_COLOR_KEY = "COLOR_KEY";
    [SerializeField]
    public static readonly Vector3 BASE_TATTOO_COLOR = new Vector3(0.09f, 0.8431f, 0.6039f);
    [SerializeField]
    private Vector3 _tattooColorVect = new Vector3(0.09f, 0.8431f, 0.6039f);

    public Vector3 TattooColorVect
    {
        get
        {
            return _tattooColorVect;
        }
        set
        {
            _tattooColorVect = value;
        }
    }

    [SerializeField]
    private Color _tattooColor;

    public Color TattooColor
    {
        get
        {
            return _tattooColor;
        }
        set
        {
            _tattooColor = value;
        }
    }
    [SerializeField] 
    CharacterBody _man;
    [SerializeField] 
    CharacterBody _woman;
    [UnityEngine.ContextMenu("SetWomanModel")]
    public void SetWomanModel()
    {
        SetGender(false);
    }
    
    [UnityEngine.ContextMenu("SetManModel")]
    public void SetManModel()
    {
        SetGender(true);
    }

    /// <summary>
    /// Updates the stored flag, the equipment doll and the visible body in that order;
    /// SetGenderForModel alone changes only the body.
    /// </summary>
    public void SetGender(bool isMan = true)
    {
        IsMan = isMan;
        Interface_Equip.Instance.ChangeDoll(IsMan);
        SetGenderForModel(IsMan);
    }
    /// <summary>
    /// Shows one body and hides the other; either body may be unassigned, and then it is skipped.
    /// </summary>
    public void SetGenderForModel(bool value)
    {
        if (_man)
            _man.SetActiveRenderers(value);
        if (_woman)
            _woman.SetActiveRenderers(!value);
    }

    public const string GENDER_KEY = "GENDER";

    /// <summary>
    /// The vector's x, y and z become the colour's red, green and blue, which go to the equipment
    /// doll, both bodies and the tamed beast's collar if one is set.
    /// </summary>
    public void SetTattooColor(Vector3 color)
    {
        TattooColorVect = color;
        TattooColor = new Color(TattooColorVect.x, TattooColorVect.y, TattooColorVect.z, 255);
        Interface_Equip.Instance.ChangeDollTattoo(TattooColor);
        SetTattooColorForModel(TattooColor);
        if (TamedBeast != null)
        {
            TamedBeast.SetCollarColor();
        }
    }
    public void SetTattooColorForModel(Color color)
    {
        if (_man)
            _man.SetRendererColor(color, "_EmissiveColor");
        if (_woman)
            _woman.SetRendererColor(color, "_EmissiveColor");
    }
    #region variables for Eat/Water Messages
    /// <summary>
    /// Each array is a tip key that Update passes to Localization.GetTip; Update uses only the
    /// first entry, and the cold message is shown when Madness reaches zero.
    /// </summary>
    readonly string[] _coldMsgs = { "I feel so cold!" };
    readonly string[] _hotMsgs = { "It's so hot!" };
    readonly string[] _eatMsgs = { "Im so hungry" };
    readonly string[] _waterMsgs = { "I need some water" };

    #endregion
    #region Madness

    [SerializeField]
    GALMEZA.Reusable.RangedFloatValue _madness = new GALMEZA.Reusable.RangedFloatValue(0, 1200, 1200);

    [SerializeField]
    GALMEZA.Reusable.RangedFloatValue _eat = new GALMEZA.Reusable.RangedFloatValue(0, 1500, 1500);

    [SerializeField]
    GALMEZA.Reusable.RangedFloatValue _beastHunger = new GALMEZA.Reusable.RangedFloatValue(0, 1500, 1500);

    bool _isSwiming;

    bool _madnessDrowning;

    private float _hungerFactor = 0.05f;

    /// <summary>
    /// Called once per stats tick; the lower Madness falls, the higher the chance of draining 2
    /// food and 2 water instead of 1, and a Percents of 0.08, for example, gives LowMadness with a
    /// 20% chance.
    /// </summary>
    void madnessLogicValues()
    {
        if (Madness.CurrentValue <= 0)
        {
            UpdateValuesRandom(0.8f);
            _currentState = MadnessState.HighMadness;
        }
        else if (Madness.Percents <= 0.05f)
        {
            UpdateValuesRandom(0.4f);
            _currentState = MadnessState.MediumMadness;
        }
        else if (Madness.Percents <= 0.1f)
        {
            UpdateValuesRandom(0.2f);
            _currentState = MadnessState.LowMadness;
        }
        else
        {
            UpdateValuesRandom(0f);
            _currentState = MadnessState.Calm;
            // Only the calm branch undoes madness effects: drowning that the madness coroutine
            // started, and inverted camera controls.
            if (GameWater.IsUnderWater && _madnessDrowning)
            {
                GameWater.instance.SetDrowing(false);
            }
            if (GALMEZA.Patterns.Singleton<PlayerAnimator>.Instance.camTP.InvertControlls)
            {
                GALMEZA.Patterns.Singleton<PlayerAnimator>.Instance.camTP.InvertControlls = false;
            }
            _currentState = MadnessState.Calm;
        }
        tamedBeastLogic();
    }

    /// <summary>
    /// Random.Range(0f, 1f) is never below 0, so a chance of 0 always drains 1 from each stat.
    /// </summary>
    private void UpdateValuesRandom(float chance)
    {
        if (Random.Range(0f, 1f) < chance)
        {
            Water.CurrentValue -= 2;
            Eat.CurrentValue -= 2;
        }
        else
        {
            Eat.CurrentValue -= 1;
            Water.CurrentValue -= 1;
        }
    }

    /// <summary>
    /// Runs in 30-second cycles for as long as the object is enabled; when it starts drowning, 5 of
    /// those seconds are spent before the rest of the wait, so a cycle still lasts 30 seconds.
    /// </summary>
    System.Collections.IEnumerator MadnessEffects()
    {
        while (true)
        {
            var seconds = 30;
            if (Madness.Percents <= 0)
            {
                if (UnityEngine.Random.Range(0f, 1f) < 0.75f && !GameWater.IsUnderWater)
                {
                    _madnessDrowning = true;
                    GameWater.instance.SetDrowing(_madnessDrowning);
                    seconds -= 5;
                    yield return new WaitForSeconds(5);
                }
                // Re-rolled each cycle only at zero madness, so the controls can flip back and
                // forth; between 0 and 5% they keep their last setting until madnessLogicValues
                // reaches the calm branch.
                GALMEZA.Patterns.Singleton<PlayerAnimator>.Instance.camTP.InvertControlls = UnityEngine.Random.Range(0f, 1f) < 0.5f;
            }
            else if (Madness.Percents <= 0.05f)
            {
                if (UnityEngine.Random.Range(0f, 1f) < 0.25f && !GameWater.IsUnderWater)
                {
                    _madnessDrowning = true;
                    GameWater.instance.SetDrowing(_madnessDrowning);
                    seconds -= 5;
                    yield return new WaitForSeconds(5);
                }
            }
            yield return new WaitForSeconds(seconds);
        }
    }

    #endregion


    #region Interface

    /// <summary>
    /// Returns true in every case; the game ends once health reaches 1 or below, not only at 0.
    /// </summary>
    public override bool Destroy()
    {
        if (Health.CurrentValue <= 1)
        {
            SaveController.instance.GameOver(true);
        }
        return true;
    }

    /// <summary>
    /// Input and the playerUpdate event run every frame, and the stats logic below them runs at
    /// most once per tickRate seconds.
    /// </summary>
    void Update()
    {
        if (_clearGold)
        {
            // While this serialized flag is set, each frame passes the whole Wallet.Gold amount to
            // Wallet.Buy.
            Wallet.Buy(Wallet.Gold);
        }

        PlayerUpdate();
        

        // Jumping cancels only the drowning that madness started, not drowning caused by actual
        // water.
        if (CnControls.CnInputManager.GetButton("Jump") && _madnessDrowning)
        {
            Debug.Log(GameWater.instance);
            GameWater.instance.SetDrowing(false);
            _madnessDrowning = false;
        }
        if (!isStatsTick)
            return;
        // With tickRate 1, a tick at 10.0 s blocks further ticks until Time.time passes 11.0 s.
        if (time + tickRate > Time.time)
            return;

        time = Time.time;

        madnessLogicValues();

        if (Eat.CurrentValue <= 0)
        {
            var tip = Localization.GetTip(_eatMsgs[0]);
            GameEvents.EventManager.Instance.SetTip(tip);
            // base.GetDamage calls the EnvironmentObject version and skips this class's override,
            // so hunger and madness damage show no indicator, wear no armor and send no death
            // report, while thirst damage goes through the override.
            base.GetDamage(1);
        }
        if (Water.CurrentValue <= 0)
        {
            var tip = Localization.GetTip(_waterMsgs[0]);
            GameEvents.EventManager.Instance.SetTip(tip);
            GetDamage(1);
        }
        if (Madness.CurrentValue <= 0)
        {
            var tip = Localization.GetTip(_coldMsgs[0]);
            GameEvents.EventManager.Instance.SetTip(tip);
            base.GetDamage(1);
        }

        UpdateBars();

    }

    #endregion

    /// <summary>
    /// Running as a coroutine that yields once delays this work to the next frame, after the Start
    /// methods of other objects in that frame have run.
    /// </summary>
    IEnumerator Start()
    {
        yield return null;
        if (PlayerStats.instance == this)
        {
            PlayerStats.PlayerStart();
        }

        if (MySingleton.isNewGame)
        {
            DevToDev.Analytics.CustomEvent("New game loaded");
            // Awake has already applied the defaults; a new game applies them again here, after
            // any playerStart subscribers have run.
            PlayerStats.instance.SetDefaultStats();
        }
        StartStatsTick();
        _beastFeeder = new Player.AutoFeeder(this);
    }

    /// <summary>
    /// _experience is static and would outlive this object; resetting it through the setter also
    /// runs the level-change analytics and the experience display update.
    /// </summary>
    private void OnDestroy()
    {
        experience = 0;
    }

    /// <summary>
    /// Time.time of the last stats tick.
    /// </summary>
    private float time;
    /// <summary>
    /// Seconds between stats ticks.
    /// </summary>
    private float tickRate = 1;
    private Player.AutoFeeder _beastFeeder;

    /// <summary>
    /// Read by IsHitable.
    /// </summary>
    public bool IsInside;

    [SerializeField]
    private bool _clearGold;

    public void StartStatsTick()
    {
        isStatsTick = true;
    }

    public void StopStatsTick()
    {
        isStatsTick = false;
    }

    public void LoadWaterValue(int waterLevel)
    {
        Water.CurrentValue = waterLevel;
    }

    [SerializeField]
    private bool addExp;
    private bool isStatsTick;

    /// <summary>
    /// The lambdas are stored once so that OnEnable and OnDisable add and remove the same delegate
    /// instances; only the destroy and itemPlaced entries are used by those two methods.
    /// </summary>
    Dictionary<string, System.Action> expireanceList = new Dictionary<string, System.Action>()
                                                   {
                                                       { "destroy", ()=> { experience += 2; } },
                                                       { "gotDrop", () => { experience +=1; } },
                                                       { "itemPlaced", () => { experience += 5; } },
                                                       { "craftItem", () => { experience += 3; } },
                                                       { "fishingSucseed", ()=> { experience += 5; } },
                                                       { "GetExpForCraft", () => { experience += 5; } },
                                                   };

    private ItemData tempArmorItem;

    public System.Action<float, float, float, float> _statsSend;

    private List<StatsState> _statsStates;

    /// <summary>
    /// Only a successful catch gives experience.
    /// </summary>
    void fishingSucseed(bool state)
    {
        if (!state) return;
        experience += 5;
    }

    void GetExpForCraft(int id)
    {
        var itemData = BalanceManager.GetItemData(id);
        experience += itemData.GetExp;
    }

    /// <summary>
    /// Experience is the item's GetExp times the count, so 3 items worth 2 each give 6.
    /// </summary>
    void GetExpForDrop(int id, int count)
    {
        var itemData = BalanceManager.GetItemData(id);
        experience += itemData.GetExp * count;
    }

    /// <summary>
    /// Every handler attached here is removed in OnDisable, and onSaveID gets two separate
    /// handlers, one for the stats and one for the tamed beast.
    /// </summary>
    public override void OnEnable()
    {
        GameEvents.EventManager.Instance.onEat += Eating;
        UserControl.onSetSwim += SetSwim;
        GameEvents.EventManager.Instance.onItemAdded += OnGetItem;
        GameEvents.EventManager.Instance.onFinishFishing += fishingSucseed;
        GameEvents.EventManager.Instance.onFeeding += Feeding;
        GameEvents.EventManager.Instance.DismissPet += DismissPet;
        EnvironmentObject.destroy += expireanceList["destroy"];
        CraftManager.itemCrafted += GetExpForCraft;
        DB_Core.gotDrop += GetExpForDrop;
        PlaceItem.itemPlaced += expireanceList["itemPlaced"];

        onPlayerLevelUp += OnPlayerReachedLevel;

        Madness.OnValueChange += OnMadnessStatsChanged;
        SaveController.onSaveID += OnSaveStats;
        SaveController.onLoad += OnLoadStats;

        SaveController.onSaveID += OnSaveTamedBeast;
        // Disabling stops the madness effects (the new-game cutscene takes the player away), so each enable starts them.
        StartCoroutine(MadnessEffects());
    }

    /// <summary>
    /// Detaches from the Madness object that is current now; OnEnable attaches to the same
    /// property.
    /// </summary>
    private void OnDisable()
    {
        GameEvents.EventManager.Instance.onItemAdded -= OnGetItem;
        GameEvents.EventManager.Instance.onFinishFishing -= fishingSucseed;
        GameEvents.EventManager.Instance.onFeeding -= Feeding;
        GameEvents.EventManager.Instance.DismissPet -= DismissPet;
        EnvironmentObject.destroy -= expireanceList["destroy"];
        DB_Core.gotDrop -= GetExpForDrop;
        PlaceItem.itemPlaced -= expireanceList["itemPlaced"];
        CraftManager.itemCrafted -= GetExpForCraft;
        UserControl.onSetSwim -= SetSwim;
        GameEvents.EventManager.Instance.onEat -= Eating;

        onPlayerLevelUp -= OnPlayerReachedLevel;

        Madness.OnValueChange -= OnMadnessStatsChanged;
        SaveController.onSaveID -= OnSaveStats;
        SaveController.onLoad -= OnLoadStats;

        SaveController.onSaveID -= OnSaveTamedBeast;
    }

    /// <summary>
    /// Sends a general signal with the level as a value and a level-specific signal, for example
    /// "GetLevel" with "4" and "GetLevel4".
    /// </summary>
    private void OnPlayerReachedLevel()
    {
        _playerSignal.Fire("GetLevel", GetCurrentLevel().ToString());
        _playerSignal.Fire("GetLevel" + GetCurrentLevel(), string.Empty);
    }

    private void OnGetItem(int itemID, int count)
    {
        _invSignal.Fire("GetItem", itemID.ToString(), count.ToString());
    }

    /// <summary>
    /// The new value is ignored and Percents is read instead; "Madness50" fires on every change
    /// while Madness is at or below half.
    /// </summary>
    private void OnMadnessStatsChanged(float newValue)
    {
        _playerSignal.Fire("Madness", Madness.Percents.ToString());
        if (Madness.Percents <= 0.5f)
        {
            _playerSignal.Fire("Madness50", string.Empty);
            return;
        }
    }

    /// <summary>
    /// Only the madness state and the experience total are written here; the tamed beast is saved
    /// by OnSaveTamedBeast through the same event.
    /// </summary>
    private void OnSaveStats(int saveID)
    {
        var str = XmlSerial.GetXML<int>((int)currentMadnessState);
        SaveController.instance.WriteKey<string>(PLAYER_STATS_KEY, str, saveID);
        SaveController.instance.WriteKey(experienceKey, _experience, saveID);
    }

    private void OnLoadStats()
    {
        // Set past the setter: a restored level is no level-up.
        _experience = SaveController.GetKey<int>(experienceKey, MySingleton.saveID);
        InterfaceController.Instance.SetExperience(GetCurrentLevel().ToString(), GetExpToNextLevelUI(_experience));
        string str = SaveController.GetKey<string>(PLAYER_STATS_KEY, MySingleton.saveID);
        if (string.IsNullOrEmpty(str))
        {
            Debug.Log("empty str");
            return;
        }
        // An empty stored string returns above and keeps the current state.
        _currentState = (MadnessState)XmlSerial.GetObjectFromXML<int>(str);
    }

    void SetSwim(bool state)
    {
        _isSwiming = state;
    }

    /// <summary>
    /// Restores full health, sets Madness to half its maximum and makes the current position the
    /// respawn point.
    /// </summary>
    public void Sleep()
    {
        Health.CurrentValue = Health.MaxValue;
        Madness.CurrentValue = Madness.MaxValue / 2;
        spawnPlace = this.transform.position;
        _playerSignal.Fire("Sleep", "1");
    }

    /// <summary>
    /// An empty string is written when no beast is tamed, so the key is overwritten every save.
    /// </summary>
    private void OnSaveTamedBeast(int saveID)
    {
        string smartAiSaveData = string.Empty;
        if(TamedBeast)
        {
            smartAiSaveData = TamedBeast.GetSmartAISaveData();
        }
        SaveController.instance.WriteKey<string>(AI.SmartAI.SMART_AI_KEY, smartAiSaveData, saveID);
    }

    /// <summary>
    /// Picking a different beast calls UnLove on the previous one, picking the same beast does
    /// nothing, and passing null while one is set calls UnLove and clears the field.
    /// </summary>
    public void SetTamingBeast(AI.SmartAI beast)
    {
        if (_tamingBeast == null)
        {
            _tamingBeast = beast;
        }
        else if (_tamingBeast != beast)
        {
            _tamingBeast.UnLove();
            _tamingBeast = beast;
        }
    }

    /// <summary>
    /// Adds each of the item's scores to the matching stat, then removes one of the item from the
    /// inventory.
    /// </summary>
    void Eating(int id)
    {
        var item = BalanceManager.GetItemData(id);
        Eat.CurrentValue += item.eatScores;
        Health.CurrentValue += item.healthScores;
        Madness.CurrentValue += item.MadnessRegen;
        Water.CurrentValue += item.waterScores;
        InventoryDB.inventoryDB.RemoveItem(id, 1);
		_playerSignal.Fire("Eat", id.ToString());
    }

    /// <summary>
    /// TamedBeast must be set because it is dereferenced; food with negative health scores can
    /// bring its health to 0 or below and destroy it.
    /// </summary>
    void Feeding(int id)
    {
        var item = BalanceManager.GetItemData(id);
        _playerSignal.Fire("Feed", id.ToString());
        BeastHunger.CurrentValue += item.eatScores;
        TamedBeast.Health.CurrentValue += item.healthScores;
        if (TamedBeast.Health.CurrentValue <= 0)
        {
            TamedBeast.Destroy();
        }
        InventoryDB.inventoryDB.RemoveItem(id, 1);
    }

    public void SetDefaultPosition()
    {
        this.transform.position = spawnPlace;
    }
    /// <summary>
    /// Heals through GetDamage with negative damage, which skips damage reduction, the indicator
    /// and armor wear; a maximum of 100 gives +50 health.
    /// </summary>
    public void HealUp()
    {
        Debug.Log("Player Heal Up");
        GetDamage(-Health.MaxValue / 2, DamageType.Null, transform.parent);
    }

    /// <summary>
    /// Adds the bonuses of every equipped item on top of the current values, and the damage
    /// reduction percentage is scaled by 0.01, so 15 becomes 0.15.
    /// </summary>
    public void SetArmorBonuses()
    {
        foreach (var equip in EquipSystem.Instance.equipedItems)
        {
            tempArmorItem = BalanceManager.GetItemData(equip.Value);
            Health.MaxValue += tempArmorItem.bonusHp;
            DamageReduce.CurrentValue += tempArmorItem.damageReduce * PERCENT_COEFFICIENT;
            runSpeedAdditive += tempArmorItem.runSpeed;
        }
        GameEvents.EventManager.Instance.UpdateInterfaceArmorIcon(Health.MaxValue > baseMaxHealth);
    }

    /// <summary>
    /// The maximum is reset before the armor is added, so Health bonuses are not counted twice, and
    /// current health is set last, against the armored maximum.
    /// </summary>
    public void SetHealthLevel(int health)
    {
        Health.MaxValue = 100;
        SetArmorBonuses();
        Health.CurrentValue = health;
    }
    
    /// <summary>
    /// Current health rises by only 2% of the bonus, so equipping an item with 50 bonus health adds
    /// 1 health and 50 maximum.
    /// </summary>
    public void AddArmorBonuses(int id)
    {
        tempArmorItem = BalanceManager.GetItemData(id);
        Health.MaxValue += tempArmorItem.bonusHp;
        Health.CurrentValue += tempArmorItem.bonusHp * 0.02f;
        DamageReduce.CurrentValue += tempArmorItem.damageReduce * PERCENT_COEFFICIENT;
        runSpeedAdditive += tempArmorItem.runSpeed;
        UpdateArmorHealth();
        GameEvents.EventManager.Instance.UpdateInterfaceArmorIcon(Health.MaxValue > baseMaxHealth);
    }

    public void RemoveArmorBonuses(int id)
    {
        tempArmorItem = BalanceManager.GetItemData(id);
        Health.MaxValue -= tempArmorItem.bonusHp;
        DamageReduce.CurrentValue -= tempArmorItem.damageReduce * PERCENT_COEFFICIENT;
        runSpeedAdditive -= tempArmorItem.runSpeed;
        UpdateArmorHealth();
        GameEvents.EventManager.Instance.UpdateInterfaceArmorIcon(Health.MaxValue > baseMaxHealth);
    }

    /// <summary>
    /// Sends the share of the armor part that is filled: with a maximum of 150 and 130 health, that
    /// is (30) / (50) = 0.6; without armor both clamps give 0 / 1, so the divisor is never 0.
    /// </summary>
    public void UpdateArmorHealth()
    {
        GameEvents.EventManager.Instance.UpdateInterfaceArmorHealth(
            (Mathf.Clamp(Health.CurrentValue - baseMaxHealth, 0, Health.MaxValue - baseMaxHealth)) /
            (Mathf.Clamp(Health.MaxValue - baseMaxHealth, 1, Health.MaxValue - baseMaxHealth)));
    }

    public void ResetMaxHealth()
    {
        Health.MaxValue = baseMaxHealth;
        UpdateArmorHealth();
    }

    /// <summary>
    /// Positive damage is reduced and wears armor durability; negative damage is applied unreduced
    /// as healing.
    /// </summary>
    public override void GetDamage(float damage, DamageType damageType = DamageType.Null, Transform sender = null, Vector3 hitPoint = new Vector3(), Collider hitCollider = null)
    {
        if(damage > 0)
        {
            IndicateDamage(damage);
        }
        // Subtracting a negative damage adds health, so -50 raises health by 50.
        Health.CurrentValue -= damage < 0 ? damage : GetReducedDamage(damage);
        GameEvents.EventManager.Instance.UpdateInterfaceHealth(Health.CurrentValue / (float)baseMaxHealth);
        if(damage > 0 && gameObject.CompareTag("Player"))
        {
            EquipSystem.Instance.DisDurability();
        }
        UpdateArmorHealth();
        // Ends the game if health is now 1 or below.
        Destroy();

        // The flag is never cleared in this class, so the Death event and banner happen at most
        // once for the life of this component; the reason is the sender's name, or "unknown" when
        // there is none.
        if (Health.CurrentValue <= 0 && !_isDeathEventSended)
        {
            _isDeathEventSended = true;
            var customEventParams = new DevToDev.CustomEventParams();
            string deathReason = "unknown";
            if (sender != null)
            {
                deathReason = GALMEZA.Utils.RemoveBracketsInText(sender.name);
            }
            customEventParams.AddParam("reason", deathReason);
            customEventParams.AddParam("level", GetCurrentLevel());
            DevToDev.Analytics.CustomEvent("Death", customEventParams);

            if(GALMEZA.CrossPromo.BannerControllerRuntime.Instance != null)
            {
                GALMEZA.CrossPromo.BannerControllerRuntime.Instance.Show();
            }
        }
    }
    
    /// <summary>
    /// Выбор ( во взаимодействии с интрефесом ) приручённого питомца
    /// выбирается питомец
    /// </summary>
    /// <param name="tamedBeast"></param>
    public void ChooseTamedBeast(AI.SmartAI tamedBeast)
    {
        // Null clears the beast and empties its hunger; a beast starts with full hunger.
        _tamedBeast = tamedBeast;
        if (_tamedBeast != null)
        {
            BeastHunger.SetCurrentToMax();
        }
        else
        {
            BeastHunger.CurrentValue = 0;
        }
        if (tamedBeast)
        {
            // Sends a general signal with the beast's source id and an id-specific one, so id 7
            // gives "Tame" with "7" and "Tame7".
            _playerSignal.Fire("Tame", tamedBeast.SourceId.ToString());
            _playerSignal.Fire("Tame" + tamedBeast.SourceId, string.Empty);
            var customEventParams = new DevToDev.CustomEventParams();
            customEventParams.AddParam("level", GetCurrentLevel());
            var dtdEvent = new DevToDev.DevToDevOneTimeEvent("tame_dtd", "First taming complete", customEventParams).Send(); 
        }
        // Raised for null too, so listeners also learn when the beast has been cleared.
        GameEvents.EventManager.Instance.RaiseOnTameBeast(_tamedBeast);
    }

   
    /// <summary>
    /// Called once per stats tick; having no beast costs 2 madness per tick, and a fed beast gives
    /// back 1 per tick.
    /// </summary>
    private void tamedBeastLogic()
    {
        if (TamedBeast == null)
        {
            Madness.CurrentValue -= 2;
            BeastHunger.CurrentValue = 0;
        }
        else
        if (BeastHunger.CurrentValue > 0)
        {
            // Drain scales with the beast's maximum health: a beast with 200 maximum health uses
            // 10 per tick, so full hunger of 1500 lasts 150 ticks.
            BeastHunger.CurrentValue -= TamedBeast.Health.MaxValue * _hungerFactor;
            Madness.CurrentValue += 1;
        }
        else
        {
            // The beast is destroyed once its hunger has reached zero.
            TamedBeast.Destroy();
        }
    }

    void DismissPet()
    {
        if (_tamedBeast != null)
        {
            _tamedBeast.Destroy();
        }
    }

    /// <summary>
    /// Every bar except health is sent as a Percents value; the single health bar uses the base
    /// maximum, while UpdateAllStats gets Health.Percents.
    /// </summary>
    void UpdateBars()
    {
        GameEvents.EventManager.Instance.UpdateInterfaceBeastHunger(BeastHunger.Percents);
        GameEvents.EventManager.Instance.UpdateInterfaceBeastHealth(TamedBeast != null ? TamedBeast.Health.Percents : 0);
        UpdateArmorHealth();
        GameEvents.EventManager.Instance.UpdateInterfaceMadness(Madness.Percents);
        GameEvents.EventManager.Instance.UpdateInterfaceEat(Eat.Percents);
        GameEvents.EventManager.Instance.UpdateInterfaceHealth(Health.CurrentValue / (float)baseMaxHealth);
        GameEvents.EventManager.Instance.UpdateInterfaceWater(Water.Percents);
        GameEvents.EventManager.Instance.UpdateAllStats(Madness.Percents, Eat.Percents, Health.Percents, Water.Percents);
    }

    /// <summary>
    /// Values are cut to whole numbers, so 57.8 health with 100 maximum shows "57 / 100"; "Calm"
    /// shows Madness, and an unknown key gives an empty string.
    /// </summary>
    public string GetStatsShowing(string value)
    {
        switch(value)
        {
            case "Health":
                return ((int)Health.CurrentValue).ToString() + " / " + ((int)Health.MaxValue).ToString();
            case "Calm":
                return ((int)Madness.CurrentValue).ToString() + " / " + ((int)Madness.MaxValue).ToString();
            case "Thirst":
                return ((int)Water.CurrentValue).ToString() + " / " + ((int)Water.MaxValue).ToString();
            case "Hunger":
                return ((int)Eat.CurrentValue).ToString() + " / " + ((int)Eat.MaxValue).ToString();
            default:
                break;
        }
        return string.Empty;
    }

    /// <summary>
    /// A Percents value of 0.2 gives Low and 0.05 gives Critical; the three methods below use the
    /// same thresholds for food, water and madness.
    /// </summary>
    public StatsState IsCriticalHealth()
    {
        if (Health.Percents <= 0.05f)
        {
            return StatsState.Critical;
        }
        else if(Health.Percents <= 0.25f)
        {
            return StatsState.Low;
        }
        return StatsState.Allright;
    }
    
    public StatsState IsCriticalFood()
    {
        if (Eat.Percents <= 0.05f)
        {
            return StatsState.Critical;
        }
        else if (Eat.Percents <= 0.25f)
        {
            return StatsState.Low;
        }
        return StatsState.Allright;
    }

    public StatsState IsCriticalWater()
    {
        if (Water.Percents <= 0.05f)
        {
            return StatsState.Critical;
        }
        else if (Water.Percents <= 0.25f)
        {
            return StatsState.Low;
        }
        return StatsState.Allright;
    }

    public StatsState IsCriticalMadness()
    {
        if (Madness.Percents <= 0.05f)
        {
            return StatsState.Critical;
        }
        else if (Madness.Percents <= 0.25f)
        {
            return StatsState.Low;
        }
        return StatsState.Allright;
    }
}
