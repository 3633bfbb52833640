// Stand-in for Unity's Dropdown: options, the chosen index with onValueChanged, and the caption showing the chosen option.
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// When value points past the end of a shortened options list, this stub shows an empty
    /// caption; Unity's Dropdown clamps the index and shows the last option.
    /// </summary>
    public class Dropdown : Selectable, ISettable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public Sprite image;

            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        List<OptionData> m_Options = new List<OptionData>();
        int m_Value;

        public Text captionText { get; set; }
        public Image captionImage { get; set; }
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public List<OptionData> options { get { return m_Options; } set { m_Options = value; RefreshShownValue(); } }

        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                onValueChanged.Invoke(m_Value);
            }
        }

        void ISettable.Set(float index) { if (IsReachable() && IsActive() && IsInteractable()) value = (int)index; }

        public void RefreshShownValue()
        {
            OptionData data = m_Value < m_Options.Count ? m_Options[m_Value] : null;
            if (captionText != null) captionText.text = data != null ? data.text : "";
            if (captionImage != null)
            {
                captionImage.sprite = data != null ? data.image : null;
                captionImage.enabled = captionImage.sprite != null;
            }
        }
    }
}
