// Stand-in for DevToDev's Analytics, CustomEventParams, AccrualType and TutorialState: nothing is sent; each event is recorded in StandIn.Analytics.Events and logged.
using System.Collections.Generic;
using System.Linq;

namespace DevToDev
{
    public enum AccrualType { Earned, Purchased }

    public static class TutorialState
    {
        public const int Start = -1;
        public const int Finish = -2;
    }

    public class CustomEventParams
    {
        internal readonly List<KeyValuePair<string, object>> m_Params = new List<KeyValuePair<string, object>>();

        public void AddParam(string key, string value) { Set(key, value); }
        public void AddParam(string key, int value) { Set(key, value); }

        void Set(string key, object value)
        {
            m_Params.RemoveAll(p => p.Key == key);
            m_Params.Add(new KeyValuePair<string, object>(key, value));
        }

        public override string ToString() { return string.Join(", ", m_Params.Select(p => p.Key + "=" + p.Value)); }
    }

    public static class Analytics
    {
        public static void CustomEvent(string eventName) { StandIn.Analytics.Record("CustomEvent " + eventName); }
        public static void CustomEvent(string eventName, CustomEventParams eventParams) { StandIn.Analytics.Record("CustomEvent " + eventName + " {" + eventParams + "}"); }
        public static void CurrencyAccrual(int amount, string currencyName, AccrualType accrualType) { StandIn.Analytics.Record("CurrencyAccrual " + amount + " " + currencyName + " " + accrualType); }
        public static void InAppPurchase(string purchaseId, string purchaseType, int purchaseAmount, int purchasePrice, string purchaseCurrency)
        {
            StandIn.Analytics.Record("InAppPurchase " + purchaseId + " " + purchaseType + " x" + purchaseAmount + " " + purchasePrice + " " + purchaseCurrency);
        }
        public static void LevelUp(int level, Dictionary<string, int> resources)
        {
            StandIn.Analytics.Record("LevelUp " + level + " {" + string.Join(", ", (resources ?? new Dictionary<string, int>()).Select(p => p.Key + "=" + p.Value)) + "}");
        }
        public static void Tutorial(int step) { StandIn.Analytics.Record("Tutorial " + step); }
    }
}

namespace StandIn
{
    /// <summary>What the analytics stand-ins were asked to send, one line per event ("CustomEvent Death {reason=Bear, level=3}").</summary>
    public static class Analytics
    {
        public static readonly System.Collections.Generic.List<string> Events = new System.Collections.Generic.List<string>();

        internal static void Record(string line)
        {
            Events.Add(line);
            UnityEngine.Debug.Log("[DevToDev] " + line);
        }
    }
}
