// Stand-in for UnityEngine (Unity engine): objects, components, game objects and the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// Base of every engine object: a destroyed one compares equal to null, as Unity's does
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] private string objName = "";

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => objName;
        internal virtual void SetName(string value) => objName = value;

        private static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, null)) return !Alive(b);
            if (ReferenceEquals(b, null)) return !Alive(a);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        /// <summary>
        /// Equals here is plain reference equality, so a destroyed object's Equals(null) is false.
        /// In Unity, Equals follows the same null rule as ==.
        /// </summary>
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => $"{name} ({GetType().FullName})";

        /// Destroyed at the end of the frame (HostLoop.Frame), as in Unity
        public static void Destroy(Object obj)
        {
            if (Alive(obj) && !HostLoop.Pending.Contains(obj)) HostLoop.Pending.Add(obj);
        }
        /// <summary>
        /// Empty in this stub; Unity moves the root object into a scene that is kept across scene
        /// loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            var found = new List<T>();
            foreach (var go in HostLoop.Objects)
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                foreach (var c in go.Components)
                    if (c is T t && (includeInactive || !(c is Behaviour b) || b.enabled)) found.Add(t);
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            var src = Source(original);
            var clone = Clone(src, out var map);
            if (instantiateInWorldSpace)
            {
                clone.transform.position = src.transform.position;
                clone.transform.rotation = src.transform.rotation;
            }
            clone.transform.SetParent(parent, instantiateInWorldSpace);
            return Finish(original, clone, map);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var clone = Clone(Source(original), out var map);
            clone.transform.SetParent(parent, false);
            clone.transform.position = position;
            clone.transform.rotation = rotation;
            return Finish(original, clone, map);
        }

        /// <summary>
        /// Anything other than a GameObject or a Component fails this cast, so Instantiate of a
        /// Material throws here. Unity clones any Object.
        /// </summary>
        private static GameObject Source(Object o) => o as GameObject ?? ((Component)o).gameObject;
        private static T Finish<T>(T original, GameObject clone, Dictionary<Object, Object> map) where T : Object
        {
            clone.AwakeTree();
            return (T)map[original];
        }

        /// Copies the hierarchy with its components and their fields (all but [NonSerialized],
        /// readonly and delegate ones); references into the copied hierarchy point at the copies,
        /// arrays and lists are copied, anything else is shared.
        private static GameObject Clone(GameObject src, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            var root = CopyTree(src, map);
            root.name = src.name + "(Clone)";
            foreach (var kv in map)
                if (kv.Key is Component c && !(c is Transform)) CopyFields(c, (Component)kv.Value, map);
            return root;
        }

        private static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name, true) { layer = src.layer, activeSelf = src.activeSelf };
            map[src] = go;
            map[src.transform] = go.transform;
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            foreach (var c in src.Components)
                if (!(c is Transform)) map[c] = go.Attach(c.GetType());
            foreach (Transform child in src.transform)
                CopyTree(child.gameObject, map).transform.SetParent(go.transform, false);
            return go;
        }

        /// <summary>
        /// Private fields and auto-property backing fields are copied too. Unity's Instantiate
        /// copies only serialized fields, that is public or [SerializeField] fields of types it can
        /// serialize. In Unity every other field keeps what the new component's initializers give
        /// it.
        /// </summary>
        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        f.SetValue(to, Remap(f.GetValue(from), map));
        }

        private static object Remap(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case Object o: return map.TryGetValue(o, out var c) ? c : o;
                case Array a:
                    var arr = (Array)a.Clone();
                    for (int i = 0; i < arr.Length; i++) arr.SetValue(Remap(arr.GetValue(i), map), i);
                    return arr;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var list = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in l) list.Add(Remap(e, map));
                    return list;
                // Instances of plain classes, dictionaries included, end up shared by the original
                // and the copy. Unity gives the copy its own instance of a [Serializable] class
                // field and does not carry over a dictionary.
                default: return v;
            }
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        internal override string GetName() => go.name;
        internal override void SetName(string value) => go.name = value;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);
        internal virtual void Removed() { }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    /// Script base: Awake, Start, Update and OnDestroy are found by name, private or public
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>
        /// Only parameterless methods are found, and the return value is dropped. An IEnumerator
        /// Start therefore never runs its body, where Unity would run it as a coroutine. Unity also
        /// calls OnEnable, OnDisable, FixedUpdate, LateUpdate and more, which no code here sends.
        /// </summary>
        internal void Send(string message)
        {
            var key = (GetType(), message);
            if (!messages.TryGetValue(key, out var m))
            {
                for (var t = GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            if (m == null) return;
            // Unity logs an exception thrown by a message and carries on
            try { m.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogError($"{message} of {this}: {e.InnerException}"); }
        }

        internal void RunAwake()
        {
            if (awoken) return;
            awoken = true;
            Send("Awake");
        }

        internal override void Removed()
        {
            if (awoken) Send("OnDestroy");
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name) : this(name, true) { }
        /// `scene` false makes an asset (a bundle's prefab): not in the scene, never updated
        internal GameObject(string name, bool scene)
        {
            this.name = name;
            transform = new Transform();
            transform.go = this;
            Components.Add(transform);
            if (scene) HostLoop.Objects.Add(this);
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            if (activeInHierarchy) AwakeTree();
        }

        internal void AwakeTree()
        {
            if (!activeInHierarchy) return;
            foreach (var c in Components.ToArray())
                if (c is MonoBehaviour mb && !c.destroyed) mb.RunAwake();
            foreach (Transform child in transform) child.gameObject.AwakeTree();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            var c = Attach(componentType);
            if (c is MonoBehaviour mb && activeInHierarchy) mb.RunAwake();
            return c;
        }
        internal Component Attach(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            Components.Add(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in Components) if (c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>() => Components.OfType<T>().ToArray();

        /// Depth first; this object is always searched, its children only when active unless asked
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            // With includeInactive false, Unity returns only components on active GameObjects, so
            // an inactive object it is called on yields nothing. This stub still searches that
            // object itself.
            var found = new List<T>();
            Collect(found, includeInactive, true);
            return found.Count > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive, false);
            return found.ToArray();
        }
        private void Collect<T>(List<T> found, bool includeInactive, bool first)
        {
            if (!includeInactive && !first && !activeInHierarchy) return;
            foreach (var c in Components) if (c is T t) { found.Add(t); if (first) return; }
            foreach (Transform child in transform)
            {
                child.gameObject.Collect(found, includeInactive, false);
                if (first && found.Count > 0) return;
            }
        }

        /// This object first, then its parents (only active ones unless asked)
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
                if (t == transform || includeInactive || t.gameObject.activeInHierarchy)
                {
                    var c = t.gameObject.GetComponent<T>();
                    if (c != null) return c;
                }
            return default;
        }

        public static GameObject CreatePrimitive(PrimitiveType type) => Primitives.Create(type);
    }

    /// The host's frame driver: time, Start/Update, then the deferred destroys
    public static class HostLoop
    {
        /// Every live scene GameObject, in creation order
        public static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Object> Pending = new List<Object>();

        public static void Frame()
        {
            Time.Advance();
            Physics.SyncTransforms();   // the physics step runs before Update
            var scripts = Objects.Where(g => g.activeInHierarchy)
                .SelectMany(g => g.Components.OfType<MonoBehaviour>()).Where(m => m.enabled).ToList();
            foreach (var m in scripts)
                if (Runs(m) && !m.started) { m.started = true; m.Send("Start"); }
            foreach (var m in scripts)
                if (Runs(m)) m.Send("Update");
            DestroyPending();
            Physics.SyncTransforms();
        }

        private static bool Runs(MonoBehaviour m) => !m.destroyed && m.awoken && m.enabled && m.gameObject.activeInHierarchy;

        /// Carries out every Destroy asked for so far (OnDestroy, children too)
        public static void DestroyPending()
        {
            while (Pending.Count > 0)
            {
                var obj = Pending[0];
                Pending.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    foreach (Transform child in go.transform.Cast<Transform>().ToArray()) DestroyNow(child.gameObject);
                    for (int i = go.Components.Count - 1; i >= 0; i--) { go.Components[i].Removed(); go.Components[i].destroyed = true; }
                    go.transform.SetParent(null, false);
                    Objects.Remove(go);
                    break;
                case Transform _:
                    return;   // Unity refuses to destroy a Transform alone
                case Component c:
                    c.Removed();
                    c.gameObject.Components.Remove(c);
                    break;
            }
            obj.destroyed = true;
        }
    }
}
