// Stand-in for the Unity engine core (UnityEngine): objects, components, cloning, the MonoBehaviour lifecycle and a frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class Object
    {
        static int s_lastId;
        readonly int m_id = ++s_lastId;
        string m_name = "";
        internal bool m_Destroyed;

        public virtual string name { get => m_name; set => m_name = value; }
        public static implicit operator bool(Object o) => !(o is null) && !o.m_Destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => this == o as Object;
        public override int GetHashCode() => m_id;

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, true, null, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false, null, default);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Clone(original, parent, worldPositionStays, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, true, position, rotation);

        static T Clone<T>(T original, Transform parent, bool world, Vector3? position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            foreach (var pair in map)
                if (pair.Key is Component c) CopyFields(c, pair.Value, c.GetType(), map);
            copy.name = source.name + "(Clone)";
            Transform t = copy.transform;
            if (world) t.position = position ?? source.transform.position;
            if (position != null) t.rotation = rotation;
            t.SetParent(parent, world);
            if (copy.activeInHierarchy) copy.Wake();
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, (Transform)Activator.CreateInstance(source.transform.GetType(), true))
                { m_ActiveSelf = source.m_ActiveSelf };
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.m_Components.Skip(1))
                map[c] = copy.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (Transform child in source.transform.m_Children)
                CopyTree(child.gameObject, map).transform.Link(copy.transform);
            return copy;
        }

        // serialized fields: public or [SerializeField], not readonly, static or [NonSerialized]
        static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map)
        {
            for (; type != typeof(Component) && type != typeof(object); type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsNotSerialized)
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            Type t = value?.GetType();
            if (value is Object o) return map.TryGetValue(o, out Object c) ? c : o;
            if (value is Array a)
            {
                Array r = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(a.GetValue(i), map), i);
                return r;
            }
            if (value is IList l && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var r = (IList)Activator.CreateInstance(t);
                foreach (object e in l) r.Add(CopyValue(e, map));
                return r;
            }
            if (t != null && t.IsClass && t.IsSerializable && !(value is Delegate) && t.Assembly != typeof(object).Assembly
                && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                object r = Activator.CreateInstance(t, true);
                CopyFields(value, r, t, map);
                return r;
            }
            return value;
        }

        /// <summary>
        /// Destruction takes effect at once here. In Unity, Destroy waits until the end of the
        /// frame, so the object still tests true for the rest of that frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go) go.Kill();
            else if (obj is Component c) { if (!(c is Transform)) c.Kill(); }
            else obj.m_Destroyed = true;
        }

        public static void DestroyImmediate(Object obj) => Destroy(obj);

        public static void DontDestroyOnLoad(Object target) =>
            ((target as Component)?.gameObject ?? (GameObject)target).transform.root.gameObject.m_Persistent = true;

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.s_objects.Where(g => g && g.activeInHierarchy).SelectMany(g => g.m_Components).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true, m_Persistent;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
            : this(name, components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform())
        {
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }
        internal GameObject(string name, Transform transform)
        {
            this.name = name;
            this.transform = transform;
            Attach(transform);
            Engine.s_objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (transform.m_Parent is null || transform.m_Parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only Awake runs here, the first time an object becomes active. Unity also calls OnEnable
        /// and OnDisable on every change, which this stub never does.
        /// </summary>
        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (!was && activeInHierarchy) Wake();
        }

        internal void Wake()
        {
            foreach (Component c in m_Components.ToArray())
                if (c is MonoBehaviour b && !b.m_Destroyed && activeInHierarchy) b.Activate();
            foreach (Transform child in transform.m_Children.ToArray())
                if (child.gameObject.activeInHierarchy) child.gameObject.Wake();
        }

        internal Component Attach(Component c)
        {
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is MonoBehaviour b) Engine.s_behaviours.Add(b);
            return c;
        }

        public Component AddComponent(Type componentType)
        {
            Component c = Attach((Component)Activator.CreateInstance(componentType, true));
            if (c is MonoBehaviour b && activeInHierarchy) b.Activate();
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public T GetComponent<T>() => m_Components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => m_Components.OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }
        void Collect<T>(List<T> list, bool inactive)
        {
            if (!inactive && !activeInHierarchy) return;
            list.AddRange(m_Components.OfType<T>());
            foreach (Transform child in transform.m_Children) child.gameObject.Collect(list, inactive);
        }

        internal void Kill()
        {
            Transform[] all = GetComponentsInChildren<Transform>(true);
            foreach (Transform t in all)
                foreach (Component c in t.gameObject.m_Components.ToArray())
                    if (c is MonoBehaviour b && b.m_Awoken && !b.m_Destroyed) Engine.Call(b, "OnDestroy");
            transform.m_Parent?.m_Children.Remove(transform);
            foreach (Transform t in all)
            {
                t.gameObject.m_Destroyed = true;
                foreach (Component c in t.gameObject.m_Components) c.m_Destroyed = true;
            }
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.transform;
        public override string name { get => m_GameObject.name; set => m_GameObject.name = value; }
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);

        internal void Kill()
        {
            if (this is MonoBehaviour b && b.m_Awoken) Engine.Call(b, "OnDestroy");
            m_Destroyed = true;
            m_GameObject.m_Components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// This is a plain field here. Changing it calls no OnEnable or OnDisable as Unity's
        /// property does; it only keeps Start and Update from running in Engine.Step.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_Started;

        internal void Activate()
        {
            if (!m_Awoken)
            {
                m_Awoken = true;
                Engine.Call(this, "Awake");
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// There is no time scale here, so Engine.Step always gives deltaTime and unscaledDeltaTime
        /// the same value.
        /// </summary>
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    // Stand-in only: the player loop and scene changes.
    public static class Engine
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Unlike Unity's player loop, a step calls no FixedUpdate, LateUpdate or OnEnable and runs
        /// no coroutines. Behaviours added during a step first run on the next one.
        /// </summary>
        public static void Step(float seconds)
        {
            Time.deltaTime = Time.unscaledDeltaTime = seconds;
            Time.time += seconds;
            Compact();
            foreach (MonoBehaviour b in s_behaviours.ToArray())
            {
                if (!Runs(b)) continue;
                if (!b.m_Started)
                {
                    b.m_Started = true;
                    Call(b, "Start");
                }
                if (Runs(b)) Call(b, "Update");
            }
        }

        public static void NewScene()
        {
            Compact();
            foreach (GameObject go in s_objects.ToArray())
                if (go && go.transform.m_Parent is null && !go.m_Persistent) Object.Destroy(go);
        }

        static bool Runs(MonoBehaviour b) => b && b.m_Awoken && b.enabled && b.gameObject.activeInHierarchy;

        static void Compact()
        {
            s_objects.RemoveAll(g => !g);
            s_behaviours.RemoveAll(b => !b);
        }

        internal static void Call(MonoBehaviour b, string name)
        {
            Type type = b.GetType();
            if (!s_methods.TryGetValue((type, name), out MethodInfo m))
            {
                for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_methods[(type, name)] = m;
            }
            // An exception from Awake, Start or Update escapes here and ends the whole step. Unity
            // logs such an exception and goes on with the other behaviours.
            try { m?.Invoke(b, null); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }
}
