// The player: the host's part of ForgeCraft. Builds the scenes, runs frames, turns typed commands into taps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static int Main()
    {
        // Setup calls UseLoopbackProxy again, so a world built without Main gets the same proxy.
        Game.UseLoopbackProxy();
        // The data folder comes from FORGECRAFT_DATA when it is set and not empty; otherwise it is
        // a forgecraft-data folder under the current directory.
        var data = Environment.GetEnvironmentVariable("FORGECRAFT_DATA");
        if (string.IsNullOrEmpty(data)) data = Path.Combine(Directory.GetCurrentDirectory(), "forgecraft-data");
        // Echo is set before Setup, so lines logged while the world is built already reach the
        // console.
        Commands.Echo = Console.WriteLine;
        Game.Setup(data);
        // Both waits go through Execute, so the texts that have appeared are printed twice before
        // the first prompt: once after a hundredth of a second and again after one more second.
        Commands.Execute("wait 0.01");
        Commands.Execute("wait 1");
        string line;
        // The loop ends on the quit command, when the host reports that the game quit, or at the
        // end of input. The read happens only while neither quit flag is set.
        while (!Commands.Quit && !Host.QuitRequested && (line = Console.ReadLine()) != null)
        {
            // With piped input, each non-blank line is printed with a prompt mark so the
            // transcript shows what was run. Blank lines are still executed.
            if (Console.IsInputRedirected && line.Trim() != "") Console.WriteLine("> " + line);
            Commands.Execute(line);
        }
        if (Host.QuitRequested) Console.WriteLine("(the game quit)");
        return 0;
    }
}

public static class Game
{
    /// <summary>
    /// Seven products are registered on every Setup. Their order lines up with the seven price
    /// texts the main scene hands to PurchaseManager: rubies at 0-2, the double perk at 3 and
    /// tickets at 4-6.
    /// </summary>
    public static readonly (string id, string price)[] Store =
    {
        (Purchaser.productID_rubypack_small, "$0.99"), (Purchaser.productID_rubypack_medium, "$2.49"),
        (Purchaser.productID_rubypack_big, "$6.99"), (Purchaser.productID_perk_double, "$1.99"),
        (Purchaser.productID_ticketspack_small, "$0.99"), (Purchaser.productID_ticketspack_medium, "$1.99"),
        (Purchaser.productID_ticketspack_big, "$3.99"),
    };

    public static void UseLoopbackProxy()
    {
        var p = Environment.GetEnvironmentVariable("FORGECRAFT_HTTP_PROXY");
        // An empty or unset FORGECRAFT_HTTP_PROXY falls back to a fixed loopback address. Either
        // way, any http_proxy already in the environment is overwritten.
        Environment.SetEnvironmentVariable("http_proxy", string.IsNullOrEmpty(p) ? "http://127.0.0.1:9" : p);
    }

    // A fresh world: data folder, portrait screen, the four scenes, the store catalogue, start loading.
    public static void Setup(string dataFolder, string cloudFolder = null)
    {
        UseLoopbackProxy();
        Host.NewWorld(dataFolder, cloudFolder);
        // Host log lines go through Say, so they land in the same buffer that Execute returns.
        Host.Log = Commands.Say;
        Host.SetScreen(720, 1280);
        Host.RegisterScene("start", Scenes.StartScene);
        Host.RegisterScene("main", Scenes.MainScene);
        Host.RegisterScene("runner", Scenes.RunnerScene);
        Host.RegisterScene("jumper", Scenes.JumperScene);
        foreach (var (id, price) in Store) UM_InAppPurchaseManager.RegisterProduct(id, price);
        // Reset empties the record of shown texts, so the first Changes reports every text on
        // screen. It also clears a quit left from an earlier world.
        Commands.Reset();
        SceneManager.LoadScene(0);
    }
}

public static class Commands
{
    public static Action<string> Echo;       // where lines go as they come (the console); null in tests
    public static float Settle = 0.5f;       // seconds of frames run after each action
    public static bool Quit { get; private set; }
    /// <summary>
    /// output collects the lines of one Execute call. shown is the path-to-text map from the last
    /// Changes, and the next call compares against it.
    /// </summary>
    static readonly StringBuilder output = new StringBuilder();
    static Dictionary<string, string> shown = new Dictionary<string, string>();

