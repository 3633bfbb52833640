// Stand-in for Unity Ads' Advertisement, ShowOptions and ShowResult: every ad is ready (unless a test sets StandIn.Ads.Ready false) and "plays" at once, finishing; each Show is recorded in StandIn.Ads.Shown and logged.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isSupported { get { return true; } }
        public static bool isInitialized { get; private set; }
        public static string gameId { get; private set; }

        public static void Initialize(string gameId, bool testMode)
        {
            Advertisement.gameId = gameId;
            isInitialized = true;
        }

        public static bool IsReady(string placementId) { return StandIn.Ads.Ready; }

        public static void Show(string placementId) { Show(placementId, null); }

        public static void Show(string placementId, ShowOptions showOptions)
        {
            StandIn.Ads.Shown.Add(placementId);
            Debug.Log("[Ads] Show " + placementId);
            showOptions?.resultCallback?.Invoke(ShowResult.Finished);
        }
    }
}

namespace StandIn
{
    /// <summary>The placements the game showed an ad for, in order.</summary>
    public static class Ads
    {
        public static readonly List<string> Shown = new List<string>();

        /// <summary>Whether an ad is ready to show; only a test sets it false.</summary>
        public static bool Ready = true;
    }
}
