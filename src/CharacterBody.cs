using UnityEngine;

/// <summary>
/// One body model of the player (man or woman): all its renderers below this object.
/// </summary>
public class CharacterBody : MonoBehaviour
{
    private Renderer[] _renderers;

    private Renderer[] renderers
    {
        get { return _renderers ?? (_renderers = GetComponentsInChildren<Renderer>(true)); }
    }

    public void SetActiveRenderers(bool state)
    {
        foreach (Renderer render in renderers)
            render.enabled = state;
    }

    public void SetRendererColor(Color color, string property)
    {
        foreach (Renderer render in renderers)
        {
            foreach (Material material in render.materials)
                material.SetColor(property, color);
        }
    }
}
