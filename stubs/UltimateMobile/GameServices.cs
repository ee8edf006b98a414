// Stand-in for Ultimate Mobile game services: a local player signs in; leaderboards keep each board's best score.
using System;
using System.Collections.Generic;
using SA.Common.Pattern;
using UnityEngine;

public enum UM_ConnectionState { CONNECTED, DISCONNECTED }

public class UM_GameServiceManager : Singleton<UM_GameServiceManager>
{
    public static event Action OnPlayerConnected;
    public static event Action OnPlayerDisconnected;
    static UM_GameServiceManager() { Host.WorldReset += () => { OnPlayerConnected = null; OnPlayerDisconnected = null; }; }

    readonly SortedDictionary<string, long> best = new SortedDictionary<string, long>();
    public UM_ConnectionState ConnectionSate { get; private set; } = UM_ConnectionState.DISCONNECTED;

    /// <summary>
    /// Signs in at once with no platform prompt and raises OnPlayerConnected inside Connect; the
    /// real service signs in asynchronously.
    /// </summary>
    public void Connect()
    {
        if (ConnectionSate == UM_ConnectionState.CONNECTED) return;
        ConnectionSate = UM_ConnectionState.CONNECTED;
        Debug.Log("Game services: signed in as Local Player");
        OnPlayerConnected?.Invoke();
    }

    public void SubmitScore(string leaderboardId, long score)
    {
        if (ConnectionSate != UM_ConnectionState.CONNECTED) return;
        if (!best.TryGetValue(leaderboardId, out long old) || score > old) best[leaderboardId] = score;
    }

    public void ShowLeaderBoardsUI()
    {
        if (best.Count == 0) { Debug.Log("Leaderboards: no scores yet"); return; }
        foreach (var b in best) Debug.Log("Leaderboard " + b.Key + ": Local Player " + b.Value);
    }
}
