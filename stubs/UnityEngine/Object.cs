// Stand-in for the Unity engine (UnityEngine.CoreModule): its object model and frame loop, as far
// as the plug-in and the stand-in game use them. Not the engine: nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;
        private string m_name = "";

        public virtual string name { get => m_name; set => m_name = value; }

        // A destroyed object equals null and tests false, as in the engine.
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.m_destroyed;
        public static bool operator ==(Object a, Object b) => !a || !b ? !a && !b : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        public static void Destroy(Object obj) { if (obj) Engine.s_doomed.Add(obj); }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.m_children.ToList()) DestroyImmediate(child.gameObject);
                foreach (Component c in go.m_components.ToList()) DestroyImmediate(c);
                go.transform.m_parent?.m_children.Remove(go.transform);
                Engine.s_objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b && b.m_awoken)
                {
                    if (b.enabled && b.gameObject.activeInHierarchy) Engine.Call(b, "OnDisable");
                    Engine.Call(b, "OnDestroy");
                }
                c.gameObject.m_components.Remove(c);
            }
            obj.m_destroyed = true;
        }

        /// <summary>The enabled components of that type on active objects.</summary>
        public static T[] FindObjectsOfType<T>() where T : Component =>
            Engine.s_objects.Where(o => o.activeInHierarchy).SelectMany(o => o.m_components.OfType<T>())
                .Where(c => !(c is Behaviour b) || b.enabled).ToArray();

        // One scene in the stand-in: nothing is ever unloaded, so every object already lasts.
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            // Only a GameObject can be copied in this stub. Unity also accepts a component: it
            // clones that component's whole GameObject and returns the matching component of the
            // copy.
            var source = original as GameObject ?? throw new ArgumentException("only GameObjects are copied");
            var map = new Dictionary<object, object>();
            GameObject copy = Copy(source, map);
            foreach (var pair in map)
                if (pair.Key is Component from) Fill(from, (Component)pair.Value, map);
            copy.transform.SetParent(parent, worldPositionStays);
            if (copy.activeInHierarchy) Engine.Activate(copy, true);
            return (T)(object)copy;
        }

        private static GameObject Copy(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, (Transform)Activator.CreateInstance(source.transform.GetType(), true)) { m_active = source.m_active };
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.m_components)
            {
                if (c is Transform) continue;
                var clone = (Component)FormatterServices.GetUninitializedObject(c.GetType());
                clone.m_gameObject = copy;
                copy.m_components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform.m_children)
            {
                var childCopy = Copy(child.gameObject, map);
                childCopy.transform.m_parent = copy.transform;
                copy.transform.m_children.Add(childCopy.transform);
            }
            return copy;
        }

        // Copies every field; references into the copied tree point at the copies, events are copied.
        private static void Fill(Component from, Component to, Dictionary<object, object> map)
        {
            // Every field is copied, private and unserialized ones included. Unity copies only
            // serialized fields and leaves the others at the values set by the constructor and
            // field initializers.
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.Name is "m_parent" or "m_children" or "m_awoken") continue;
                    object value = f.GetValue(from);
                    if (value != null && map.TryGetValue(value, out var mapped)) value = mapped;
                    else if (value is Events.UnityEventBase e) value = e.Copy();
                    f.SetValue(to, value);
                }
            to.name = from.name;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_active = true;

        public Transform transform { get; }

        public GameObject(string name, params Type[] components)
            : this(name, components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform())
        {
            foreach (Type type in components)
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        internal GameObject(string name, Transform transform)
        {
            this.name = name;
            this.transform = transform;
            transform.m_gameObject = this;
            m_components.Add(transform);
            Engine.s_objects.Add(this);
        }

        public bool activeSelf => m_active;
        public bool activeInHierarchy => m_active && (!transform.m_parent || transform.m_parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (m_active == value) return;
            bool was = activeInHierarchy;
            m_active = value;
            if (was != activeInHierarchy) Engine.Activate(this, value);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.m_gameObject = this;
            m_components.Add(component);
            if (component is Behaviour b && activeInHierarchy) Engine.Wake(b);
            return component;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);

        /// <summary>The first active object of that name.</summary>
        public static GameObject Find(string name) =>
            Engine.s_objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.transform;
        public override string name { get => m_gameObject ? m_gameObject.name : base.name; set { if (m_gameObject) m_gameObject.name = value; else base.name = value; } }

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t; t = t.m_parent)
                if (t.gameObject.GetComponent<T>() is T found && found is Object o && o) return found;
            return default;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) return;
                found.AddRange(t.gameObject.m_components.OfType<T>());
                foreach (Transform child in t.m_children) Walk(child);
            }
            Walk(transform);
            return found.ToArray();
        }
    }

    public class Behaviour : Component
    {
        internal bool m_awoken;
        private bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (m_awoken && gameObject.activeInHierarchy) Engine.Call(this, value ? "OnEnable" : "OnDisable");
            }
        }

        public bool isActiveAndEnabled => this && m_enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    public class ScriptableObject : Object { }

    public static class Debug
    {
        public static void LogException(Exception e) => System.Console.WriteLine("Exception: " + e);
    }

    /// <summary>
    /// The frame loop the host runs: Update on every enabled behaviour of every active object, then
    /// LateUpdate, then the destroys asked for during the frame.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<Object> s_doomed = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            // Only Update and LateUpdate are sent each frame, so Start and FixedUpdate never run
            // in this stub. Unity calls Start once before a behaviour's first Update.
            foreach (string message in new[] { "Update", "LateUpdate" })
                foreach (GameObject go in s_objects.ToList())
                    foreach (Behaviour b in go.m_components.OfType<Behaviour>().ToList())
                        if (b.m_awoken && b.isActiveAndEnabled) Call(b, message);
            foreach (Object o in s_doomed.ToList()) Object.DestroyImmediate(o);
            s_doomed.Clear();
            Input.EndFrame();
        }

        /// <summary>Destroys every object: the next game starts from nothing.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_objects.ToList()) Object.DestroyImmediate(go);
            s_doomed.Clear();
            Input.EndFrame();
        }

        internal static void Wake(Behaviour b)
        {
            if (!b.m_awoken)
            {
                b.m_awoken = true;
                Call(b, "Awake");
            }
            if (b && b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
        }

        // Runs Awake and OnEnable, or OnDisable, on the behaviours under an object whose state changed.
        internal static void Activate(GameObject go, bool active)
        {
            foreach (Behaviour b in go.m_components.OfType<Behaviour>().ToList())
            {
                if (active) Wake(b);
                else if (b.m_awoken && b.enabled) Call(b, "OnDisable");
            }
            foreach (Transform child in go.transform.m_children.ToList())
                if (child.gameObject.m_active) Activate(child.gameObject, active);
        }

        internal static void Call(Behaviour b, string message)
        {
            var key = (b.GetType(), message);
            if (!s_methods.TryGetValue(key, out MethodInfo method))
            {
                for (Type t = b.GetType(); method == null && t != typeof(Behaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_methods[key] = method;
            }
            try { method?.Invoke(b, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }
}
