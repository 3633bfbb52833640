using UnityEngine;

/// <summary>
/// Graphics settings and the player's two cameras (first and third person). The quality level and
/// the low-graphics flag are kept in PlayerPrefs.
/// </summary>
public class SettingsController : MonoBehaviour
{
    private const string FORCE_LOW_KEY = "ForceLow";
    private const string QUALITY_KEY = "Quality";

    private static SettingsController _instance;

    public static SettingsController Instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<SettingsController>();
            return _instance;
        }
    }

    /// <summary>
    /// Low graphics: set on small-memory devices (MySingleton) or by the player (LevelLoader.SetLow);
    /// StartLevelLoading then loads levels at the lowest quality.
    /// </summary>
    public static bool forceLow
    {
        get { return PlayerPrefs.GetInt(FORCE_LOW_KEY, 0) == 1; }
        set { PlayerPrefs.SetInt(FORCE_LOW_KEY, value ? 1 : 0); }
    }

    public Camera FPCamera;
    public Camera TPCamera;

    [SerializeField] private GameObject _dialog;

    private void Awake()
    {
        _instance = this;
        if (PlayerPrefs.HasKey(QUALITY_KEY))
            QualitySettings.SetQualityLevel(PlayerPrefs.GetInt(QUALITY_KEY));
    }

    /// <summary>
    /// The camera the player looks through now, null while both are off (cutscenes).
    /// </summary>
    public Camera GetNPCamera()
    {
        if (FPCamera != null && FPCamera.isActiveAndEnabled)
            return FPCamera;
        if (TPCamera != null && TPCamera.isActiveAndEnabled)
            return TPCamera;
        return null;
    }

    public void SetSettings(int qualityLevel)
    {
        QualitySettings.SetQualityLevel(qualityLevel);
        PlayerPrefs.SetInt(QUALITY_KEY, qualityLevel);
    }

    public void SetCamerasEnable(bool state)
    {
        FPCamera.enabled = state;
        TPCamera.enabled = state;
    }

    public void OpenDialog()
    {
        _dialog.SetActive(true);
    }
}
