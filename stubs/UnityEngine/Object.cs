// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour): a plain in-memory scene graph with Unity's life cycle, driven by Host's frame loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        string objectName;
        [NonSerialized] internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public int GetInstanceID() => id;
        /// <summary>
        /// Gives the short type name, as in "Player (GameObject)", where Unity writes the
        /// namespace-qualified one, "Player (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => (name ?? "") + " (" + GetType().Name + ")";
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        internal static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            if (!Alive(a) && !Alive(b)) return true;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj)) return;
            Host.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored, so an asset is destroyed as readily as a scene object,
        /// unlike Unity, which refuses to destroy an asset unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!Alive(obj)) return;
            Host.DestroyNow(obj);
        }
        internal virtual void OnDestroyNow() { destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            // A child object takes its whole hierarchy along, because the call climbs to the root
            // and moves that root; Unity does nothing for a child object beyond warning that
            // DontDestroyOnLoad only works on root objects or components on them.
            var root = go.transform.root.gameObject;
            SceneManagement.SceneManager.RemoveRoot(root);
            root.MoveToScene(SceneManagement.SceneManager.DontDestroyScene);
            SceneManagement.SceneManager.AddRoot(root);
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static Object Instantiate(Object original) => Cloner.Clone(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool worldPositionStays) => Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Clone(original, null, false, position, rotation);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => Host.LiveObjects(type, false).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Host.LiveObjects(typeof(T), false).Cast<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal SceneManagement.SceneData sceneData;
        internal bool isAsset;
        Transform tr;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            isAsset = Host.buildingAsset > 0;
            if (!isAsset) sceneData = SceneManagement.SceneManager.SceneForNewObject();
            tr = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            tr.Attach(this);
            this.components.Add(tr);
            Host.Register(this);
            SceneManagement.SceneManager.AddRoot(this);
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => tr;
        internal void ReplaceTransform(Transform t) { components[components.IndexOf(tr)] = t; tr = t; }
        public GameObject gameObject => this;
        public bool activeSelf => active;
        public bool activeInHierarchy => !destroyed && active && !isAsset && (tr.parent == null ? sceneData != null && sceneData.ready : tr.parent.gameObject.activeInHierarchy);
        public SceneManagement.Scene scene => new SceneManagement.Scene(tr.root.gameObject.sceneData);

        internal void MoveToScene(SceneManagement.SceneData s)
        {
            sceneData = s;
            foreach (Transform c in tr) c.gameObject.MoveToScene(s);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (!(tr is RectTransform) && type == typeof(RectTransform))
                {
                    var rt = new RectTransform();
                    rt.CopyFrom(tr);
                    rt.Attach(this);
                    ReplaceTransform(rt);
                }
                return tr;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            if (activeInHierarchy) Host.Activate(c);
            return c;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => Alive(c) && type.IsInstanceOfType(c));
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => components.Where(c => Alive(c) && c is T).Cast<T>().ToArray();
        public T GetComponentInChildren<T>() => tr.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => tr.GetComponentsInChildren<T>(includeInactive);

        public void SetActive(bool value)
        {
            if (active == value || destroyed) return;
            bool was = activeInHierarchy;
            active = value;
            if (was != activeInHierarchy)
            {
                if (value) Host.ActivateTree(this);
                else Host.DeactivateTree(this);
            }
        }

        public static GameObject Find(string path)
        {
            var parts = path.TrimStart('/').Split('/');
            foreach (var root in SceneManagement.SceneManager.AllRoots())
                if (root.activeInHierarchy && root.name == parts[0])
                {
                    var t = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
            if (path.StartsWith("/") || parts.Length > 1) return null;
            return Host.AllLiveGameObjects().FirstOrDefault(g => g.name == path && g.activeInHierarchy);
        }

        public void SendMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool found = false;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && Alive(mb)) found |= Messages.Invoke(mb, method, value);
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + method + " has no receiver on " + name);
        }
        public void BroadcastMessage(string method, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            // options is ignored, so a broadcast that reaches no receiver stays silent even with
            // RequireReceiver, unlike Unity, which reports an error in that case.
            foreach (var c in GetComponentsInChildren<MonoBehaviour>().ToArray())
                if (Alive(c)) Messages.Invoke(c, method, value);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        /// <summary>
        /// Takes exactly one type, unlike Unity's RequireComponent, which also has two- and
        /// three-type constructors; only m_Type0 is read when components are added.
        /// </summary>
        public RequireComponent(Type t) { m_Type0 = t; }
    }

    public class Component : Object
    {
        [NonSerialized] GameObject go;
        internal void Attach(GameObject g) { go = g; }
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get { return go?.name; } set { if (go != null) go.name = value; } }
        /// <summary>
        /// Any string is accepted, and CompareTag with an unknown tag just returns false, whereas
        /// Unity throws when an undefined tag is assigned and reports an error when CompareTag is
        /// given one.
        /// </summary>
        public string tag { get { return go.tag; } set { go.tag = value; } }
        public bool CompareTag(string t) => go.tag == t;
        public T GetComponent<T>() => go.GetComponent<T>();
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => transform.GetComponentInParent<T>();
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => transform.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;
        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (gameObject != null && gameObject.activeInHierarchy && !destroyed)
                {
                    if (value) Host.Activate(this);
                    else Host.Disable(this);
                }
            }
        }
        public bool isActiveAndEnabled => isEnabled && gameObject != null && gameObject.activeInHierarchy && !destroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, onEnabledCalled;

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            var m = Messages.Find(GetType(), methodName, value != null ? 1 : 0) ?? Messages.Find(GetType(), methodName, 1);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started"); return null; }
            var args = m.GetParameters().Length == 1 ? new[] { value } : new object[0];
            return Coroutines.Start(this, (IEnumerator)m.Invoke(this, args), methodName);
        }
        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(this, c => c == routine);
        public void StopCoroutine(string methodName) => Coroutines.Stop(this, c => c.MethodName == methodName);
        public void StopAllCoroutines() => Coroutines.Stop(this, c => true);
    }

    /// <summary>Calls a method by name on a behaviour: any visibility, none or one argument; a coroutine method is started.</summary>
    public static class Messages
    {
        static readonly Dictionary<(Type, string, int, Type), MethodInfo> cache = new Dictionary<(Type, string, int, Type), MethodInfo>();
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>With argType, only a one-argument overload that takes it (e.g. StartCoroutine(string) wired in a scene).</summary>
        public static MethodInfo Find(Type type, string name, int argCount, Type argType = null)
        {
            var key = (type, name, argCount, argType);
            if (cache.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(All | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argCount && !x.IsGenericMethodDefinition
                    && (argType == null || x.GetParameters()[0].ParameterType.IsAssignableFrom(argType)));
            return cache[key] = m;
        }

        /// <summary>Returns whether a method of that name was found. A persistent call (startCoroutine false) drops what the method returns, as Unity's does.</summary>
        public static bool Invoke(MonoBehaviour target, string name, object arg, bool startCoroutine = true)
        {
            var m = (arg != null ? Find(target.GetType(), name, 1, arg.GetType()) ?? Find(target.GetType(), name, 1) : null) ?? Find(target.GetType(), name, 0) ?? Find(target.GetType(), name, 1);
            if (m == null) return false;
            var ps = m.GetParameters();
            object[] args = new object[0];
            if (ps.Length == 1)
            {
                var pt = ps[0].ParameterType;
                if (arg == null) args = new[] { pt.IsValueType ? Activator.CreateInstance(pt) : null };
                else if (pt.IsInstanceOfType(arg)) args = new[] { arg };
                else if (pt.IsValueType && arg is IConvertible) args = new[] { Convert.ChangeType(arg, pt) };
                else return false;
            }
            object result;
            try { result = m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return true; }
            if (startCoroutine && result is IEnumerator routine && target.gameObject.activeInHierarchy) target.StartCoroutine(routine);
            return true;
        }
    }
}
