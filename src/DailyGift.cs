/*
 * Runs the daily login reward. It keeps two values: giftClaimedDay, the day of year of the last
 * claim, and giftLevel, a 1-based streak day. Both are read from SaveManager at Start and read
 * again when the app resumes. CheckDayCounterContinuity drops the streak back to day 1 when a
 * calendar day was skipped. The CheckAvailability coroutine waits until the date differs from the
 * claim stamp, then badges the gift icon and enables that day's button. Claim pays the reward
 * through Award, advances or wraps the streak, stamps today, restarts the wait and closes the
 * panel, whose children are looked up by the names "1" to "10".
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using ArabicSupport;

public class DailyGift : MonoBehaviour
{
    /// <summary>
    /// Day of year (1 to 366) of the last claim; 0 means no claim has been recorded, which makes
    /// the gift available at once.
    /// </summary>
    public static int giftClaimedDay;
    /// <summary>
    /// Streak day shown to the player, counted from 1; it names the panel child whose button is
    /// enabled and decides which days get a tick.
    /// </summary>
    public static int giftLevel;
    public static DailyGift Instance { get; private set; }

    private Coroutine checkAvailabilityCoroutine;

    [SerializeField]
    Transform panel = null;
    [SerializeField]
    Image giftImage = null;

    private void Awake()
    {
        // If there is not already an instance of this class, set it to this.
        if (Instance == null)
        {
            Instance = this;
        }
        //If an instance already exists, destroy whatever this object is to enforce the singleton.
        else if (Instance != this)
        {
            Destroy(gameObject);
        }    
    }

    private void Start()
    {
        // Missing keys fall back to 0 for the claim day and 1 for the streak, so a fresh save
        // starts on day 1 with the gift ready.
        giftClaimedDay = SaveManager.HasKey("GiftClaimedDay") == true ? SaveManager.GetInt("GiftClaimedDay", 0) : 0;
        giftLevel = SaveManager.HasKey("GiftLevel") == true ? SaveManager.GetInt("GiftLevel", 0) : 1;


        // With no claim recorded, the badge and button are shown straight away; CheckAvailability
        // also finds the date differs from 0 and shows them again.
        if (giftClaimedDay == 0)
        {
            giftImage.transform.Find("Image").gameObject.SetActive(true);
            giftImage.transform.Find("Image").GetComponentInChildren<Text>().text = giftLevel.ToString();

            Sequence s = DOTween.Sequence();
            s.Append(giftImage.transform.Find("Image").transform.DOScale(3, 0.5f));
            s.Append(giftImage.transform.Find("Image").transform.DOScale(1, 0.5f));
            s.Play();
            panel.Find(giftLevel.ToString()).GetComponent<Button>().interactable = true;
        }
        else
        {
            // This runs before the coroutine starts, so the button it later enables matches a
            // streak that may just have been reset.
            CheckDayCounterContinuity();
        }

        checkAvailabilityCoroutine = StartCoroutine(CheckAvailability());

        //Refresh item states
        RefreshGifts();
    }

    private void OnApplicationPause(bool paused)
    {
        // Only resuming does work; on pause the running coroutine keeps its handle and is replaced
        // on the next resume.
        if (paused)
        {
            return;
        }

        // Stopping the old wait first keeps two coroutines from polling and enabling buttons at
        // the same time.
        if (checkAvailabilityCoroutine != null)
        {
            StopCoroutine(checkAvailabilityCoroutine);
        }

        // Reloads from storage, since the date may have changed while the app was in the
        // background.
        giftClaimedDay = SaveManager.GetInt("GiftClaimedDay", 0);
        giftLevel = SaveManager.GetInt("GiftLevel", 1);

        CheckDayCounterContinuity();
        checkAvailabilityCoroutine = StartCoroutine(CheckAvailability());

        RefreshGifts();
    }

    public void Open()
    {
        // A close queued by StartClosing within the last 0.35 seconds would otherwise hide the
        // panel just after it reopens.
        CancelInvoke("Close");
        panel.gameObject.SetActive(true);
        panel.DOScale(1, 0.35f).SetEase(Ease.OutBack);
    }

    public void StartClosing()
    {
        // The deactivation is delayed to match the 0.35 second shrink tween, so the panel is
        // hidden only once it has scaled to zero.
        Invoke("Close", 0.35f);
        panel.DOScale(0, 0.35f).SetEase(Ease.InBack);
    }

    private void Close()
    {
        panel.gameObject.SetActive(false);
    }

    public bool IsPanelActive()
    {
        return panel.gameObject.activeSelf;
    }

    private void Award(int level)
    {
        // Level is zero-based, so 0 is the first day's reward; a value with no matching case pays
        // nothing.
        switch(level)
        {
            case 0:
                GameManager.Instance.rubies += 10;
                StatsManager.overallRubies += 10;
                GameManager.Instance.RefreshRubies();
                Toast.Instance.ShowToast(String.Format(LocalizationText.GetText("Gift1")), 4f);
                break;
            case 1:
                // 8 * 60 * 60 = 28800 seconds of double profit are added to any time left, and the
                // ForgeNotify button is slid in to show it.
                GameManager.Instance.doubleProfitTime += 8 * 60 * 60;
                ForgeNotify.Instance.SwipeIn();
                GameManager.Instance.CountGoldPerSec();
                Toast.Instance.ShowToast(String.Format(LocalizationText.GetText("Gift2")), 4f);
                break;
            case 2:
                GameManager.Instance.rubies += 30;
                StatsManager.overallRubies += 30;
                GameManager.Instance.RefreshRubies();
                Toast.Instance.ShowToast(String.Format(LocalizationText.GetText("Gift3")), 4f);
                break;
            case 3:
                GameManager.Instance.rubies += 50;
                StatsManager.overallRubies += 50;
                GameManager.Instance.RefreshRubies();
                Toast.Instance.ShowToast(String.Format(LocalizationText.GetText("Gift4")), 4f);
                break;
            case 4:
                // Gives half the highest net worth recorded in StatsManager, and the toast shows
                // that same amount formatted.
                GameManager.Instance.AddGold(StatsManager.mostNetWorth / 2, false, false);
                Toast.Instance.ShowToast(String.Format(LocalizationText.GetText("Gift5"), NumbersTools.Format(StatsManager.mostNetWorth / 2)), 4f);
                break;
            case 5:
                GameManager.Instance.doubleProfitTime += 24 * 60 * 60;
                ForgeNotify.Instance.SwipeIn();
                GameManager.Instance.CountGoldPerSec();
                Toast.Instance.ShowToast(String.Format(LocalizationText.GetText("Gift6")), 4f);
                break;
            case 6:
                GameManager.Instance.rubies += 30;
                StatsManager.overallRubies += 30;
                GameManager.Instance.RefreshRubies();
                Toast.Instance.ShowToast(String.Format(LocalizationText.GetText("Gift7")), 4f);
                break;
            case 7:
                GameManager.Instance.rubies += 50;
                StatsManager.overallRubies += 50;
                GameManager.Instance.RefreshRubies();
                Toast.Instance.ShowToast(String.Format(LocalizationText.GetText("Gift8")), 4f);
                break;
            case 8:
                GameManager.Instance.AddGold(StatsManager.mostNetWorth / 2, false, false);
                Toast.Instance.ShowToast(String.Format(LocalizationText.GetText("Gift9"), NumbersTools.Format(StatsManager.mostNetWorth / 2)), 4f);
                break;
            case 9:
                GameManager.Instance.rubies += 250;
                StatsManager.overallRubies += 250;
                GameManager.Instance.RefreshRubies();
                Toast.Instance.ShowToast(String.Format(LocalizationText.GetText("Gift10")), 4f);
                break;
        }
    }

    public void RefreshGifts()
    {
        // Days before the current streak day are ticked and the rest cleared; with giftLevel 4,
        // days 1 to 3 get ticks and days 4 to 10 do not.
        for (int i = 1; i < giftLevel; i++)
        {
            panel.Find(i.ToString()).Find("Tick").gameObject.SetActive(true);
        }
        for (int i = giftLevel; i <= 10; i++)
        {
            panel.Find(i.ToString()).Find("Tick").gameObject.SetActive(false);
        }
        for (int i = 1; i <= 10; i++)
        {
            // Each day label is built from the localized "Dayx" format string filled with the day
            // number.
            panel.Find(i.ToString()).Find("Text").GetComponent<Text>().text = string.Format(LocalizationText.GetText("Dayx"), i);
        }  
    }

    private IEnumerator CheckAvailability()
    {
        //If hacked, do not allow player to open. Instead, prevent it by a day.
        if (IdleTimer.IsHacked() || SaveManager.GetInt("HackedDay", 0) == DateTime.Now.DayOfYear)
        {
            // On a flagged clock, today is stored as HackedDay and the coroutine ends without
            // offering the gift, so the gift stays locked until a later call runs on a different
            // day of year.
            SaveManager.SetInt("HackedDay", DateTime.Now.DayOfYear);
            yield break;
        }

        // Polls every 120 real seconds, unaffected by timeScale, until the day of year differs
        // from the claim stamp; e.g. after a claim on day 40 it waits until day 41 or any other
        // day.
        while (giftClaimedDay == DateTime.Now.DayOfYear)
        {
            yield return new WaitForSecondsRealtime(120);
        }

        giftImage.transform.Find("Image").gameObject.SetActive(true);
        giftImage.transform.Find("Image").GetComponentInChildren<Text>().text = giftLevel.ToString();

        Sequence s = DOTween.Sequence();
        s.Append(giftImage.transform.Find("Image").transform.DOScale(3, 0.5f));
        s.Append(giftImage.transform.Find("Image").transform.DOScale(1, 0.5f));
        s.Play();
        panel.Find(giftLevel.ToString()).GetComponent<Button>().interactable = true;
    }

    private void CheckDayCounterContinuity()
    {
        // A claim made today leaves the streak unchanged.
        if (giftClaimedDay != DateTime.Now.DayOfYear)
        {
            if (giftClaimedDay != 365 && giftClaimedDay != 366)
            {
                // In the ordinary case, a claim on day 100 keeps the streak if today is 101 and
                // resets it to day 1 if today is 102.
                if (giftClaimedDay + 1 != DateTime.Now.DayOfYear)
                {
                    giftLevel = 1;
                }
            }
            else
            {
                // For a claim on day 365 or 366, the claim's year decides the next expected day:
                // if today's day is past the claim day, the claim was this year, otherwise last
                // year.
                bool claimedInLeapYear = DateTime.IsLeapYear(DateTime.Now.DayOfYear > giftClaimedDay ? DateTime.Now.Year : DateTime.Now.Year - 1);
                // A claim on day 365 of a common year keeps the streak only if today is day 1 of
                // the next year.
                if (giftClaimedDay == 365 && !claimedInLeapYear && DateTime.Now.DayOfYear != 1)
                {
                    giftLevel = 1;
                }

                // In a leap year day 366 follows day 365, so only day 366 keeps the streak.
                if (giftClaimedDay == 365 && claimedInLeapYear && DateTime.Now.DayOfYear != 366)
                {
                    giftLevel = 1;
                }

                if (giftClaimedDay == 366 && DateTime.Now.DayOfYear != 1)
                {
                    giftLevel = 1;
                }
                
            }
        }
    }

    public void Claim(int level)
    {
        Award(level);

        // After the tenth reward (level 9) the streak wraps back to day 1.
        if (level != 9)
        {
            giftLevel++;
        }
        else
        {
            giftLevel = 1;
        }
        giftImage.transform.Find("Image").gameObject.SetActive(false);

        // Stamping today makes the restarted CheckAvailability wait until the day of year changes.
        giftClaimedDay = DateTime.Now.DayOfYear;
        checkAvailabilityCoroutine = StartCoroutine(CheckAvailability());

        // The button and tick for the claimed day are named level + 1, because level counts from
        // 0.
        panel.Find((level + 1).ToString()).GetComponent<Button>().interactable = false;
        panel.Find((level + 1).ToString()).Find("Tick").gameObject.SetActive(true);


        StartClosing();
    }
}
