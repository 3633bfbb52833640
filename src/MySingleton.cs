using GameEvents;
using SA.Analytics.Google;
using UnityEngine;
using UnityEngine.UI;

public class MySingleton : MonoBehaviour
{
    public const string bundleVersion = "SIM2";
    public const bool isPremium = false;
    public static bool isCreative = false;
    public const bool isAmazon = false;
    public const bool isTest = false;
    public const bool isTestServer = false;
    public const bool isFly = false;
    public const bool isSkipTutorial = false;
    public const bool isForest = false;

    public bool isGameOver;

    public static Image fillIndicator;
    public static string levelToload;
    public bool isNight;

    public bool isPlayerInside;

    public float senstitivity;

    public static bool SkipCraft;

    [SerializeField]
    public static int saveID;
    [SerializeField]
    public static bool isNewGame;
    public float masterVolume = 1f;

    public static bool isMultiplayerEnabled;
    public static bool isMultiplayer;
    private static MySingleton instance;
    private AnalyticsService _analytics;

    public static MySingleton Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<MySingleton>();
            }


            if (instance == null)
            {
                var singleton = new GameObject("Singleton");
                instance = singleton.AddComponent<MySingleton>();
                Debug.Log("[Creating Singleton].");
            }

            DontDestroyOnLoad(instance);
            
            return instance;
        }
    }

    public AnalyticsService Analytics => _analytics ?? (_analytics = new AnalyticsService());

    public const string FIRST_LAUNCH_KEY = "FirstLaunch";

    private void Awake()
    {
        if (PlayerPrefs.HasKey(FIRST_LAUNCH_KEY) && !PlayerPrefs.HasKey("ShowRateUs"))
        {
            MoreGames.ShowRateUs(true);
        }

        if (!PlayerPrefs.HasKey(FIRST_LAUNCH_KEY))
        {
            Debug.LogWarning(FIRST_LAUNCH_KEY);
            PlayerPrefs.SetInt(FIRST_LAUNCH_KEY, 1);
            DevToDev.DevToDevOneTimeEvent devToDevEvent = new DevToDev.DevToDevOneTimeEvent("First_launch", "First app launch");
            devToDevEvent.Send();
            Analytics.SendEvent("Default Category", FIRST_LAUNCH_KEY, FIRST_LAUNCH_KEY, 1);
        }

        if (SystemInfo.systemMemorySize < 850)
        {
            SettingsController.forceLow = true;
            Analytics.SendEvent("SettinsCore", "forceLow = true", "SystemInfo.systemMemorySize < 1000", 1);
        }
    }

    private void OnLevelWasLoaded(int level)
    {
        if (Application.loadedLevelName == "MainMenu")
        {
            QualitySettings.SetQualityLevel(1);
        }
    }
}

public class AnalyticsService
{
    public void TrackTime(string category, string variable, int time, string label)
    {
        switch (GameVersions.ActualGameVersion)
        {
            case GameVersion.Andriod:
                Manager.Client.SendUserTimingHit(category, variable, time, label);
                break;
#if UNITY_ANDROID
            case GameVersion.AndroidPro:
                Manager.Client.SendUserTimingHit(category, variable, time, label);
                break;
#endif
        }
    }

    public void SendEvent(string category, string action, string label)
    {
        switch (GameVersions.ActualGameVersion)
        {
            case GameVersion.Andriod:
                Manager.Client.SendEventHit(category, action, label, 300);
                break;
#if UNITY_ANDROID
            case GameVersion.AndroidPro:
                Manager.Client.SendEventHit(category, action, label, 300);
                break;
#endif
        }
    }

    public void SendEvent(string category, string action, string label, int value)
    {
        switch (GameVersions.ActualGameVersion)
        {
            case GameVersion.Andriod:
                Manager.Client.SendEventHit(category, action, label, value);
                break;
#if UNITY_ANDROID
            case GameVersion.AndroidPro:
                Manager.Client.SendEventHit(category, action, label, value);
                break;
#endif
        }
    }

    public void SendScreen(string screenName)
    {
        switch (GameVersions.ActualGameVersion)
        {
            case GameVersion.Andriod:
                Manager.Client.SendScreenHit(screenName);
                break;
#if UNITY_ANDROID
            case GameVersion.AndroidPro:
                Manager.Client.SendScreenHit(screenName);
                break;
#endif
        }
    }
}
