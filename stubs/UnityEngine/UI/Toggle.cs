// Stand-in for Unity's Toggle and ToggleGroup: isOn with onValueChanged; a group keeps at most one on, and one on unless allowSwitchOff.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler, ITappable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        bool m_IsOn;
        ToggleGroup m_Group;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                ToggleGroup g = ActiveGroup();
                // Switching off the only toggle that is on in a group without allowSwitchOff is
                // dropped here with no event; Unity's Toggle keeps it on but still invokes
                // onValueChanged with true.
                if (!value && g != null && !g.allowSwitchOff && !g.ActiveToggles().Any(t => t != this)) return;
                m_IsOn = value;
                if (value && g != null) g.NotifyToggleOn(this);
                onValueChanged.Invoke(m_IsOn);
            }
        }

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                m_Group = value;
                if (m_IsOn && ActiveGroup() != null) m_Group.NotifyToggleOn(this);
            }
        }

        ToggleGroup ActiveGroup() { return m_Group != null && m_Group.isActiveAndEnabled && IsActive() ? m_Group : null; }

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            try { isOn = !isOn; }
            catch (Exception e) { Debug.LogException(e); } // as the event system: the handler's exception is logged, the game goes on
        }

        public virtual void OnPointerClick(PointerEventData eventData) { Press(); }
        void ITappable.Tap() { if (IsReachable()) Press(); }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff { get; set; }

        IEnumerable<Toggle> Toggles() { return FindObjectsOfType<Toggle>().Where(t => t.group == this); }
        public IEnumerable<Toggle> ActiveToggles() { return Toggles().Where(t => t.isOn); }
        public bool AnyTogglesOn() { return ActiveToggles().Any(); }

        internal void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle t in Toggles().ToArray())
                if (t != toggle) t.isOn = false;
        }
    }
}
