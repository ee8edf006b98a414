// Stand-in for Unity's engine: Time, Screen, Input, Debug, Application, PlayerPrefs, Resources, scenes, AndroidJavaObject, WWW.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Time
    {
        internal static double t, realtime;
        static float scale = 1;
        public static float time => (float)t;
        public static float realtimeSinceStartup => (float)realtime;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        public static float timeScale { get => scale; set => scale = Math.Max(0, value); }
        internal static void Reset() { t = realtime = 0; scale = 1; deltaTime = unscaledDeltaTime = 0; frameCount = 0; }
        internal static void Advance()
        {
            unscaledDeltaTime = Host.FrameTime; deltaTime = Host.FrameTime * scale;
            t += deltaTime; frameCount++;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 720 by 1280 unless the host changes it. Unity reports the real screen size.
        /// </summary>
        public static int width { get; internal set; } = 720;
        public static int height { get; internal set; } = 1280;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended }
    public enum KeyCode { None = 0, Escape = 27 }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
        public int fingerId { get; set; }
    }

    public static class Input
    {
        internal static Queue<(TouchPhase, Vector2)> queue = new Queue<(TouchPhase, Vector2)>();
        internal static HashSet<KeyCode> pending = new HashSet<KeyCode>();
        static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static Touch cur;
        static bool has, down;
        static Vector2 last;
        internal static void Reset() { queue.Clear(); pending.Clear(); keys.Clear(); has = down = false; last = Vector2.zero; }
        internal static void BeginFrame()
        {
            keys = pending; pending = new HashSet<KeyCode>();
            has = down;
            if (queue.Count > 0)
            {
                var (ph, p) = queue.Dequeue();
                cur = new Touch { phase = ph, position = p };
                last = p; has = true; down = ph == TouchPhase.Began || ph == TouchPhase.Moved || ph == TouchPhase.Stationary;
            }
            else if (down) cur = new Touch { phase = TouchPhase.Stationary, position = last };
        }
        /// <summary>
        /// At most one touch, taken from the host queue at one event per frame. Unity reports every
        /// finger.
        /// </summary>
        public static int touchCount => has ? 1 : 0;
        public static Touch GetTouch(int index) => has && index == 0 ? cur : throw new ArgumentException("Index out of bounds.");
        public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
    }

    public static class Debug
    {
        static void Out(string prefix, object m) => Host.Log?.Invoke(prefix + (m?.ToString() ?? "Null"));
        public static void Log(object message) => Out("", message);
        public static void LogWarning(object message) => Out("Warning: ", message);
        public static void LogError(object message) => Out("Error: ", message);
        public static void LogException(Exception exception) => Out("Exception: ", exception);
    }

    public static class Application
    {
        /// <summary>
        /// Only raises a flag for the host, whereas Unity closes the player.
        /// </summary>
        public static void Quit() => Host.QuitRequested = true;
        public static void OpenURL(string url) => Host.Log?.Invoke("OpenURL: " + url);
    }

    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> d = new Dictionary<string, object>();
        static string FilePath => Host.DataFolder == null ? null : Path.Combine(Host.DataFolder, "playerprefs.txt");
        static string Esc(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        static string Unesc(string s)
        {
            var b = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { b.Append(s[i]); continue; }
                char c = s[++i];
                b.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return b.ToString();
        }
        internal static void Load()
        {
            d.Clear();
            if (FilePath == null || !File.Exists(FilePath)) return;
            foreach (var line in File.ReadAllLines(FilePath))
            {
                var p = line.Split('\t');
                if (p.Length != 3) continue;
                string k = Unesc(p[1]), v = Unesc(p[2]);
                d[k] = p[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture) : p[0] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
            }
        }
        public static void Save()
        {
            if (FilePath == null) return;
            File.WriteAllLines(FilePath, d.Select(kv => (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" + Esc(kv.Key) + "\t" +
                Esc(kv.Value is float f ? f.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
        }
        /// <summary>
        /// Every set writes the file at once. Unity keeps changes in memory until Save or quit.
        /// </summary>
        static void Set(string k, object v) { d[k] = v; Save(); }
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static string GetString(string key, string defaultValue = "") => d.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => d.ContainsKey(key);
    }

    public static class Resources
    {
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var all = Engine.FindAll(type, true).ToList();
            var a = Array.CreateInstance(type, all.Count);
            for (int i = 0; i < all.Count; i++) a.SetValue(all[i], i);
            return (Object[])a;
        }
    }

    public class AndroidJavaObject : IDisposable
    {
        readonly string cls;
        public AndroidJavaObject(string className, params object[] args) { cls = className; }
        public T CallStatic<T>(string methodName, params object[] args)
        {
            // Only this call is answered, using the host's uptime in milliseconds. Any other call
            // throws.
            if (cls == "android.os.SystemClock" && methodName == "elapsedRealtime") return (T)(object)(long)(Host.Uptime * 1000);
            throw new NotSupportedException($"AndroidJavaObject {cls}.{methodName} is not available");
        }
        public void Dispose() { }
    }

    public sealed class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseProxy = true, Proxy = HttpClient.DefaultProxy }) { Timeout = TimeSpan.FromSeconds(5) };
        readonly Task task;
        public string url { get; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        /// <summary>
        /// Blocks for up to one frame's time on each check, unlike Unity's WWW, which never blocks.
        /// </summary>
        public override bool keepWaiting => !task.Wait(TimeSpan.FromSeconds(Host.FrameTime));
        public WWW(string url) { this.url = url; task = Get(); }
        async Task Get()
        {
            try
            {
                using (var r = await http.GetAsync(url).ConfigureAwait(false))
                {
                    bytes = await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!r.IsSuccessStatusCode) error = (int)r.StatusCode + " " + r.ReasonPhrase;
                }
            }
            catch (Exception e) { error = e is TaskCanceledException ? "Request timeout" : e.Message; }
        }
        public void Dispose() { }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static int Index(string name)
        {
            int i = Engine.scenes.FindIndex(s => s.name == name);
            if (i < 0) Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
            return i;
        }
        public static void LoadScene(string sceneName) { int i = Index(sceneName); if (i >= 0) Engine.LoadScene(i, null); }
        public static void LoadScene(int sceneBuildIndex) => Engine.LoadScene(sceneBuildIndex, null);
        public static AsyncOperation LoadSceneAsync(string sceneName) { var op = new AsyncOperation(); int i = Index(sceneName); if (i >= 0) Engine.LoadScene(i, op); return op; }
        public static Scene GetActiveScene() => new Scene { buildIndex = Engine.activeScene, name = Engine.activeScene >= 0 ? Engine.scenes[Engine.activeScene].name : "" };
    }
}
