using UnityEngine;

namespace AI
{
    /// <summary>
    /// Tints every renderer below this object (a tamed animal's collar).
    /// </summary>
    public class ColorChange : MonoBehaviour
    {
        public void SetRendererColor(Color color, string property)
        {
            foreach (Renderer render in GetComponentsInChildren<Renderer>(true))
            {
                foreach (Material material in render.materials)
                {
                    material.SetColor(property, color);
                }
            }
        }
    }
}
