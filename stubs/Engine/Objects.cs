// Engine stand-in (not Unity): objects, components, transforms and the script lifecycle that the
// game's scripts run on. Scenes and prefabs are not rebuilt; where they would have supplied an
// object or a component, a blank placeholder stands in (see GameObject.placeholder).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string m_name;
        public virtual string name { get => m_name; set => m_name = value; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object o) => o is Object b ? this == b : o == null && IsNull(this);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name;

        /// <summary>As in Unity, the object goes at the end of the frame; until then it is still there.</summary>
        public static void Destroy(Object o) => Destroy(o, 0);
        public static void Destroy(Object o, float delay)
        {
            if (IsNull(o)) return;
            if (delay > 0) Runtime.After(delay, () => Destroy(o));
            else Runtime.DestroyAtFrameEnd(o);
        }
        public static void DestroyImmediate(Object o)
        {
            if (IsNull(o)) return;
            // A Transform passed here takes its whole object with it, where Unity refuses to
            // destroy a transform and logs an error instead.
            if (o is GameObject go) go.DestroyNow();
            else if (o is Transform t) t.gameObject.DestroyNow();
            else if (o is Component c) c.gameObject.RemoveComponent(c);
            else o.destroyed = true;
        }
        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keep = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var c = (T)Cloner.Clone(original, null, false);
            Transform t = (c as GameObject)?.transform ?? (c as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return c;
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var c = Instantiate(original, position, rotation);
            Transform t = (c as GameObject)?.transform ?? (c as Component)?.transform;
            t?.SetParent(parent, true);
            return c;
        }

        public static T FindObjectOfType<T>() where T : Object => Runtime.AllObjects().SelectMany(g => g.components).OfType<T>().FirstOrDefault();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool keep;
        /// <summary>A prefab asset: never in a scene, never woken; its copies are.</summary>
        internal bool asset;
        /// <summary>Stands for a part of a scene or prefab that is not rebuilt: GetComponent adds what is asked.</summary>
        public bool placeholder;
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }
        /// <summary>
        /// Objects made through the public constructors get a RectTransform, where Unity gives new
        /// objects a plain Transform, so GetComponent&lt;RectTransform&gt;() finds one on any of
        /// them here.
        /// </summary>
        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool rect)
        {
            this.name = name;
            transform = rect ? new RectTransform() : new Transform();
            transform.Attach(this);
            components.Add(transform);
            Runtime.roots.Add(this);
        }
        public GameObject gameObject => this;
        public bool activeSelf => activeSelfFlag;
        public bool activeInHierarchy => !destroyed && !asset && activeSelfFlag && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfFlag == value || destroyed) return;
            bool was = activeInHierarchy;
            activeSelfFlag = value;
            bool now = activeInHierarchy;
            if (was != now) Runtime.ActivationChanged(this, now);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            var c = (Component)Activator.CreateInstance(t, true);
            Cloner.SerializedDefaults(c);
            AddComponentInstance(c);
            Runtime.Created(c);
            return c;
        }
        internal void AddComponentInstance(Component c)
        {
            c.Attach(this);
            components.Add(c);
            foreach (RequireComponent r in c.GetType().GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 != null && !r.m_Type0.IsAbstract && GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
        }
        internal void RemoveComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is MonoBehaviour mb) Runtime.Destroying(mb, activeInHierarchy);
            components.Remove(c);
            c.destroyed = true;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t)
        {
            foreach (var c in components) if (t.IsInstanceOfType(c)) return c;
            // A blank stand-in for a scene part supplies the engine's parts it is asked for; the
            // game's own scripts are only where the scene list puts them.
            if (placeholder && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && t.Assembly == typeof(Object).Assembly) return AddComponent(t);
            return null;
        }
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();
        public bool CompareTag(string t) => tag == t;

        internal void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform child in transform.children.ToList()) child.gameObject.DestroyNow();
            bool active = activeInHierarchy;
            foreach (var c in components.OfType<MonoBehaviour>().ToList()) Runtime.Destroying(c, active);
            foreach (var c in components) c.destroyed = true;
            destroyed = true;
            transform.SetParentRaw(null);
            Runtime.roots.Remove(this);
        }

        /// <summary>
        /// Where Unity returns null for a name that matches no active object, this stub goes on to
        /// build placeholders along the path. An inactive object of that name is then left as it
        /// is, and a new active placeholder of the same name appears.
        /// </summary>
        public static GameObject Find(string path)
        {
            path = path.TrimStart('/');
            string[] parts = path.Split('/');
            foreach (var root in Runtime.roots.ToList())
            {
                if (root.name != parts[0] || !root.activeInHierarchy) continue;
                if (parts.Length == 1) return root;
                var t = root.transform.FindExisting(string.Join("/", parts.Skip(1)));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            foreach (var go in Runtime.AllObjects())
                if (go.name == parts[parts.Length - 1] && go.activeInHierarchy && PathEndsWith(go.transform, parts)) return go;
            // No object made by the scene list or the code: a blank stand-in for the scene's part.
            return Placeholder.Make(path, null);
        }
        static bool PathEndsWith(Transform t, string[] parts)
        {
            for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
                if (t == null || t.name != parts[i]) return false;
            return true;
        }
        public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            Runtime.AllObjects().Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
    }

    /// <summary>Makes the blank objects that stand in for unbuilt scene and prefab parts.</summary>
    public static class Placeholder
    {
        public static GameObject Make(string path, Transform parent)
        {
            GameObject made = null;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform existing = parent?.FindExisting(part);
                if (existing != null) { parent = existing; made = existing.gameObject; continue; }
                made = new GameObject(part) { placeholder = true };
                if (parent != null) made.transform.SetParent(parent, false);
                parent = made.transform;
            }
            return made;
        }
    }

    public class Component : Object
    {
        GameObject m_go;
        internal void Attach(GameObject go) => m_go = go;
        public GameObject gameObject => m_go;
        public Transform transform => m_go?.transform;
        public override string name { get => m_go?.name; set { if (m_go != null) m_go.name = value; } }
        public string tag { get => m_go.tag; set => m_go.tag = value; }
        public T GetComponent<T>() => m_go.GetComponent<T>();
        public Component GetComponent(Type t) => m_go.GetComponent(t);
        public T[] GetComponents<T>() => m_go.GetComponents<T>();
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();
        public bool CompareTag(string t) => m_go.tag == t;
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;
        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb && gameObject.activeInHierarchy) Runtime.EnabledChanged(mb, value);
            }
        }
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class Coroutine : YieldInstruction
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal bool finished;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, enabledCalled;
        public bool useGUILayout = true;

        public Coroutine StartCoroutine(IEnumerator routine) => Runtime.StartCoroutine(this, routine);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object arg)
        {
            MethodInfo m = Runtime.Method(GetType(), methodName);
            var r = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { arg });
            var co = StartCoroutine(r);
            co.name = methodName;
            return co;
        }
        public void StopCoroutine(Coroutine c) { if (c != null) c.finished = true; }
        public void StopCoroutine(IEnumerator r) { foreach (var c in Runtime.coroutines) if (c.owner == this && c.routine == r) c.finished = true; }
        public void StopCoroutine(string methodName) { foreach (var c in Runtime.coroutines) if (c.owner == this && c.name == methodName) c.finished = true; }
        public void StopAllCoroutines() { foreach (var c in Runtime.coroutines) if (c.owner == this) c.finished = true; }

        public void Invoke(string methodName, float time) => Runtime.After(time, () => { if (this) Runtime.Call(this, methodName, null); }, this);
        public void CancelInvoke() => Runtime.CancelInvokes(this, null);
        public void CancelInvoke(string methodName) => Runtime.CancelInvokes(this, methodName);
        public static void print(object message) => Debug.Log(message);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => m_parent; set => SetParent(value, true); }
        public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int i) => children[i];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Vector3 position
        {
            get => m_parent == null ? localPosition : m_parent.TransformPoint(localPosition);
            set => localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => m_parent == null ? localRotation : m_parent.rotation * localRotation;
            set => localRotation = m_parent == null ? value : m_parent.rotation.inverse * value;
        }
        public Vector3 lossyScale => m_parent == null ? localScale : Vector3.Scale(m_parent.lossyScale, localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 s = lossyScale, l = rotation.inverse * (p - position);
            return new Vector3(s.x == 0 ? 0 : l.x / s.x, s.y == 0 ? 0 : l.y / s.y, s.z == 0 ? 0 : l.z / s.z);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => rotation.inverse * d;
        /// <summary>
        /// Adds the rotated step to localPosition, so under a parent whose scale is not one the
        /// world step is scaled by that parent. Unity adds TransformDirection of the step to
        /// position, which moves the given distance in world units.
        /// </summary>
        public void Translate(Vector3 d) => localPosition += localRotation * d;
        public void Translate(Vector3 d, Space space) { if (space == Space.World) position += d; else Translate(d); }
        public void Rotate(Vector3 euler) => localRotation = localRotation * Quaternion.Euler(euler);
        public void Rotate(Vector3 euler, Space space) { if (space == Space.World) rotation = Quaternion.Euler(euler) * rotation; else Rotate(euler); }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        /// <summary>
        /// Goes through LookRotation with no up vector, so the roll comes from the shortest turn
        /// rather than keeping world up as Unity's LookAt does.
        /// </summary>
        public void LookAt(Vector3 target) { var d = target - position; if (d.sqrMagnitude > 0) rotation = Quaternion.LookRotation(d); }
        public void LookAt(Transform target) => LookAt(target.position);

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            bool was = gameObject.activeInHierarchy;
            SetParentRaw(p);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
            }
            bool now = gameObject.activeInHierarchy;
            if (was != now) Runtime.ActivationChanged(gameObject, now);
        }
        internal void SetParentRaw(Transform p)
        {
            m_parent?.children.Remove(this);
            if (m_parent == null) Runtime.roots.Remove(gameObject);
            m_parent = p;
            if (p != null) p.children.Add(this);
            else if (!gameObject.destroyed) Runtime.roots.Add(gameObject);
        }
        public void SetAsLastSibling() { if (m_parent != null) { m_parent.children.Remove(this); m_parent.children.Add(this); } }
        public void SetAsFirstSibling() { if (m_parent != null) { m_parent.children.Remove(this); m_parent.children.Insert(0, this); } }
        public void SetSiblingIndex(int i) { if (m_parent != null) { m_parent.children.Remove(this); m_parent.children.Insert(Math.Min(i, m_parent.children.Count), this); } }
        public int GetSiblingIndex() => m_parent == null ? 0 : m_parent.children.IndexOf(this);
        public void DetachChildren() { foreach (var c in children.ToList()) c.SetParent(null); }
        public bool IsChildOf(Transform t) { for (var x = this; x != null; x = x.m_parent) if (x == t) return true; return false; }

        /// <summary>Finds a child by "a/b/c" path; a part that no one made comes back as a blank placeholder.</summary>
        public Transform Find(string path) => FindExisting(path) ?? Placeholder.Make(path, this).transform;
        public Transform FindChild(string path) => Find(path);
        internal Transform FindExisting(string path)
        {
            Transform t = this;
            foreach (var part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public new T GetComponentInChildren<T>()
        {
            foreach (var t in SelfAndDescendants(false))
            {
                var c = t.gameObject.components.OfType<T>().FirstOrDefault();
                if (c != null) return c;
            }
            return default;
        }
        public new T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            SelfAndDescendants(includeInactive).SelectMany(t => t.gameObject.components.OfType<T>()).ToArray();
        /// <summary>
        /// Walks up through inactive objects too, while Unity's GetComponentInParent without
        /// includeInactive skips components on inactive objects.
        /// </summary>
        public new T GetComponentInParent<T>()
        {
            for (var t = this; t != null; t = t.m_parent)
            {
                var c = t.gameObject.components.OfType<T>().FirstOrDefault();
                if (c != null) return c;
            }
            return default;
        }
        internal IEnumerable<Transform> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) yield break;
            yield return this;
            foreach (var c in children.ToList())
                foreach (var d in c.SelfAndDescendants(includeInactive)) yield return d;
        }
    }

    public class RectTransform : Transform
    {
        public enum Edge { Left, Right, Top, Bottom }
        public Vector2 sizeDelta = new Vector2(100, 100);
        /// <summary>
        /// Simply the x and y of localPosition here; anchors, pivot and the parent's size play no
        /// part, unlike Unity, where the position is measured from the anchor reference point.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Built only from sizeDelta and pivot, not from anchors and the parent's size as in Unity;
        /// for example, sizeDelta (100, 100) with pivot (0.5, 0.5) gives x -50, y -50, width 100,
        /// height 100.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y);
        /// <summary>
        /// Puts the centre at inset plus half the size from the parent's centre, not from its edge,
        /// and leaves the anchors alone, where Unity moves the anchors to that edge and measures
        /// from it. For example, Left, inset 10, size 40 sets sizeDelta.x to 40 and localPosition.x
        /// to 30.
        /// </summary>
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            if (edge == Edge.Left || edge == Edge.Right) sizeDelta.x = size; else sizeDelta.y = size;
            float offset = inset + size / 2;
            var lp = localPosition;
            switch (edge)
            {
                case Edge.Left: lp.x = offset; break;
                case Edge.Right: lp.x = -offset; break;
                case Edge.Bottom: lp.y = offset; break;
                case Edge.Top: lp.y = -offset; break;
            }
            localPosition = lp;
        }
    }

    public enum Space { World, Self }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string t) { } }
    [AttributeUsage(AttributeTargets.Field)] public class MultilineAttribute : Attribute { public MultilineAttribute() { } public MultilineAttribute(int lines) { } }
    [AttributeUsage(AttributeTargets.Class)] public class CreateAssetMenuAttribute : Attribute { public string fileName, menuName; public int order; }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        /// <summary>
        /// Holds only one required type; Unity's attribute also has constructors that take two or
        /// three types.
        /// </summary>
        public Type m_Type0;
        public RequireComponent(Type t) { m_Type0 = t; }
    }
}
