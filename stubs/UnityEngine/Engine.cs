// Stand-in for the Unity engine (not Unity's code): objects, components, the scene and its frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }

    public class Object
    {
        public string name;
        [NonSerialized] internal bool destroyed;

        // Unity's "fake null": a destroyed object equals null.
        public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static void Destroy(Object obj) => Engine.doomed.Add(obj);
        public static T FindObjectOfType<T>() where T : class => Engine.Live<T>().FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : class => Engine.Live<T>().ToArray();
        public static GameObject Instantiate(GameObject original) => Engine.Copy(original);
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            GameObject obj = Engine.Copy(original);
            obj.transform.parent = parent;
            obj.transform.position = position;
            obj.transform.rotation = rotation;
            return obj;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> comps = new();
        internal bool active = true, inScene;
        public int layer;
        public Transform transform;

        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool scene)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            if (scene) Engine.Enter(this);
        }
        // For the start: an object kept out of the scene, to be copied by Instantiate.
        public static GameObject Prefab(string name) => new GameObject(name, false);
        public bool activeInHierarchy => active && (transform.up is null || transform.up.gameObject.activeInHierarchy);
        /// <summary>
        /// Only flips the flag, unlike Unity, which also sends OnEnable or OnDisable to the
        /// object's enabled scripts.
        /// </summary>
        public void SetActive(bool value) => active = value;
        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T { gameObject = this };
            comps.Add(c);
            if (inScene) Engine.Enter(c, true);
            return c;
        }
        public T GetComponent<T>() where T : class => comps.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() where T : class => GetComponent<T>()
            ?? transform.children.Where(t => t.gameObject.active).Select(t => t.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c is not null);
    }

    public class Component : Object
    {
        [NonSerialized] public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();
    }

    /// <summary>
    /// A plain field here, so changing it sends no OnEnable or OnDisable, unlike Unity's enabled
    /// property.
    /// </summary>
    public class Behaviour : Component { public bool enabled = true; }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awake, started;
        /// <summary>
        /// Returns nothing, unlike Unity's StartCoroutine, which returns a Coroutine. Any yielded
        /// value other than WaitForSeconds, a nested coroutine included, just waits one frame,
        /// where Unity would wait for the nested routine to finish.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Routine r = new Engine.Routine { owner = this, steps = routine };
            Engine.routines.Add(r);
            Engine.Step(r);
        }
        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Time.time + time));
    }

    public class WaitForSeconds
    {
        internal float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class Transform : Component
    {
        [NonSerialized] internal Vector3 local;
        [NonSerialized] internal Transform up;
        [NonSerialized] internal List<Transform> children = new();
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position
        {
            // Adds the parent's position without applying its rotation or scale, unlike Unity,
            // where a child's local position is rotated and scaled by its parents.
            get => up is null ? local : up.position + local;
            set => local = up is null ? value : value - up.position;
        }
        public Quaternion rotation
        {
            get => up is null ? localRotation : up.rotation * localRotation;
            set => localRotation = up is null ? value : up.rotation.Inverse() * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Transform parent
        {
            get => up;
            // Keeps the world position but not the world rotation, unlike Unity, which keeps both
            // when the parent changes.
            set
            {
                Vector3 p = position;
                up?.children.Remove(this);
                up = value;
                up?.children.Add(this);
                position = p;
            }
        }
        public void DetachChildren()
        {
            foreach (Transform child in children.ToArray()) child.parent = null;
        }
    }

    public class RectTransform : Transform { }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// A fixed 0.02 every frame, unlike Unity, where deltaTime in Update is the measured time
        /// of the last frame.
        /// </summary>
        public static float deltaTime => 0.02f;
    }

    // The host's side, for the start: load the scene, run frames, count the plays of each clip.
    public static class Engine
    {
        internal class Routine { internal MonoBehaviour owner; internal IEnumerator steps; internal float at; internal int frame; }
        internal static List<GameObject> objects;
        internal static List<MonoBehaviour> scripts, pending;
        internal static List<CircleCollider2D> colliders;
        internal static List<Object> doomed;
        internal static List<Routine> routines;
        internal static List<(MonoBehaviour who, string what, float when)> invokes;
        public static Dictionary<string, int> Plays;
        public static int frame;
        static bool loaded;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new();

        static Engine() => Reset();

        public static void Reset()
        {
            objects = new(); scripts = new(); pending = new(); colliders = new(); doomed = new();
            routines = new(); invokes = new(); Plays = new();
            frame = 0; Time.time = 0; loaded = false; Camera.main = null;
            Input.touch = Input.before = Input.escape = false;
        }

        // Awake on every script of the built scene, in creation order.
        public static void Load()
        {
            loaded = true;
            Wake(scripts.ToList());
        }

        /// <summary>
        /// Each frame sends FixedUpdate exactly once and never sends LateUpdate, unlike Unity,
        /// which runs FixedUpdate as often as elapsed time requires and sends LateUpdate after
        /// Update.
        /// </summary>
        public static void Frame()
        {
            Starts();
            Send(scripts, "FixedUpdate");
            Physics2D.Step();
            Send(scripts, "Update");
            foreach (Routine r in routines.ToArray())
            {
                if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy) routines.Remove(r);
                else if (Time.time >= r.at && r.frame < frame) { Starts(); Step(r); }
            }
            foreach (var i in invokes.ToArray())
            {
                if (Time.time < i.when) continue;
                invokes.Remove(i);
                if (!i.who.destroyed) { Starts(); Call(i.who, i.what); }
            }
            foreach (Animation a in Live<Animation>()) if (a.enabled) a.Step();
            foreach (Object o in doomed.ToArray()) Kill(o);
            doomed.Clear();
            Input.before = Input.touch;
            Input.escape = false;
            Time.time += Time.deltaTime;
            frame++;
        }

        internal static IEnumerable<T> Live<T>() where T : class =>
            objects.Where(o => o.activeInHierarchy).SelectMany(o => o.comps.OfType<T>());

        static bool Live(MonoBehaviour m) => !m.destroyed && m.enabled && m.gameObject.activeInHierarchy;

        internal static void Enter(GameObject obj)
        {
            obj.inScene = true;
            objects.Add(obj);
            foreach (Component c in obj.comps) Enter(c, false);
        }

        internal static void Enter(Component c, bool wake)
        {
            if (c is CircleCollider2D col) colliders.Add(col);
            if (c is not MonoBehaviour m) return;
            scripts.Add(m);
            pending.Add(m);
            if (wake && loaded) Wake(new[] { m });
        }

        static void Wake(IEnumerable<MonoBehaviour> ms)
        {
            // Skips disabled scripts, unlike Unity, which calls Awake on a disabled script as long
            // as its object is active.
            foreach (MonoBehaviour m in ms)
                if (!m.awake && Live(m)) { m.awake = true; Call(m, "Awake"); }
        }

        // Start runs once, before the script's first other message of a frame.
        static void Starts()
        {
            for (int i = 0; i < pending.Count; i++)
            {
                MonoBehaviour m = pending[i];
                if (!m.destroyed && !Live(m)) continue;
                pending.RemoveAt(i--);
                if (m.destroyed) continue;
                if (!m.awake) { m.awake = true; Call(m, "Awake"); }
                m.started = true;
                Call(m, "Start");
            }
        }

        internal static void Send(IEnumerable<MonoBehaviour> to, string message, object arg = null)
        {
            foreach (MonoBehaviour m in to.ToArray()) { Starts(); if (Live(m) && m.started) Call(m, message, arg); }
        }

        static void Call(MonoBehaviour m, string message, object arg = null)
        {
            if (!methods.TryGetValue((m.GetType(), message), out MethodInfo mi))
                methods[(m.GetType(), message)] = mi = m.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            mi?.Invoke(m, BindingFlags.DoNotWrapExceptions, null, arg == null ? null : new[] { arg }, null);
        }

        internal static void Step(Routine r)
        {
            r.frame = frame;
            if (r.steps.MoveNext()) r.at = r.steps.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
            else routines.Remove(r);
        }

        static void Kill(Object o)
        {
            if (o.destroyed) return;
            o.destroyed = true;
            if (o is GameObject g)
            {
                foreach (Transform child in g.transform.children.ToArray()) Kill(child.gameObject);
                foreach (Component c in g.comps.ToArray()) Kill(c);
                g.transform.up?.children.Remove(g.transform);
                objects.Remove(g);
            }
            else if (o is Component c)
            {
                c.gameObject.comps.Remove(c);
                if (c is MonoBehaviour m) scripts.Remove(m);
                if (c is CircleCollider2D col) colliders.Remove(col);
            }
        }

        // Instantiate: a copy of the tree whose components are new instances with the serialised fields copied;
        // references inside the tree point at the copies.
        internal static GameObject Copy(GameObject original)
        {
            Dictionary<object, object> map = new();
            GameObject copy = Clone(original, map);
            foreach (var (from, to) in map) if (from is Component c && c is not Transform) CopyFields(c, to, map);
            List<GameObject> made = map.Values.OfType<GameObject>().ToList();
            foreach (GameObject obj in made) Enter(obj);
            if (loaded) Wake(made.SelectMany(obj => obj.comps.OfType<MonoBehaviour>()).ToList());
            return copy;
        }

        static GameObject Clone(GameObject from, Dictionary<object, object> map)
        {
            GameObject to = new GameObject(from.name, false) { layer = from.layer, active = from.active };
            map[from] = to;
            to.transform.local = from.transform.local;
            to.transform.localRotation = from.transform.localRotation;
            foreach (Component c in from.comps.Where(c => c is not Transform))
            {
                Component n = (Component)Activator.CreateInstance(c.GetType());
                n.gameObject = to;
                to.comps.Add(n);
                map[c] = n;
            }
            foreach (Transform child in from.transform.children)
            {
                Transform t = Clone(child.gameObject, map).transform;
                t.up = to.transform;
                to.transform.children.Add(t);
            }
            return to;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly && (t.Assembly == typeof(Object).Assembly || f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        f.SetValue(to, Map(f.GetValue(from), map));
        }

        static object Map(object value, Dictionary<object, object> map)
        {
            if (value is Array a)
            {
                Array b = (Array)a.Clone();
                for (int i = 0; i < b.Length; i++) b.SetValue(Map(b.GetValue(i), map), i);
                return b;
            }
            return value is Object && map.TryGetValue(value, out object to) ? to : value;
        }
    }
}
