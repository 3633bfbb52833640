using System;
using UnityEngine;

namespace GALMEZA.Reusable
{
    /// <summary>
    /// A float kept inside [MinValue, MaxValue]: a current value set outside the range, or left
    /// outside by a new bound, is clamped to it. OnValueChange gets the new current value whenever
    /// it changes. Serializable by XmlSerializer (bounds are declared before the current value, so
    /// they are read first).
    /// </summary>
    [Serializable]
    public class RangedFloatValue
    {
        [SerializeField] private float _minValue;
        [SerializeField] private float _maxValue;
        [SerializeField] private float _currentValue;

        public event Action<float> OnValueChange;

        public RangedFloatValue()
        {
        }

        public RangedFloatValue(float min, float max, float current)
        {
            SetValues(min, max, current);
        }

        public float MinValue
        {
            get { return _minValue; }
            set
            {
                _minValue = value;
                SetCurrent(_currentValue);
            }
        }

        public float MaxValue
        {
            get { return _maxValue; }
            set
            {
                _maxValue = value;
                SetCurrent(_currentValue);
            }
        }

        public float CurrentValue
        {
            get { return _currentValue; }
            set { SetCurrent(value); }
        }

        /// <summary>Current value as a share of the maximum: 40 of 100 gives 0.4.</summary>
        public float Percents
        {
            get { return _currentValue / _maxValue; }
        }

        public void SetValues(float min, float max, float current)
        {
            _minValue = min;
            _maxValue = max;
            SetCurrent(current);
        }

        public void SetCurrentToMax()
        {
            SetCurrent(_maxValue);
        }

        private void SetCurrent(float value)
        {
            value = Mathf.Clamp(value, _minValue, _maxValue);
            if (value == _currentValue)
                return;
            _currentValue = value;
            if (OnValueChange != null)
                OnValueChange(value);
        }
    }
}
