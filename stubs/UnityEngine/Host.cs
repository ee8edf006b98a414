// Stand-in for Unity's engine: the host entry (not Unity API) and the headless engine loop behind it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class Host
    {
        public static event Action WorldReset;
        public static string DataFolder { get; private set; }
        public static string CloudFolder { get; private set; }
        public static float FrameTime => 1f / 30f;
        public static bool Paused { get; private set; }
        public static double Uptime { get; private set; }
        public static bool QuitRequested { get; set; }
        public static Action<string> Log = Console.WriteLine;

        public static void NewWorld(string dataFolder, string cloudFolder = null)
        {
            foreach (var go in Roots().ToList()) Engine.DestroyNow(go);
            Engine.Reset();
            Time.Reset();
            Input.Reset();
            Physics.Reset();
            DG.Tweening.DOTween.Reset();
            EventSystem.Reset();
            Paused = false; QuitRequested = false;
            DataFolder = Path.GetFullPath(dataFolder);
            CloudFolder = Path.GetFullPath(cloudFolder ?? DataFolder.TrimEnd('/', '\\') + "-cloud");
            Directory.CreateDirectory(DataFolder);
            Directory.CreateDirectory(CloudFolder);
            PlayerPrefs.Load();
            WorldReset?.Invoke();
        }

        public static void RegisterScene(string name, Action build) => Engine.scenes.Add((name, build));
        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }
        public static IReadOnlyList<string> GuiLabels => GUI.drawn;
        public static IEnumerable<GameObject> Roots() => Engine.objects.Where(g => !g.dead && g.transform._parent == null).ToList();

        public static void Frame()
        {
            // Real time moves by a fixed 1/30 s per Frame call, whatever the wall clock does,
            // while Unity's realtime follows the clock.
            Time.realtime += FrameTime; Uptime += FrameTime;
            if (!Paused) Engine.Frame();
        }

        public static void Run(float seconds)
        {
            int n = (int)Math.Ceiling(seconds / FrameTime - 1e-4);
            for (int i = 0; i < n; i++) Frame();
        }

        public static void Pause() { if (Paused) return; Engine.Broadcast(true); Paused = true; }
        public static void Resume() { if (!Paused) return; Paused = false; Engine.Broadcast(false); }

        public static void TouchBegin(Vector2 screenPos) => Input.queue.Enqueue((TouchPhase.Began, screenPos));
        public static void TouchMove(Vector2 screenPos) => Input.queue.Enqueue((TouchPhase.Moved, screenPos));
        public static void TouchEnd(Vector2 screenPos) => Input.queue.Enqueue((TouchPhase.Ended, screenPos));
        public static void Touch(Vector2 p) { TouchBegin(p); Frame(); TouchEnd(p); Frame(); }
        public static void Swipe(Vector2 a, Vector2 b) { TouchBegin(a); Frame(); TouchMove(b); Frame(); TouchEnd(b); Frame(); }
        public static void PressKey(KeyCode k) => Input.pending.Add(k);

        public static Rect ScreenRect(RectTransform rt)
        {
            Transform root = rt;
            for (var t = rt._parent; t != null; t = t._parent) if (t is RectTransform) root = t;
            Vector3 off = rt.position - root.position, s = rt.lossyScale;
            float w = Math.Abs(rt.sizeDelta.x * s.x), h = Math.Abs(rt.sizeDelta.y * s.y);
            return new Rect(Screen.width / 2f + off.x - w * rt.pivot.x, Screen.height / 2f + off.y - h * rt.pivot.y, w, h);
        }
    }

    internal static class Engine
    {
        internal enum M { Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationPause, OnTriggerEnter, OnCollisionEnter, FixedUpdate }
        internal sealed class Inv { public MonoBehaviour owner; public string name; public float at, rate; public bool done; }
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>(), unstarted = new List<MonoBehaviour>();
        static readonly Dictionary<M, List<MonoBehaviour>> phase = new[] { M.Update, M.LateUpdate, M.OnGUI, M.FixedUpdate }.ToDictionary(m => m, m => new List<MonoBehaviour>());
        static bool dirty;
        internal static List<Component> others = new List<Component>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Inv> invokes = new List<Inv>();
        internal static List<(string name, Action build)> scenes = new List<(string, Action)>();
        static List<(Object o, float at)> destroys = new List<(Object, float)>();
        internal static int activeScene = -1, pendingScene = -1, suspend;
        internal static AsyncOperation pendingOp;
        internal static bool building, eof;
        static readonly Dictionary<Type, (MethodInfo mi, bool arg)[]> cache = new Dictionary<Type, (MethodInfo, bool)[]>();
        static readonly Dictionary<(Type, string), MethodInfo> named = new Dictionary<(Type, string), MethodInfo>();

        internal static void Reset()
        {
            objects.Clear(); behaviours.Clear(); unstarted.Clear(); foreach (var l in phase.Values) l.Clear(); others.Clear(); coroutines.Clear(); invokes.Clear(); scenes.Clear(); destroys.Clear();
            activeScene = pendingScene = -1; pendingOp = null; building = eof = false; suspend = 0;
        }

        internal static MethodInfo Method(Type t, string name, int argc)
        {
            if (argc == 0 && named.TryGetValue((t, name), out var found)) return found;
            MethodInfo r = null;
            for (var b = t; b != null && b != typeof(MonoBehaviour) && r == null; b = b.BaseType)
                r = b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && (argc < 0 ? m.GetParameters().Length <= 1 : m.GetParameters().Length == argc));
            if (argc == 0) named[(t, name)] = r;
            return r;
        }

        internal static bool Has(MonoBehaviour mb, M m) => Methods(mb.GetType())[(int)m].mi != null;
        static (MethodInfo mi, bool arg)[] Methods(Type t)
        {
            if (!cache.TryGetValue(t, out var a))
                cache[t] = a = Enum.GetNames(typeof(M)).Select(n => Method(t, n, -1)).Select(mi => (mi, mi != null && mi.GetParameters().Length == 1)).ToArray();
            return a;
        }

        internal static void Call(MonoBehaviour mb, M m, object arg = null)
        {
            var (mi, hasArg) = Methods(mb.GetType())[(int)m];
            if (mi != null) Invoke(mb, mi, hasArg ? new[] { arg } : null);
        }

        internal static void Invoke(MonoBehaviour mb, MethodInfo mi, object[] args)
        {
            try { if (mi.Invoke(mb, args) is IEnumerator e) mb.StartCoroutine(e); }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); }
        }

        static bool Live(MonoBehaviour mb) => !mb.dead && mb.gameObject != null && mb.gameObject.activeInHierarchy;

        internal static void Wake(MonoBehaviour mb)
        {
            if (!Live(mb)) return;
            if (!mb.awoken) { mb.awoken = true; Call(mb, M.Awake); }
            if (mb.enabled && !mb.onEnabled && Live(mb)) { mb.onEnabled = true; Call(mb, M.OnEnable); }
        }

        static void Disable(MonoBehaviour mb) { if (mb.onEnabled) { mb.onEnabled = false; Call(mb, M.OnDisable); } }

        internal static void Added(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                behaviours.Add(mb);
                bool any = Has(mb, M.Start);
                foreach (var kv in phase) if (Has(mb, kv.Key)) { kv.Value.Add(mb); any = true; }
                if (any) unstarted.Add(mb); else mb.started = true;
                if (!building && suspend == 0) Wake(mb);
            }
            else others.Add(c);
        }

        internal static void ActivationChanged(GameObject go, bool nowActive)
        {
            if (building || suspend > 0) return;
            foreach (var t in go.transform.Subtree().ToList())
                foreach (var mb in t.gameObject.comps.OfType<MonoBehaviour>().ToList())
                    if (nowActive) Wake(mb); else Disable(mb);
            if (!nowActive) foreach (var c in coroutines) if (c.owner.gameObject == null || !c.owner.gameObject.activeInHierarchy) c.done = true;
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (building || suspend > 0 || !mb.awoken || !Live(mb)) return;
            if (mb.enabled) Wake(mb); else Disable(mb);
        }

        internal static RectTransform ToRect(GameObject go)
        {
            var old = go.transform;
            if (old is RectTransform r) return r;
            var rt = new RectTransform { gameObject = go, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale, _parent = old._parent, kids = old.kids };
            foreach (var k in rt.kids) k._parent = rt;
            if (old._parent != null) old._parent.kids[old._parent.kids.IndexOf(old)] = rt;
            go.comps[0] = rt; go.transform = rt; old.dead = true;
            return rt;
        }

        internal static void Destroy(Object o, float t) { if ((object)o != null) destroys.Add((o, Time.time + t)); }

        static void ProcessDestroys()
        {
            var due = destroys.Where(d => d.at <= Time.time).ToList();
            destroys.RemoveAll(d => d.at <= Time.time);
            foreach (var d in due) DestroyNow(d.o);
        }

        internal static void DestroyNow(Object o)
        {
            if (!Object.Alive(o)) return;
            dirty = true;
            if (o is GameObject go)
            {
                var sub = go.transform.Subtree().ToList();
                var mbs = sub.SelectMany(t => t.gameObject.comps.OfType<MonoBehaviour>()).ToList();
                foreach (var mb in mbs) Disable(mb);
                foreach (var mb in mbs) if (mb.awoken) Call(mb, M.OnDestroy);
                go.transform._parent?.kids.Remove(go.transform);
                go.transform._parent = null;
                foreach (var t in sub) { t.gameObject.dead = true; foreach (var c in t.gameObject.comps) c.dead = true; }
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb) { Disable(mb); if (mb.awoken) Call(mb, M.OnDestroy); }
                c.gameObject.comps.Remove(c);
                c.dead = true;
            }
            else o.dead = true;
        }

        internal static IEnumerable<Object> FindAll(Type t, bool inactive) =>
            objects.Where(g => !g.dead && (inactive || g.activeInHierarchy)).SelectMany(g => new Object[] { g }.Concat(g.comps))
                .Where(o => !o.dead && t.IsInstanceOfType(o)).ToList();

        internal static T Instantiate<T>(T original, Transform parent, (Vector3 pos, Quaternion rot) at) where T : Object
        {
            var src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null) { var a = (T)original.CloneRaw(); a.name = original.name + "(Clone)"; return a; }
            var map = new Dictionary<Object, Object>();
            suspend++;
            GameObject root;
            try
            {
                root = CloneTree(src.transform, map);
                root.name = src.name + "(Clone)";
                foreach (var kv in map.ToList()) if (kv.Key is Component c && !(c is Transform)) Remap(c, (Component)kv.Value, map);
                var rt = root.transform;
                rt.SetParent(parent, false); rt.position = at.pos; rt.rotation = at.rot;
            }
            finally { suspend--; }
            if (!building && suspend == 0)
                foreach (var t in root.transform.Subtree().ToList()) foreach (var mb in t.gameObject.comps.OfType<MonoBehaviour>().ToList()) Wake(mb);
            return original is GameObject ? (T)(Object)root : (T)map[original];
        }

        static GameObject CloneTree(Transform st, Dictionary<Object, Object> map)
        {
            var s = st.gameObject;
            var go = new GameObject(s.name) { tag = s.tag };
            go.active = s.active;
            map[s] = go;
            var t = go.transform;
            if (st is RectTransform sr)
            {
                var r = ToRect(go); t = r;
                r.sizeDelta = sr.sizeDelta; r.pivot = sr.pivot;
            }
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            map[st] = t;
            foreach (var c in s.comps.Where(c => !(c is Transform) && !c.dead).ToList())
            {
                var n = c is MonoBehaviour && c.GetType().Assembly != typeof(Object).Assembly
                    ? (Component)Activator.CreateInstance(c.GetType(), true) : (Component)c.CloneRaw();
                n.gameObject = go; n.dead = false;
                map[c] = n;
                go.comps.Add(n);
                Added(n);
            }
            foreach (var k in st.kids.ToList())
            {
                var kt = CloneTree(k, map).transform;
                kt._parent = t; t.kids.Add(kt);
            }
            return go;
        }

        static void Remap(Component orig, Component n, Dictionary<Object, Object> map)
        {
            bool engine = n.GetType().Assembly == typeof(Object).Assembly;
            for (var t = n.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool own = f.DeclaringType.Assembly == typeof(Object).Assembly;
                    if (!engine && !own && !(f.IsPublic && !f.IsDefined(typeof(NonSerializedAttribute))) && !f.IsDefined(typeof(SerializeField))) continue;
                    f.SetValue(n, Copy(f.GetValue(orig), map));
                }
            if (n is MonoBehaviour mb) mb.awoken = mb.onEnabled = mb.started = false;
        }

        static object Copy(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case Object o: return map.TryGetValue(o, out var m) ? m : o;
                case Events.UnityEventBase e: return e.Clone();
                case Array a:
                    var na = (Array)a.Clone();
                    for (int i = 0; i < na.Length; i++) if (na.GetValue(i) is Object x) na.SetValue(Copy(x, map), i);
                    return na;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var nl = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) nl.Add(Copy(x, map));
                    return nl;
                // Any other reference, such as a nested class or a public Dictionary, is shared
                // between clone and original; Unity's Instantiate deep-copies serializable nested
                // classes and leaves non-serialized types to the clone's own initializers.
                default: return v;
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("Coroutine continue failure: routine is null"); return null; }
            if (!Live(mb))
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{mb.name}' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = mb, root = routine };
            c.stack.Push(routine);
            coroutines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0) { c.done = true; return; }
                var top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); c.done = true; return; }
                if (!more) { c.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator e) { c.stack.Push(e); continue; }
                c.wait = y; c.frame = Time.frameCount; c.atEof = eof;
                if (y is WaitForSeconds w) c.until = Time.time + w.seconds;
                return;
            }
        }

        static bool Ready(Coroutine c)
        {
            if (c.wait is WaitForEndOfFrame) return eof && !(c.atEof && c.frame == Time.frameCount);
            if (eof || c.frame >= Time.frameCount) return false;
            switch (c.wait)
            {
                case WaitForSeconds _: return Time.time >= c.until;
                case Coroutine k: return k.done;
                case AsyncOperation a: return a.isDone;
                default: return true;
            }
        }

        static void RunCoroutines()
        {
            foreach (var c in coroutines.ToList())
            {
                if (c.done) continue;
                if (!Live(c.owner)) { c.done = true; continue; }
                if (Ready(c)) Advance(c);
            }
            coroutines.RemoveAll(c => c.done);
        }

        static void RunInvokes()
        {
            foreach (var i in invokes.ToList())
            {
                for (int guard = 0; !i.done && i.at <= Time.time && guard < 100; guard++)
                {
                    if (!Object.Alive(i.owner)) { i.done = true; break; }
                    if (i.rate > 0) i.at += i.rate; else i.done = true;
                    var mi = Method(i.owner.GetType(), i.name, 0);
                    if (mi == null) { Debug.LogError($"Trying to Invoke method: {i.owner.GetType().Name}.{i.name} couldn't be called."); i.done = true; }
                    else Invoke(i.owner, mi, null);
                }
            }
            invokes.RemoveAll(i => i.done);
        }

        static void Each(M m, Func<MonoBehaviour, bool> when)
        {
            foreach (var mb in phase[m].ToList())
                if (mb.enabled && Live(mb) && when(mb)) Call(mb, m);
        }

        internal static void Broadcast(bool pause)
        {
            foreach (var mb in behaviours.ToList()) if (mb.awoken && Live(mb)) Call(mb, M.OnApplicationPause, pause);
        }

        internal static void Frame()
        {
            Time.Advance();
            Input.BeginFrame();
            if (pendingScene >= 0) ApplyLoad();
            ProcessDestroys();
            foreach (var mb in unstarted.ToList())
                if (mb.awoken && !mb.started && mb.enabled && Live(mb)) { mb.started = true; Call(mb, M.Start); }
            unstarted.RemoveAll(mb => mb.started || mb.dead);
            Physics.Simulate();
            Each(M.Update, mb => mb.started);
            RunCoroutines();
            RunInvokes();
            DG.Tweening.DOTween.Tick(Time.deltaTime, Time.unscaledDeltaTime);
            foreach (var c in others.ToList()) if (!c.dead && c is ITicking t) t.Tick();
            Each(M.LateUpdate, mb => mb.started);
            GUI.drawn.Clear();
            // OnGUI runs once per frame here; Unity calls it once per GUI event, normally at least
            // a layout and a repaint pass each frame.
            Each(M.OnGUI, mb => mb.started);
            eof = true;
            RunCoroutines();
            eof = false;
            ProcessDestroys();
            if (!dirty) return;
            dirty = false;
            objects.RemoveAll(o => o.dead); behaviours.RemoveAll(o => o.dead); others.RemoveAll(o => o.dead);
            foreach (var l in phase.Values) l.RemoveAll(o => o.dead);
        }

        internal static void FixedStep() => Each(M.FixedUpdate, mb => mb.started);

        internal static void Message(GameObject go, M m, object arg)
        {
            foreach (var mb in go.comps.OfType<MonoBehaviour>().ToList()) if (mb.awoken && Live(mb)) Call(mb, m, arg);
        }

        internal static void LoadScene(int index, AsyncOperation op)
        {
            if (index < 0 || index >= scenes.Count) { Debug.LogError($"Scene with build index {index} couldn't be loaded because it has not been added to the build settings"); return; }
            pendingScene = index;
            if (pendingOp != null && op != pendingOp) pendingOp.isDone = true;
            pendingOp = op;
        }

        static void ApplyLoad()
        {
            int idx = pendingScene; pendingScene = -1;
            var op = pendingOp; pendingOp = null;
            foreach (var go in objects.ToList()) if (!go.dead && go.transform._parent == null && !go.ddol) DestroyNow(go);
            activeScene = idx;
            building = true;
            try { scenes[idx].build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { building = false; }
            foreach (var mb in behaviours.ToList()) if (!mb.awoken) Wake(mb);
            if (op != null) op.isDone = true;
        }
    }

    internal interface ITicking { void Tick(); }
}
