using GameItems;
using UnityEngine;

/// <summary>
/// Marks ("serifs") left where a hit struck a source: the mark of the source's type, stuck to
/// the surface, fading after a while.
/// </summary>
public static class SerifController
{
    private const string SERIFS_PATH = "Serifs/";
    private const float LIFE_TIME = 30f;

    public static void CreateSerif(RaycastHit hit, DamageType damageType)
    {
        GameObject prefab = Resources.Load<GameObject>(SERIFS_PATH + damageType);
        if (prefab == null)
            return;

        GameObject serif = Object.Instantiate(prefab, hit.point, Quaternion.LookRotation(hit.normal), hit.collider.transform);
        Object.Destroy(serif, LIFE_TIME);
    }
}
