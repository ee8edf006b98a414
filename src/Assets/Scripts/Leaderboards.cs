/*
 * Keeps a persistent connection to the game service and submits four scores to it. Connect and
 * disconnect events save whether the player was logged in, and Start uses that flag to reconnect
 * on launch. After that, one coroutine reports scores every 30 seconds and another polls the
 * connection to refresh the settings menu's cloud save background. ShowLeaderboardUI and LogIn let
 * the player connect or open the boards on demand.
 */
using System.Collections;
using UnityEngine;

public class Leaderboards : MonoBehaviour {
    public static Leaderboards Instance { get; private set; }

    /// <summary>
    /// Save key holding 1 after a connect and 0 after a disconnect.
    /// </summary>
    const string wasLoggedKey = "WasLoggedBefore";

    string netWorthLeaderboard = "netWorthLeaderboard";
    string prestigeLeaderboard = "prestigeLeaderboard";
    string jumperScoreLeaderboard = "jumperScoreLeaderboard";
    string runnerScoreLeaderboard = "runnerScoreLeaderboard";
    public bool IsConnected {
        get {
            return SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.ConnectionSate == UM_ConnectionState.CONNECTED;
        }
    }

    void Awake() {
        Instance = this;
        // Kept across scene loads, so the event handlers stay subscribed.
        DontDestroyOnLoad(gameObject);
        UM_GameServiceManager.OnPlayerConnected += OnPlayerConnected;
        UM_GameServiceManager.OnPlayerDisconnected += OnPlayerDisconnected;
    }

    void OnPlayerConnected() {
        Debug.Log("Player Connected");
        SetAutoLogin(true);
    }

    void OnPlayerDisconnected() {
        Debug.Log("Player Disconnected");
        SetAutoLogin(false);
    }

    // Use this for initialization
    void Start () {
        if (ShouldAutoLogin()) {
            Authenticate();
        }
        StartCoroutine(CheckConnection());
        StartCoroutine(LeaderboardsCoroutine());
    }

    /// <summary>
    /// Connects on the very first launch, when the key is missing, and afterwards only if the last
    /// recorded state was connected, so a disconnect stops later auto-logins.
    /// </summary>
    private bool ShouldAutoLogin() {
        if (IsFirstLogin()) {
            Debug.Log("First Login");
            return true;
        }
        Debug.Log("Another Login");
        return WasLoggedInBefore();
    }

    private bool WasLoggedInBefore() {
        Debug.Log("WasLoggedInBefore " + (SaveManager.GetInt(wasLoggedKey) > 0 ? true : false));
        return SaveManager.GetInt(wasLoggedKey) > 0 ? true : false;
    }

    private bool IsFirstLogin() {
        return !SaveManager.HasKey(wasLoggedKey);
    }

    private void SetAutoLogin(bool login) {
        Debug.Log("Set auto Login " + login);
        SaveManager.SetInt(wasLoggedKey, login ? 1 : 0);
    }

    public void ShowLeaderboardUI() {
        // Scores are submitted before the UI opens so the boards show current values; without a
        // connection a connect attempt starts instead.
        ReportScore(StatsManager.MostNetWorthScore, PrestigeManager.Instance.GetLeaderboardsScore(),
            StatsManager.jumperMaxScore, StatsManager.runnerMaxScore);
        if (IsConnected) {
            SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.ShowLeaderBoardsUI();
        }
        else {
            Authenticate();
        }
    }

    private void Authenticate() {
        SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.Connect();
    }

    /// <summary>
    /// Runs only while connected. Values below 1 are skipped, and the doubles are truncated to
    /// long, so a net worth of 1234.9 is sent as 1234.
    /// </summary>
    private void ReportScore(double netWorth, double prestige, int jumperScore, int runnerScore) {
        if (IsConnected) {
            if (netWorth >= 1) {
                SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.SubmitScore(netWorthLeaderboard, (long)netWorth);
            }
            if (prestige >= 1) {
                SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.SubmitScore(prestigeLeaderboard, (long)prestige);
            }
            if (jumperScore >= 1) {
                SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.SubmitScore(jumperScoreLeaderboard, jumperScore);
            }
            if (runnerScore >= 1) {
                SA.Common.Pattern.Singleton<UM_GameServiceManager>.Instance.SubmitScore(runnerScoreLeaderboard, runnerScore);
            }
        }
    }

    IEnumerator LeaderboardsCoroutine() {
        while (true) {
            yield return new WaitForSeconds(30f);
            ReportScore(StatsManager.MostNetWorthScore, PrestigeManager.Instance.GetLeaderboardsScore(),
                StatsManager.jumperMaxScore, StatsManager.runnerMaxScore);
        }
    }

    /// <summary>
    /// Checks up to three times, 10 realtime seconds apart; setting counter to 0 ends the loop
    /// after the first connected check.
    /// </summary>
    IEnumerator CheckConnection() {
        int counter = 3;
        while (counter-- > 0) {
            yield return new WaitForSecondsRealtime(10f);

            if (IsConnected) {
                counter = 0;
                if (SettingsMenu.Instance != null) {
                    SettingsMenu.Instance.RefreshCloudSaveBackground(IsConnected);
                }
            }
        }
    }

    public void LogIn() {
        if (!IsConnected) {
            Authenticate();
            // Polls again because Connect can complete later.
            StartCoroutine(CheckConnection());
        }
        else {
            SettingsMenu.Instance.RefreshCloudSaveBackground(true);
            Toast.Instance.ShowToast(LocalizationText.GetText("CloudSaveAlreadyOn"), 1.5f);
        }
    }
}
