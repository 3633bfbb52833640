/*
 * Advances the time-of-day cycle's DateTime on each physics step, scaled so that a full 24 hours
 * passes in DayLengthSeconds real seconds. Other systems build timers on this clock with
 * GetGameTimerTime, CompareTimer and GetRealRemainedTimerTime. The date is saved as XML when the
 * save event fires and is restored on Start unless the game is new. A separate float counter
 * drives IsNight, DayProgress and the interface rotation, and a static priority list decides which
 * Time.timeScale request takes effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static GALMEZA.Patterns.Base;

public class SunController : MonoBehaviour
{
    /// <summary>
    /// Minutes in a calendar day. Multiplied by 60 it gives the 86400 game seconds spread over one
    /// day length.
    /// </summary>
    public const float REAL_DAY_LENGTH_MINUTES = 24 * 60;
    public const float SECONDS_IN_HOUR = 60 * 60f;
    public readonly string DATE_TIME_KEY = "CURRENT_DATE_TIME";
    private readonly int SECONDS_IN_MINUTES = 60;

    enum Stage
    {
        Morning,
        Day,
        Evening,
        Night
    }

    [SerializeField]
    private Stage stage = Stage.Morning;
    /// <summary>
    /// Backing field of CurrentDayTime. It is a counter of its own and is not derived from the
    /// cycle's DateTime.
    /// </summary>
    [SerializeField] private float _dayTime = 30;    //seconds
    [Tooltip("Day Length In Seconds")]
    [SerializeField] private int _dayLength = 100; //seconds
    [SerializeField] private float currenDayTime;
    [SerializeField] public TOD_Time timeController;
    [SerializeField] private TOD_CycleParameters _cycle;
    // Game seconds per real second: a whole calendar day (24 h) passes in one day length.
    private float _timeFactor => REAL_DAY_LENGTH_MINUTES * SECONDS_IN_MINUTES / DayLengthSeconds;

    public Transform sunAxis;
    public Transform moonSprite;
    public Light sun;
    public Light moon;
    [SerializeField]
    public static float dayLong = 1800f;
    public float dayPercents;
    public Color nightColor;
    public const float MORNING_TIME = 500;
    public const float NIGHT_TIME = 2000;
    private bool NightCheck;

    #region Singleton

    private static SunController instance = null;

    public static SunController Instance
    {
        get
        {
            if (instance == null)
            {
                // If no instance was assigned in Awake or found in the scene, a new GameObject
                // carrying the component is created.
                instance = FindObjectOfType<SunController>();
            }

            if (instance != null) return instance;
            GameObject container = new GameObject("SunController");
            instance = container.AddComponent<SunController>();
            Debug.Log("[Created SunController].");
            return instance;
        }
    }

    #endregion

    // control getters and setters
    public TOD_CycleParameters Cycle
    {
        get { return _cycle; }
        set { _cycle = value; }
    }

    public float CurrentDayTime
    {
        get { return _dayTime; }
        set { _dayTime = value; }
    }

    public int DayLengthMinutes
    {
        // Integer division drops the remainder, so 150 seconds reads as 2 minutes.
        get { return _dayLength / SECONDS_IN_MINUTES; }
        set { _dayLength = value * SECONDS_IN_MINUTES; }
    }

    public int DayLengthSeconds
    {
        get { return _dayLength; }
        set { _dayLength = value; }
    }

    public void SetDate(System.DateTime date)
    {
        // On a continued game the date stored under the current save id replaces the cycle's date;
        // a new game keeps the cycle's existing date.
        if (MySingleton.isNewGame) return;

        string dateXml = SaveController.GetKey<string>(DATE_TIME_KEY, MySingleton.saveID);
        _cycle.DateTime = XmlSerial.GetObjectFromXML<DateTime>(dateXml);
    }

    //add dt seconds
    public void AddSeconds(float seconds)
    {
        // 3600 game seconds become 1 hour.
        AddHours(seconds / SECONDS_IN_HOUR);
    }

    //add dh hours
    public void AddHours(float hours)
    {
        DateTime date = _cycle.DateTime;
        DateTime actual = date.AddHours(hours);
        _cycle.DateTime = actual;
    }

    private void DayTimeProgress()
    {
        // A length of zero or less is skipped, since _timeFactor divides by it.
        if (DayLengthSeconds > 0)
        {
            // Example: _dayLength 100 gives a factor of 864, so each real second adds 864 game
            // seconds, which is 14.4 game minutes.
            AddSeconds(Time.deltaTime * _timeFactor);
        }
    }

    //set current date + realSeconds in game seconds
    public void SkipTime(float realSeconds)
    {
        _cycle.DateTime = GetGameTimerTime(realSeconds);
    }

    //returns current date + realSeconds in game seconds
    public System.DateTime GetGameTimerTime(float realAddedSeconds)
    {
        return _cycle.DateTime.AddSeconds(realAddedSeconds * _timeFactor);
    }

    //returns remain real TimeSpan from timer
    public System.TimeSpan GetRealRemainedTimerTime(System.DateTime timer)
    {
        // Game seconds left divided by the factor. For example, 21600 game seconds at factor 864
        // is 25 real seconds. The result turns negative once the timer has passed.
        return System.TimeSpan.FromSeconds((timer - _cycle.DateTime).TotalSeconds / _timeFactor);
    }

    //compare current date with target date
    //returns true if current date is >= target date
    public bool CompareTimer(System.DateTime date)
    {
        // Equality counts as reached, so a timer set to exactly now reports true.
        return _cycle.DateTime.CompareTo(date) >= 0;
    }

    //save current date
    public void OnSaveDateTime(int saveID)
    {
        string dateXml = XmlSerial.GetXML(_cycle.DateTime);
        SaveController.instance.WriteKey<string>(DATE_TIME_KEY, dateXml, saveID);
    }

    //load date
    public void LoadDateTime(int saveID)
    {
        string dateXml = SaveController.GetKey<string>(DATE_TIME_KEY, saveID);
        _cycle.DateTime = XmlSerial.GetObjectFromXML<DateTime>(dateXml);
    }

    //returns day percent
    public float DayProgress()
    {
        // The counter wraps first, then the fraction is taken, then the counter advances, so the
        // returned value lags the frame by one step. With length 100 and a counter of 250, it
        // wraps to 50 and returns 0.5.
        CurrentDayTime = CurrentDayTime % DayLengthSeconds;
        float dayPercent = CurrentDayTime / DayLengthSeconds;
        CurrentDayTime += Time.deltaTime;
        return dayPercent;
    }

    private void Awake()
    {
        // Assigning here lets the Instance getter skip its scene search.
        instance = this;
    }

    private void OnEnable()
    {
        // Saving is tied to the enabled state: a disabled controller does not write the date.
        SaveController.onSaveID += OnSaveDateTime;
    }

    private void OnDisable()
    {
        SaveController.onSaveID -= OnSaveDateTime;
    }

    private void Start()
    {
        SetDate(_cycle.DateTime);
    }

    public void FixedUpdate()
    {
        DayTimeProgress();
    }

    #region Day-Night Parameters

    /// <summary>
    /// The operator | evaluates both comparisons. Night is a counter below 500 or above 2000, so
    /// 300 and 2100 count as night and 1000 does not.
    /// </summary>
    public static bool IsNight => Instance.CurrentDayTime < MORNING_TIME | Instance.CurrentDayTime > NIGHT_TIME;

    public void SetDayTime(float dt)
    {
        CurrentDayTime = dt;
    }

    public static float GetDayTime()
    {
        return Instance.CurrentDayTime;
    }

    #endregion

    #region TimeScale

    /// <summary>
    /// Holds one entry for each pending pause (scale 0) call, tagged with its priority.
    /// </summary>
    static List<int> Priority = new List<int>();

    public void SetTimeScale( float scale )
    {
        SetTimeScale( scale, 0 );
    }

    [EditorCall]
    public static void SetTimeScale( float scale, int priority = 0 )
    {
        // A pause adds its priority. Any other scale removes one matching entry and returns
        // without a change while a higher-priority pause remains. For example, a pause at 2
        // followed by SetTimeScale(1, 0) removes nothing, finds 2 > 0, and time stays stopped.
        if ( scale == 0 )
            Priority.Add( priority );
        else
            Priority.Remove( priority );

        if ( Priority.Any( x => x > priority ) )
            return;

        Time.timeScale = scale;
    }

    #endregion

    private void Update()
    {
        UpdateInterfaceTime();
    }

    private void UpdateInterfaceTime()
    {
        // Converts the day fraction to degrees, negated: 25 out of 100 gives -90.
        GameEvents.EventManager.Instance.UpdateInterfaceTime (-360*Instance.CurrentDayTime/DayLengthSeconds);
    }
}
