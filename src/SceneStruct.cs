using System;
using UnityEngine;

/// <summary>
/// One map segment scene of LocationManager, at coords in the world.
/// </summary>
[Serializable]
public struct SceneStruct
{
    public Vector3 coords;
    public string sceneName;
    public string bundleName;
}
