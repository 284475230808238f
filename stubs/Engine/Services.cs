// Engine stand-in (not Unity): time, logging, application and device facts, screen, input,
// resources, cameras, physics and the components that keep state without drawing anything.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Time
    {
        public static float timeScale = 1;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime => realtimeSinceStartup;
        public static float realtimeSinceStartup { get; private set; }
        /// <summary>
        /// Read-only here, following Runtime.fixedStep, unlike Unity, where scripts can set
        /// fixedDeltaTime.
        /// </summary>
        public static float fixedDeltaTime => Runtime.fixedStep;
        public static int frameCount => Runtime.frameCount;
        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt; deltaTime = dt * timeScale;
            time += deltaTime; realtimeSinceStartup += dt;
        }
        internal static void Reset() { timeScale = 1; deltaTime = unscaledDeltaTime = time = realtimeSinceStartup = 0; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Where log lines go; the player prints them.</summary>
        public static Action<LogType, string> sink = (t, s) => Console.WriteLine((t == LogType.Log ? "[log] " : "[" + t.ToString().ToLower() + "] ") + s);
        public static void Log(object m) => Emit(LogType.Log, m?.ToString());
        public static void Log(object m, Object context) => Log(m);
        public static void LogWarning(object m) => Emit(LogType.Warning, m?.ToString());
        public static void LogError(object m) => Emit(LogType.Error, m?.ToString());
        public static void LogError(object m, Object context) => LogError(m);
        public static void LogException(Exception e) => Emit(LogType.Exception, e.ToString());
        static void Emit(LogType t, string s)
        {
            sink?.Invoke(t, s);
            Application.Raise(s, t == LogType.Exception ? s : "", t);
        }
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, LinuxEditor }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        internal static void Raise(string c, string s, LogType t) => logMessageReceived?.Invoke(c, s, t);
        /// <summary>
        /// Always LinuxPlayer, and isEditor always false, on whatever machine this runs; Unity
        /// reports the actual platform.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string version = "1.0";
        public static bool isEditor => false;
        public static int targetFrameRate = 30;
        public static bool runInBackground;
        /// <summary>The data folder: GAME_DATA_DIR, else "save" under the working folder.</summary>
        public static string dataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Directory.GetCurrentDirectory(), "save");
                Directory.CreateDirectory(p);
                return p.Replace('\\', '/');
            }
        }
        /// <summary>
        /// The same folder as dataPath, unlike Unity, where the two paths are different places.
        /// </summary>
        public static string persistentDataPath => dataPath;
        /// <summary>
        /// Logs a line and sets a flag for the runtime instead of closing the application as a
        /// Unity player does.
        /// </summary>
        public static void Quit() { Debug.Log("Application.Quit"); Runtime.quitRequested = true; }
    }

    public static class SystemInfo
    {
        /// <summary>Stable on one machine: derived from the machine and user names.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                var bytes = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(bytes).ToLowerInvariant();
            }
        }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }

    public static class Screen
    {
        public static int width { get; private set; } = 540;
        public static int height { get; private set; } = 960;
        public static ScreenOrientation orientation = ScreenOrientation.Portrait;
        /// <summary>
        /// fullscreen is ignored and the size changes at once; Unity applies a new resolution when
        /// the current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
    }

    public enum KeyCode { None, Space, Escape, Return, Mouse0 }

    public static class Input
    {
        /// <summary>The pointer, in screen pixels; the player moves it.</summary>
        public static Vector3 mousePosition;
        internal static readonly HashSet<KeyCode> downThisFrame = new HashSet<KeyCode>();
        public static bool mouseHeld;
        public static bool GetKeyDown(KeyCode k) => downThisFrame.Contains(k);
        internal static void Reset() { mousePosition = Vector3.zero; downThisFrame.Clear(); mouseHeld = false; }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }
    /// <summary>A blank image: art is not shipped.</summary>
    public class Sprite : Object { }
    /// <summary>A blank sound: audio is not shipped.</summary>
    public class AudioClip : Object { public float length = 1; }
    public class Material : Object { public Color color = Color.white; }

    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();
        /// <summary>The Resources folder: beside the build output.</summary>
        public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");
        internal static void Clear() => cache.Clear();
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        /// <summary>
        /// Asks for a GameObject, where Unity's untyped Load takes an asset of any type.
        /// </summary>
        public static Object Load(string path) => Load(path, typeof(GameObject));
        public static Object Load(string path, Type type)
        {
            string key = type.Name + ":" + path;
            if (cache.TryGetValue(key, out var o) && o) return o;
            string file = Path.Combine(root, path + ".txt");
            // Any type other than text or GameObject gets a new blank instance, so such a load
            // never gives null, unlike Unity, which returns null for a missing asset.
            if (type == typeof(TextAsset) || (type == typeof(Object) && File.Exists(file)))
                o = File.Exists(file) ? new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) } : null;
            else if (typeof(GameObject).IsAssignableFrom(type)) o = SceneManagement.SceneList.Prefab(path);
            else if (typeof(Object).IsAssignableFrom(type)) { o = (Object)Activator.CreateInstance(type); o.name = path.Substring(path.LastIndexOf('/') + 1); }
            return cache[key] = o;
        }
    }

    /// <summary>A camera that draws nothing; screen and world are mapped as an orthographic view facing +z.</summary>
    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5;
        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f, farClipPlane = 1000;
        public float depth;
        public int cullingMask = -1;
        public float aspect => (float)Screen.width / Screen.height;
        /// <summary>
        /// Ignores whether the Camera component is enabled; Unity's main takes the first enabled
        /// camera tagged MainCamera.
        /// </summary>
        public static Camera main => Runtime.AllObjects().Where(g => g.tag == "MainCamera" && g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);
        float PixelsPerUnit => Screen.height / (2 * orthographicSize);
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) * PixelsPerUnit + Screen.width / 2f, (p.y - c.y) * PixelsPerUnit + Screen.height / 2f, p.z - c.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            Vector3 c = transform.position;
            return new Vector3((s.x - Screen.width / 2f) / PixelsPerUnit + c.x, (s.y - Screen.height / 2f) / PixelsPerUnit + c.y, c.z + s.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 p) { var s = WorldToScreenPoint(p); return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
        public Vector3 ViewportToWorldPoint(Vector3 v) => ScreenToWorldPoint(new Vector3(v.x * Screen.width, v.y * Screen.height, v.z));
        public Ray ScreenPointToRay(Vector3 s) => new Ray(ScreenToWorldPoint(new Vector3(s.x, s.y, 0)), Vector3.forward);
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider?.transform;
        public Rigidbody rigidbody => collider?.GetComponent<Rigidbody>();
    }
    public struct ContactPoint { public Vector3 point, normal; public Collider thisCollider, otherCollider; }
    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts;
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.GetComponent<Rigidbody>();
        public Vector3 relativeVelocity;
    }

    /// <summary>A collider's volume is its world-space box (BoxCollider) or the box around its sphere.</summary>
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public virtual Bounds bounds => new Bounds(transform.position, lossy(Vector3.one));
        protected Vector3 lossy(Vector3 v) { var s = transform.lossyScale; return new Vector3(Math.Abs(v.x * s.x), Math.Abs(v.y * s.y), Math.Abs(v.z * s.z)); }
        public Vector3 ClosestPoint(Vector3 p) => bounds.ClosestPoint(p);
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
    }
    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), lossy(size));
    }
    public class SphereCollider : Collider
    {
        public Vector3 center; public float radius = 0.5f;
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), lossy(Vector3.one * radius * 2));
    }

    public enum RigidbodyConstraints { None = 0, FreezeAll = 126 }
    /// <summary>Moves its object by its velocity each fixed step unless kinematic or frozen.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic, useGravity;
        public RigidbodyConstraints constraints;
        public float mass = 1;
        /// <summary>
        /// useGravity and mass change nothing and velocity is never altered, so bodies keep a
        /// straight course, unlike Unity's simulation.
        /// </summary>
        internal void Move() { if (!isKinematic && constraints != RigidbodyConstraints.FreezeAll) transform.position += velocity * Time.deltaTime; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        static IEnumerable<Collider> Live(int mask) => Runtime.AllObjects()
            .Where(g => g.activeInHierarchy && (mask & (1 << g.layer)) != 0)
            .SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled);

        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 dir, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hit = default; float best = maxDistance; bool found = false;
            dir = dir.normalized;
            foreach (var c in Live(layerMask))
                if (RayBox(origin, dir, c.bounds, out float d) && d <= best)
                {
                    best = d; found = true;
                    // normal is the reverse of the ray, not the surface normal Unity gives, and a
                    // ray starting inside a box hits it at distance 0, where Unity skips that
                    // collider.
                    hit = new RaycastHit { collider = c, distance = d, point = origin + dir * d, normal = -dir };
                }
            return found;
        }
        public static bool Raycast(Vector3 origin, Vector3 dir, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) => Raycast(origin, dir, out _, maxDistance, layerMask);

        static bool RayBox(Vector3 o, Vector3 d, Bounds b, out float t)
        {
            float tmin = 0, tmax = float.PositiveInfinity; t = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f) { if (o[i] < b.min[i] || o[i] > b.max[i]) return false; continue; }
                float t1 = (b.min[i] - o[i]) / d[i], t2 = (b.max[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                tmin = Math.Max(tmin, t1); tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            t = tmin; return true;
        }

        public static Collider[] OverlapSphere(Vector3 p, float r, int layerMask = -1)
        {
            var sphere = new Bounds(p, Vector3.one * r * 2);
            return Live(layerMask).Where(c => (c.bounds.ClosestPoint(p) - p).sqrMagnitude <= r * r && c.bounds.Intersects(sphere)).ToArray();
        }
        public static int OverlapSphereNonAlloc(Vector3 p, float r, Collider[] results, int layerMask = -1)
        {
            var all = OverlapSphere(p, r, layerMask);
            int n = Math.Min(all.Length, results.Length);
            Array.Copy(all, results, n);
            return n;
        }

        /// <summary>Moves rigidbodies, then sends enter and exit messages for colliders that came to overlap or parted.</summary>
        internal static void DetectContacts(HashSet<(Collider, Collider)> current)
        {
            foreach (var rb in Runtime.AllObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody>()).ToList()) rb.Move();
            var all = Live(-1).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    if (a.gameObject == b.gameObject) continue;
                    if (a.attachedRigidbody == null && b.attachedRigidbody == null) continue;
                    if (a.bounds.Intersects(b.bounds)) now.Add((a, b));
                }
            foreach (var (a, b) in now.Where(p => !current.Contains(p)).ToList())
            {
                if (a.isTrigger || b.isTrigger) { Send(a, "OnTriggerEnter", b); Send(b, "OnTriggerEnter", a); }
                else { Send(a, "OnCollisionEnter", MakeCollision(a, b)); Send(b, "OnCollisionEnter", MakeCollision(b, a)); }
            }
            // Only trigger pairs get an exit message; no OnCollisionExit or Stay message is sent,
            // unlike Unity.
            foreach (var (a, b) in current.Where(p => !now.Contains(p)).ToList())
                if (a && b && (a.isTrigger || b.isTrigger)) { Send(a, "OnTriggerExit", b); Send(b, "OnTriggerExit", a); }
            current.Clear();
            current.UnionWith(now);
        }
        static Collision MakeCollision(Collider self, Collider other)
        {
            Vector3 p = other.bounds.ClosestPoint(self.bounds.center);
            var n = (self.bounds.center - other.bounds.center).normalized;
            // One contact and a zero relativeVelocity, where Unity reports the real contacts and
            // relative speed.
            return new Collision { collider = other, contacts = new[] { new ContactPoint { point = p, normal = n, thisCollider = self, otherCollider = other } } };
        }
        static void Send(Collider c, string msg, object arg)
        {
            if (!c) return;
            // Disabled scripts get no message here, while Unity also sends collision and trigger
            // messages to disabled scripts.
            foreach (var mb in c.gameObject.components.OfType<MonoBehaviour>().ToList()) if (mb.isActiveAndEnabled) Runtime.Call(mb, msg, arg);
        }
    }

    /// <summary>Keeps the played state and the parameters; draws nothing.</summary>
    public class Animator : Behaviour
    {
        public readonly Dictionary<string, int> integers = new Dictionary<string, int>();
        public string playing;
        public float speed = 1;
        public void SetInteger(string n, int v) => integers[n] = v;
        public void Play(string state) => playing = state;
    }

    /// <summary>Keeps its clip and playing flag; plays for the clip's length; makes no sound.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop, mute, playOnAwake = true;
        public float volume = 1, pitch = 1;
        float endsAt = -1;
        /// <summary>
        /// Measured in scaled game time, so timeScale 0 keeps a clip playing; Unity's audio does
        /// not follow timeScale.
        /// </summary>
        public bool isPlaying => endsAt >= 0 && (loop || Time.time < endsAt);
        public void Play() => endsAt = Time.time + (clip != null ? clip.length : 0);
        /// <summary>
        /// Replaces clip and restarts it; Unity's PlayOneShot plays over the source and leaves clip
        /// unchanged.
        /// </summary>
        public void PlayOneShot(AudioClip c) { clip = c; Play(); }
        public void Stop() => endsAt = -1;
        /// <summary>
        /// Same as Stop; in Unity a paused source resumes where it left off.
        /// </summary>
        public void Pause() => endsAt = -1;
    }

    /// <summary>Keeps its playing flag and emitted count; draws nothing.</summary>
    public class ParticleSystem : Component
    {
        public bool isPlaying, isStopped = true;
        public int emitted;
        public float duration = 1;
        public struct MainModule { public float duration, startLifetime; public bool loop; }
        /// <summary>
        /// A fresh copy on each read, so setting its fields changes nothing, unlike Unity's module,
        /// whose setters write to the system.
        /// </summary>
        public MainModule main => new MainModule { duration = duration, startLifetime = duration };
        public void Play() { isPlaying = true; isStopped = false; }
        public void Stop() { isPlaying = false; isStopped = true; }
        public void Pause() => isPlaying = false;
        public void Clear() => emitted = 0;
        public void Emit(int count) => emitted += count;
        public void Simulate(float t) { }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public int sortingOrder;
    }
}
