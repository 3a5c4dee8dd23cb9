// Stand-in for the Unity player loop: the host (example/ or a test) drives frames; each frame runs
// Start, FixedUpdate, Update, coroutines, animators, LateUpdate, end-of-frame coroutines and the
// pending destroys, in Unity's order. Time advances by a fixed step each frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Drives a simulated player loop. Each Frame advances Time by FrameStep, then runs pending
    /// scene work, Start for behaviours not yet started, a physics step, FixedUpdate, Update,
    /// ordinary coroutines, animators, LateUpdate, end-of-frame coroutines and the destroys that
    /// have come due. A behaviour joins the updated list when it is first activated, which calls
    /// Awake and then OnEnable, and leaves it when destroyed. Cloner copies an object tree and its
    /// serialized fields through a map from originals to copies, so references inside the tree
    /// point at the copies. A coroutine runs as a stack of enumerators and waits on the value it
    /// last yielded.
    /// </summary>
    public static class Host
    {
        /// <summary>Seconds of game time per frame.</summary>
        public static float FrameStep = 1f / 30f;
        /// <summary>Errors and exceptions logged since the last Reset.</summary>
        public static readonly List<string> Errors = new List<string>();
        public static event Action BeforeFrame, AfterFrame;

        internal static int buildingAsset;
        static readonly List<GameObject> gameObjects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float at)> pendingDestroys = new List<(Object, float)>();

        /// <summary>Builds prefabs and other assets: objects made inside stay out of every scene and have no life cycle.</summary>
        public static T BuildAsset<T>(Func<T> build)
        {
            buildingAsset++;
            try { return build(); } finally { buildingAsset--; }
        }

        /// <summary>Forgets every object, scene, asset, coroutine and setting made so far.</summary>
        public static void Reset()
        {
            foreach (var go in gameObjects.ToArray()) go.destroyed = true;
            foreach (var mb in behaviours) mb.destroyed = true;
            gameObjects.Clear(); behaviours.Clear(); pendingDestroys.Clear();
            Coroutines.Clear();
            Errors.Clear();
            Time.Reset();
            SceneManagement.SceneManager.Reset();
            Resources.Reset();
            Animator.Reset();
            Input.Reset();
            Application.Reset();
            BeforeFrame = AfterFrame = null;
            foreach (var reset in resets) reset();
        }
        static readonly List<Action> resets = new List<Action>();
        /// <summary>Lets another stand-in clear its own state on Reset.</summary>
        public static void OnReset(Action reset) { if (!resets.Contains(reset)) resets.Add(reset); }

        /// <summary>Runs frames for the given game time.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.Max(1, Mathf.CeilToInt(seconds / FrameStep - 0.001f));
            for (int i = 0; i < frames; i++) Frame();
        }

        public static void Frame()
        {
            Time.Advance(FrameStep);
            BeforeFrame?.Invoke();
            SceneManagement.SceneManager.ProcessPending();
            foreach (var mb in behaviours.ToArray())
                if (!mb.started && Object.Alive(mb) && mb.isActiveAndEnabled) CallStart(mb);
            // Physics and FixedUpdate run exactly once per frame with that frame's deltaTime,
            // whereas Unity runs them zero or more times per frame at its fixed timestep.
            Physics2D.Step(Time.deltaTime);
            Call("FixedUpdate");
            Call("Update");
            Coroutines.Resume(false);
            Animator.UpdateAll(Time.deltaTime);
            Call("LateUpdate");
            Coroutines.Resume(true);
            // Destroys come due only after the end-of-frame coroutines, so those coroutines still
            // see objects destroyed in this frame. Unity destroys them after the update loop and
            // before rendering, so there a WaitForEndOfFrame resumes after they are gone.
            FlushDestroys();
            AfterFrame?.Invoke();
        }

        static void CallStart(MonoBehaviour mb)
        {
            mb.started = true;
            var m = Messages.Find(mb.GetType(), "Start", 0);
            if (m == null) return;
            var r = Call(mb, m);
            if (r is IEnumerator routine && mb.gameObject.activeInHierarchy) mb.StartCoroutine(routine);
        }

        static void Call(string message)
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (!mb.started || !Object.Alive(mb) || !mb.isActiveAndEnabled) continue;
                var m = Messages.Find(mb.GetType(), message, 0);
                if (m != null) Call(mb, m);
            }
        }

        internal static object Call(MonoBehaviour mb, MethodInfo m)
        {
            try { return m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }
        static void Message(MonoBehaviour mb, string name)
        {
            var m = Messages.Find(mb.GetType(), name, 0);
            if (m != null) Call(mb, m);
        }

        internal static void Register(GameObject go) => gameObjects.Add(go);

        internal static IEnumerable<GameObject> AllLiveGameObjects() =>
            gameObjects.Where(g => !g.destroyed && !g.isAsset).ToList();
        internal static IEnumerable<Object> AllObjects(Type type, bool includeAssets)
        {
            foreach (var go in gameObjects.ToArray())
            {
                if (go.destroyed || (go.isAsset && !includeAssets)) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (var c in go.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }
        /// <summary>Objects of a type in the loaded scenes; active ones only unless asked.</summary>
        internal static IEnumerable<Object> LiveObjects(Type type, bool includeInactive) =>
            AllObjects(type, false).Where(o => includeInactive || (o is GameObject g ? g.activeInHierarchy :
                o is Behaviour b ? b.isActiveAndEnabled : ((Component)o).gameObject.activeInHierarchy)).ToList();

        /// <summary>Awake (once) then OnEnable, for a component whose object is active.</summary>
        internal static void Activate(Component c)
        {
            if (!(c is MonoBehaviour mb) || mb.destroyed)
            {
                if (c is Behaviour b && b.isEnabled) (c as IEnableHook)?.Enabled(true);
                return;
            }
            if (!mb.awoken)
            {
                mb.awoken = true;
                behaviours.Add(mb);
                Message(mb, "Awake");
            }
            if (mb.isEnabled && !mb.onEnabledCalled && !mb.destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.onEnabledCalled = true;
                (mb as IEnableHook)?.Enabled(true);
                Message(mb, "OnEnable");
            }
        }
        internal static void Disable(Behaviour b)
        {
            if (b is MonoBehaviour mb)
            {
                if (!mb.onEnabledCalled) return;
                mb.onEnabledCalled = false;
                Message(mb, "OnDisable");
            }
            (b as IEnableHook)?.Enabled(false);
        }

        internal static void ActivateTree(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
                if (!c.destroyed && go.activeInHierarchy) Activate(c);
            foreach (Transform child in go.transform)
                if (go.activeInHierarchy) ActivateTree(child.gameObject);
        }
        internal static void DeactivateTree(GameObject go)
        {
            if (!go.activeSelf && go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
                if (c is Behaviour b && !c.destroyed)
                {
                    Disable(b);
                    if (b is MonoBehaviour mb) Coroutines.Stop(mb, _ => true);
                }
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) DeactivateTree(child.gameObject);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (!pendingDestroys.Any(p => ReferenceEquals(p.obj, obj))) pendingDestroys.Add((obj, Time.time + t));
        }
        static void FlushDestroys()
        {
            foreach (var p in pendingDestroys.ToArray())
            {
                if (p.at > Time.time + 1e-4f) continue;
                pendingDestroys.Remove(p);
                if (Object.Alive(p.obj)) DestroyNow(p.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go) DestroyTree(go, true);
            else if (obj is Transform t) DestroyTree(t.gameObject, true);
            else if (obj is Component c) DestroyComponent(c);
            else obj.OnDestroyNow();
        }
        static void DestroyTree(GameObject go, bool top)
        {
            if (go.destroyed) return;
            // Children first, so a child's OnDestroy still finds its parents' components.
            foreach (Transform child in go.transform) DestroyTree(child.gameObject, false);
            foreach (var c in go.components.ToArray()) if (!(c is Transform)) DestroyComponent(c);
            if (top)
            {
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                else SceneManagement.SceneManager.RemoveRoot(go);
            }
            go.transform.destroyed = true;
            go.OnDestroyNow();
            gameObjects.Remove(go);
        }
        static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is Transform) { DestroyTree(c.gameObject, true); return; }
            if (c is Behaviour b && b.isEnabled && c.gameObject.activeInHierarchy) Disable(b);
            if (c is MonoBehaviour mb)
            {
                Coroutines.Stop(mb, _ => true);
                if (mb.awoken) Message(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            c.OnDestroyNow();
            c.gameObject.components.Remove(c);
        }
    }

    /// <summary>Lets a built-in component follow its own enabled state (Animator, UI controls).</summary>
    internal interface IEnableHook { void Enabled(bool on); }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeScale = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            deltaTime = step * timeScale;
            time += deltaTime;
            unscaledTime += step;
            // realtimeSinceStartup advances by the fixed frame step like the other clocks, whereas
            // Unity's follows the wall clock, so a frame that takes a long time in real time still
            // counts as one step here.
            realtimeSinceStartup += step;
        }
        internal static void Reset()
        {
            time = deltaTime = unscaledDeltaTime = unscaledTime = realtimeSinceStartup = 0;
            timeScale = 1; frameCount = 0;
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        /// <summary>
        /// This counts FrameStep-sized ticks of realtimeSinceStartup, so it ignores timeScale as in
        /// Unity but measures simulated frames, not wall-clock seconds. With FrameStep 1/30, a 0.1
        /// s wait resumes on the third frame after it is created.
        /// </summary>
        public override bool keepWaiting => Time.realtimeSinceStartup < until - 1e-4f;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public event Action<AsyncOperation> completed;
        internal void Complete() { isDone = true; completed?.Invoke(this); }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal string MethodName;
        internal object wait;
        internal float waitUntil;
        internal int readyFrame;
        internal bool finished;
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static void Clear() => running.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, MethodName = methodName };
            c.stack.Push(routine);
            running.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var c in running.Where(c => c.owner == owner && which(c)).ToList())
            {
                c.finished = true;
                running.Remove(c);
            }
        }

        static void Step(Coroutine c)
        {
            while (!c.finished)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(c); return; }
                if (c.finished) return;
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { Finish(c); return; }
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
                c.wait = y;
                c.readyFrame = Time.frameCount + 1;
                if (y is WaitForSeconds w) c.waitUntil = Time.time + w.seconds;
                return;
            }
        }
        static void Finish(Coroutine c) { c.finished = true; running.Remove(c); }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            var w = c.wait;
            if (w is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame) return false;
            if (Time.frameCount < c.readyFrame && !(w is Coroutine) && !(w is AsyncOperation) && !(w is CustomYieldInstruction)) return false;
            switch (w)
            {
                case WaitForSeconds _: return Time.time >= c.waitUntil - 1e-4f;
                case CustomYieldInstruction cy:
                    try { return !cy.keepWaiting; } catch (Exception e) { Debug.LogException(e); return true; }
                case Coroutine other: return other.finished;
                case AsyncOperation op: return op.isDone;
                default: return Time.frameCount >= c.readyFrame;
            }
        }

        internal static void Resume(bool endOfFrame)
        {
            foreach (var c in running.ToArray())
            {
                if (c.finished || !running.Contains(c)) continue;
                if (!Object.Alive(c.owner) || !c.owner.gameObject.activeInHierarchy) { Finish(c); continue; }
                if (Ready(c, endOfFrame)) Step(c);
            }
        }
    }

    /// <summary>Deep copy of an object tree with its components' serialized fields, as Unity's Instantiate does.</summary>
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original is GameObject go) return CloneTree(go, parent, worldPositionStays, position, rotation);
            if (original is Component comp)
            {
                var copy = CloneTree(comp.gameObject, parent, worldPositionStays, position, rotation);
                int index = comp.gameObject.components.IndexOf(comp);
                return copy.components[index];
            }
            var o = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, o, new Dictionary<Object, Object>());
            o.name = original.name + "(Clone)";
            return o;
        }

        static GameObject CloneTree(GameObject original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>();
            var copy = CopyObjects(original, map);
            copy.name = original.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Transform st) CopyTransform(st, (Transform)pair.Value);
            var t = copy.transform;
            if (parent != null) t.SetParentRaw(parent);
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            else if (parent != null && worldPositionStays) { t.position = original.transform.position; t.rotation = original.transform.rotation; }
            if (copy.activeInHierarchy) Host.ActivateTree(copy);
            return copy;
        }

        static GameObject CopyObjects(GameObject src, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : new Type[0]);
            dst.active = src.active;
            dst.tag = src.tag; dst.layer = src.layer;
            map[src] = dst;
            map[src.transform] = dst.transform;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.Attach(dst);
                dst.components.Add(nc);
                map[c] = nc;
            }
            foreach (var child in src.transform.children)
            {
                if (child.destroyed) continue;
                var cc = CopyObjects(child.gameObject, map);
                SceneManagement.SceneManager.RemoveRoot(cc);
                cc.transform.AttachChild(dst.transform);
            }
            return dst;
        }

        static void CopyTransform(Transform s, Transform d)
        {
            d.localPosition = s.localPosition; d.localRotation = s.localRotation; d.localScale = s.localScale;
            if (s is RectTransform rs && d is RectTransform rd)
            { rd.sizeDelta = rs.sizeDelta; rd.pivot = rs.pivot; rd.anchorMin = rs.anchorMin; rd.anchorMax = rs.anchorMax; }
        }

        internal static bool Serialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))
            && !typeof(Delegate).IsAssignableFrom(f.FieldType);
        static bool BuiltIn(Type t) => t.Assembly == typeof(Object).Assembly;
        static readonly object Skip = new object();

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                {
                    bool copy = BuiltIn(t) ? !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType) : Serialized(f);
                    if (!copy) continue;
                    var v = CopyValue(f.GetValue(src), f.FieldType, map);
                    if (v != Skip) f.SetValue(dst, v);
                }
        }

        static object CopyValue(object v, Type declared, Dictionary<Object, Object> map)
        {
            if (v == null) return typeof(Object).IsAssignableFrom(declared) || declared.IsArray || declared.IsGenericType ? null : Skip;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var type = v.GetType();
            // A [Serializable] struct of the game's is copied field by field, so its references follow the copy.
            if (v is string || type.IsValueType && (type.IsPrimitive || type.IsEnum || BuiltIn(type) || !type.IsDefined(typeof(SerializableAttribute), false))) return v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    var e = CopyValue(a.GetValue(i), type.GetElementType(), map);
                    na.SetValue(e == Skip ? null : e, i);
                }
                return na;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(type);
                foreach (var e in (IList)v) { var c = CopyValue(e, type.GetGenericArguments()[0], map); nl.Add(c == Skip ? null : c); }
                return nl;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && (BuiltIn(type) || type.Assembly != typeof(int).Assembly)
                && (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null))
            {
                var nv = Activator.CreateInstance(type, true);
                CopyFields(v, nv, map);
                return nv;
            }
            return Skip;
        }
    }
}
