/*
 * Tracks achievements, each a saved level and a progress value checked against its row of five
 * ascending thresholds. Hooks either count by one (Add) or keep the highest value seen (Reach).
 * Both feed SetValue, which raises the level past every threshold crossed, toasts a level-up and
 * redraws the row. Rows are panel children named by their index. Open and StartClosing scale the
 * panel in and out with DOTween.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class AchievementsManager : MonoBehaviour
{
    /// <summary>
    /// level counts the thresholds already passed, from 0 to 5. value is the raw progress.
    /// </summary>
    public class Achievement
    {
        public int level;
        public double value;
    }

    public static AchievementsManager Instance { get; private set; }

    [SerializeField]
    private Transform panel;

    public Achievement[] achievements;

    /// <summary>
    /// Row i belongs to achievement i. The hook indices, the localization keys "AchievementName{i}"
    /// and "AchievementDescr{i}", and the panel children named "i" all rely on this order.
    /// </summary>
    private static readonly double[][] thresholds =
    {
        new double[] { 100, 1000, 10000, 50000, 100000 },
        new double[] { 1e3, 1e6, 1e9, 1e12, 1e15 },
        new double[] { 1e6, 1e9, 1e12, 1e15, 1e18 },
        new double[] { 1, 3, 5, 10, 25 },
        new double[] { 1, 10, 25, 50, 100 },
        new double[] { 1, 10, 50, 100, 250 },
        new double[] { 20, 50, 100, 200, 350 },
        new double[] { 60, 150, 300, 600, 1050 },
        new double[] { 1, 10, 25, 50, 100 },
        new double[] { 1e5, 1e10, 1e15, 1e20, 1e25 }
    };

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

        achievements = new Achievement[thresholds.Length];
        for (int i = 0; i < achievements.Length; i++)
        {
            achievements[i] = new Achievement
            {
                level = SaveManager.GetInt(string.Format("Achievement{0}Level", i), 0),
                value = Convert.ToDouble(SaveManager.GetString(string.Format("Achievement{0}Value", i), "0"))
            };
        }
    }

    void Start()
    {
        OnLanguageChange();
    }

    /// <summary>
    /// Counting hooks: index 0 counts taps, 3 counts prestiges, 4 counts skill uses and 5 counts
    /// gifts. Gold per second keeps a maximum at index 1.
    /// </summary>
    public void OnTap() { Add(0); }
    public void OnGPSChanged(double value) { Reach(1, value); }
    public void OnPrestige() { Add(3); }
    public void OnSkillUse() { Add(4); }
    public void OnGiftReceived() { Add(5); }

    public void OnNetWorthChanged(double value)
    {
        Reach(2, value);
        // A single net-worth change updates two achievements: net worth at index 2 and overall
        // gold at index 9.
        Reach(9, StatsManager.overallGold);
    }

    public IEnumerator OnJumperGameOver(int best)
    {
        // Records after 2.5 realtime seconds. It keeps the best score at index 6 and counts one
        // more mini-game at index 8.
        yield return new WaitForSecondsRealtime(2.5f);
        Reach(6, best);
        Add(8);
    }

    public IEnumerator OnRunnerGameOver(int best)
    {
        yield return new WaitForSecondsRealtime(2.5f);
        Reach(7, best);
        Add(8);
    }

    private void Add(int index)
    {
        SetValue(index, achievements[index].value + 1);
    }

    private void Reach(int index, double value)
    {
        if (value > achievements[index].value)
        {
            SetValue(index, value);
        }
    }

    private void SetValue(int index, double value)
    {
        Achievement a = achievements[index];
        int oldLevel = a.level;
        a.value = value;
        // This can cross several levels at once. For example, Reach(1, 2e9) from level 0 passes
        // 1e3, 1e6 and 1e9, stops at 1e12, and toasts once with level 3. The Length check caps
        // level at 5.
        while (a.level < thresholds[index].Length && a.value >= thresholds[index][a.level])
        {
            a.level++;
        }
        if (a.level > oldLevel)
        {
            Toast.Instance.ShowToast(string.Format(LocalizationText.GetText("AchievementReached"), LocalizationText.GetText("AchievementName" + index), a.level), 3f);
        }
        // A row is redrawn only on a level-up or while the panel is open. Otherwise, Open redraws
        // every row.
        if (a.level > oldLevel || IsPanelActive())
        {
            RefreshAchievement(index);
        }
    }

    public void OnLanguageChange()
    {
        for (int i = 0; i < achievements.Length; i++)
        {
            RefreshAchievement(i);
        }
    }

    private void RefreshAchievement(int index)
    {
        Achievement a = achievements[index];
        Transform row = panel.Find(index.ToString());
        // At the top level the index is clamped to the last threshold, and the shown progress is
        // capped. A count of 150 in row {1,10,25,50,100} shows 100/100.
        double threshold = thresholds[index][Math.Min(a.level, thresholds[index].Length - 1)];
        row.Find("Name").GetComponent<Text>().text = LocalizationText.GetText("AchievementName" + index);
        row.Find("Descr").GetComponent<Text>().text = string.Format(LocalizationText.GetText("AchievementDescr" + index),
            NumbersTools.Format(Math.Min(a.value, threshold)) + "/" + NumbersTools.Format(threshold));
        row.Find("Level").GetComponent<Text>().text = string.Format(LocalizationText.GetText("AchievementLevel"), a.level, thresholds[index].Length);
    }

    public void Open()
    {
        // This cancels a Close still pending from StartClosing. Without it, reopening during the
        // shrink would hide the panel 0.35 seconds later.
        CancelInvoke("Close");
        OnLanguageChange();
        panel.gameObject.SetActive(true);
        panel.DOScale(1, 0.35f).SetEase(Ease.OutBack);
    }

    public void StartClosing()
    {
        // The delay equals the 0.35-second shrink, so the panel is turned off after it has scaled
        // to zero.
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
}
