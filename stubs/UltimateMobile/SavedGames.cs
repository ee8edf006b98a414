// Stand-in for Google Play / GameKit saved games (Ultimate Mobile): snapshots are files under Host.CloudFolder.
using System;
using System.Collections.Generic;
using System.IO;
using SA.Common.Pattern;
using UnityEngine;

public class GP_SnapshotMeta
{
    public string Title = "";
    public string Description = "";
    public long LastModifiedTimestamp;
    public long TotalPlayedTime;
}

public class GP_Snapshot
{
    public byte[] bytes = new byte[0];
    public GP_SnapshotMeta meta = new GP_SnapshotMeta();
}

public class GP_SpanshotLoadResult
{
    public bool IsSucceeded;
    public string Message = "";
    public GP_Snapshot Snapshot;
}

public class GooglePlaySavedGamesManager : Singleton<GooglePlaySavedGamesManager>
{
    public static event Action<GP_SpanshotLoadResult> ActionGameSaveLoaded;
    public static event Action<GP_SpanshotLoadResult> ActionGameSaveResult;
    static GooglePlaySavedGamesManager() { Host.WorldReset += () => { ActionGameSaveLoaded = null; ActionGameSaveResult = null; }; }

    static string FileOf(string name)
    {
        foreach (char c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
        return Path.Combine(Host.CloudFolder, name + ".snapshot");
    }

    /// <summary>
    /// coverImage is ignored and never written, whereas Google Play stores it as the snapshot's
    /// cover.
    /// </summary>
    public void CreateNewSnapshot(string name, string description, Texture2D coverImage, byte[] spanshotData, long PlayedTime)
    {
        var s = new GP_Snapshot { bytes = spanshotData ?? new byte[0] };
        s.meta = new GP_SnapshotMeta { Title = name, Description = description ?? "", TotalPlayedTime = PlayedTime,
            LastModifiedTimestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
        var r = new GP_SpanshotLoadResult { Snapshot = s };
        try
        {
            Directory.CreateDirectory(Host.CloudFolder);
            using (var w = new BinaryWriter(File.Create(FileOf(name))))
            {
                w.Write(s.meta.Title); w.Write(s.meta.Description); w.Write(s.meta.TotalPlayedTime);
                w.Write(s.meta.LastModifiedTimestamp); w.Write(s.bytes.Length); w.Write(s.bytes);
            }
            r.IsSucceeded = true; r.Message = "Snapshot saved: " + name;
        }
        catch (Exception e) { r.Message = "Snapshot not saved: " + e.Message; }
        // The result is raised synchronously inside CreateNewSnapshot; the real service reports it
        // asynchronously.
        ActionGameSaveResult?.Invoke(r);
    }

    public void LoadSpanshotByName(string name)
    {
        var r = new GP_SpanshotLoadResult();
        try
        {
            using (var rd = new BinaryReader(File.OpenRead(FileOf(name))))
            {
                var m = new GP_SnapshotMeta { Title = rd.ReadString(), Description = rd.ReadString(),
                    TotalPlayedTime = rd.ReadInt64(), LastModifiedTimestamp = rd.ReadInt64() };
                r.Snapshot = new GP_Snapshot { meta = m, bytes = rd.ReadBytes(rd.ReadInt32()) };
            }
            r.IsSucceeded = true; r.Message = "Snapshot loaded: " + name;
        }
        catch (Exception e) when (e is FileNotFoundException || e is DirectoryNotFoundException)
        {
            r.Snapshot = new GP_Snapshot { meta = new GP_SnapshotMeta { Title = name } };
            r.IsSucceeded = true; r.Message = "New empty snapshot: " + name;
        }
        catch (Exception e) { r.Message = "Snapshot unreadable: " + e.Message; }
        // Likewise raised synchronously inside the call, not after an asynchronous load.
        ActionGameSaveLoaded?.Invoke(r);
    }
}

public class GK_Error
{
    public string Message = "";
}

public class GK_SavedGame
{
    public DateTime ModificationDate;
    public byte[] Data = new byte[0];
    public event Action<GK_SaveDataLoaded> ActionDataLoaded;
    /// <summary>
    /// Raises ActionDataLoaded at once with the Data already held; GameKit fetches saved-game data
    /// asynchronously.
    /// </summary>
    public void LoadData() => ActionDataLoaded?.Invoke(new GK_SaveDataLoaded { SavedGame = this });
}

public class GK_FetchResult
{
    public bool IsSucceeded;
    public GK_Error Error;
    public List<GK_SavedGame> SavedGames = new List<GK_SavedGame>();
}

public class GK_SaveDataLoaded
{
    public GK_SavedGame SavedGame;
}

public class GK_SaveResult
{
    public bool IsSucceeded;
    public GK_Error Error;
}

public static class SA_StatusBar
{
    public static string text { get; set; } = "";
}
