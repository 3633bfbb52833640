// Stand-in for Unity's Slider: a value kept between minValue and maxValue, raising onValueChanged when it changes.
using System;
using StandIn;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable, ISettable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        float m_MinValue, m_MaxValue = 1f, m_Value;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
        public float value { get { return m_Value; } set { Set(value); } }

        void Set(float input)
        {
            // No wholeNumbers here; Unity's Slider also rounds the clamped value when wholeNumbers
            // is set.
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_Value == v) return;
            m_Value = v;
            onValueChanged.Invoke(v);
        }

        void ISettable.Set(float input) { if (IsReachable() && IsActive() && IsInteractable()) Set(input); }
    }
}
