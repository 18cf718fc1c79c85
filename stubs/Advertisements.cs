// Stands in for UnityEngine.Advertisements (Unity Ads). Ads are ready once Initialize has run, and
// a shown ad is reported as finished at once. Each shown placement is recorded and logged.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        /// <summary>Stand-in only: the placement ids shown, "video" for a plain Show(); cleared by EngineHost.Reset.</summary>
        public static readonly List<string> Recorded = new List<string>();
        static bool initialized;

        static Advertisement() { EngineHost.OnReset += () => { Recorded.Clear(); initialized = false; }; }

        public static void Initialize(string gameId, bool testMode = false)
        {
            initialized = true;
            Debug.Log("[Ads] Initialize " + gameId + (testMode ? " test" : ""));
        }

        public static bool IsReady(string placementId = null) => initialized;

        /// <summary>Shows the default (interstitial) placement.</summary>
        public static void Show() => Show("video", null);

        public static void Show(string placementId, ShowOptions showOptions)
        {
            Recorded.Add(placementId);
            Debug.Log("[Ads] Show " + placementId);
            showOptions?.resultCallback?.Invoke(ShowResult.Finished);
        }
    }
}
