// Stand-in for UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour and ScriptableObject:
// the scene graph of the Unity engine, with only the members this project calls. Unity's null rule holds:
// a destroyed object compares equal to null and is false as a bool. The player loop is in Engine.cs.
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
        internal Object CloneObject() => (Object)MemberwiseClone();
        string _name = "";
        public virtual string name { get => _name; set => _name = value; }

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static T FindAnyObjectByType<T>() => FindObjectsOfType<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() =>
            Engine.Scene.Where(g => g.activeInHierarchy)
                  .SelectMany(g => g.components).OfType<T>().ToArray();

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject go) return go.Clone(null, new Dictionary<Object, Object>()) as T;
            // A component is copied alone, and its copy still points at the original GameObject,
            // which does not list it; Unity's Instantiate of a component copies the whole
            // GameObject and returns the matching component of the copy.
            return (T)original.CloneObject();
        }
    }

    public class ScriptableObject : Object { }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf_ = true;
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.Scene.Add(this);
        }

        public bool activeSelf => activeSelf_;
        public bool activeInHierarchy => activeSelf_ && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes; Unity would also call OnEnable or OnDisable on the object's
        /// behaviours.
        /// </summary>
        public void SetActive(bool value) => activeSelf_ = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            // Unity gives serialized list and array fields an empty value.
            foreach (var f in Fields(type))
                if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && f.GetValue(c) == null)
                    if (f.FieldType.IsArray) f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
                    else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(c, Activator.CreateInstance(f.FieldType));
            components.Add(c);
            // Awake runs at once even when the GameObject is inactive; Unity defers Awake until
            // the object becomes active, and then calls OnEnable as well.
            Engine.Awake(c);
            return c;
        }

        internal Component GetComponent(Type t) => components.FirstOrDefault(t.IsInstanceOfType);
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

        internal IEnumerable<GameObject> Hierarchy(bool includeInactive = true) =>
            new[] { this }.Concat(transform.children.SelectMany(c => c.gameObject.Hierarchy(includeInactive)))
                          .Where(g => includeInactive || g.activeInHierarchy);
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Hierarchy(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
                if (t.gameObject.GetComponent<T>() is T c) return c;
            return default;
        }

        // A component's instance fields, its base classes' included.
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return f;
        }

        // Instantiate: copies the hierarchy and each component; references inside the copied hierarchy point at the copies.
        internal GameObject Clone(Transform parent, Dictionary<Object, Object> map)
        {
            // The copy keeps the original name; Unity appends (Clone) to the name of the
            // instantiated root.
            var copy = new GameObject(name) { activeSelf_ = activeSelf_ };
            map[this] = copy; map[transform] = copy.transform;
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = transform.localPosition; copy.transform.localRotation = transform.localRotation;
            foreach (var c in components.Where(c => !(c is Transform)))
            {
                // This is a shallow memberwise copy, so list and array fields stay shared with the
                // original, where Unity's serialized copy gets its own collections.
                var cc = (Component)c.CloneObject();
                cc.gameObject = copy; map[c] = cc; copy.components.Add(cc);
            }
            foreach (var child in transform.children) child.gameObject.Clone(copy.transform, map);
            if (parent == null)
                foreach (var c in map.Values.OfType<Component>().Where(c => !(c is Transform)))
                {
                    foreach (var f in Fields(c.GetType()))
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(c, mapped);
                    Engine.Awake(c);
                }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
        internal virtual void OnEngineStart() { }
        public static void print(object message) => Debug.Log(message);
        public void Invoke(string methodName, float time) => Engine.Invoke(this, methodName, time);
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public Coroutine StartCoroutine(string methodName) =>
            StartCoroutine((IEnumerator)Engine.Method(GetType(), methodName).Invoke(this, null));
    }

    public class Coroutine { internal IEnumerator routine; internal MonoBehaviour owner; internal float resumeAt; }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
