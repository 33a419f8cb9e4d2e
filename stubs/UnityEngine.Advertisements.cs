// Stand-in for the Unity Ads service (UnityEngine.Advertisements): initialising makes it ready, and every ad shown
// is watched to the end.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        public static bool isInitialized { get; internal set; }

        public static void Initialize(string gameId) { isInitialized = true; }

        public static bool IsReady(string zoneId) { return isInitialized; }

        public static void Show(string zoneId, ShowOptions options)
        {
            if (options != null && options.resultCallback != null) options.resultCallback(ShowResult.Finished);
        }
    }
}
