// Stand-in for Unity's Graphic and Image: a UI element's colour, and an image's sprite and fill; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual void SetVerticesDirty() { }
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
    }

    public class Image : Graphic
    {
        float m_FillAmount = 1f;

        public Sprite sprite { get; set; }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }
}
