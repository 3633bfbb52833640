using System;

/// <summary>
/// A downloadable content bundle: its name and where to get it.
/// </summary>
[Serializable]
public class Bundle
{
    public string name;
    public string link;
}
