// Stand-in for the Heyzap ads SDK: the rewarded ad is always available and completes at once when shown.
using UnityEngine;

namespace Heyzap
{
    public static class HZIncentivizedAd
    {
        public delegate void AdDisplayListener(string state, string tag);
        static AdDisplayListener listener;
        static HZIncentivizedAd() { Host.WorldReset += () => listener = null; }

        public static void SetDisplayListener(AdDisplayListener displayListener) => listener = displayListener;
        public static void Fetch(string tag = "default") { }
        public static bool IsAvailable(string tag = "default") => true;

        /// <summary>
        /// Both states fire at once, inside Show; the real SDK reports them later, as the ad plays.
        /// </summary>
        public static void Show(string tag = "default")
        {
            Debug.Log("Heyzap: rewarded ad shown (" + tag + ")");
            listener?.Invoke("show", tag);
            listener?.Invoke("incentivized_result_complete", tag);
        }
    }

    public static class HeyzapAds
    {
        public static void ShowMediationTestSuite() => Debug.Log("Heyzap: mediation test suite");
    }
}
