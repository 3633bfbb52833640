/// <summary>
/// Reports the build's game version, always GameVersion.Andriod.
/// </summary>
public static class GameVersions
{
    public static GameVersion ActualGameVersion { get { return GameVersion.Andriod; } }
}