    public static void Reset()
    {
        shown = new Dictionary<string, string>();
        Quit = false;
    }

    public static void Say(string s)
    {
        output.AppendLine(s);
        Echo?.Invoke(s);
    }

    // Runs one command line, then prints the texts that changed on screen; returns all it printed.
    public static string Execute(string line)
    {
        output.Clear();
        // The line splits into the command word and the rest, at most two pieces, so the argument
        // keeps its own spaces. For example, "swipe 1 2 3 4" gives "swipe" and "1 2 3 4".
        var a = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return "";
        string arg = a.Length > 1 ? a[1].Trim() : "";
        try
        {
            // When Run returns false (refusals, show, quit, usage), the screen is not scanned.
            // After success or an exception, Changes runs.
            if (!Run(a[0].ToLowerInvariant(), arg)) return output.ToString();
        }
        catch (Exception e)
        {
            // Any parse or lookup failure ends here, such as a swipe with fewer than four numbers
            // or an unknown key name. The screen is still scanned afterwards.
            Say("error: " + e.GetType().Name + ": " + e.Message);
        }
        Changes();
        return output.ToString();
    }

    /// <summary>
    /// Returns true when the command acted. Commands that break out of the switch also run Settle
    /// seconds of frames, so the game reacts before the screen is read.
    /// </summary>
    static bool Run(string cmd, string arg)
    {
        switch (cmd)
        {
            case "tap":
            {
                var b = Get<Button>(arg);
                if (b == null) return false;
                // A tap is refused when the button is inactive in the hierarchy, not interactable
                // or disabled. Otherwise only onClick is invoked.
                if (!b.gameObject.activeInHierarchy || !b.interactable || !b.enabled)
                {
                    Say("refused: " + arg + (b.gameObject.activeInHierarchy ? " is not interactable" : " is inactive"));
                    return false;
                }
                b.onClick.Invoke();
                break;
            }
            case "touch":
            {
                var go = Find(arg);
                if (go == null) { Say("no object " + arg); return false; }
                // UI objects are touched at their transform position as it stands. Other objects
                // are projected from world space through the main camera to a screen point.
                var p = go.GetComponent<RectTransform>() != null ? go.transform.position : Camera.main.WorldToScreenPoint(go.transform.position);
                Host.Touch(new Vector2(p.x, p.y));
                break;
            }
            case "swipe":
            {
                var f = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                Host.Swipe(new Vector2(f[0], f[1]), new Vector2(f[2], f[3]));
                break;
            }
            case "slide":
            {
                // The value follows the last space, so the path may contain spaces. For example,
                // "slide A/B C 0.5" sets "A/B C" to 0.5.
                int sp = arg.LastIndexOf(' ');
                var s = sp < 0 ? null : Get<Slider>(arg.Substring(0, sp));
                if (s == null) { if (sp < 0) Say("usage: slide PATH VALUE"); return false; }
                if (!s.gameObject.activeInHierarchy || !s.interactable) { Say("refused: " + arg.Substring(0, sp) + " is inactive or not interactable"); return false; }
                float v = float.Parse(arg.Substring(sp + 1), CultureInfo.InvariantCulture);
                s.value = v;
                break;
            }
            case "key":
                Host.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
                break;
            case "wait":
                // wait and pause skip Settle but still return true, so changes are reported.
                // resume falls through to Settle.
                Host.Run(float.Parse(arg, CultureInfo.InvariantCulture));
                return true;
            case "pause":
                Host.Pause();
                return true;
            case "resume":
                Host.Resume();
                break;
            case "show":
                Show(arg);
                // show prints its own listing and returns false, so Changes does not reprint the
                // same texts. shown stays as it was.
                return false;
            case "quit":
                Quit = true;
                return false;
            default:
                Say("commands: tap PATH | touch PATH | swipe X1 Y1 X2 Y2 | slide PATH VALUE | key Escape | wait SECONDS | pause | resume | show [PATH] | quit");
                return false;
        }
        Host.Run(Settle);
        return true;
    }

    static T Get<T>(string path) where T : Component
    {
        var go = Find(path);
        var c = go == null ? null : go.GetComponent<T>();
        if (c == null) Say(go == null ? "no object " + path : path + " has no " + typeof(T).Name);
        return c;
    }

