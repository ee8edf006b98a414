/*
 * Tracks three active missions, one per mPanel slot, and drives their UI. Game events call the On*
 * handlers, which update ActualValue on each matching mission and then call RefreshMissionInfo,
 * which redraws the slot and, through CheckForCompletion, raises a badge counter. Complete pays
 * the reward as animated rubies, updates StatsManager, and refills the slot. The refill is the
 * next entry of SaveManager._saveData.Missions, indexed by missionsDispensed, or a generated
 * mission once that list is used up. Start restores the counters, builds the preset list on a
 * first run, fills the slots through LoadMissions and starts the recurring play-time coroutine.
 * The handlers rely on currentMissions, missionsDispensed, nextTypeQueueIndicator and
 * namesCounter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MissionManager : MonoBehaviour
{
  #region Singleton

  public static MissionManager Instance { get; private set; }

  private void Awake()
  {
    // The first instance to wake becomes Instance, and any later copy destroys its own game
    // object, so exactly one manager receives the event calls.
    if (Instance == null)
      Instance = this;
    else if (Instance != this)
      Destroy(gameObject);
  }

  #endregion

  #region Events

  /* input parameter is value added (positive or negative) */
  public void OnGoldMade(double value)
  {
    // Progress is added on every call, but the redraw and completion check run only while
    // refreshAllowed is true, which limits refreshes to one burst per two scaled seconds.
    for (var i = 0; i < currentMissions.Length; i++)
      if (currentMissions[i] != null && currentMissions[i].Type == ForgeCraftEnumerations.MissionType.MakeGold)
      {
        currentMissions[i].ActualValue += value;

        // A MakeGold mission that crosses its threshold while refreshes are blocked is flagged
        // only on the next allowed call.
        if (refreshAllowed == true) RefreshMissionInfo(i);
      }

    if (refreshAllowed == true)
    {
      // The flag is cleared only after a refreshing pass. For example, calls at 0 s, 0.5 s and 2.1
      // s refresh only at 0 s and 2.1 s, because AllowRefresh sets the flag back at 2 s.
      StartCoroutine(AllowRefresh());
      refreshAllowed = false;
    }
  }

  public void OnItemForged()
  {
    // Each call counts as exactly one forged item for every Forge mission.
    for (var i = 0; i < currentMissions.Length; i++)
      if (currentMissions[i] != null && currentMissions[i].Type == ForgeCraftEnumerations.MissionType.Forge)
      {
        currentMissions[i].ActualValue++;
        RefreshMissionInfo(i);
      }
  }

  /* input parameter is value added (positive or negative) */
  public void OnGoldSpend(double value)
  {
    for (var i = 0; i < currentMissions.Length; i++)
      if (currentMissions[i] != null && currentMissions[i].Type == ForgeCraftEnumerations.MissionType.SpendGold)
      {
        // value is a delta and can be negative.
        currentMissions[i].ActualValue += value;
        RefreshMissionInfo(i);
      }
  }

  public void OnItemUpgraded(int value, int indx)
  {
    // Only UpgradeTo missions whose Index equals indx react, so upgrades of other items are
    // ignored.
    for (var i = 0; i < currentMissions.Length; i++)
      if (currentMissions[i] != null && currentMissions[i].Type == ForgeCraftEnumerations.MissionType.UpgradeTo &&
          currentMissions[i].Index == indx)
      {
        // The upgrade level replaces progress instead of adding to it.
        currentMissions[i].ActualValue = value;
        RefreshMissionInfo(i);
      }
  }

  public void OnUnlockableBought()
  {
    for (var i = 0; i < currentMissions.Length; i++)
      if (currentMissions[i] != null && currentMissions[i].Type == ForgeCraftEnumerations.MissionType.BuyUnlockables)
      {
        currentMissions[i].ActualValue++;
        RefreshMissionInfo(i);
      }
  }

  public void OnGPSChanged(double value)
  {
    // Returns early while currentMissions is still null, before LoadMissions has created it in
    // Start.
    if (currentMissions == null) return;

    for (var i = 0; i < currentMissions.Length; i++)
      if (currentMissions[i] != null && currentMissions[i].Type == ForgeCraftEnumerations.MissionType.ReachGPS)
      {
        // GPS and net-worth missions store the current absolute value, not a running total.
        currentMissions[i].ActualValue = value;
        RefreshMissionInfo(i);
      }
  }

  public void OnNetWorthChanged(double value)
  {
    for (var i = 0; i < currentMissions.Length; i++)
      if (currentMissions[i] != null && currentMissions[i].Type == ForgeCraftEnumerations.MissionType.ReachNetWorth)
      {
        currentMissions[i].ActualValue = value;
        RefreshMissionInfo(i);
      }
  }

  /// <summary>
  /// Runs as a coroutine, so the caller must start it with StartCoroutine. CoverDistance missions
  /// are fed by both this method and OnRunnerGameOver.
  /// </summary>
  public IEnumerator OnJumperGameOver(int score, float distance)
  {
    // Waits one scaled second before updating.
    yield return new WaitForSeconds(1f);
    for (var i = 0; i < currentMissions.Length; i++)
      if (currentMissions[i] != null)
      {
        if (currentMissions[i].Type == ForgeCraftEnumerations.MissionType.JumperScore)
        {
          currentMissions[i].ActualValue += score;
          RefreshMissionInfo(i);
        }
        else if (currentMissions[i].Type == ForgeCraftEnumerations.MissionType.CoverDistance)
        {
          currentMissions[i].ActualValue += distance;
          RefreshMissionInfo(i);
        }
      }
  }

  public IEnumerator OnRunnerGameOver(int score, float distance)
  {
    // Same flow as OnJumperGameOver, but for RunnerScore missions.
    yield return new WaitForSeconds(1f);
    for (var i = 0; i < currentMissions.Length; i++)
      if (currentMissions[i] != null)
      {
        if (currentMissions[i].Type == ForgeCraftEnumerations.MissionType.RunnerScore)
        {
          currentMissions[i].ActualValue += score;
          RefreshMissionInfo(i);
        }
        else if (currentMissions[i].Type == ForgeCraftEnumerations.MissionType.CoverDistance)
        {
          currentMissions[i].ActualValue += distance;
          RefreshMissionInfo(i);
        }
      }
  }

  public void OnTap()
  {
    for (var i = 0; i < currentMissions.Length; i++)
      if (currentMissions[i] != null && currentMissions[i].Type == ForgeCraftEnumerations.MissionType.Tap)
      {
        currentMissions[i].ActualValue++;
        RefreshMissionInfo(i);
      }
  }

  public void OnSkillUse()
  {
    for (var i = 0; i < currentMissions.Length; i++)
      if (currentMissions[i] != null && currentMissions[i].Type == ForgeCraftEnumerations.MissionType.UseSkill)
      {
        currentMissions[i].ActualValue++;
        RefreshMissionInfo(i);
      }
  }

  public IEnumerator OnTimeSpend()
  {
    // Uses real time, so it keeps counting while timeScale is zero.
    yield return new WaitForSecondsRealtime(10);

    for (var i = 0; i < currentMissions.Length; i++)
      if (currentMissions[i] != null && currentMissions[i].Type == ForgeCraftEnumerations.MissionType.PlayFor)
      {
        // Each tick adds 10/3600 of an hour, so PlayFor thresholds are in hours. A 0.57 threshold
        // needs 2052 seconds, which is 206 ticks.
        currentMissions[i].ActualValue += 10 / (double) (60 * 60);
        RefreshMissionInfo(i);
      }

    // Starts a fresh copy of itself after each tick, so the single StartCoroutine call in Start
    // keeps it running.
    StartCoroutine(OnTimeSpend());
  }

  #endregion

  #region Main variables and functions

  /// <summary>
  /// Each mPanel slot must have children named Name, Percent, Slider, Reward, Descr, Finish and
  /// Ruby, because they are looked up by name. icon must have an Image child that holds the badge
  /// Text.
  /// </summary>
  [SerializeField] private Transform panel, icon;
  [SerializeField] private Transform[] mPanel;
  [SerializeField] private Transform rubyPrefab;

  /// <summary>
  /// Next name-string index for each of the 13 mission types, indexed by (int)type. Each value
  /// cycles from 1 up to its namesLimits entry.
  /// </summary>
  public static int[] namesCounter = new int[13];

  /// <summary>
  /// Holds MISSIONS_NUMBER slots. A null slot shows the "---" placeholder.
  /// </summary>
  public Mission[] currentMissions;

  /// <summary>
  /// Position in the saved list of each preset mission assigned to a slot. Generated missions do
  /// not update it.
  /// </summary>
  [HideInInspector] public int[] currentIDs;

  /// <summary>
  /// Number of missions handed out, which is also the index of the next preset mission to take.
  /// Generated missions are appended to the saved list and also increment this count, so once the
  /// presets run out it stays equal to the list's Count.
  /// </summary>
  public static int missionsDispensed;

  /// <summary>
  /// Completed but unclaimed missions, shown on the icon badge. It is reset to 0 in Start and
  /// rebuilt as slots are refreshed.
  /// </summary>
  private int finishedMissions;

  /// <summary>
  /// Rotation of the four types used for generated missions. nextTypeQueueIndicator picks the next
  /// one and wraps at 4.
  /// </summary>
  private ForgeCraftEnumerations.MissionType[] nextTypeQueue;
  public static int nextTypeQueueIndicator;

  private bool refreshAllowed = true;
  /// <summary>
  /// Number of name variants for each type. It must stay the same length as namesCounter.
  /// </summary>
  private readonly int[] namesLimits = {7, 6, 6, 7, 4, 6, 10, 7, 4, 3, 3, 6, 5};
  /// <summary>
  /// Once StatsManager.missionsCompleted exceeds this value, generated thresholds are multiplied by
  /// missionsCompleted/225.
  /// </summary>
  private const int NON_DYNAMIC_MISSIONS = 225;
  public const int MISSIONS_NUMBER = 3;

  private void Start()
  {
    // The presence of key 0 is treated as proof that all 13 counters were saved.
    if (SaveManager.HasKey("MissionNamesCounter0"))
      for (var i = 0; i < namesCounter.Length; i++)
        namesCounter[i] = SaveManager.GetInt($"MissionNamesCounter{i}");
    else
      for (var i = 0; i < namesCounter.Length; i++)
        namesCounter[i] = 1;

    // A missing MissionsDispensed key marks a first run, so the preset list is built. This must
    // happen after namesCounter is loaded, because building the list advances those counters.
    if (SaveManager.HasKey("MissionsDispensed")) missionsDispensed = SaveManager.GetInt("MissionsDispensed");
    else
    {
      SetupAvailableMissions();
      missionsDispensed = 0;
    }

    // currentIDs and nextTypeQueue must exist before LoadMissions, which writes or reads them.
    currentIDs = new int[MISSIONS_NUMBER];
    finishedMissions = 0;
    nextTypeQueue = new[]
    {
      ForgeCraftEnumerations.MissionType.MakeGold, ForgeCraftEnumerations.MissionType.SpendGold,
      ForgeCraftEnumerations.MissionType.ReachGPS, ForgeCraftEnumerations.MissionType.ReachNetWorth
    };
    nextTypeQueueIndicator =
      (SaveManager.HasKey("MissionsNextTypeQueueIndicator")) ? SaveManager.GetInt("MissionsNextTypeQueueIndicator") : 0;
    LoadMissions();
    StartCoroutine(OnTimeSpend());
  }

  public void Open()
  {
    // Cancels a pending Close, so reopening during the closing animation does not hide the panel.
    CancelInvoke("Close");
    panel.gameObject.SetActive(true);
    panel.DOScale(1, 0.35f).SetEase(Ease.OutBack);
  }

  public void StartClosing()
  {
    // The Close delay matches the 0.35 s shrink tween, so the panel is deactivated only after it
    // has shrunk.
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

  private int GetNextStringNameIndex(int index)
  {
    // Returns the current index and then advances it. With limit 3 (index 9), successive calls
    // return 1, 2, 3, 1 and so on.
    var ret = namesCounter[index];
    ++namesCounter[index];
    if (namesCounter[index] > namesLimits[index]) namesCounter[index] = 1;

    return ret;
  }

  #endregion

  #region Screen/UI

  /// <summary>
  /// Shows progress as ActualValue/Threshold. For example, 37 of 50 gives 0.74 and shows "74%". At
  /// a ratio of 1 or more, the display clamps to 100% and threshold/threshold. The name text is
  /// rewritten only when newMission is true.
  /// </summary>
  public void RefreshMissionInfo(int index, bool newMission = false)
  {
    if (currentMissions[index] == null)
    {
      mPanel[index].Find("Name").GetComponent<Text>().text = "---";
      mPanel[index].Find("Percent").GetComponent<Text>().text = "---";
      mPanel[index].Find("Slider").GetComponent<Slider>().value = 0;
      mPanel[index].Find("Reward").GetComponent<Text>().text = "-";
      mPanel[index].Find("Descr").GetComponent<Text>().text = LocalizationText.GetText("NoMoreMissions");
      return;
    }

    var value = currentMissions[index].ActualValue / currentMissions[index].Threshold;
    if (newMission == true) mPanel[index].Find("Name").GetComponent<Text>().text = currentMissions[index].Name;

    if (value < 1)
    {
      mPanel[index].Find("Percent").GetComponent<Text>().text = $"{(value * 100).ToString("0.##")}%";
      mPanel[index].Find("Slider").GetComponent<Slider>().value = (float) value;
      mPanel[index].Find("Descr").GetComponent<Text>().text =
        $"{currentMissions[index].Objective}\n{NumbersTools.Format(currentMissions[index].ActualValue)}/{NumbersTools.Format(currentMissions[index].Threshold)}";
    }
    else
    {
      mPanel[index].Find("Percent").GetComponent<Text>().text = $"100%";
      mPanel[index].Find("Slider").GetComponent<Slider>().value = 1;
      mPanel[index].Find("Descr").GetComponent<Text>().text =
        $"{currentMissions[index].Objective}\n{NumbersTools.Format(currentMissions[index].Threshold)}/{NumbersTools.Format(currentMissions[index].Threshold)}";
    }

    mPanel[index].Find("Reward").GetComponent<Text>().text = currentMissions[index].Reward.ToString();
    // Every refresh ends with a completion check. This is the only path that flags a mission as
    // finished.
    CheckForCompletion(index);
  }

  private void CheckForCompletion(int index)
  {
    // Missions already marked Completed are skipped, so each one adds to finishedMissions only
    // once.
    if (currentMissions[index].Completed) return;

    if (currentMissions[index].CheckForCompletion())
    {
      finishedMissions++;
      mPanel[index].Find("Finish").gameObject.SetActive(true);
      icon.Find("Image").GetComponentInChildren<Text>().text = finishedMissions.ToString();
      icon.Find("Image").gameObject.SetActive(true);

      // The badge grows to three times its size and returns over one second in total.
      var seq = DOTween.Sequence();
      seq.Append(icon.Find("Image").DOScale(3f, 0.5f));
      seq.Append(icon.Find("Image").DOScale(1f, 0.5f));
      seq.Play();
    }
  }

  #endregion

  #region RubySpawner

  private IEnumerator RubyAnim(int index, int rubies)
  {
    // Canvas and RubyTarget are found by name. One ruby is spawned per reward point, flies to the
    // target in one second and is destroyed after one second.
    var parent = GameObject.Find("Canvas").transform;
    var targetPos = GameObject.Find("RubyTarget").transform.localPosition;
    for (var i = 0; i < rubies; i++)
    {
      var t = Instantiate(rubyPrefab, mPanel[index].Find("Ruby").position, Quaternion.Euler(0, 0, 0), parent);
      t.DOLocalMove(targetPos, 1f);
      t.DOLocalRotate(new Vector3(0, 0, 360), 1f, RotateMode.FastBeyond360);
      // Each ruby adds one to GameManager.rubies after one real second, so the counter goes up as
      // each ruby lands.
      StartCoroutine(RubyIncrement());

      Destroy(t.gameObject, 1f);
      // Rubies are spaced 0.05 to 0.25 real seconds apart.
      yield return new WaitForSecondsRealtime(UnityEngine.Random.Range(0.05f, 0.25f));
    }
  }

  private IEnumerator RubyIncrement()
  {
    yield return new WaitForSecondsRealtime(1f);
    GameManager.Instance.rubies++;
    GameManager.Instance.RefreshRubies();
  }

  #endregion

  #region Missions

  #region Procedurally generated

  /// <summary>
  /// Each type scales its threshold from live economy values with a floor. For example, MakeGold at
  /// 50 gold per second with 300 missions completed gives 50 × 14400 × (300/225) = 960000.
  /// </summary>
  private void AssignNewMissionDynamically(int index, ForgeCraftEnumerations.MissionType type)
  {
    double threshold = 0;
    switch (type)
    {
      case ForgeCraftEnumerations.MissionType.MakeGold:
        // MakeGold targets four hours of income, using at least 2 gold per second.
        var makeGoldBase = GameManager.GoldPerSecondWithoutSellers > 2 ? GameManager.GoldPerSecondWithoutSellers : 2;
        var makeGoldModifier =
          60 * 60 * 4 * ((StatsManager.missionsCompleted > NON_DYNAMIC_MISSIONS)
                          ? StatsManager.missionsCompleted / (double) NON_DYNAMIC_MISSIONS
                          : 1);
        threshold = makeGoldBase * makeGoldModifier;
        currentMissions[index] = new Mission(type, threshold, GetNextStringNameIndex((int) type));
        break;
      case ForgeCraftEnumerations.MissionType.SpendGold:
        // SpendGold targets three hours of income, with the same floor.
        var spendGoldBase = GameManager.GoldPerSecondWithoutSellers > 2 ? GameManager.GoldPerSecondWithoutSellers : 2;
        var spendGoldModifier =
          60 * 60 * 3 * ((StatsManager.missionsCompleted > NON_DYNAMIC_MISSIONS)
                          ? StatsManager.missionsCompleted / (double) NON_DYNAMIC_MISSIONS
                          : 1);
        threshold = spendGoldBase * spendGoldModifier;
        currentMissions[index] = new Mission(type, threshold, GetNextStringNameIndex((int) type));
        break;
      case ForgeCraftEnumerations.MissionType.ReachGPS:
        // ReachGPS targets five times the current gold per second and records that rate as the
        // starting value.
        var gpsBase = GameManager.Instance.goldPerSec > 2 ? GameManager.Instance.goldPerSec : 2;
        threshold = gpsBase * 5 * ((StatsManager.missionsCompleted > NON_DYNAMIC_MISSIONS)
                                     ? StatsManager.missionsCompleted / (double) NON_DYNAMIC_MISSIONS
                                     : 1);
        currentMissions[index] =
          new Mission(type, threshold, GetNextStringNameIndex((int) type), GameManager.Instance.goldPerSec);
        break;
      case ForgeCraftEnumerations.MissionType.ReachNetWorth:
        // ReachNetWorth targets four times the current worth, using at least 1000.
        var worthBase = GameManager.Instance.GetWorth() > 1000 ? GameManager.Instance.GetWorth() : 1000;
        threshold = worthBase * 4 * ((StatsManager.missionsCompleted > NON_DYNAMIC_MISSIONS)
                                     ? StatsManager.missionsCompleted / (double) NON_DYNAMIC_MISSIONS
                                     : 1);
        currentMissions[index] =
          new Mission(type, threshold, GetNextStringNameIndex((int) type), GameManager.Instance.GetWorth());
        break;
      // Callers pass only entries of nextTypeQueue, so this branch is not reached from this class.
      default:
        break;
    }

    ++missionsDispensed;

    // Appending keeps the saved list and missionsDispensed in step, so Complete keeps taking the
    // generated branch.
    SaveManager._saveData.Missions.Add(currentMissions[index]);
    SingleMissionChangeLanguage(currentMissions[index]);
  }

  #endregion

  #region Preconfigured

  private void AssignNewMission(int index)
  {
    // The slot holds the same Mission object as the list entry, so progress written to the slot
    // also appears in the list.
    currentMissions[index] = SaveManager._saveData.Missions[missionsDispensed];
    currentIDs[index] = missionsDispensed;

    // These types only receive absolute values when something changes, so their current value is
    // seeded here.
    if (currentMissions[index].Type == ForgeCraftEnumerations.MissionType.ReachGPS)
      currentMissions[index].ActualValue = GameManager.Instance.goldPerSec;
    else if (currentMissions[index].Type == ForgeCraftEnumerations.MissionType.ReachNetWorth)
      currentMissions[index].ActualValue = GameManager.Instance.GetWorth();
    else if (currentMissions[index].Type == ForgeCraftEnumerations.MissionType.UpgradeTo)
      currentMissions[index].ActualValue = GameManager.Instance.itemsToForge[currentMissions[index].Index].UpgradeLevel;

    ++missionsDispensed;
  }

  #endregion

  /// <summary>
  /// Called with a slot index to claim that slot's reward. The reward is read for the animation and
  /// stats before the slot is replaced.
  /// </summary>
  public void Complete(int index)
  {
    Toast.Instance.ShowToast(LocalizationText.GetText("MissionCompleted"), 2);

    finishedMissions--;
    if (finishedMissions > 0)
      icon.Find("Image").GetComponentInChildren<Text>().text = finishedMissions.ToString();
    else
      icon.Find("Image").gameObject.SetActive(false);

    mPanel[index].Find("Finish").gameObject.SetActive(false);

    StartCoroutine(RubyAnim(index, currentMissions[index].Reward));

    StatsManager.overallRubies += currentMissions[index].Reward;
    StatsManager.missionsCompleted++;

    Debug.Log($"Missions dispensed: {missionsDispensed}");
    if (missionsDispensed < SaveManager._saveData.Missions.Count)
      AssignNewMission(index);
    else
    {
      // The post-increment selects the type first and then advances the rotation.
      AssignNewMissionDynamically(index,
        nextTypeQueue[nextTypeQueueIndicator++]);
      if (nextTypeQueueIndicator >= 4)
        nextTypeQueueIndicator = 0;
    }

    CurrentMissionsLanguageChange();
    // newMission is true so the new mission's name is written to the slot.
    RefreshMissionInfo(index, newMission: true);
    SfxManager.Instance.PlayOpenCashSound();
  }

  /// <summary>
  /// Each Setup method builds one mission per fixed threshold, using one name index each, and sorts
  /// them in ascending order so easier missions come first. Tap thresholds are multiplied by 100,
  /// giving 1000 to 5000 taps.
  /// </summary>
  private List<Mission> SetupTapMissions()
  {
    var holder = new List<Mission>();
    var thresholds = new Queue<int>(new[]
    {
      20, 48, 29, 32, 17, 39, 21, 45, 25, 10, 35, 44, 11, 47, 30, 14, 28, 16, 42, 22, 36, 38, 46, 31, 50
    });
    while (thresholds.Any())
      holder.Add(new Mission(ForgeCraftEnumerations.MissionType.Tap, thresholds.Dequeue() * 100,
        GetNextStringNameIndex((int) ForgeCraftEnumerations.MissionType.Tap)));

    return holder.OrderBy(mission => mission.Threshold).ToList();
  }

  private List<Mission> SetupForgeMissions()
  {
    var holder = new List<Mission>();
    var thresholds = new Queue<int>(new[]
    {
      22, 19, 24, 10, 41, 38, 32, 45, 15, 30, 21, 44, 46, 37, 50, 26, 48, 31, 40, 42, 29, 25, 33, 49, 34
    });
    while (thresholds.Any())
      holder.Add(new Mission(ForgeCraftEnumerations.MissionType.Forge, thresholds.Dequeue() * 10,
        GetNextStringNameIndex((int) ForgeCraftEnumerations.MissionType.Forge)));
    // start times ten

    return holder.OrderBy(mission => mission.Threshold).ToList();
  }

  private List<Mission> SetupPlayForMissions()
  {
    var holder = new List<Mission>();
    // These values are hours of play, which OnTimeSpend accrues.
    var thresholds = new Queue<float>(new[]
    {
      1.42f, 0.77f, 1.26f, 0.57f, 1.25f, 1.44f, 0.81f, 1.38f, 0.85f, 1.26f, 1.04f, 0.73f, 1.41f
    });
    while (thresholds.Any())
      holder.Add(new Mission(ForgeCraftEnumerations.MissionType.PlayFor, thresholds.Dequeue(),
        GetNextStringNameIndex((int) ForgeCraftEnumerations.MissionType.PlayFor)));

    return holder.OrderBy(mission => mission.Threshold).ToList();
  }

  private List<Mission> SetupUseSkillMissions()
  {
    var holder = new List<Mission>();
    var thresholds = new Queue<int>(new[]
    {
      2, 3, 4, 5, 6, 7, 9, 10, 11, 12, 13, 15
    });
    while (thresholds.Any())
      holder.Add(new Mission(ForgeCraftEnumerations.MissionType.UseSkill, thresholds.Dequeue(),
        GetNextStringNameIndex((int) ForgeCraftEnumerations.MissionType.UseSkill)));

    return holder.OrderBy(mission => mission.Threshold).ToList();
  }

  private List<Mission> SetupCoverDistanceMissions()
  {
    var holder = new List<Mission>();
    var thresholds = new Queue<int>(new[]
    {
      1000, 1777, 4841, 3152, 5233, 5577, 2531, 2731, 3241, 5182,
      3300, 2664, 3806, 3116, 4075, 3799, 3086
    });
    while (thresholds.Any())
      holder.Add(new Mission(ForgeCraftEnumerations.MissionType.CoverDistance, thresholds.Dequeue(),
        GetNextStringNameIndex((int) ForgeCraftEnumerations.MissionType.CoverDistance)));

    return holder.OrderBy(mission => mission.Threshold).ToList();
  }

  private List<Mission> SetupJumperScoreMissions()
  {
    var holder = new List<Mission>();
    var thresholds = new Queue<int>(new[]
    {
      20, 35, 45, 60, 70, 95, 120, 150, 200, 350
    });
    while (thresholds.Any())
      holder.Add(new Mission(ForgeCraftEnumerations.MissionType.JumperScore, thresholds.Dequeue(),
        GetNextStringNameIndex((int) ForgeCraftEnumerations.MissionType.JumperScore)));

    return holder.OrderBy(mission => mission.Threshold).ToList();
  }

  private List<Mission> SetupRunnerScoreMissions()
  {
    var holder = new List<Mission>();
    var thresholds = new Queue<int>(new[]
    {
      60, 105, 135, 180, 210, 285, 360, 450, 600, 1050
    });
    while (thresholds.Any())
      holder.Add(new Mission(ForgeCraftEnumerations.MissionType.RunnerScore, thresholds.Dequeue(),
        GetNextStringNameIndex((int) ForgeCraftEnumerations.MissionType.RunnerScore)));

    return holder.OrderBy(mission => mission.Threshold).ToList();
  }

  private List<Mission> SetupBuyUnlockablesMissions()
  {
    var holder = new List<Mission>();
    var thresholds = new Queue<int>(new[]
    {
      3, 5, 10, 15, 20, 25, 30, 50, 75, 100, 110, 125, 130, 150, 200, 250, 300, 350, 400, 450, 500
    });
    while (thresholds.Any())
      holder.Add(new Mission(ForgeCraftEnumerations.MissionType.BuyUnlockables, thresholds.Dequeue(),
        GetNextStringNameIndex((int) ForgeCraftEnumerations.MissionType.BuyUnlockables)));

    return holder.OrderBy(mission => mission.Threshold).ToList();
  }

  private List<Mission> SetupReachGpsMissions()
  {
    var holder = new List<Mission>();
    // Large thresholds use double, because values such as 5e93 are far beyond the range of long.
    var thresholds = new Queue<double>(new double[]
    {
      100, 5000, 250000, 15000000, 2000000000, 700000000000, 30000000000000, 50000000000000000, 7500000000000000000,
      1e22,
      1.1e25, 2.5e28,
      3e30,
      1.5e33, 2e36,
      6e40, 1.2e44,
      3e47, 9e50,
      1.5e54, 2.5e58,
      4.2e62, 5.4e64,
      7.2e70,
      1e75,
      1e80,
      2.5e84,
      3.2e88,
      6.2e92,
      5e93
    });
    while (thresholds.Any())
      holder.Add(new Mission(ForgeCraftEnumerations.MissionType.ReachGPS, thresholds.Dequeue(),
        GetNextStringNameIndex((int) ForgeCraftEnumerations.MissionType.ReachGPS), GameManager.Instance.goldPerSec));

    return holder.OrderBy(mission => mission.Threshold).ToList();
  }

  private List<Mission> SetupReachNetWorthMissions()
  {
    var holder = new List<Mission>();
    var thresholds = new Queue<double>(new double[]
    {
      100000, 15000000, 35000000000, 55000000000000, 75000000000000000, 9.5e19, 1.5e23,
      3.5e27, 5.5e31, 7.5e35,
      9.5e39, 1.5e44,
      3.5e49, 5.5e54,
      7.5e59, 9.5e64,
      1.5e70, 3.5e76,
      5.5e82, 7.5e88,
      9.5e94,
      1.5e100
    });
    while (thresholds.Any())
      holder.Add(new Mission(ForgeCraftEnumerations.MissionType.ReachNetWorth, thresholds.Dequeue(),
        GetNextStringNameIndex((int) ForgeCraftEnumerations.MissionType.ReachNetWorth), GameManager.Instance.GetWorth()));

    return holder.OrderBy(mission => mission.Threshold).ToList();
  }

  private List<Mission> SetupSpendGoldMissions()
  {
    var holder = new List<Mission>();
    var thresholds = new Queue<double>(new double[]
    {
      2000, 250000, 450000000, 600000000000, 800000000000000, 1000000000000000000, 2e21,
      4e25, 6e29, 8e33,
      1e38, 2e42,
      4e47, 6e52,
      8e57, 1e63,
      2e67, 4e72,
      6e77, 8e82,
      1e88,
      2e92
    });
    while (thresholds.Any())
      holder.Add(new Mission(ForgeCraftEnumerations.MissionType.SpendGold, thresholds.Dequeue(),
        GetNextStringNameIndex((int) ForgeCraftEnumerations.MissionType.SpendGold)));

    return holder.OrderBy(mission => mission.Threshold).ToList();
  }

  private List<Mission> SetupMakeGoldMissions()
  {
    var holder = new List<Mission>();
    var thresholds = new Queue<double>(new double[]
    {
      2000, 250000, 450000000, 600000000000, 800000000000000, 1000000000000000000, 2e21,
      4e25, 6e29, 8e33,
      1e38, 2e42,
      4e47, 6e52,
      8e57, 1e63,
      2e67, 4e72,
      6e77, 8e82,
      1e88,
      2e92
    });
    while (thresholds.Any())
      holder.Add(new Mission(ForgeCraftEnumerations.MissionType.MakeGold, thresholds.Dequeue(),
        GetNextStringNameIndex((int) ForgeCraftEnumerations.MissionType.MakeGold)));

    return holder.OrderBy(mission => mission.Threshold).ToList();
  }

  /// <summary>
  /// Interleaves the 12 type queues in a fixed order, taking one from each per round, to build a
  /// 229-entry list. PlayFor and UseSkill are taken only on odd rounds, rounds 1 to 25 and 1 to 23.
  /// The 30 ReachGPS entries set the number of rounds at 30.
  /// </summary>
  private void SetupAvailableMissions()
  {
    var tapMissions = new Queue<Mission>(SetupTapMissions());
    var forgeMissions = new Queue<Mission>(SetupForgeMissions());
    var playForMissions = new Queue<Mission>(SetupPlayForMissions());
    var useSkillMissions = new Queue<Mission>(SetupUseSkillMissions());
    var coverDistanceMissions = new Queue<Mission>(SetupCoverDistanceMissions());
    var jumperScoreMissions = new Queue<Mission>(SetupJumperScoreMissions());
    var runnerScoreMissions = new Queue<Mission>(SetupRunnerScoreMissions());
    var buyUnlockablesMissions = new Queue<Mission>(SetupBuyUnlockablesMissions());
    var reachGpsMissions = new Queue<Mission>(SetupReachGpsMissions());
    var reachNetWorthMissions = new Queue<Mission>(SetupReachNetWorthMissions());
    var spendGoldMissions = new Queue<Mission>(SetupSpendGoldMissions());
    var makeGoldMissions = new Queue<Mission>(SetupMakeGoldMissions());

    // The saved list is replaced, not appended to.
    SaveManager._saveData.Missions = new List<Mission>();

    var once = false;
    while (tapMissions.Any() || forgeMissions.Any() || playForMissions.Any() || useSkillMissions.Any() ||
           coverDistanceMissions.Any() || jumperScoreMissions.Any() || runnerScoreMissions.Any() ||
           buyUnlockablesMissions.Any() || reachGpsMissions.Any() || reachNetWorthMissions.Any() ||
           spendGoldMissions.Any() || makeGoldMissions.Any())
    {
      if (makeGoldMissions.Any())
        SaveManager._saveData.Missions.Add(makeGoldMissions.Dequeue());

      if (tapMissions.Any())
        SaveManager._saveData.Missions.Add(tapMissions.Dequeue());

      if (reachNetWorthMissions.Any())
        SaveManager._saveData.Missions.Add(reachNetWorthMissions.Dequeue());
      if (buyUnlockablesMissions.Any())
        SaveManager._saveData.Missions.Add(buyUnlockablesMissions.Dequeue());
      if (jumperScoreMissions.Any())
        SaveManager._saveData.Missions.Add(jumperScoreMissions.Dequeue());
      if (forgeMissions.Any())
        SaveManager._saveData.Missions.Add(forgeMissions.Dequeue());
      if (spendGoldMissions.Any())
        SaveManager._saveData.Missions.Add(spendGoldMissions.Dequeue());
      if (!once && playForMissions.Any()) SaveManager._saveData.Missions.Add(playForMissions.Dequeue());

      if (runnerScoreMissions.Any())
        SaveManager._saveData.Missions.Add(runnerScoreMissions.Dequeue());
      if (reachGpsMissions.Any())
        SaveManager._saveData.Missions.Add(reachGpsMissions.Dequeue());
      if (!once && useSkillMissions.Any())
        SaveManager._saveData.Missions.Add(useSkillMissions.Dequeue());
      if (coverDistanceMissions.Any())
        SaveManager._saveData.Missions.Add(coverDistanceMissions.Dequeue());

      // Alternates each round, so only every other round takes the PlayFor and UseSkill entries.
      once = !once;
    }

    // Localizes every new entry so names and objectives exist before any slot shows them.
    OnChangeLanguage();
  }

  /// <summary>
  /// Relocalizes the whole saved list and then the current slots.
  /// </summary>
  public void OnChangeLanguage()
  {
    foreach (var mission in SaveManager._saveData.Missions) SingleMissionChangeLanguage(mission);

    CurrentMissionsLanguageChange();
  }

  private void SingleMissionChangeLanguage(Mission mission)
  {
    // The localized text for each type is a format string. UpgradeTo inserts the lower-cased
    // recipe name (RecipeName plus Index+1) and the threshold, while other types insert only the
    // threshold.
    var objective = LocalizationText.GetText(mission.Type.ToString());
    objective =
      (mission.Type == ForgeCraftEnumerations.MissionType.UpgradeTo)
        ? string.Format(objective, LocalizationText.GetText("RecipeName" + (mission.Index + 1)).ToLower(),
          NumbersTools.Format(mission.Threshold))
        : string.Format(objective, NumbersTools.Format(mission.Threshold));

    // The key is the type name plus NameStringIndex, for example "Tap3". When the index is 0, a
    // random variant from 1 to the limit is chosen, so the name can change on each relocalization.
    var name = LocalizationText.GetText(
      $"{mission.Type.ToString()}{((mission.NameStringIndex != 0) ? mission.NameStringIndex : UnityEngine.Random.Range(1, namesLimits[(int) mission.Type] + 1))}");

    mission.ChangeLanguage(name, objective);
  }

  private void CurrentMissionsLanguageChange()
  {
    if (currentMissions == null) return;

    for (var i = 0; i < currentMissions.Length; i++)
      if (currentMissions[i] != null)
        SingleMissionChangeLanguage(currentMissions[i]);
  }

  #endregion

  #region Load & Save

  private void LoadMissions()
  {
    // Slots are saved under 1-based keys, so slot 0 reads "Mission1Type".
    currentMissions = new Mission[MISSIONS_NUMBER];
    for (var i = 0; i < MISSIONS_NUMBER; i++)
    {
      if (SaveManager.HasKey($"Mission{i + 1}Type"))
      {
        var type = (ForgeCraftEnumerations.MissionType) SaveManager.GetInt($"Mission{i + 1}Type");
        // These three types also need StartingValue and Index to be rebuilt. Numeric values are
        // stored as strings and converted to double.
        if (type == ForgeCraftEnumerations.MissionType.ReachGPS ||
            type == ForgeCraftEnumerations.MissionType.ReachNetWorth || type == ForgeCraftEnumerations.MissionType.UpgradeTo)
          currentMissions[i] = new Mission(type,
            Convert.ToDouble(SaveManager.GetString($"Mission{i + 1}Threshold")),
            SaveManager.GetInt($"Mission{i + 1}NameStringIndex"), Convert.ToDouble(SaveManager.GetString($"Mission{i + 1}StartingValue")),
            SaveManager.GetInt($"Mission{i + 1}Index"));
        else
          currentMissions[i] = new Mission(type,
            Convert.ToDouble(SaveManager.GetString($"Mission{i + 1}Threshold")),
            SaveManager.GetInt($"Mission{i + 1}NameStringIndex"));
        currentIDs[i] = SaveManager.GetInt($"Mission{i + 1}ID");
        currentMissions[i].ActualValue = Convert.ToDouble(SaveManager.GetString($"Mission{i + 1}ActualValue"));
      }
      else
      {
        // Slots without saved data are filled the same way Complete refills them.
        if (missionsDispensed < SaveManager._saveData.Missions.Count)
          AssignNewMission(i);
        else
        {
          AssignNewMissionDynamically(i, nextTypeQueue[nextTypeQueueIndicator++]);
          if (nextTypeQueueIndicator >= 4)
            nextTypeQueueIndicator = 0;
        }
      }

      // Relocalizes all filled slots on each pass, then draws this slot with its name.
      CurrentMissionsLanguageChange();
      RefreshMissionInfo(i, true);
    }
  }

  #endregion

  #region Utility functions

  private IEnumerator AllowRefresh()
  {
    // Runs two scaled seconds after OnGoldMade blocks refreshes, then allows them again.
    yield return new WaitForSeconds(2);
    refreshAllowed = true;
  }

  #endregion
}
