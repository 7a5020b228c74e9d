// Stand-in for the Unity engine, not Unity's code: objects, GameObjects, components and their
// hierarchy, written from what the game's scripts and the example call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        private string _name;
        internal bool destroyed;
        internal bool keptOnLoad;

        public virtual string name
        {
            get { return _name ?? string.Empty; }
            set { _name = value; }
        }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && !this;
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Destruction happens at once, so the object tests false on the very next line; Unity
        /// defers it until after the current frame's Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj)
                return;
            if (obj is GameObject go)
                go.DestroyTree();
            else if (obj is Component c)
                c.DestroyComponent();
            else
                obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj is Component c ? c.gameObject : obj as GameObject;
            if (go != null)
                go.transform.Root.gameObject.keptOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject go in GameObject.AllActive())
                foreach (Component c in go.components)
                    if (c is T t && !c.destroyed)
                        return t;
            return null;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        internal void DestroyComponent()
        {
            if (destroyed)
                return;
            if (this is MonoBehaviour mb && mb.awoken)
                Messages.Invoke(mb, "OnDestroy");
            destroyed = true;
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            Engine.Step(coroutine);
            if (!coroutine.done)
                coroutines.Add(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            if (coroutine != null)
            {
                coroutine.done = true;
                coroutines.Remove(coroutine);
            }
        }

    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only OnEnable is sent to the new instance; Unity calls Awake before OnEnable when it
        /// creates a ScriptableObject.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            var instance = new T();
            Messages.Invoke(instance, "OnEnable");
            return instance;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal static readonly List<GameObject> roots = new List<GameObject>();
        private bool _activeSelf = true;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            roots.Add(this);
        }

        public Transform transform { get; }

        public GameObject gameObject
        {
            get { return this; }
        }

        internal bool activeInHierarchy
        {
            get { return _activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Activating sends Awake to behaviours that have not yet awoken, but OnEnable and
        /// OnDisable are never sent; Unity calls them when an object is activated or deactivated.
        /// </summary>
        public void SetActive(bool value)
        {
            if (_activeSelf == value)
                return;
            _activeSelf = value;
            if (activeInHierarchy)
                Engine.Awaken(this);
        }

        /// <summary>
        /// Sends Awake when the object is active, but not OnEnable, which Unity sends right after
        /// Awake.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            var component = (T)Activator.CreateInstance(typeof(T), true);
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour mb && activeInHierarchy)
                Engine.Awaken(mb);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T t && !c.destroyed)
                    return t;
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            foreach (GameObject go in transform.Walk())
                if (includeInactive || go.activeInHierarchy)
                    result.AddRange(go.components.OfType<T>());
            return result.ToArray();
        }

        /// <summary>Calls the named method, with no arguments, on every behaviour of this object.</summary>
        public void SendMessage(string methodName)
        {
            // When no behaviour has the method, nothing happens; Unity's default option logs an
            // error for a message that has no receiver.
            foreach (MonoBehaviour mb in components.OfType<MonoBehaviour>().ToArray())
                if (!mb.destroyed)
                    Messages.Invoke(mb, methodName);
        }

        /// <summary>Finds an active object by name, or by a path of names such as "Scene/dad".</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            string[] path = name.Split('/');
            foreach (GameObject go in AllActive())
            {
                if (go.name != path[0])
                    continue;
                Transform t = path.Length == 1 ? go.transform : go.transform.Find(string.Join("/", path, 1, path.Length - 1));
                if (t != null && t.gameObject.activeInHierarchy)
                    return t.gameObject;
            }
            return null;
        }

        internal static IEnumerable<GameObject> AllActive()
        {
            foreach (GameObject root in roots.ToArray())
                foreach (GameObject go in root.transform.Walk())
                    if (go.activeInHierarchy)
                        yield return go;
        }

        internal void DestroyTree()
        {
            if (destroyed)
                return;
            foreach (Transform child in transform.children.ToArray())
                child.gameObject.DestroyTree();
            foreach (Component c in components.ToArray())
                if (!(c is Transform))
                    c.DestroyComponent();
            transform.SetParent(null);
            roots.Remove(this);
            transform.destroyed = true;
            destroyed = true;
        }
    }

    public class Transform : Component
    {
        private Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get { return _parent; }
        }

        /// <summary>
        /// The local position is kept, so the world position moves with the new parent; Unity's
        /// one-argument SetParent keeps the world position instead.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            if (_parent != null)
                _parent.children.Remove(this);
            else
                GameObject.roots.Remove(gameObject);
            _parent = newParent;
            if (newParent != null)
                newParent.children.Add(this);
            else if (!gameObject.destroyed)
                GameObject.roots.Add(gameObject);
            if (newParent != null && gameObject.activeInHierarchy)
                Engine.Awaken(gameObject);
        }

        internal Transform Root
        {
            get { return _parent == null ? this : _parent.Root; }
        }

        public Vector3 localPosition { get; set; }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent == null ? value : value - _parent.position; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        /// <summary>Finds a child by name, or a descendant by a path of names; inactive ones too.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.gameObject.name == part);
                if (current == null)
                    return null;
            }
            return current;
        }

        internal IEnumerable<GameObject> Walk()
        {
            yield return gameObject;
            foreach (Transform child in children.ToArray())
                foreach (GameObject go in child.Walk())
                    yield return go;
        }
    }

    /// <summary>
    /// Here this is a component apart from Transform and sits beside it; in Unity, RectTransform
    /// derives from Transform and takes its place on the object.
    /// </summary>
    public class RectTransform : Component
    {
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition { get; set; }
    }

    /// <summary>Calls the engine's messages (Awake, Start, Update, OnClick...) by name, any visibility.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Cache = new Dictionary<(Type, string), MethodInfo>();

        public static bool Invoke(object target, string methodName)
        {
            MethodInfo method = Find(target.GetType(), methodName);
            if (method == null)
                return false;
            object result;
            try
            {
                result = method.Invoke(target, null);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            if (result is IEnumerator routine && target is MonoBehaviour mb)
                mb.StartCoroutine(routine);
            return true;
        }

        public static MethodInfo Find(Type type, string methodName)
        {
            if (Cache.TryGetValue((type, methodName), out MethodInfo cached))
                return cached;
            MethodInfo method = null;
            for (Type t = type; t != null && method == null; t = t.BaseType)
                method = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            Cache[(type, methodName)] = method;
            return method;
        }
    }
}
