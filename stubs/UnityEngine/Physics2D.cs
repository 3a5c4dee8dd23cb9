// Stand-in for the Unity engine's 2D physics: rigid bodies turn under torque, gravity and angular drag (a body keeps
// its position, as if pinned at its HingeJoint2D's anchor, else at its centre of mass), and colliders that start or
// stop overlapping send OnTriggerEnter2D/Exit2D (when either is a trigger) or OnCollisionEnter2D/Exit2D. Contacts are
// detected only; colliders do not push each other.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        float torque, inertiaSet = -1;
        /// <summary>Degrees per second, counterclockwise positive.</summary>
        public float angularVelocity;
        public float angularDrag = 0.05f;
        public float mass = 1f;
        /// <summary>Local point the body turns about.</summary>
        public Vector2 centerOfMass;

        Vector2 WorldCentre => transform.TransformPoint(centerOfMass);
        Vector2 Pivot => GetComponent<HingeJoint2D>() is HingeJoint2D h ? (Vector2)transform.TransformPoint(h.anchor) : WorldCentre;
        /// <summary>Unless set, that of the attached colliders' shapes (uniform density) about the pivot.</summary>
        public float inertia
        {
            get
            {
                if (inertiaSet >= 0) return inertiaSet;
                float area = 0, moment = 0;
                foreach (var c in GetComponentsInChildren<Collider2D>())
                    if (c.attachedRigidbody == this) Physics2D.AddMass(c, Pivot, ref area, ref moment);
                return area > 0 ? mass * moment / area : 0;
            }
            set { inertiaSet = value; }
        }

        public void AddTorque(float torque) => this.torque += torque;
        float Turn(float torque) { var i = inertia; return i > 0 ? torque / i * Mathf.Rad2Deg : 0; }

        internal void Integrate(float dt)
        {
            var pivot = Pivot;
            torque += (WorldCentre.x - pivot.x) * mass * -9.81f; // Unity's default gravity pulls the centre of mass down
            if (torque != 0) angularVelocity += Turn(torque) * dt;
            torque = 0;
            angularVelocity *= 1 / (1 + dt * angularDrag);
            if (angularVelocity != 0) transform.RotateAround(pivot, Vector3.forward, angularVelocity * dt);
        }
    }

    /// <summary>Pins its body at a local point, which the body turns about.</summary>
    public class HingeJoint2D : Behaviour
    {
        public Vector2 anchor;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        /// <summary>World outline (corners, or a circle's centre) and the radius that rounds it.</summary>
        internal abstract Vector2[] Shape(out float radius);
        protected Vector2 World(float x, float y) => transform.TransformPoint(new Vector3(offset.x + x, offset.y + y));
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2[] Shape(out float radius)
        {
            radius = 0;
            float x = size.x / 2, y = size.y / 2;
            return new[] { World(-x, -y), World(x, -y), World(x, y), World(-x, y) };
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override Vector2[] Shape(out float r)
        {
            var s = transform.lossyScale;
            r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
            return new[] { World(0, 0) };
        }
    }

    public class Collision2D { }

    public static class Physics2D
    {
        static readonly Dictionary<(int, int, bool), (Collider2D a, Collider2D b)> contacts = new Dictionary<(int, int, bool), (Collider2D, Collider2D)>();
        static Physics2D() { Host.OnReset(contacts.Clear); }

        /// <summary>One simulation step: turn the bodies, then report contacts that began or ended.</summary>
        internal static void Step(float dt)
        {
            if (dt <= 0) return;
            var bodies = Host.LiveObjects(typeof(Rigidbody2D), false).Cast<Rigidbody2D>().ToList();
            foreach (var rb in bodies) rb.Integrate(dt);

            var now = new Dictionary<(int, int, bool), (Collider2D a, Collider2D b)>();
            if (bodies.Count > 0)
            {
                var cols = Host.LiveObjects(typeof(Collider2D), false).Cast<Collider2D>()
                    .OrderBy(c => c.GetInstanceID()).Select(c => (c, body: c.attachedRigidbody)).ToList();
                for (int i = 0; i < cols.Count; i++)
                    for (int j = i + 1; j < cols.Count; j++)
                    {
                        var (a, ba) = cols[i];
                        var (b, bb) = cols[j];
                        if (ba == bb || !Overlap(a, b)) continue;
                        now[(a.GetInstanceID(), b.GetInstanceID(), a.isTrigger || b.isTrigger)] = (a, b);
                    }
            }
            var began = now.Where(p => !contacts.ContainsKey(p.Key)).ToList();
            var ended = contacts.Where(p => !now.ContainsKey(p.Key)).ToList();
            contacts.Clear();
            foreach (var p in now) contacts.Add(p.Key, p.Value);
            foreach (var p in ended) Send(p.Value.a, p.Value.b, p.Key.Item3, "Exit");
            foreach (var p in began) Send(p.Value.a, p.Value.b, p.Key.Item3, "Enter");
        }

        static void Send(Collider2D a, Collider2D b, bool trigger, string phase)
        {
            Notify(a, b, trigger, phase);
            Notify(b, a, trigger, phase);
        }
        // Sent to the collider's object and its body's, even to disabled behaviours (as Unity does).
        static void Notify(Collider2D self, Collider2D other, bool trigger, string phase)
        {
            if (!Object.Alive(self)) return;
            var method = (trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
            object arg = trigger ? (object)other : new Collision2D();
            var body = self.attachedRigidbody;
            var targets = body != null && body.gameObject != self.gameObject ? new[] { self.gameObject, body.gameObject } : new[] { self.gameObject };
            foreach (var go in targets)
                foreach (var mb in go.GetComponents<MonoBehaviour>())
                    if (Object.Alive(mb)) Messages.Invoke(mb, method, arg);
        }

        static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        /// <summary>Whether two rounded convex outlines touch.</summary>
        static bool Overlap(Collider2D ca, Collider2D cb)
        {
            var a = ca.Shape(out var ra);
            var b = cb.Shape(out var rb);
            if (Inside(a[0], b) || Inside(b[0], a)) return true;
            float d = float.MaxValue;
            for (int i = 0; i < a.Length; i++)
                for (int j = 0; j < b.Length; j++)
                    d = Mathf.Min(d, SegmentDistance(a[i], a[(i + 1) % a.Length], b[j], b[(j + 1) % b.Length]));
            return d <= ra + rb;
        }
        static bool Inside(Vector2 p, Vector2[] poly)
        {
            if (poly.Length < 3) return false;
            bool pos = false, neg = false;
            for (int i = 0; i < poly.Length; i++)
            {
                var c = Cross(poly[(i + 1) % poly.Length] - poly[i], p - poly[i]);
                pos |= c > 0; neg |= c < 0;
            }
            return !(pos && neg);
        }
        static float SegmentDistance(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            if (Cross(b - a, c - a) * Cross(b - a, d - a) < 0 && Cross(d - c, a - c) * Cross(d - c, b - c) < 0) return 0;
            return Mathf.Min(Mathf.Min(PointDistance(a, c, d), PointDistance(b, c, d)), Mathf.Min(PointDistance(c, a, b), PointDistance(d, a, b)));
        }
        static float PointDistance(Vector2 p, Vector2 a, Vector2 b)
        {
            var ab = b - a;
            var t = ab.sqrMagnitude > 0 ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude) : 0;
            return (p - (a + ab * t)).magnitude;
        }

        /// <summary>Adds a collider's area and its second moment about a point (per unit density).</summary>
        internal static void AddMass(Collider2D c, Vector2 about, ref float area, ref float moment)
        {
            var p = c.Shape(out var r);
            float A, I;
            if (p.Length == 1) { A = Mathf.PI * r * r; I = A * r * r / 2; }
            else
            {
                float w = (p[1] - p[0]).magnitude, h = (p[3] - p[0]).magnitude;
                A = w * h; I = A * (w * w + h * h) / 12;
            }
            var centre = new Vector2(p.Average(v => v.x), p.Average(v => v.y));
            area += A;
            moment += I + A * (centre - about).sqrMagnitude;
        }
    }
}
