// Stand-in for the Unity engine's Animator (parameters, triggers and a small state machine that the host gives as an
// AnimatorController: states, the parameter conditions that enter them, their length and the state that follows)
// and the legacy Animation component (clips that play for their length).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    /// <summary>Host: the states of an animator. A state is entered from any other state when all its conditions hold
    /// ("name" = bool or trigger set, "!name" = bool unset, "name=3", "name>0.5", "name<2"); a state with no
    /// conditions is entered only as the first state or as the "then" of another once that one has played.</summary>
    public class AnimatorController : RuntimeAnimatorController
    {
        public class StateDef
        {
            public string name, then;
            public float length = 0.5f;
            public string[] conditions = new string[0];
            public string[] shows = new string[0];
            public string moves;
            public Vector3 from, to;
        }
        public readonly List<StateDef> states = new List<StateDef>();

        public AnimatorController State(string name, float length = 0.5f, params string[] conditions)
        {
            states.Add(new StateDef { name = name, length = length, conditions = conditions });
            return this;
        }
        /// <summary>The state last added goes on to another once it has played.</summary>
        public AnimatorController Then(string next)
        {
            states[states.Count - 1].then = next;
            return this;
        }
        /// <summary>The state last added carries a child ("" = the animator's own object) from one local position to
        /// another while it plays (a clip animating its position).</summary>
        public AnimatorController Moves(string child, Vector3 from, Vector3 to)
        {
            var s = states[states.Count - 1];
            s.moves = child; s.from = from; s.to = to;
            return this;
        }
        /// <summary>The state last added keeps these children of the animator's object active while it plays (as a clip
        /// animating their active flag); every other state leaves them inactive.</summary>
        public AnimatorController Shows(params string[] children)
        {
            states[states.Count - 1].shows = children;
            return this;
        }
    }

    public struct AnimatorStateInfo
    {
        internal string name;
        public bool IsName(string n) => name != null && (n == name || n == "Base Layer." + name);
    }

    public class Animator : Behaviour
    {
        static readonly List<Animator> all = new List<Animator>();
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly HashSet<string> triggers = new HashSet<string>();
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;
        [NonSerialized] AnimatorController.StateDef current;
        [NonSerialized] float stateTime;
        [NonSerialized] bool registered;

        internal static void Reset() => all.Clear();

        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = (int)2166136261;
                foreach (var ch in name) h = (h ^ ch) * 16777619;
                names[h] = name;
                return h;
            }
        }
        static string Name(int hash) => names.TryGetValue(hash, out var n) ? n : hash.ToString();

        AnimatorController Controller => runtimeAnimatorController as AnimatorController;
        void Register() { if (!registered) { registered = true; all.Add(this); } }

        public void SetBool(string name, bool value) { parameters[name] = value; Register(); }
        public void SetBool(int id, bool value) => SetBool(Name(id), value);
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public void SetInteger(string name, int value) { parameters[name] = value; Register(); }
        public void SetFloat(string name, float value) { parameters[name] = value; Register(); }
        public void SetFloat(int id, float value) => SetFloat(Name(id), value);
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) ? Convert.ToSingle(v) : 0f;
        public void SetTrigger(string name) { triggers.Add(name); Register(); }
        public void SetTrigger(int id) => SetTrigger(Name(id));
        /// <summary>Back to the first state, parameters cleared.</summary>
        public void Rebind()
        {
            parameters.Clear(); triggers.Clear();
            current = null; stateTime = 0;
            Register();
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            Register();
            if (current == null && Controller != null && Controller.states.Count > 0) Enter(Controller.states[0]);
            return new AnimatorStateInfo { name = current?.name };
        }
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layer) => default(AnimatorStateInfo);

        void Enter(AnimatorController.StateDef s)
        {
            current = s; stateTime = 0;
            foreach (var child in Controller.states.SelectMany(x => x.shows).Distinct())
                transform.Find(child)?.gameObject.SetActive(s.shows.Contains(child));
        }

        bool Holds(string condition)
        {
            foreach (var op in new[] { '=', '>', '<' })
            {
                int i = condition.IndexOf(op);
                if (i < 0) continue;
                var v = GetFloat(condition.Substring(0, i));
                var x = float.Parse(condition.Substring(i + 1), System.Globalization.CultureInfo.InvariantCulture);
                return op == '=' ? Mathf.Approximately(v, x) : op == '>' ? v > x : v < x;
            }
            if (condition.StartsWith("!")) return !GetBool(condition.Substring(1));
            return GetBool(condition) || triggers.Contains(condition);
        }

        void Step(float dt)
        {
            var c = Controller;
            if (c == null || c.states.Count == 0) return;
            if (current == null) Enter(c.states[0]);
            foreach (var s in c.states)
            {
                if (s == current || s.conditions.Length == 0 || !s.conditions.All(Holds)) continue;
                foreach (var cond in s.conditions) triggers.Remove(cond);
                Enter(s);
                return;
            }
            stateTime += dt * speed;
            if (current.moves != null && (current.moves == "" ? transform : transform.Find(current.moves)) is Transform moved)
                moved.localPosition = Vector3.Lerp(current.from, current.to, stateTime / current.length);
            if (stateTime >= current.length)
            {
                var ended = current;
                if (ended.then != null)
                {
                    var next = c.states.FirstOrDefault(x => x.name == ended.then);
                    if (next != null) Enter(next);
                }
                else stateTime = Mathf.Min(stateTime, ended.length);
            }
        }

        internal static void UpdateAll(float dt)
        {
            all.RemoveAll(a => !Alive(a));
            foreach (var a in all.ToArray())
                if (a.isActiveAndEnabled) a.Step(dt);
        }
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        [NonSerialized] float playingUntil = -1;

        public bool isPlaying => Time.time < playingUntil;
        public bool Play()
        {
            if (clip == null) return false;
            playingUntil = Time.time + clip.length;
            return true;
        }
    }
}
