/*
 * Fades a UI element's alpha toward 1 or 0 with a coroutine. It writes to a CanvasGroup if the
 * object has one, else to its Graphic's colour. A new fade stops the running one and starts from
 * the alpha that stands now, so there is no jump. Zero time or an inactive object sets the alpha
 * at once, since a coroutine cannot run there.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GameUI.Misc
{
    /// <summary>
    /// Fades this UI element in or out over a time: the alpha of its CanvasGroup, else of its Graphic's colour.
    /// </summary>
    public class AutoUIFader : MonoBehaviour
    {
        [SerializeField]
        private float _hideTime = 0.5f;

        /// <summary>
        /// Holds the running fade so that a later call can stop it; it is null when no fade runs.
        /// </summary>
        private IEnumerator _fading;

        public void Show(float time)
        {
            Fade(1f, time);
        }

        public void Hide(float time)
        {
            Fade(0f, time);
        }

        public void Hide(bool immediately)
        {
            Fade(0f, immediately ? 0f : _hideTime);
        }

        private void Fade(float target, float time)
        {
            if (_fading != null)
                StopCoroutine(_fading);
            _fading = null;
            if (time <= 0f || !gameObject.activeInHierarchy)
            {
                SetAlpha(target);
                return;
            }
            _fading = Fading(target, time);
            StartCoroutine(_fading);
        }

        private IEnumerator Fading(float target, float time)
        {
            // For example, fading from 0.4 to 1 over 0.5 s gives an alpha of 0.7 at t = 0.25.
            float start = GetAlpha();
            for (float t = 0f; t < time; t += Time.deltaTime)
            {
                SetAlpha(Mathf.Lerp(start, target, t / time));
                yield return null;
            }
            // The loop exits before t reaches time, so the exact target is set here.
            SetAlpha(target);
            _fading = null;
        }

        private float GetAlpha()
        {
            CanvasGroup group = GetComponent<CanvasGroup>();
            if (group != null) return group.alpha;
            Graphic graphic = GetComponent<Graphic>();
            return graphic != null ? graphic.color.a : 1f;
        }

        private void SetAlpha(float alpha)
        {
            CanvasGroup group = GetComponent<CanvasGroup>();
            if (group != null)
            {
                group.alpha = alpha;
                return;
            }
            Graphic graphic = GetComponent<Graphic>();
            if (graphic != null)
            {
                Color color = graphic.color;
                color.a = alpha;
                graphic.color = color;
            }
        }
    }
}
