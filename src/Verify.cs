using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The addresses of the game's servers (content/bundles, cross-promo, rating, multiplayer) and the
/// privacy-policy and cross-promo config URLs, read at start from the settings file shipped in
/// StreamingAssets. OnJsonLoaded tells whether it was read.
/// </summary>
public class Verify : SingletonMonoBehaviour<Verify>
{
    private const string SETTINGS_FILE = "verify.json";

    [Serializable]
    public class CrossPromoSettings
    {
        public string ConfigUrl;
    }

    [Serializable]
    private class Settings
    {
        public JsonCollection PrimaryBundleServer;
        public JsonCollection PrimaryCrossPromoServer;
        public JsonCollection PrimaryMultiplayerServer;
        public JsonCollection SecondaryMultiplayerServer;
        public JsonCollection PrimaryRatingServer;
        public JsonCollection SecondaryRatingServer;
        public string RatingCryptKey;
        public string RatingInitVector;
        public string PrivacyPolicy;
        public CrossPromoSettings CrossPromo;
    }

    public static event Action<bool> OnJsonLoaded;

    public bool JsonLoaded { get; private set; }

    private Settings _settings = new Settings();

    public JsonCollection PrimaryBundleServer => _settings.PrimaryBundleServer;
    public JsonCollection PrimaryCrossPromoServer => _settings.PrimaryCrossPromoServer;
    public JsonCollection PrimaryMultiplayerServer => _settings.PrimaryMultiplayerServer;
    public JsonCollection SecondaryMultiplayerServer => _settings.SecondaryMultiplayerServer;
    public JsonCollection PrimaryRatingServer => _settings.PrimaryRatingServer;
    public JsonCollection SecondaryRatingServer => _settings.SecondaryRatingServer;
    /// <summary>The AES key (32 characters) and initialization vector (16) of the rating server's commands.</summary>
    public string RatingCryptKey => _settings.RatingCryptKey;
    public string RatingInitVector => _settings.RatingInitVector;
    /// <summary>URL of the privacy-policy config.</summary>
    public string PrivacyPolicy => _settings.PrivacyPolicy;
    public CrossPromoSettings CrossPromo => _settings.CrossPromo;

    protected override void OnAwake()
    {
        DontDestroyOnLoad(gameObject);
    }

    // Read in Start, after every object of the scene has subscribed to OnJsonLoaded in OnEnable.
    private IEnumerator Start()
    {
        string json = null;
        yield return GALMEZA.Patterns.Base.GetFileInStreamingAssets(Application.streamingAssetsPath + "/" + SETTINGS_FILE, (string text) => json = text);

        if (!string.IsNullOrEmpty(json))
        {
            _settings = JsonUtility.FromJson<Settings>(json);
            JsonLoaded = true;
        }

        if (OnJsonLoaded != null)
            OnJsonLoaded(JsonLoaded);
    }
}
