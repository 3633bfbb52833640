// Stand-in for Unity's Selectable and Button: interactable state (own flag and CanvasGroups above); a click invokes onClick.
using System;
using StandIn;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.interactable) return false;
            return true;
        }

        // Whether a player's pointer can reach this control: no switched-off Canvas and no CanvasGroup letting clicks through above it.
        internal bool IsReachable()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (Canvas c in t.GetComponents<Canvas>())
                    if (!c.enabled) return false;
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.blocksRaycasts) return false;
            }
            return true;
        }
    }

    public class Button : Selectable, IPointerClickHandler, ITappable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            try { onClick.Invoke(); }
            catch (Exception e) { Debug.LogException(e); } // as the event system: the handler's exception is logged, the game goes on
        }

        public virtual void OnPointerClick(PointerEventData eventData) { Press(); }
        void ITappable.Tap() { if (IsReachable()) Press(); }
    }
}
