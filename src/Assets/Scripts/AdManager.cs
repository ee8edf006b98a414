/// <summary>
/// Shows a rewarded Heyzap ad and routes its reward by the tag kept in pendingTag, not by the tag
/// Heyzap passes back. OnAdDisplay clears the tag and fetches the next ad on a complete or
/// incomplete result. It grants a reward only on complete.
/// </summary>
public static class AdManager
{
    public const string AdEventTag = "adEvent";
    private static string pendingTag;

    public static void ShowRewardedAd(string tag)
    {
        // With no ad ready, the code fetches one for the next try and shows a short toast.
        if (!Heyzap.HZIncentivizedAd.IsAvailable())
        {
            Heyzap.HZIncentivizedAd.Fetch();
            Toast.Instance.ShowToast(LocalizationText.GetText("AdNotAvailable"), 2f);
            return;
        }
        pendingTag = tag;
        Heyzap.HZIncentivizedAd.SetDisplayListener(OnAdDisplay);
        Heyzap.HZIncentivizedAd.Show();
    }

    private static void OnAdDisplay(string state, string tag)
    {
        // Any other state returns early, so pendingTag stays set until a result arrives.
        if (state != "incentivized_result_complete" && state != "incentivized_result_incomplete")
        {
            return;
        }
        string rewarded = pendingTag;
        pendingTag = null;
        Heyzap.HZIncentivizedAd.Fetch();
        if (state != "incentivized_result_complete")
        {
            return;
        }
        // A tag that matches no case grants nothing.
        switch (rewarded)
        {
            case "doubleIdle":
                GameManager.Instance.GrantDoubleIdleIncome();
                break;
            case AdEventTag:
                AdEvent.Instance.GrantGift();
                break;
        }
    }
}
