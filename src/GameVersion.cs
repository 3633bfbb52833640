/// <summary>
/// Build flavour; GameVersions.ActualGameVersion says which one runs and AnalyticsService switches on it.
/// </summary>
public enum GameVersion
{
    Andriod,
    AndroidPro
}
