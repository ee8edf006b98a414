// The tests' way into the game: a fresh world with its own data folder, run from start to main, then commands as a player types them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each instance owns a fresh data folder and cloud folder, deleted on Dispose. Tests run one at a
/// time because the game's state is static and one game runs at a time.
/// </summary>
public sealed class Play : IDisposable
{
    public readonly string Data, Cloud;
    public readonly List<string> Log = new List<string>();

    public Play(string data = null, string cloud = null)
    {
        // A new Guid per instance means no saved data carries over from another test, unless a
        // test passes its own folder.
        Data = data ?? Path.Combine(Path.GetTempPath(), "forgecraft-test-" + Guid.NewGuid().ToString("N"));
        Cloud = cloud ?? Data + "-cloud";
        Launch();
    }

    // Starts the game anew on the same data (a relaunch), and runs it to the main scene.
    public void Launch()
    {
        Game.Setup(Data, Cloud);
        // The earlier sink is captured first so every line still reaches it while also being kept
        // in Log for Dispose.
        var say = Host.Log;
        Host.Log = s => { Log.Add(s); say(s); };
        // The limit of 300 frames keeps a launch that never reaches "main" from hanging; the loop
        // just stops and the run goes on.
        for (int i = 0; i < 300 && SceneManager.GetActiveScene().name != "main"; i++) Host.Frame();
        Host.Run(1);
    }

    // Runs each command line; returns all they printed.
    public string Do(params string[] lines) => string.Concat(lines.Select(Commands.Execute));

    // Taps the debug panel's buttons: the menu icon, Debug, each button, then closes both panels.
    public string Debug(params string[] buttons) => Do(new[] { "tap Canvas/Icons/MenuIcon", "tap Canvas/MenuPanel/Main/DebugButton" }
        .Concat(buttons.Select(b => "tap Canvas/DebugPanel/" + b)).Concat(new[] { "tap Canvas/DebugPanel/Close", "tap Canvas/MenuPanel/Main/Close" }).ToArray());

    // Plays the tutorial through: forge, skill, hire assistant 1, 50 gold by forging, the first Seller, recipe 0 to level 2.
    // Debug gold pays the upgrades; assistant 1 and its Seller then earn 1 gold/s.
    public Play Tutorial()
    {
        Do(Enumerable.Repeat("tap Canvas/ForgeButton", 30).ToArray());
        Do("tap Canvas/MenuBar/Btn1", "tap Canvas/ActionsPanel/UpgradesPanel/Upgrade0/Upgrade", "tap Canvas/ActionsPanel/UpgradesPanel/Upgrade1/Upgrade");
        Debug("AddGold");
        Do(Enumerable.Repeat("tap Canvas/ForgeButton", 15).ToArray());
        Do("tap Canvas/MenuBar/Btn3", "tap Canvas/ActionsPanel/PowerUpsPanel/PowerUp0/Buy", "tap Canvas/MenuBar/Btn2", "tap Canvas/ActionsPanel/RecipesPanel/Recipe0/Upgrade");
        Assert.StartsWith("Tutorial complete!", Text("Canvas/TutorialPanel/Text"));
        return this;
    }

    public string Text(string path) => Commands.Text(path);

    public GameObject Find(string path) => Commands.Find(path);

    public void Dispose()
    {
        // Faults are gathered before cleanup, and the folders are deleted before the assert, so a
        // failing assert still removes them.
        var faults = Log.Where(l => l.StartsWith("Exception:") || l.StartsWith("Error:")).ToList();
        // IOException is ignored so a folder that cannot be removed does not hide the fault check
        // below.
        try { Directory.Delete(Data, true); Directory.Delete(Cloud, true); } catch (IOException) { }
        Assert.Empty(faults);
    }
}
