// Engine stand-in (not Unity): the frame loop that plays the host's part. It calls the scripts'
// messages in Unity's order, runs coroutines and delayed calls, detects collider contacts and
// swaps scenes at the end of a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Runtime
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        class Delayed { public float due; public Action action; public MonoBehaviour owner; public string name; }
        static readonly List<Delayed> delayed = new List<Delayed>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly HashSet<(Collider, Collider)> contacts = new HashSet<(Collider, Collider)>();
        /// <summary>Called once a frame after the scripts' Update (tweens, HTTP callbacks).</summary>
        public static event Action onFrame;
        static readonly Queue<Action> mainThread = new Queue<Action>();
        internal static Action pendingSceneLoad;
        static readonly List<Object> toDestroy = new List<Object>();
        internal static void DestroyAtFrameEnd(Object o) { if (!toDestroy.Contains(o)) toDestroy.Add(o); }
        public static bool quitRequested;
        public static int frameCount;
        public static float fixedStep = 1f / 30f;

        static int pendingIO;
        /// <summary>Marks I/O in flight; a frame waits (up to 2 s) for it, so its answer comes the next frame.</summary>
        public static void BeginIO() => System.Threading.Interlocked.Increment(ref pendingIO);
        public static void EndIO() => System.Threading.Interlocked.Decrement(ref pendingIO);

        /// <summary>Runs an action on the frame loop's thread at the next frame (for I/O callbacks).</summary>
        public static void Post(Action a) { lock (mainThread) mainThread.Enqueue(a); }

        public static IEnumerable<GameObject> AllObjects() =>
            roots.ToList().SelectMany(r => r.transform.SelfAndDescendants(true)).Select(t => t.gameObject);
        public static IReadOnlyList<GameObject> Roots => roots;

        /// <summary>Drops every object and pending call: a fresh host, as at a new start.</summary>
        public static void Reset()
        {
            foreach (var r in roots.ToList()) r.DestroyNow();
            roots.Clear(); behaviours.Clear(); toDestroy.Clear(); coroutines.Clear(); delayed.Clear(); contacts.Clear();
            lock (mainThread) mainThread.Clear();
            pendingSceneLoad = null; quitRequested = false; frameCount = 0;
            onFrame = null;
            DG.Tweening.DOTween.active.Clear();
            Time.Reset();
            Resources.Clear();
            SceneManagement.SceneManager.Reset();
            Input.Reset();
        }

        internal static MethodInfo Method(Type t, string name)
        {
            if (methods.TryGetValue((t, name), out var m)) return m;
            for (var x = t; x != null && m == null; x = x.BaseType)
                m = x.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(mi => mi.Name == name).OrderBy(mi => mi.GetParameters().Length).FirstOrDefault();
            return methods[(t, name)] = m;
        }
        internal static object Call(MonoBehaviour mb, string name, object arg)
        {
            var m = Method(mb.GetType(), name);
            if (m == null) return null;
            object r;
            try { r = m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
            if (r is IEnumerator routine && (name == "Start" || name == "OnTriggerEnter" || name == "OnCollisionEnter")) StartCoroutine(mb, routine);
            return r;
        }

        // ---- lifecycle ----
        internal static bool building;
        internal static void Created(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            behaviours.Add(mb);
            if (!building && c.gameObject.activeInHierarchy) Wake(mb);
        }
        internal static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken) { mb.awoken = true; Call(mb, "Awake", null); }
            if (mb && mb.enabled && !mb.enabledCalled && mb.gameObject.activeInHierarchy) { mb.enabledCalled = true; Call(mb, "OnEnable", null); }
        }
        internal static void WakeTree(GameObject go)
        {
            foreach (var t in go.transform.SelfAndDescendants(false).ToList())
                foreach (var mb in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                    if (mb && mb.gameObject.activeInHierarchy) Wake(mb);
        }
        internal static void ActivationChanged(GameObject go, bool now)
        {
            if (now) { WakeTree(go); return; }
            foreach (var t in go.transform.SelfAndDescendants(true).ToList())
                foreach (var mb in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                    if (mb.enabledCalled) { mb.enabledCalled = false; StopAll(mb); Call(mb, "OnDisable", null); }
        }
        internal static void EnabledChanged(MonoBehaviour mb, bool now)
        {
            if (now) Wake(mb);
            else if (mb.enabledCalled) { mb.enabledCalled = false; StopAll(mb); Call(mb, "OnDisable", null); }
        }
        internal static void Destroying(MonoBehaviour mb, bool active)
        {
            if (mb.enabledCalled) { mb.enabledCalled = false; Call(mb, "OnDisable", null); }
            if (mb.awoken) Call(mb, "OnDestroy", null);
            StopAll(mb);
            CancelInvokes(mb, null);
            behaviours.Remove(mb);
        }
        static void StopAll(MonoBehaviour mb) { foreach (var c in coroutines) if (c.owner == mb) c.finished = true; }

        // ---- coroutines and delayed calls ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { routine = routine, owner = owner };
            co.stack.Push(routine);
            if (!owner.gameObject.activeInHierarchy) { co.finished = true; Debug.LogError("Coroutine couldn't be started because the game object is inactive"); return co; }
            coroutines.Add(co);
            Advance(co);
            return co;
        }
        static bool Waiting(Coroutine co)
        {
            switch (co.waitingOn)
            {
                case null: return false;
                case WaitForSeconds w: return Time.time < w.until;
                case AsyncOperation a: return !a.isDone;
                case Coroutine c: return !c.finished;
                default: return false;
            }
        }
        static void Advance(Coroutine co)
        {
            if (co.finished || Waiting(co)) return;
            co.waitingOn = null;
            while (co.stack.Count > 0)
            {
                if (co.finished || !co.owner) { co.finished = true; return; }
                var top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.finished = true; return; }
                if (!more) { co.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) w.until = Time.time + w.seconds;
                co.waitingOn = y;
                return;
            }
            co.finished = true;
        }
        internal static void After(float delay, Action a, MonoBehaviour owner = null, string name = null) =>
            delayed.Add(new Delayed { due = Time.time + delay, action = a, owner = owner, name = name });
        internal static void CancelInvokes(MonoBehaviour owner, string name) =>
            delayed.RemoveAll(d => d.owner == (object)owner && (name == null || d.name == name));

        // ---- frames ----
        /// <summary>Runs one frame of the given length (seconds of unscaled time).</summary>
        public static void Step(float dt)
        {
            frameCount++;
            // Unlike Unity, whose frame loop never waits for network work, each frame here blocks
            // for up to 2 seconds until every BeginIO has a matching EndIO. A callback posted in
            // the meantime then runs in the queue drained a few lines below, in this same frame.
            System.Threading.SpinWait.SpinUntil(() => System.Threading.Volatile.Read(ref pendingIO) == 0, 2000);
            Time.Advance(dt);
            lock (mainThread) while (mainThread.Count > 0) Safe(mainThread.Dequeue());
            foreach (var mb in behaviours.ToList())
                if (mb && !mb.started && mb.awoken && mb.isActiveAndEnabled) { mb.started = true; Call(mb, "Start", null); }
            // FixedUpdate runs exactly once per frame whatever dt is. Unity instead calls it zero
            // or more times per frame to keep pace with its fixed timestep.
            foreach (var mb in behaviours.ToList()) if (Ready(mb)) Call(mb, "FixedUpdate", null);
            Physics.DetectContacts(contacts);
            foreach (var mb in behaviours.ToList()) if (Ready(mb)) Call(mb, "Update", null);
            foreach (var co in coroutines.ToList()) Advance(co);
            coroutines.RemoveAll(c => c.finished);
            foreach (var d in delayed.Where(d => d.due <= Time.time).ToList()) { delayed.Remove(d); Safe(d.action); }
            foreach (var mb in behaviours.ToList()) if (Ready(mb)) Call(mb, "LateUpdate", null);
            // OnGUI is called once per frame here, while Unity calls it once per GUI event, often
            // several times in a frame.
            foreach (var mb in behaviours.ToList()) if (Ready(mb)) Call(mb, "OnGUI", null);
            Safe(onFrame);
            foreach (var o in toDestroy.ToList()) { toDestroy.Remove(o); Object.DestroyImmediate(o); }
            var load = pendingSceneLoad; pendingSceneLoad = null;
            load?.Invoke();
        }
        static bool Ready(MonoBehaviour mb) => mb && mb.started && mb.isActiveAndEnabled;
        static void Safe(Action a) { try { a?.Invoke(); } catch (Exception e) { Debug.LogException(e); } }

        /// <summary>Runs frames of fixedStep until the given seconds of unscaled time have passed.</summary>
        public static void Run(float seconds)
        {
            int n = Math.Max(1, (int)Math.Round(seconds / fixedStep));
            for (int i = 0; i < n && !quitRequested; i++) Step(fixedStep);
        }

        /// <summary>The application losing or regaining focus.</summary>
        public static void SetFocus(bool hasFocus)
        {
            foreach (var mb in behaviours.ToList()) if (mb && mb.isActiveAndEnabled) Call(mb, "OnApplicationFocus", hasFocus);
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        /// <summary>Finds a component type by its full or short name among the loaded assemblies.</summary>
        public static Type FindType(string name)
        {
            if (types.TryGetValue(name, out var t)) return t;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] all;
                try { all = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { all = e.Types.Where(x => x != null).ToArray(); }
                t = all.FirstOrDefault(x => x.FullName == name) ?? all.FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
                if (t != null) break;
            }
            if (t == null) throw new ArgumentException("no component type named " + name);
            return types[name] = t;
        }
    }

    public class YieldInstruction { public string name; }
    public class WaitForSeconds : YieldInstruction
    {
        internal float seconds, until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public float progress;
        public bool isDone;
        public bool allowSceneActivation = true;
        public event Action<AsyncOperation> completed;
        internal void Done() { isDone = true; progress = 1; completed?.Invoke(this); }
    }
}
