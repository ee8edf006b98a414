/*
 * Keeps lifetime statistics in static fields that other code updates directly, and shows them on a
 * panel of numbered rows. A coroutine adds one to totalTimeSpent every realtime second and redraws
 * the panel while it is open. The net-worth and game-over hooks keep only maxima. Open and
 * StartClosing scale the panel, and a delayed Close deactivates it.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class StatsManager : MonoBehaviour
{
    public static int taps, overallRubies, powerUpsBought, assistantsUpgradesBought, recipesUpgradesBought, playerForgeSkillUpgrades,
        regularGiftsReceived, premiumGiftsReceived, totalPrestiges, totalMagicItemsForged, missionsCompleted, miniGamesPlayed,
        jumperMaxScore, jumperDistanceCovered, runnerMaxScore, runnerDistanceCovered, totalForgeUpgrades, totalSkillUses, totalTimeSpent;
    public static double mostNetWorth, overallGold;
    public static float jumperMaxSpeed;

    [SerializeField]
    private Transform panel;

    /// <summary>
    /// Caps the recorded maximum at long.MaxValue, compared as a double. A net worth of 1e20 reads
    /// as about 9.22e18.
    /// </summary>
    public static double MostNetWorthScore
    {
        get { return mostNetWorth < long.MaxValue ? mostNetWorth : long.MaxValue; }
    }

    private void Start()
    {
        StartCoroutine(CountTimeSpent());
    }

    private IEnumerator CountTimeSpent()
    {
        while (true)
        {
            // Realtime seconds ignore Time.timeScale. Counting lasts only while this component
            // runs its coroutines.
            yield return new WaitForSecondsRealtime(1f);
            totalTimeSpent++;
            if (IsPanelActive())
            {
                RefreshStats();
            }
        }
    }

    public static void OnNetWorthChange(double netWorth)
    {
        if (netWorth > mostNetWorth)
        {
            mostNetWorth = netWorth;
        }
    }

    /// <summary>
    /// As an iterator, this body runs only when the caller starts it as a coroutine or enumerates
    /// it. yield break ends it after one step.
    /// </summary>
    public static IEnumerator OnJumperGameOver(int score, float speed)
    {
        if (score > jumperMaxScore)
        {
            jumperMaxScore = score;
        }
        if (speed > jumperMaxSpeed)
        {
            jumperMaxSpeed = speed;
        }
        yield break;
    }

    public static IEnumerator OnRunnerGameOver(int score)
    {
        if (score > runnerMaxScore)
        {
            runnerMaxScore = score;
        }
        yield break;
    }

    public void Open()
    {
        CancelInvoke("Close");
        RefreshStats();
        panel.gameObject.SetActive(true);
        panel.DOScale(1, 0.35f).SetEase(Ease.OutBack);
    }

    public void StartClosing()
    {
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

    private void RefreshStats()
    {
        // The 22 entries map by index to panel children "0" to "21" and to keys "StatName0" to
        // "StatName21". Entry 15 is the jumper speed, shown with at most one decimal.
        string[] values =
        {
            NumbersTools.Format(taps), NumbersTools.Format(mostNetWorth), NumbersTools.Format(overallGold), NumbersTools.Format(overallRubies),
            NumbersTools.Format(powerUpsBought), NumbersTools.Format(assistantsUpgradesBought), NumbersTools.Format(recipesUpgradesBought),
            NumbersTools.Format(playerForgeSkillUpgrades), NumbersTools.Format(regularGiftsReceived), NumbersTools.Format(premiumGiftsReceived),
            NumbersTools.Format(totalPrestiges), NumbersTools.Format(totalMagicItemsForged), NumbersTools.Format(missionsCompleted),
            NumbersTools.Format(miniGamesPlayed), NumbersTools.Format(jumperMaxScore), jumperMaxSpeed.ToString("0.#"),
            NumbersTools.Format(jumperDistanceCovered), NumbersTools.Format(runnerMaxScore), NumbersTools.Format(runnerDistanceCovered),
            NumbersTools.Format(totalForgeUpgrades), NumbersTools.Format(totalSkillUses),
            string.Format("{0}:{1:00}:{2:00}", totalTimeSpent / 3600, totalTimeSpent / 60 % 60, totalTimeSpent % 60)
        };
        for (int i = 0; i < values.Length; i++)
        {
            panel.Find(i.ToString()).Find("Name").GetComponent<Text>().text = LocalizationText.GetText("StatName" + i);
            panel.Find(i.ToString()).Find("Value").GetComponent<Text>().text = values[i];
        }
    }
}
