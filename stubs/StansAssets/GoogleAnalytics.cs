// Stand-in for Stan's Assets' Google Analytics Manager and its client: nothing is sent; each hit is recorded in StandIn.GoogleAnalytics.Hits and logged.
using System.Collections.Generic;

namespace SA.Analytics.Google
{
    public static class Manager
    {
        public static Client Client { get; } = new Client();
    }

    public class Client
    {
        public void SendEventHit(string category, string action, string label, int value) { StandIn.GoogleAnalytics.Record("Event " + category + " | " + action + " | " + label + " | " + value); }
        public void SendScreenHit(string screenName) { StandIn.GoogleAnalytics.Record("Screen " + screenName); }
        public void SendUserTimingHit(string category, string variable, int time, string label) { StandIn.GoogleAnalytics.Record("Timing " + category + " | " + variable + " | " + time + "ms | " + label); }
        public void SendTransactionHit(string id, string affiliation, string currencyCode, float revenue, float shipping, float tax)
        {
            StandIn.GoogleAnalytics.Record("Transaction " + id + " | " + affiliation + " | " + currencyCode + " | " + revenue + " | " + shipping + " | " + tax);
        }
    }
}

namespace StandIn
{
    /// <summary>The Google Analytics hits the game asked to send, one line each ("Event System | levelUp2 | Player | 1").</summary>
    public static class GoogleAnalytics
    {
        public static readonly List<string> Hits = new List<string>();

        internal static void Record(string line)
        {
            Hits.Add(line);
            UnityEngine.Debug.Log("[GoogleAnalytics] " + line);
        }
    }
}
