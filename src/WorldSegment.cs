using UnityEngine;

/// <summary>
/// A part of the world map (_globalMap.xml): an island scene of x by z segments starting at
/// root, loaded from an asset bundle or, with isBundle, from the build's own scenes.
/// </summary>
public class WorldSegment
{
    public string sceneName;
    public string bundleName;
    public Vector3 root;
    public int x;
    public int z;
    public bool isBundle;
}
