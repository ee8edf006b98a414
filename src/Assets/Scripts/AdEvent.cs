/*
 * Runs a timed offer of a rewarded ad. Start reads a saved flag, fetches a Heyzap incentivized ad
 * and starts DelayedNotif. DelayedNotif waits, then polls until an ad is ready and slides in a
 * notification. The panel lets the player watch an ad or spend a ticket. Watching goes through
 * AdManager with AdEventTag, and a completed ad comes back to GrantGift. A ticket calls GrantGift
 * directly.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AdEvent : MonoBehaviour
{
    public static AdEvent Instance { get; private set; }
    public static bool adAvailable;

    [SerializeField]
    private Transform panel;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        adAvailable = SaveManager.HasKey("AdEventAdAvailable");
        Heyzap.HZIncentivizedAd.Fetch();
        StartCoroutine(DelayedNotif());
    }

    IEnumerator DelayedNotif()
    {
        // Random.Range with float bounds gives a wait of 120 to 300 seconds. The wait is in
        // realtime, so Time.timeScale does not stretch it.
        yield return new WaitForSecondsRealtime(Random.Range(120f, 300f));
        // If adAvailable is already true, the loop is skipped. The notification then comes right
        // after the first delay.
        while (!adAvailable && !Heyzap.HZIncentivizedAd.IsAvailable())
        {
            Heyzap.HZIncentivizedAd.Fetch();
            yield return new WaitForSecondsRealtime(30f);
        }
        // Once this is set, any later run of DelayedNotif skips polling.
        adAvailable = true;
        InGameNotify.Instance.SwipeIn(InGameNotify.NotificationType.PremiumAd);
    }

    public void ShowAdEventPanel()
    {
        panel.Find("Text").GetComponent<Text>().text = string.Format(LocalizationText.GetText("AdEventQuestion"), AdTicketManager.Instance.GetQuantity());
        PanelToggle.OpenPanel(panel);
        // Each opening starts a separate countdown to the next notification.
        StartCoroutine(DelayedNotif());
    }

    public void WatchAd()
    {
        Close();
        AdManager.ShowRewardedAd(AdManager.AdEventTag);
    }

    public void UseTicket()
    {
        Close();
        // UseTicket spends one only when the count is above zero. Otherwise the tickets panel
        // opens instead of a gift.
        if (AdTicketManager.Instance.UseTicket())
        {
            GrantGift();
        }
        else
        {
            AdTicketManager.Instance.ShowTicketsPanel();
        }
    }

    public void Close()
    {
        PanelToggle.ClosePanel(panel);
    }

    public void GrantGift()
    {
        // The integer Range excludes its upper bound, so this gives 0 or 1, an even chance of
        // rubies or gold.
        if (Random.Range(0, 2) == 0)
        {
            // Gives 10 to 20 rubies.
            int rubies = Random.Range(10, 21);
            GameManager.Instance.rubies += rubies;
            StatsManager.overallRubies += rubies;
            GameManager.Instance.RefreshRubies();
            Toast.Instance.ShowToast(string.Format(LocalizationText.GetText("AdEventGiftRubies"), rubies), 3f);
        }
        else
        {
            // The multiplier is gold per second without sellers, with a floor of 5. At 2 gold/s,
            // the floor gives 900*5 = 4500 up to 9000 gold. At 100 gold/s, it gives 90000 up to
            // 180000.
            double gold = Random.Range(900, 1801) * (GameManager.GoldPerSecondWithoutSellers > 5 ? GameManager.GoldPerSecondWithoutSellers : 5);
            GameManager.Instance.AddGold(gold);
            Toast.Instance.ShowToast(string.Format(LocalizationText.GetText("AdEventGiftGold"), NumbersTools.Format(gold)), 3f);
        }
        StatsManager.premiumGiftsReceived++;
        AchievementsManager.Instance.OnGiftReceived();
        SfxManager.Instance.PlayOpenCashSound();
    }
}
