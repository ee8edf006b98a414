/*
 * Keeps the local save in step with a cloud copy in Google Play saved games, and also has handlers
 * for GK saved-game fetch and save results. Start reads the stored play time and runs three loops:
 * one waits for sign-in and a CloudSavePanel and then requests the "ForgeCraft" snapshot, one adds
 * 5 to the play time every 5 seconds, and one saves locally and to the cloud every 30 seconds.
 * When a loaded cloud copy has more than 5 units more play time than the local save, the panel
 * asks the player, and accepting replaces SaveManager's data and reloads scene 1. Saving is
 * refused until a load has finished.
 */
using SA.Common.Pattern;
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CloudSaveManager : MonoBehaviour
{
    private string timePlayed_key = "time_played";
    int timePlayed = 0;
    public static CloudSaveManager Instance;
    public SaveManager.SaveData CloudSaveData;
    public bool cloudSaveLoaded;
    public DateTime lastTimeSaved;
    GP_Snapshot snapshot;
    GK_SavedGame savedGame;
    Texture2D texture;
    /// <summary>
    /// Counts retries after an empty GK fetch; only one retry is made.
    /// </summary>
    int tries = 0;

    /// <summary>
    /// Serializes the whole save with BinaryFormatter, so SaveData and everything it holds must be
    /// serializable; FromBytes reverses this.
    /// </summary>
    public byte[] ToBytes(SaveManager.SaveData data)
    {
        using (var stream = new MemoryStream())
        {
            var formatter = new BinaryFormatter();
            formatter.Serialize(stream, data);
            return stream.ToArray();
        }
    }

    public SaveManager.SaveData FromBytes(byte[] data)
    {
        using (var stream = new MemoryStream())
        {
            var formatter = new BinaryFormatter();
            stream.Write(data, 0, data.Length);
            // Writing leaves the stream at its end, so it is rewound before deserializing.
            stream.Seek(0, SeekOrigin.Begin);
            return (SaveManager.SaveData)formatter.Deserialize(stream);
        }
    }

    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
            Destroy(gameObject);

        DontDestroyOnLoad(gameObject);

        // Subscribes to the static load event that answers TryLoadSavedGamed.
        GooglePlaySavedGamesManager.ActionGameSaveLoaded += ActionGameSaveLoaded;
        // for saving
        texture = new Texture2D(32, 32, TextureFormat.RGB24, false);
    }

    private void Start()
    {
        timePlayed = SaveManager.GetInt(timePlayed_key, 0);

        StartCoroutine(TryLoadIfReady());
        StartCoroutine(TimePlayedCoroutine());
        StartCoroutine(CloudSaveCoroutine());
    }



    void ActionGameSaveLoaded(GP_SpanshotLoadResult result)
    {
        if (result.IsSucceeded)
        {
            cloudSaveLoaded = true;
            snapshot = result.Snapshot;
            // The 5-unit margin ignores small differences: with a local time of 100, a cloud time
            // of 105 is ignored and 106 triggers the prompt.
            if (snapshot.meta.TotalPlayedTime > timePlayed + 5)
            {
                CloudSaveData = FromBytes(snapshot.bytes);

                // LastModifiedTimestamp is read as milliseconds since the Unix epoch in UTC, and
                // the age shown is the current time minus that moment.
                DateTime convertedDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                convertedDate = convertedDate.AddMilliseconds(snapshot.meta.LastModifiedTimestamp);
                TimeSpan ts = DateTime.UtcNow.Subtract(convertedDate);
                FindObjectOfType<CloudSavePanel>().ShowCloudSavePanel(CloudSaveData, ts);
                lastTimeSaved = convertedDate.ToLocalTime();
            }
        }
        else
        {
            Debug.LogError("ActionGameSaveLoaded not succeded: " + result.Message);
        }
    }
    void HandleActionSavesFetched(GK_FetchResult res)
    {
        Debug.Log("HandleActionSavesFetched success " + res.IsSucceeded);
        if (res.IsSucceeded)
        {
            Debug.Log("ICLOUDSAVE: " + res.SavedGames.Count + " saves loaded");
            if (res.SavedGames.Count > 0)
            {
                Debug.Log("savedGame = res.SavedGames.OrderByDescending(s => s.ModificationDate).First();");
                // When there are several saves, only the most recently modified one is loaded.
                savedGame = res.SavedGames.OrderByDescending(s => s.ModificationDate).First();
                savedGame.ActionDataLoaded += SavedGame_ActionDataLoaded;
                Debug.Log("savedGame.LoadData();");
                savedGame.LoadData();
            }
            else
            {
                // An empty first result schedules one more load attempt. A second empty result
                // marks loading as done, so SaveGame can write the first cloud copy.
                if (tries == 0)
                {
                    tries++;
                    Debug.Log("First try result 0");
                    StartCoroutine(TryLoadIfReady());
                }
                else
                {
                    cloudSaveLoaded = true;
                }
            }
        }
        else
        {
            // On failure cloudSaveLoaded stays false, so SaveGame keeps refusing.
            Debug.Log("Failed: " + res.Error.Message);
        }
    }

    void SavedGame_ActionDataLoaded(GK_SaveDataLoaded save)
    {
        // Detaches from the save that raised the event before savedGame is replaced.
        savedGame.ActionDataLoaded -= SavedGame_ActionDataLoaded;
        Debug.Log("savedGame = save.SavedGame;");
        savedGame = save.SavedGame;
        Debug.Log("CloudSaveData = FromBytes(savedGame.Data);");
        CloudSaveData = FromBytes(savedGame.Data);
        cloudSaveLoaded = true;
        Debug.Log("ICLOUDSAVE: loaded save with playtime " + CloudSaveData.Ints.GetValue(timePlayed_key));
        if (timePlayed + 5 < CloudSaveData.Ints.GetValue(timePlayed_key))
        {
            Debug.Log("ICLOUDSAVE: loaded timeplayed > local timeplayed. Showing CloudSavePanel");
            TimeSpan ts = DateTime.Now.Subtract(savedGame.ModificationDate);
            FindObjectOfType<CloudSavePanel>().ShowCloudSavePanel(CloudSaveData, ts);
            lastTimeSaved = savedGame.ModificationDate;
        }
        else
        {
            Debug.Log("ICLOUDSAVE: loaded timeplayed < local timeplayed. Local save is fresh");
        }
    }

    IEnumerator TryLoadIfReady()
    {
        WaitForSeconds wait = new WaitForSeconds(3f);
        // Checks every 3 seconds, first for sign-in and then for a CloudSavePanel, because the
        // load handlers look it up with FindObjectOfType to show the prompt.
        while (!Leaderboards.Instance.IsConnected)
        {
            yield return wait;
        }
        while (FindObjectOfType<CloudSavePanel>() == null)
        {
            yield return wait;
        }

        TryLoadSavedGamed();
    }
    void TryLoadSavedGamed()
    {
        Singleton<GooglePlaySavedGamesManager>.Instance.LoadSpanshotByName("ForgeCraft");
    }

    void LoadSnapshotByName(string name)
    {
        Singleton<GooglePlaySavedGamesManager>.Instance.LoadSpanshotByName(name);
    }

    private void SaveGameData()
    {
        string spanshotName = "ForgeCraft";
        string description = "Modified data at: " + DateTime.Now.ToString("MM/dd/yyyy H:mm:ss");
        // Subscribes for each save, and ActionGameSaveResult unsubscribes on its first result.
        GooglePlaySavedGamesManager.ActionGameSaveResult += ActionGameSaveResult;

        // The snapshot name matches the one loaded in TryLoadSavedGamed, and timePlayed is stored
        // as the played time that the load compares against.
        Singleton<GooglePlaySavedGamesManager>.Instance.CreateNewSnapshot(spanshotName, description, texture, ToBytes(SaveManager._saveData), timePlayed);
    }
    void ActionGameSaveResult(GP_SpanshotLoadResult result)
    {
        GooglePlaySavedGamesManager.ActionGameSaveResult -= ActionGameSaveResult;
        Debug.Log("ActionGameSaveResult: " + result.Message);
        if (result.IsSucceeded)
        {
            SA_StatusBar.text = "Games Saved: " + result.Snapshot.meta.Title;
            lastTimeSaved = DateTime.Now;
        }
    }

    void HandleActionGameSaved(GK_SaveResult res)
    {
        if (res.IsSucceeded)
        {
            Debug.Log("ICLOUDSAVE: saved to cloud");
            lastTimeSaved = DateTime.Now;
        }
        else
        {
            Debug.Log("ICLOUDSAVE: Failed: " + res.Error.Message);
        }
    }

    public void SaveGame()
    {
        try
        {
            if (!cloudSaveLoaded)
            {
                Debug.Log("ICLOUDSAVE GPSAVE: You have to load cloud save before saving.");
                return;
            }

            // Stops a cloud snapshot with more play time from being overwritten; unlike loading,
            // there is no 5-unit margin here.
            if (snapshot != null && snapshot.meta.TotalPlayedTime > timePlayed)
            {
                Debug.Log("Not saving, because there is a save with longer time played in cloud");
                return;
            }

            if (Leaderboards.Instance.IsConnected)
            {
                SaveGameData();
            }
            else
            {
                Debug.Log("you have to GPGS sign in to save the game");
            }
        }
        catch (Exception e)
        {
            Debug.LogError("error saving to cloud! " + e.Message);
        }

    }

    public void LoadBackup()
    {
        if (CloudSaveData != null)
        {
            ApplyLoadedData(CloudSaveData);
            // Taking over the cloud play time keeps later saves from being blocked by the check in
            // SaveGame.
            timePlayed = (int)snapshot.meta.TotalPlayedTime;
        }
    }

    public void ApplyLoadedData(SaveManager.SaveData data)
    {
        // Stores CloudSaveData, writes it to disk and reloads scene 1 so the scene is rebuilt from
        // the new data.
        SaveManager._saveData = CloudSaveData;
        SaveManager.Save();
        SceneManager.LoadScene(1);
    }

    IEnumerator TimePlayedCoroutine()
    {
        WaitForSeconds wait = new WaitForSeconds(5);
        while (true)
        {
            // The first increment happens at once, before any wait.
            timePlayed += 5;
            SaveManager.SetInt(timePlayed_key, timePlayed);
            yield return wait;
        }
    }

    IEnumerator CloudSaveCoroutine()
    {
        WaitForSeconds wait = new WaitForSeconds(30);
        while (true)
        {
            if (FindObjectOfType<GameManager>() != null)
            {
                // Saves only when the game is not running faster than normal time. The GameManager
                // save runs first, then the cloud save.
                if (Time.timeScale < 1.01f)
                {
                    FindObjectOfType<GameManager>().SaveGame();
                    SaveGame();
                }
            }
            yield return wait;
        }
    }
}
