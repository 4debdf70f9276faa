// Stand-in for the game engine (UnityEngine): the host's driver (frame loop, lifecycle, coroutines, Invoke, Destroy,
// level loads) that the start program and the tests call. The engine is a host and is not rebuilt.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        static string persistentDataPath, assetsPath;
        /// <summary>Folder of Application.persistentDataPath (env GAME_PERSISTENT_DATA_PATH, else a temp folder).</summary>
        public static string PersistentDataPath
        {
            get
            {
                if (persistentDataPath == null)
                {
                    persistentDataPath = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
                    if (string.IsNullOrEmpty(persistentDataPath)) persistentDataPath = Path.Combine(Path.GetTempPath(), "game-persistent-data");
                }
                if (!Directory.Exists(persistentDataPath)) Directory.CreateDirectory(persistentDataPath);
                return persistentDataPath;
            }
            set { persistentDataPath = value; PlayerPrefs.Forget(); }
        }
        /// <summary>Folder of placeholder assets (env GAME_ASSETS_PATH, else assets/ at the repository root).</summary>
        public static string AssetsPath
        {
            get
            {
                if (assetsPath == null)
                {
                    assetsPath = Environment.GetEnvironmentVariable("GAME_ASSETS_PATH");
                    if (string.IsNullOrEmpty(assetsPath)) assetsPath = FindRepoAssets();
                }
                return assetsPath;
            }
            set { assetsPath = value; }
        }
        static string FindRepoAssets()
        {
            for (var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
                if (Directory.Exists(Path.Combine(d.FullName, "assets")) && Directory.Exists(Path.Combine(d.FullName, "src")))
                    return Path.Combine(d.FullName, "assets");
            return Path.Combine(Directory.GetCurrentDirectory(), "assets");
        }

        internal static readonly Dictionary<string, Object> registeredResources = new Dictionary<string, Object>();
        /// <summary>Provides an asset for Resources.Load(path).</summary>
        public static void RegisterResource(string path, Object asset) { registeredResources[path] = asset; }

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Raised by Reset so other stand-ins can clear their own global state.</summary>
        public static event Action Resetting;

        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
        static readonly List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static float fixedAccumulator;

        class InvokeEntry { public MonoBehaviour owner; public string name; public float time, repeat; public bool cancelled; }

        /// <summary>Back to a fresh engine: no objects, time 0, no input, empty first level.</summary>
        public static void Reset()
        {
            foreach (var o in Object.Snapshot()) o.destroyed = true;
            Object.all.Clear();
            behaviours.Clear(); coroutines.Clear(); invokes.Clear(); pendingDestroy.Clear();
            registeredResources.Clear();
            pendingLoads.Clear();
            visible.Clear();
            fixedAccumulator = 0;
            Time.ResetClock();
            Random.InitState(0);
            Input.ResetState();
            PlayerPrefs.Forget();
            Application.ResetState();
            var h = Resetting;
            if (h != null) h();
        }

        /// <summary>Runs one frame of deltaTime seconds (unscaled).</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.BeginFrame(deltaTime);
            Input.BeginFrame();
            RunStarts();
            fixedAccumulator += Time.deltaTime;
            int steps = 0;
            // At most 50 fixed steps run per frame, where Unity caps the catch-up by
            // Time.maximumDeltaTime; time beyond the cap stays in fixedAccumulator and is worked
            // off in later frames.
            while (fixedAccumulator >= Time.fixedDeltaTime && steps < 50)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                steps++;
                Time.inFixedStep = true;
                Time.fixedTime += Time.fixedDeltaTime;
                try
                {
                    ForEachRunning(b => CallMessage(b, "FixedUpdate"));
                    Physics.SendTriggers();
                }
                finally { Time.inFixedStep = false; }
            }
            ForEachRunning(b => CallMessage(b, "Update"));
            RunInvokes();
            ResumeCoroutines(Coroutine.Wait.Frame);
            ForEachRunning(b => CallMessage(b, "LateUpdate"));
            Render();
            RunLoads();
            ResumeCoroutines(Coroutine.Wait.EndOfFrame);
            // Objects queued by ScheduleDestroy are removed only here, after rendering and
            // end-of-frame coroutines; Unity removes destroyed objects after the Update loop but
            // before rendering.
            RunDestroys();
        }
        public static void Run(int frames, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < frames; i++) Step(deltaTime);
        }
        /// <summary>Steps frames until the condition holds (checked before each frame); false if maxFrames ran out.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 10000, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Step(deltaTime);
            }
            return condition();
        }
        /// <summary>The app goes to the background (or comes back), as on a device: focus is lost before the pause
        /// (OnApplicationFocus(false), OnApplicationPause(true)) and regained after it.</summary>
        public static void Pause(bool paused)
        {
            if (paused) ForEachAwake(b => CallMessage(b, "OnApplicationFocus", false));
            ForEachAwake(b => CallMessage(b, "OnApplicationPause", paused));
            if (!paused) ForEachAwake(b => CallMessage(b, "OnApplicationFocus", true));
        }
        internal static void Quit() { ForEachAwake(b => CallMessage(b, "OnApplicationQuit")); }

        // ---- lifecycle ----
        static bool Running(MonoBehaviour b) { return !b.destroyed && b.enabledState; }
        static void ForEachRunning(Action<MonoBehaviour> a)
        {
            foreach (var b in behaviours.ToArray()) if (Running(b) && b.started) a(b);
        }
        static void ForEachAwake(Action<MonoBehaviour> a)
        {
            foreach (var b in behaviours.ToArray()) if (Running(b)) a(b);
        }
        static void RunStarts()
        {
            // Behaviours enabled by another's Start also start this frame.
            for (bool any = true; any;)
            {
                any = false;
                foreach (var b in behaviours.ToArray())
                {
                    if (!Running(b) || b.started) continue;
                    b.started = true; any = true;
                    var r = CallMethod(b, "Start", null, false) as IEnumerator;
                    if (r != null && Running(b)) StartCoroutine(b, r, null);
                }
            }
        }

        internal static void ActivateTree(GameObject go)
        {
            if (go.isAsset || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (!c.destroyed) ActivateComponent(c);
            }
            foreach (var ch in go.transform.m_children.ToArray()) ActivateTree(ch.gameObject);
        }
        internal static void DeactivateTree(GameObject go)
        {
            foreach (var c in go.components.ToArray())
            {
                DeactivateComponent(c);
                if (c is MonoBehaviour) StopCoroutines((MonoBehaviour)c, x => true);
            }
            foreach (var ch in go.transform.m_children.ToArray()) DeactivateTree(ch.gameObject);
        }
        internal static void ActivateComponent(Component c)
        {
            var b = c as MonoBehaviour;
            if (b == null) return;
            if (!b.awoken)
            {
                b.awoken = true;
                behaviours.Add(b);
                CallMessage(b, "Awake");
            }
            if (b.m_enabled && !b.enabledState && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.enabledState = true;
                CallMessage(b, "OnEnable");
            }
        }
        internal static void DeactivateComponent(Component c)
        {
            var b = c as MonoBehaviour;
            if (b == null || !b.enabledState) return;
            b.enabledState = false;
            CallMessage(b, "OnDisable");
        }

        /// <summary>Sends an engine message to the running scripts of an active object (and of its active children).</summary>
        internal static void SendToObject(GameObject go, string message, object arg = null)
        {
            if (go.isAsset || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
            {
                var b = c as MonoBehaviour;
                if (b != null && b.enabledState && !b.destroyed) CallMessage(b, message, arg);
            }
        }
        internal static void SendToTree(GameObject go, string message)
        {
            SendToObject(go, message);
            foreach (var ch in go.transform.m_children.ToArray()) SendToTree(ch.gameObject, message);
        }

        // The render step: no pixels, but camera scripts get OnPreCull/OnPostRender, and renderers' scripts learn
        // when their bounds enter or leave every camera's view (OnBecameVisible/OnBecameInvisible).
        static readonly HashSet<Renderer> visible = new HashSet<Renderer>();
        static void Render()
        {
            UI.HorizontalOrVerticalLayoutGroup.RebuildAll();
            var cams = Camera.allCameras;
            Array.Sort(cams, (a, b) => a.depth.CompareTo(b.depth));
            foreach (var cam in cams) SendToObject(cam.gameObject, "OnPreCull");
            foreach (var b in behaviours.ToArray())
            {
                if (!Running(b)) continue;
                Type t = b.GetType();
                if (FindMethod(t, "OnBecameVisible", 0) == null && FindMethod(t, "OnBecameInvisible", 0) == null) continue;
                var r = b.GetComponent<Renderer>();
                if (r == null) continue;
                bool now = r.enabled && InView(r.bounds, cams), was = visible.Contains(r);
                if (now == was) continue;
                if (now) visible.Add(r); else visible.Remove(r);
                SendToObject(b.gameObject, now ? "OnBecameVisible" : "OnBecameInvisible");
            }
            visible.RemoveWhere(r => r.destroyed);
            foreach (var cam in cams) if (!cam.destroyed) SendToObject(cam.gameObject, "OnPostRender");
        }
        /// <summary>
        /// Counts bounds as seen only if one of their eight corners or their center falls inside a
        /// camera's viewport between the clip planes; Unity tests bounds against the whole view
        /// frustum, so a box larger than the view, with all those points outside it, is visible in
        /// Unity but not here.
        /// </summary>
        static bool InView(Bounds b, Camera[] cams)
        {
            foreach (var cam in cams)
            {
                if (cam.destroyed) continue;
                for (int i = 0; i < 9; i++)
                {
                    Vector3 p = i == 8 ? b.center : b.center + Vector3.Scale(b.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    Vector3 v = cam.WorldToViewportPoint(p);
                    if (v.z > cam.nearClipPlane && v.z < cam.farClipPlane && v.x >= 0 && v.x <= 1 && v.y >= 0 && v.y <= 1) return true;
                }
            }
            return false;
        }

        // ---- messages by name (private methods of the script and its bases) ----
        static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methodCache = new Dictionary<Type, Dictionary<string, MethodInfo>>();
        internal static MethodInfo FindMethod(Type type, string name, int argc)
        {
            Dictionary<string, MethodInfo> byName;
            if (!methodCache.TryGetValue(type, out byName)) methodCache[type] = byName = new Dictionary<string, MethodInfo>();
            string key = argc == 0 ? name : name + "/" + argc;
            MethodInfo m;
            if (byName.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == argc && !mi.IsGenericMethodDefinition) { m = mi; break; }
                if (m != null) break;
            }
            byName[key] = m;
            return m;
        }
        /// <summary>Calls a message method if the object has it; exceptions are logged as the engine does. True if found.</summary>
        internal static bool CallMessage(Object target, string name, object arg = null)
        {
            bool found;
            CallMethod(target, name, arg, arg != null, out found);
            return found;
        }
        internal static object CallMethod(Object target, string name, object arg, bool preferArg)
        {
            bool found;
            return CallMethod(target, name, arg, preferArg, out found);
        }
        static object CallMethod(Object target, string name, object arg, bool preferArg, out bool found)
        {
            Type t = target.GetType();
            MethodInfo m = preferArg ? FindMethod(t, name, 1) ?? FindMethod(t, name, 0) : FindMethod(t, name, 0) ?? FindMethod(t, name, 1);
            found = m != null;
            if (m == null) return null;
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 1 ? new[] { arg } : null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.destroyed || owner.gameObject == null || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            coroutines.Add(co);
            Advance(co);
            return co;
        }
        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in coroutines.ToArray())
                if (c.owner == (object)owner && !c.done && which(c)) Stop(c);
        }
        static void Stop(Coroutine c)
        {
            c.done = c.stopped = true;
            coroutines.Remove(c);
            if (c.nested != null && !c.nested.done) Stop(c.nested);
        }
        static void Advance(Coroutine co)
        {
            for (;;)
            {
                co.wait = Coroutine.Wait.None;
                co.ready = null; co.other = null; co.nested = null;
                bool more;
                try { more = co.routine.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; }
                if (co.done) return; // stopped from inside
                if (!more) { Finish(co); return; }
                object y = co.routine.Current;
                if (y == null) { co.wait = Coroutine.Wait.Frame; co.resumeFrame = Time.frameCount + 1; return; }
                if (y is WaitForSeconds)
                {
                    co.wait = Coroutine.Wait.Seconds;
                    co.resumeTime = Time.time + ((WaitForSeconds)y).seconds;
                    co.resumeFrame = Time.frameCount + 1;
                    return;
                }
                if (y is WaitForEndOfFrame) { co.wait = Coroutine.Wait.EndOfFrame; return; }
                if (y is Coroutine)
                {
                    var other = (Coroutine)y;
                    if (other.done) { co.wait = Coroutine.Wait.Frame; co.resumeFrame = Time.frameCount + 1; return; }
                    co.wait = Coroutine.Wait.Other; co.other = other;
                    return;
                }
                if (y is AsyncOperation)
                {
                    var op = (AsyncOperation)y;
                    co.wait = Coroutine.Wait.Poll; co.ready = () => op.isDone;
                    co.resumeFrame = Time.frameCount + 1;
                    return;
                }
                if (y is IEnumerator)
                {
                    var child = new Coroutine { owner = co.owner, routine = (IEnumerator)y };
                    coroutines.Add(child);
                    co.nested = child;
                    co.wait = Coroutine.Wait.Other; co.other = child;
                    Advance(child);
                    if (!child.done || co.done) return;
                    continue; // the nested routine ended at once: go on in the same frame
                }
                co.wait = Coroutine.Wait.Frame; co.resumeFrame = Time.frameCount + 1;
                return;
            }
        }
        static void Finish(Coroutine co)
        {
            co.done = true;
            coroutines.Remove(co);
            // Whoever waits for this one goes on at once.
            foreach (var w in coroutines.ToArray())
                if (!w.done && w.wait == Coroutine.Wait.Other && w.other == co && OwnerAlive(w)) Advance(w);
        }
        static bool OwnerAlive(Coroutine c) { return !c.owner.destroyed && c.owner.gameObject.activeInHierarchy; }
        static void ResumeCoroutines(Coroutine.Wait phase)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (c.done) continue;
                if (!OwnerAlive(c)) { Stop(c); continue; }
                bool go = false;
                switch (c.wait)
                {
                    case Coroutine.Wait.Frame: go = phase == Coroutine.Wait.Frame && Time.frameCount >= c.resumeFrame; break;
                    case Coroutine.Wait.Seconds: go = phase == Coroutine.Wait.Frame && Time.frameCount >= c.resumeFrame && Time.time >= c.resumeTime; break;
                    case Coroutine.Wait.Poll: go = phase == Coroutine.Wait.Frame && Time.frameCount >= c.resumeFrame && c.ready(); break;
                    case Coroutine.Wait.EndOfFrame: go = phase == Coroutine.Wait.EndOfFrame; break;
                    case Coroutine.Wait.Other: go = phase == Coroutine.Wait.Frame && c.other.done && !c.other.stopped; break;
                }
                if (go) Advance(c);
            }
        }

        // ---- Invoke ----
        internal static void AddInvoke(MonoBehaviour owner, string name, float time, float repeat)
        {
            invokes.Add(new InvokeEntry { owner = owner, name = name, time = Time.time + Math.Max(0f, time), repeat = repeat });
        }
        internal static void CancelInvoke(MonoBehaviour owner, string name)
        {
            foreach (var e in invokes) if (e.owner == (object)owner && (name == null || e.name == name)) e.cancelled = true;
            invokes.RemoveAll(e => e.cancelled);
        }
        static void RunInvokes()
        {
            foreach (var e in invokes.ToArray())
            {
                if (e.cancelled) continue;
                if (e.owner.destroyed) { e.cancelled = true; continue; }
                if (Time.time < e.time) continue;
                if (e.repeat > 0f) e.time += e.repeat; else e.cancelled = true;
                if (e.owner.gameObject.activeInHierarchy) CallMethod(e.owner, e.name, null, false);
            }
            invokes.RemoveAll(e => e.cancelled);
        }

        // ---- Destroy ----
        internal static void ScheduleDestroy(Object o, float delay)
        {
            pendingDestroy.Add(new KeyValuePair<Object, float>(o, Time.time + Math.Max(0f, delay)));
        }
        static void RunDestroys()
        {
            var due = new List<Object>();
            pendingDestroy.RemoveAll(p =>
            {
                if (p.Value > Time.time && !p.Key.destroyed) return false;
                due.Add(p.Key);
                return true;
            });
            foreach (var o in due) if (!o.destroyed) DestroyNow(o);
            behaviours.RemoveAll(b => b.destroyed);
        }
        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            var go = o as GameObject;
            if (go != null)
            {
                var tree = new List<GameObject>();
                Collect(go, tree);
                foreach (var g in tree)
                    foreach (var c in g.components.ToArray()) DeactivateComponent(c);
                foreach (var g in tree)
                    foreach (var c in g.components.ToArray())
                    {
                        var b = c as MonoBehaviour;
                        if (b != null && b.awoken) CallMessage(b, "OnDestroy");
                    }
                var parent = go.transform.m_parent;
                if (parent != null) parent.m_children.Remove(go.transform);
                go.transform.m_parent = null;
                foreach (var g in tree)
                {
                    foreach (var c in g.components) Forget(c);
                    Forget(g);
                }
                if (parent != null && !parent.gameObject.destroyed) SendToObject(parent.gameObject, "OnTransformChildrenChanged");
                return;
            }
            var comp = o as Component;
            if (comp != null)
            {
                if (comp is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
                DeactivateComponent(comp);
                var b = comp as MonoBehaviour;
                if (b != null && b.awoken) CallMessage(b, "OnDestroy");
                if (comp.gameObject != null) comp.gameObject.components.Remove(comp);
                Forget(comp);
                return;
            }
            if (o is ScriptableObject) CallMessage(o, "OnDestroy");
            Forget(o);
        }
        static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var ch in go.transform.m_children) Collect(ch.gameObject, into);
        }
        static void Forget(Object o)
        {
            o.destroyed = true;
            Object.all.Remove(o.id);
            var b = o as MonoBehaviour;
            if (b != null)
            {
                StopCoroutines(b, x => true);
                CancelInvoke(b, null);
            }
        }

        // ---- level loads (Application.LoadLevel/LoadLevelAsync) ----
        class PendingLoad { public string name; public AsyncOperation op; public int frame; }
        static readonly List<PendingLoad> pendingLoads = new List<PendingLoad>();
        internal static void RequestLoad(string name, AsyncOperation op)
        {
            pendingLoads.Add(new PendingLoad { name = name, op = op, frame = Time.frameCount + (op != null ? 1 : 0) });
        }
        static void RunLoads()
        {
            foreach (var p in pendingLoads.ToArray())
            {
                if (Time.frameCount < p.frame) continue;
                pendingLoads.Remove(p);
                LoadNow(p.name);
                if (p.op != null) p.op.m_done = true;
            }
        }
        /// <summary>
        /// Destroys the old root objects and sends OnLevelWasLoaded, but creates nothing; Unity
        /// would also build the new scene's objects, so a loaded level starts empty here.
        /// </summary>
        static void LoadNow(string name)
        {
            foreach (var go in GameObject.SceneObjects())
                if (!go.destroyed && go.transform.m_parent == null && !go.dontDestroyOnLoad) DestroyNow(go);
            int index = Application.SetLoadedLevel(name);
            Time.levelLoadTime = Time.time;
            ForEachAwake(b => CallMessage(b, "OnLevelWasLoaded", index));
        }
    }
}
