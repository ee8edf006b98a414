/*
 * Runs a repeating gift countdown. A chain of one-second real-time coroutine steps counts the
 * shared static timer down, and at zero it slides in a gift notification and stops. GetGift resets
 * the timer to 120 and grants a random reward: gold, rubies or a 900-second double profit window.
 * It then restarts the countdown. The starting count comes from the saved "RegularGiftTimer" key,
 * or is 120 when that key is absent.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class RegularGift : MonoBehaviour
{
    /// <summary>
    /// Singleton: the first instance registers itself in Awake, and any later copy destroys its own
    /// GameObject.
    /// </summary>
    public static RegularGift Instance { get; private set; }

    public static int timer = 0;

    private const int MIN_GOLD_REWARD_SECONDS = 180;
    /// <summary>
    /// The int Random.Range below excludes its upper bound, so gold rewards cover 180 to 270
    /// seconds of income.
    /// </summary>
    private const int MAX_GOLD_REWARD_SECONDS = 271;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        if (SaveManager.HasKey("RegularGiftTimer"))
        {
            timer = SaveManager.GetInt("RegularGiftTimer"); 
        }
        else
        {
            timer = 120;
        }
        StartCoroutine(CheckForGift());
    }

    IEnumerator CheckForGift()
    {
        // Real-time wait, so the countdown keeps pace even when Time.timeScale is changed or zero.
        yield return new WaitForSecondsRealtime(1f);
        
        if (timer >= 1)
        {
            timer -= 1;
            // Each pass schedules the next one, and the chain ends only when the timer reaches
            // zero.
            StartCoroutine(CheckForGift());
        }
        else
        {
            InGameNotify.Instance.SwipeIn(InGameNotify.NotificationType.Gift);
        }
        
    }

    private double GetRandomDouble(double min, double max)
    {
        return (new System.Random().NextDouble() * (max - min) + min);
    }

    IEnumerator DelayedRefreshGPS()
    {
        yield return new WaitForSecondsRealtime(900f);
        GameManager.Instance.CountGoldPerSec();
    }

    public void GetGift()
    {
        timer = 120;
        StatsManager.regularGiftsReceived += 1;
        AchievementsManager.Instance.OnGiftReceived();
        
        // Int Random.Range excludes the max: it gives 1 to 3 while double profit is active and 1
        // to 4 otherwise, so the time reward never lands during a running window. Gold takes two
        // of the values, which makes it the likeliest result.
        int rewardType = GameManager.Instance.doubleProfitTime > 0f ? Random.Range(1, 4) : Random.Range(1, 5);
        double value = 0;
        switch (rewardType)
        {
            case 1: // Gold
            case 2:
            {
                if (GameManager.GoldPerSecondWithoutSellers > 5)
                {
                    // Example: a roll of 200 at 10 gold per second gives 2000 gold. The else
                    // branch floors the rate at 5, giving 900 to 1350.
                    value = Random.Range(MIN_GOLD_REWARD_SECONDS, MAX_GOLD_REWARD_SECONDS) * GameManager.GoldPerSecondWithoutSellers;
                }
                else
                {
                    value = Random.Range(MIN_GOLD_REWARD_SECONDS, MAX_GOLD_REWARD_SECONDS) * 5;
                }
                GameManager.Instance.AddGold(value);
                Toast.Instance.ShowToast(string.Format(LocalizationText.GetText("RegularGiftGold"), NumbersTools.Format(value)));
                break;
            }
            case 3: // Rubies
            {
                // Gives 2 to 4 rubies.
                value = Random.Range(2, 5);
                GameManager.Instance.rubies += (int)value;
                GameManager.Instance.RefreshRubies();
                StatsManager.overallRubies += (int) value;
                Toast.Instance.ShowToast(string.Format(LocalizationText.GetText("RegularGiftRubies"), ((int)value)));
                break;
            }
            case 4: // Time
            {
                GameManager.Instance.doubleProfitTime = 900f;
                ForgeNotify.Instance.SwipeIn();
                Toast.Instance.ShowToast(string.Format(LocalizationText.GetText("RegularGiftTime")));
                GameManager.Instance.CountGoldPerSec();
                // The 900-second real-time wait matches the window length set above, and then gold
                // per second is recounted.
                StartCoroutine(DelayedRefreshGPS());
                break;
            }
            default:
            {
                Debug.LogError("Not recognized rewardType: " + rewardType);
                break;
            }
        }
        SfxManager.Instance.PlayOpenCashSound();
        
        // Starts a fresh countdown chain; the previous chain ended when it raised the
        // notification.
        StartCoroutine(CheckForGift());
    }

   
}
