using UnityEngine;

/// <summary>
/// A tree whose top can fall on its own (EnvironmentItemSource).
/// </summary>
public class ReCombine : MonoBehaviour
{
    public GameObject treeTopGO;

    /// <summary>
    /// Gives the tree top its own renderers back, so it can be copied and fall apart from the trunk.
    /// </summary>
    public void ReCombineTops()
    {
        foreach (var meshRenderer in treeTopGO.GetComponentsInChildren<MeshRenderer>(true))
            meshRenderer.enabled = true;
    }
}