    // The object at PATH: names from the scene root joined by '/' (inactive ones included).
    public static GameObject Find(string path)
    {
        // The path splits once: the first segment names a root and the rest goes to
        // Transform.Find, which also reaches inactive children. "A/B/C" becomes "A" and "B/C".
        // Among roots sharing a name, the first one holding the rest wins.
        var parts = path.Split('/', 2);
        foreach (var r in Host.Roots())
        {
            if (r == null || r.name != parts[0]) continue;
            if (parts.Length == 1) return r;
            var t = r.transform.Find(parts[1]);
            if (t != null) return t.gameObject;
        }
        return null;
    }

    public static string Text(string path)
    {
        var go = Find(path);
        var t = go == null ? null : go.GetComponentInChildren<Text>(true);
        return t == null ? null : t.text;
    }

    /// <summary>
    /// Builds the full path from the root in the form Find accepts, so a printed path can be typed
    /// back.
    /// </summary>
    public static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

    static bool Visible(Transform t)
    {
        if (!t.gameObject.activeInHierarchy) return false;
        // Only UI elements below a root are checked against the screen, with a one-pixel margin.
        // Root canvases and 3D objects skip this test.
        if (t is RectTransform && t.parent != null)
        {
            var p = t.position;
            if (p.x < -1 || p.y < -1 || p.x > UnityEngine.Screen.width + 1 || p.y > UnityEngine.Screen.height + 1) return false;
        }
        // A zero x or y scale on the object or any ancestor hides it, even when everything is
        // active.
        for (; t != null; t = t.parent) if (t.localScale.x == 0 || t.localScale.y == 0) return false;
        return true;
    }

    static IEnumerable<T> All<T>(string under) where T : Component
    {
        // With no path, every root is searched. An unknown path yields nothing rather than an
        // error.
        var roots = string.IsNullOrEmpty(under) ? Host.Roots().Where(r => r != null) : new[] { Find(under) }.Where(r => r != null);
        return roots.SelectMany(r => r.GetComponentsInChildren<T>(true)).Where(c => c != null && Visible(c.transform));
    }

    // The texts on screen now: path -> text.
    public static Dictionary<string, string> OnScreen()
    {
        var d = new Dictionary<string, string>();
        // Disabled Text components are skipped. Immediate GUI labels get the keys GUI0, GUI1 and
        // so on, by their index in the host's list.
        foreach (var t in All<Text>(null)) if (t.enabled) d[PathOf(t.transform)] = t.text ?? "";
        for (int i = 0; i < Host.GuiLabels.Count; i++) d["GUI" + i] = Host.GuiLabels[i];
        return d;
    }

    static string Flat(string s) => (s ?? "").Replace("\r", "").Replace("\n", " | ");

    // Prints the texts that changed (or appeared) since the last look.
    public static void Changes()
    {
        var now = OnScreen();
        // Only new or changed entries are printed. Texts that vanished go unreported, because the
        // whole map is then replaced.
        foreach (var kv in now)
            if (!shown.TryGetValue(kv.Key, out var old) || old != kv.Value) Say(kv.Key + ": " + Flat(kv.Value));
        shown = now;
    }

    static void Show(string under)
    {
        var at = string.IsNullOrEmpty(under) ? null : Find(under);
        if (at == null && !string.IsNullOrEmpty(under)) { Say("no object " + under); return; }
        // A path that is given but hidden is refused, so show never lists the contents of a hidden
        // panel.
        if (at != null && !Visible(at.transform)) { Say(under + " is not on screen"); return; }
        foreach (var t in All<Text>(under)) if (t.enabled) Say(PathOf(t.transform) + ": " + Flat(t.text));
        foreach (var b in All<Button>(under))
            if (b.interactable)
            {
                var img = b.GetComponent<Image>();
                Say("[tap] " + PathOf(b.transform) + (img != null && img.sprite != null ? " <" + img.sprite.name + ">" : ""));
            }
        // Interactable sliders are marked as slidable and the others as bars, with the value to at
        // most three decimals.
        foreach (var s in All<Slider>(under)) Say((s.interactable ? "[slide] " : "[bar] ") + PathOf(s.transform) + " = " + s.value.ToString("0.###", CultureInfo.InvariantCulture));
        foreach (var c in All<Collider>(under))
            if (!c.isTrigger) Say("[touch] " + PathOf(c.transform) + " @ " + c.transform.position.ToString());
    }
}
