using System;

/// <summary>
/// The content server's config (JSON): the data files to download (server path → local name),
/// the content version, the manifest bundle and the bundles loaded at start.
/// </summary>
[Serializable]
public class Config
{
    public Pair[] configs = new Pair[0];
    public int version;
    public string manifest;
    public string[] baseBundles = new string[0];
}

[Serializable]
public class Pair
{
    public string key;
    public string value;

    public Pair()
    {
    }

    public Pair(string key, string value)
    {
        this.key = key;
        this.value = value;
    }
}
