using UnityEngine;

/// <summary>
/// Shows a more damaged mesh as the object's health goes down.
/// </summary>
public class MeshChange : MonoBehaviour
{
    // From the whole object to the most damaged one.
    [SerializeField] private Mesh[] _meshes = new Mesh[0];

    /// <summary>
    /// percents: health left, 1 = whole, 0 = destroyed; the range is split evenly among the meshes.
    /// </summary>
    public void UpdateMesh(float percents)
    {
        int index = Mathf.Clamp((int)((1f - percents) * _meshes.Length), 0, _meshes.Length - 1);
        GetComponent<MeshFilter>().mesh = _meshes[index];
    }
}
