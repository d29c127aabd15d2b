// Stand-in for UnityEngine's object model (Object, GameObject, Component, Behaviour, MonoBehaviour,
// ScriptableObject). It is not the real Unity engine: objects live in memory, their messages are
// found by name through reflection and run by EngineLoop, which plays the host's part.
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
        internal bool _destroyed;
        internal string _name;

        public string name
        {
            get { return this is Component c && !ReferenceEquals(c.gameObject, null) ? c.gameObject.name : (_name ?? ""); }
            set { if (this is Component c && !ReferenceEquals(c.gameObject, null)) c.gameObject._name = value; else _name = value; }
        }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
        public override int GetHashCode() { return RuntimeHelpers.GetHashCode(this); }

        public static void Destroy(Object obj, float t = 0f) { if (!IsNull(obj)) EngineLoop.ScheduleDestroy(obj, t); }
        public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) EngineLoop.DestroyNow(obj); }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Marks the root of whatever hierarchy target belongs to, so a child works too; Unity
            // only honours DontDestroyOnLoad on root GameObjects and logs a warning otherwise.
            if (go != null) go.transform.root.gameObject._keptOnLoad = true;
        }

        public static T FindObjectOfType<T>(bool includeInactive = false) where T : Object
        {
            return FindObjectsOfType<T>(includeInactive).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object
        {
            var found = new List<T>();
            // Only GameObjects and their components are visited, so ScriptableObject instances are
            // never found here, though Unity's FindObjectsOfType returns loaded ones.
            foreach (GameObject go in EngineLoop.AllObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (Component c in go._components) if (c is T t && !c._destroyed) found.Add(t);
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null, false); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Instantiate(original, position, rotation, null);
        }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return Cloner.Clone(original, parent, false, root => { root.position = position; root.rotation = rotation; });
        }
        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object
        {
            return Cloner.Clone(original, parent, instantiateInWorldSpace, null);
        }
    }

    /// <summary>Deep copy of a GameObject hierarchy (or a ScriptableObject), as Unity instantiates a prefab:
    /// serialized fields are copied, references inside the hierarchy point at the copies.</summary>
    internal static class Cloner
    {
        public static T Clone<T>(T original, Transform parent, bool worldSpace, Action<Transform> place) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                var soMap = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [so] = copy };
                CopyFields(so, copy, soMap);
                copy.name = so.name + "(Clone)";
                EngineLoop.Message(copy, "Awake"); EngineLoop.Message(copy, "OnEnable");
                return (T)(object)copy;
            }
            // Any other kind of Object, such as a material, fails the cast to Component and throws
            // InvalidCastException, whereas Unity can instantiate it.
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = CloneObject(source, map);
            root._name = source.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            Transform rootTransform = root.transform;
            if (parent != null)
            {
                if (worldSpace) { rootTransform.SetParent(parent, true); }
                else { rootTransform._parent = parent; parent._children.Add(rootTransform); }
            }
            place?.Invoke(rootTransform);
            EngineLoop.Register(root);
            EngineLoop.Activate(root);
            return (T)map[original];
        }

        static GameObject CloneObject(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name, false);
            go._activeSelf = source._activeSelf;
            go.layer = source.layer;
            go.tag = source.tag;
            map[source] = go;
            foreach (Component c in source._components)
            {
                if (c._destroyed) continue;
                if (c is Transform t)
                {
                    // The clone's Transform is the plain Transform made by the GameObject
                    // constructor and only local position, rotation and scale are copied, so a
                    // RectTransform source comes out as a plain Transform, unlike Unity.
                    go.transform.localPosition = t.localPosition;
                    go.transform.localRotation = t.localRotation;
                    go.transform.localScale = t.localScale;
                    map[t] = go.transform;
                    continue;
                }
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                if (c is Behaviour b) ((Behaviour)copy)._enabled = b._enabled;
                go._components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform._children.ToList())
            {
                GameObject childCopy = CloneObject(child.gameObject, map);
                childCopy.transform._parent = go.transform;
                go.transform._children.Add(childCopy.transform);
            }
            return go;
        }

        static readonly Type[] EngineBases = { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject) };

        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && !EngineBases.Contains(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized) continue;
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    yield return f;
                }
            }
        }

        static void CopyFields(object source, object target, Dictionary<object, object> map, int depth = 0)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
            {
                if (!IsSerializable(f.FieldType)) continue;
                f.SetValue(target, Convert(f.GetValue(source), map, depth));
            }
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return IsSerializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            return t.IsValueType || t.IsSerializable;
        }

        static object Convert(object value, Dictionary<object, object> map, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : value;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string) return value;
            if (depth > 10) return null;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Convert(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (value is IList list && t.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(t);
                foreach (object item in list) copy.Add(Convert(item, map, depth + 1));
                return copy;
            }
            object clone = t.IsValueType ? value : Activator.CreateInstance(t, true);
            // Putting plain objects in the map makes two fields that share one instance share one
            // copy in the clone; Unity serializes such classes inline, giving each field its own
            // copy.
            if (!t.IsValueType) map[value] = clone;
            foreach (FieldInfo f in SerializedFields(t))
                if (IsSerializable(f.FieldType)) f.SetValue(clone, Convert(f.GetValue(value), map, depth + 1));
            return clone;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        internal bool _activeSelf = true;
        internal bool _keptOnLoad;
        public int layer;
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) AddComponent(t);
        }
        internal GameObject(string name, bool register)
        {
            _name = name;
            var t = new Transform { gameObject = this };
            _components.Add(t);
            if (register) EngineLoop.Register(this);
        }

        public Transform transform { get { return (Transform)_components[0]; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy
        {
            get { return !_destroyed && _activeSelf && (transform._parent == null || transform._parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value || _destroyed) return;
            if (!value)
            {
                if (activeInHierarchy) EngineLoop.Deactivate(this);
                _activeSelf = false;
            }
            else
            {
                _activeSelf = true;
                if (activeInHierarchy) EngineLoop.Activate(this);
            }
        }

        public bool CompareTag(string value) { return tag == value; }

        /// <summary>As Unity does for a UI element: the Transform becomes a RectTransform.</summary>
        void UseRectTransform()
        {
            if (transform is RectTransform) return;
            Transform old = transform;
            var rect = new RectTransform { gameObject = this, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale, _parent = old._parent };
            rect._children.AddRange(old._children);
            foreach (Transform child in rect._children) child._parent = rect;
            if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = rect;
            _components[0] = rect;
            old._destroyed = true;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes<RequireComponent>(true))
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (needed == typeof(RectTransform)) UseRectTransform();
                    else if (needed != null && GetComponent(needed) == null) AddComponent(needed);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            _components.Add(c);
            if (activeInHierarchy) EngineLoop.Awaken(c);
            return c;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
        public Component GetComponent(Type type)
        {
            foreach (Component c in _components) if (!c._destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public T[] GetComponents<T>() { return _components.Where(c => !c._destroyed).OfType<T>().ToArray(); }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform._children) Collect(child.gameObject, includeInactive, found);
        }
        public T GetComponentInParent<T>()
        {
            // Walks inactive parents too; Unity's GetComponentInParent without includeInactive
            // returns only components on active GameObjects.
            for (Transform t = transform; t != null; t = t._parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public static GameObject Find(string name)
        {
            // Compares whole names only; Unity's Find treats a name containing '/' as a path
            // through the hierarchy.
            return EngineLoop.AllObjects().FirstOrDefault(go => go.activeInHierarchy && go.name == name);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public bool CompareTag(string value) { return gameObject.tag == value; }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public bool TryGetComponent<T>(out T component) { return gameObject.TryGetComponent(out component); }
        public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return gameObject.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        internal bool _awoken;
        internal bool _started;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (_awoken && gameObject.activeInHierarchy && !_destroyed)
                    EngineLoop.Message(this, value ? "OnEnable" : "OnDisable");
            }
        }
        public bool isActiveAndEnabled { get { return _enabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.StartCoroutine(this, routine); }
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = EngineLoop.FindMethod(GetType(), methodName, 0);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }
        public void StopCoroutine(Coroutine routine) { EngineLoop.StopCoroutine(this, routine, null); }
        public void StopCoroutine(IEnumerator routine) { EngineLoop.StopCoroutine(this, null, routine); }
        public void StopAllCoroutines() { EngineLoop.StopCoroutines(this); }

        public void Invoke(string methodName, float time) { EngineLoop.Invoke(this, methodName, time); }

    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.Message(so, "Awake");
            EngineLoop.Message(so, "OnEnable");
            return so;
        }
    }
}
