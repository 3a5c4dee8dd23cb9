// Stand-in for UnityEngine.Events: UnityEvent with runtime listeners (delegates, not copied by Instantiate)
// and persistent listeners (target object + method name, as the inspector wires them; deep-copied and
// remapped to the clone by Instantiate).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>
    /// Holds an event's listeners in two lists: persistent calls, whose method is looked up by name
    /// on the target each time the event fires, and runtime delegates. Invoke runs the persistent
    /// calls first, then a snapshot of the delegates.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>One inspector-style listener: a method by name on a target, with an optional fixed argument.</summary>
    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
        public object argument;

        internal void Invoke(object eventArg)
        {
            if (target == null) return;
            var arg = argument ?? eventArg;
            if (target is MonoBehaviour mb)
            {
                if (!Messages.Invoke(mb, methodName, arg, false)) Debug.LogError("UnityEvent: no method " + methodName + " on " + target);
                return;
            }
            var m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .Where(x => x.Name == methodName && x.GetParameters().Length <= 1)
                .OrderBy(x => x.GetParameters().Length == (arg != null ? 1 : 0) ? 0 : 1).FirstOrDefault();
            if (m == null) { Debug.LogError("UnityEvent: no method " + methodName + " on " + target); return; }
            var ps = m.GetParameters();
            var args = new object[ps.Length];
            if (ps.Length == 1)
            {
                var pt = ps[0].ParameterType;
                if (arg == null) args[0] = pt.IsValueType ? Activator.CreateInstance(pt) : null;
                else if (pt.IsInstanceOfType(arg)) args[0] = arg;
                else if (pt.IsValueType && arg is IConvertible) args[0] = Convert.ChangeType(arg, pt);
                else { Debug.LogError("UnityEvent: " + methodName + " does not take " + arg.GetType().Name); return; }
            }
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();

        /// <summary>Host: wires a listener as the inspector does (kept by Instantiate, remapped to the clone).</summary>
        public void AddPersistentListener(Object target, string method, object argument = null) =>
            m_PersistentCalls.Add(new PersistentCall { target = target, methodName = method, argument = argument });

        protected void InvokePersistent(object arg)
        {
            foreach (var call in m_PersistentCalls.ToArray()) call.Invoke(arg);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction> calls = new List<UnityAction>();

        /// <summary>
        /// This UnityEvent offers only AddListener, whereas Unity's also has RemoveListener and
        /// RemoveAllListeners, which the generic form here does have.
        /// </summary>
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke()
        {
            InvokePersistent(null);
            foreach (var c in calls.ToArray()) c();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        [NonSerialized] readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void RemoveListener(UnityAction<T0> call) => calls.RemoveAll(c => c == call);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke(T0 arg0)
        {
            InvokePersistent(arg0);
            foreach (var c in calls.ToArray()) c(arg0);
        }
    }
}
