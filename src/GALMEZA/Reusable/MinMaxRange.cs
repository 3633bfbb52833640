using System;

namespace GALMEZA.Reusable
{
    /// <summary>
    /// Marks the range a class's values are meant to stay in; Base.GetAttribute logs it.
    /// </summary>
    public class MinMaxRange : Attribute
    {
        public MinMaxRange(float min, float max)
        {
            Min = min;
            Max = max;
        }

        public float Min { get; private set; }
        public float Max { get; private set; }

        public override string ToString()
        {
            return string.Format("MinMaxRange [{0}, {1}]", Min, Max);
        }
    }
}
