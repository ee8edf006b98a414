// Stand-in for the GameAnalytics SDK: events are printed, nothing is sent.
using UnityEngine;

namespace GameAnalyticsSDK
{
    /// <summary>
    /// Only Complete exists here. The SDK enum also has Undefined, Start and Fail.
    /// </summary>
    public enum GAProgressionStatus { Complete }

    public static class GameAnalytics
    {
        public static void NewDesignEvent(string eventName) => Debug.Log("GameAnalytics design event: " + eventName);
        public static void NewProgressionEvent(GAProgressionStatus status, string progression01) =>
            Debug.Log("GameAnalytics progression event: " + status + " " + progression01);
    }
}
