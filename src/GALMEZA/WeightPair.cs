/*
 * Pairs a key with a mutable float weight; it is the entry type of the weighted lists in
 * WeightedListExtensions.
 */
namespace GALMEZA
{
    public class WeightPair <T>
    {
        public T Key { get; set; }
        public float Value { get; set;}

        #region Ctor

        public WeightPair (T key, float value)
        {
            Key = key;
            Value = value;
        }

        #endregion
    }
}
