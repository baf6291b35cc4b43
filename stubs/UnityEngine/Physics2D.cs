// Stand-in for Unity's 2D physics: box, circle and capsule colliders, Rigidbody2D moved by its velocity each fixed step,
// overlaps raised as trigger and collision messages, and the queries src/ uses. No solver: bodies pass through each other.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }
    public enum ForceMode2D { Force, Impulse }
    [Flags] public enum RigidbodyConstraints2D { FreezePositionX = 1, FreezePositionY = 2, FreezeRotation = 4 }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>Named layers beyond Unity's built-in ones get the next free number when first asked for.</summary>
        public static int NameToLayer(string name)
        {
            int i = names.IndexOf(name);
            if (i >= 0) return i;
            // An unknown name is added as a new layer here and gets the next free number, up to 32
            // layers, unlike Unity, which returns -1 for any name not set up in the project's
            // layers.
            if (names.Count >= 32) return -1;
            names.Add(name);
            return names.Count - 1;
        }
        public static int GetMask(params string[] layerNames) { int m = 0; foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; } return m; }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
        internal Vector2 Center => (Vector2)transform.TransformPoint(offset);
        internal virtual (Vector2 center, Vector2 half) Box() => (Center, Vector2.zero);
        internal virtual bool IsCircle => false;
        internal virtual float Radius => 0;
        internal bool Live => !destroyed && enabled && gameObject.activeInHierarchy;
    }
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public float edgeRadius;
        /// <summary>
        /// The box stays aligned to the world axes: only the transform's position and scale reach
        /// it here, so a rotated object keeps an unrotated box, unlike Unity, where a BoxCollider2D
        /// turns with its transform.
        /// </summary>
        internal override (Vector2 center, Vector2 half) Box()
        {
            var s = transform.lossyScale;
            return (Center, new Vector2(Mathf.Abs(size.x * s.x) / 2 + edgeRadius, Mathf.Abs(size.y * s.y) / 2 + edgeRadius));
        }
    }
    /// <summary>
    /// In this stub a capsule is just a box of the same size and edge radius, with square corners.
    /// Unity's CapsuleCollider2D has rounded ends and a vertical or horizontal direction.
    /// </summary>
    public class CapsuleCollider2D : BoxCollider2D { }
    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override bool IsCircle => true;
        internal override float Radius { get { var s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); } }
        internal override (Vector2 center, Vector2 half) Box() => (Center, new Vector2(Radius, Radius));
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public RigidbodyType2D bodyType;
        public bool simulated = true;
        public float mass = 1f, drag, gravityScale = 1f;
        public RigidbodyConstraints2D constraints;
        public bool freezeRotation { get => (constraints & RigidbodyConstraints2D.FreezeRotation) != 0; set => constraints = value ? constraints | RigidbodyConstraints2D.FreezeRotation : constraints & ~RigidbodyConstraints2D.FreezeRotation; }
        public bool isKinematic { get => bodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            // The change shows in velocity right away: Force mode adds force times fixedDeltaTime
            // over mass at the call. Unity collects forces and applies them at the next physics
            // step, so velocity read straight after the call is unchanged there.
            velocity += mode == ForceMode2D.Impulse ? force / mass : force * Time.fixedDeltaTime / mass;
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 point, normal, relativeVelocity;
        public Collider2D collider, otherCollider;
        public Rigidbody2D rigidbody;
    }

    public class Collision2D
    {
        public Collider2D collider, otherCollider;
        public Rigidbody2D rigidbody, otherRigidbody;
        public Vector2 relativeVelocity;
        public ContactPoint2D[] contacts;
        public GameObject gameObject => collider.gameObject;
    }

    public struct RaycastHit2D
    {
        public Vector2 point, normal, centroid;
        public float distance, fraction;
        public Collider2D collider;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static bool queriesHitTriggers = true;
        public static bool queriesStartInColliders = true;
        static readonly List<Collider2D> colliders = new List<Collider2D>();
        static readonly HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();
        static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();
        static Physics2D() { Engine.OnReset += () => { colliders.Clear(); contacts.Clear(); ignoredLayers.Clear(); }; }

        internal static void ComponentAwake(Component c) { if (c is Collider2D col && !colliders.Contains(col)) colliders.Add(col); }
        internal static void ComponentDestroyed(Component c)
        {
            if (!(c is Collider2D col)) return;
            colliders.Remove(col);
            contacts.RemoveWhere(p => p.Item1 == (object)col || p.Item2 == (object)col);
        }

        public static void IgnoreLayerCollision(int a, int b, bool ignore = true)
        {
            if (ignore) { ignoredLayers.Add((a, b)); ignoredLayers.Add((b, a)); } else { ignoredLayers.Remove((a, b)); ignoredLayers.Remove((b, a)); }
        }

        /// <summary>One fixed step: bodies move by their velocity, then overlaps raise Enter, Stay and Exit messages.</summary>
        internal static void Step(float dt)
        {
            // Bodies keep moving at their stored velocity with no gravity: gravityScale is never
            // read, and mass only matters in AddForce. In Unity, a Dynamic body also speeds up
            // each step under Physics2D.gravity times gravityScale.
            foreach (var rb in Engine.LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Rigidbody2D>()).ToList())
            {
                if (!rb.simulated) continue;
                if (rb.bodyType == RigidbodyType2D.Static) continue;
                var v = rb.velocity;
                if ((rb.constraints & RigidbodyConstraints2D.FreezePositionX) != 0) v.x = 0;
                if ((rb.constraints & RigidbodyConstraints2D.FreezePositionY) != 0) v.y = 0;
                if (v != Vector2.zero) rb.transform.position += (Vector3)(v * dt);
                if (rb.angularVelocity != 0 && !rb.freezeRotation) rb.transform.Rotate(0, 0, rb.angularVelocity * dt);
                if (rb.bodyType == RigidbodyType2D.Dynamic && rb.drag > 0) rb.velocity *= 1f / (1f + rb.drag * dt);
            }
            // A non-kinematic 3D body moves only by its own velocity here, with no gravity and no
            // drag, unlike Unity, whose Rigidbody falls under gravity by default. These bodies
            // also have no colliders, so they never raise trigger or collision messages.
            foreach (var body in Engine.LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Rigidbody>()).ToList())
                if (!body.isKinematic) body.transform.position += body.velocity * dt;
            var live = colliders.Where(c => c.Live).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider2D a = live[i], b = live[j];
                    if (!CanTouch(a, b) || !Overlaps(a, b)) continue;
                    now.Add(Key(a, b));
                }
            foreach (var pair in contacts.ToList())
                if (!now.Contains(pair)) { contacts.Remove(pair); Raise(pair.Item1, pair.Item2, "Exit"); }
            foreach (var pair in now)
                if (contacts.Add(pair)) Raise(pair.Item1, pair.Item2, "Enter");
                else if (pair.Item1.Live && pair.Item2.Live) Raise(pair.Item1, pair.Item2, "Stay");
            // Query results come from this colliders list, where the checks happen at call time,
            // so a collider moved since the last step is already found at its new place.
            Time.FixedStepDone();
        }
        static (Collider2D, Collider2D) Key(Collider2D a, Collider2D b) => a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);

        static bool CanTouch(Collider2D a, Collider2D b)
        {
            if (a.gameObject == b.gameObject) return false;
            Rigidbody2D ra = a.attachedRigidbody, rb = b.attachedRigidbody;
            if (ra != null && ra == rb) return false;
            if ((ra != null && !ra.simulated) || (rb != null && !rb.simulated)) return false;
            if (ignoredLayers.Contains((a.gameObject.layer, b.gameObject.layer))) return false;
            bool trigger = a.isTrigger || b.isTrigger;
            if (trigger) return ra != null || rb != null;
            return (ra != null && ra.bodyType == RigidbodyType2D.Dynamic) || (rb != null && rb.bodyType == RigidbodyType2D.Dynamic);
        }

        static void Raise(Collider2D a, Collider2D b, string phase)
        {
            if (a.isTrigger || b.isTrigger)
            {
                SendBoth(a, "OnTrigger" + phase + "2D", b);
                SendBoth(b, "OnTrigger" + phase + "2D", a);
            }
            else
            {
                SendBoth(a, "OnCollision" + phase + "2D", MakeCollision(a, b));
                SendBoth(b, "OnCollision" + phase + "2D", MakeCollision(b, a));
            }
        }
        static void SendBoth(Collider2D self, string message, object arg)
        {
            if (self == null || self.gameObject == null) return;
            Engine.SendToObject(self.gameObject, message, arg);
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) Engine.SendToObject(rb.gameObject, message, arg);
        }
        static Collision2D MakeCollision(Collider2D self, Collider2D other)
        {
            Vector2 point = Closest(other, self.Center);
            Vector2 n = self.Center - point;
            if (n.sqrMagnitude < 1e-8f) n = self.Center - other.Center;
            n = Axis(n, other);
            var rs = self.attachedRigidbody; var ro = other.attachedRigidbody;
            Vector2 rel = (ro != null ? ro.velocity : Vector2.zero) - (rs != null ? rs.velocity : Vector2.zero);
            var cp = new ContactPoint2D { point = point, normal = n, collider = other, otherCollider = self, rigidbody = ro, relativeVelocity = rel };
            return new Collision2D { collider = other, otherCollider = self, rigidbody = ro, otherRigidbody = rs, relativeVelocity = rel, contacts = new[] { cp } };
        }
        // The normal of the other collider's surface at the contact: the box's face, or the circle's radius.
        static Vector2 Axis(Vector2 n, Collider2D other)
        {
            if (other.IsCircle || n == Vector2.zero) return n.normalized;
            var (c, h) = other.Box();
            return Mathf.Abs(n.x) * h.y >= Mathf.Abs(n.y) * h.x ? new Vector2(Mathf.Sign(n.x), 0) : new Vector2(0, Mathf.Sign(n.y));
        }

        internal static bool Overlaps(Collider2D a, Collider2D b)
        {
            if (a.IsCircle && b.IsCircle) return (a.Center - b.Center).sqrMagnitude <= (a.Radius + b.Radius) * (a.Radius + b.Radius);
            if (a.IsCircle || b.IsCircle)
            {
                var circle = a.IsCircle ? a : b; var box = a.IsCircle ? b : a;
                return (Closest(box, circle.Center) - circle.Center).sqrMagnitude <= circle.Radius * circle.Radius;
            }
            var (ca, ha) = a.Box(); var (cb, hb) = b.Box();
            return Mathf.Abs(ca.x - cb.x) <= ha.x + hb.x && Mathf.Abs(ca.y - cb.y) <= ha.y + hb.y;
        }
        internal static Vector2 Closest(Collider2D c, Vector2 p)
        {
            if (c.IsCircle)
            {
                var d = p - c.Center;
                return d.magnitude <= c.Radius ? p : c.Center + d.normalized * c.Radius;
            }
            var (center, h) = c.Box();
            return new Vector2(Mathf.Clamp(p.x, center.x - h.x, center.x + h.x), Mathf.Clamp(p.y, center.y - h.y, center.y + h.y));
        }
        internal static bool ContainsPoint(Collider2D c, Vector2 p) => (Closest(c, p) - p).sqrMagnitude < 1e-10f;

        static IEnumerable<Collider2D> Query(int layerMask) =>
            colliders.Where(c => c.Live && (layerMask & (1 << c.gameObject.layer)) != 0 && (queriesHitTriggers || !c.isTrigger)).ToList();

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) => OverlapCircleAll(point, radius, layerMask).FirstOrDefault();
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
            => Query(layerMask).Where(c => (Closest(c, point) - point).sqrMagnitude <= radius * radius).ToArray();

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
            => RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var d = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (var c in Query(layerMask))
            {
                if (!queriesStartInColliders && ContainsPoint(c, origin)) continue;
                if (RayHit(c, origin, d, out float t, out Vector2 n) && t <= distance)
                    hits.Add(new RaycastHit2D { collider = c, distance = t, point = origin + d * t, normal = n, centroid = origin + d * t, fraction = float.IsInfinity(distance) ? 0 : t / distance });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }
        static bool RayHit(Collider2D c, Vector2 o, Vector2 d, out float t, out Vector2 n)
        {
            t = 0; n = Vector2.zero;
            if (c.IsCircle)
            {
                var m = o - c.Center; float b = Vector2.Dot(m, d), cc = m.sqrMagnitude - c.Radius * c.Radius;
                if (cc > 0 && b > 0) return false;
                float disc = b * b - cc;
                if (disc < 0) return false;
                t = Mathf.Max(0, -b - Mathf.Sqrt(disc));
                n = ((o + d * t) - c.Center).normalized;
                return true;
            }
            var (center, h) = c.Box();
            Vector2 min = center - h, max = center + h;
            float tmin = 0, tmax = float.PositiveInfinity; int axis = -1; float sign = 0;
            for (int i = 0; i < 2; i++)
            {
                float oi = i == 0 ? o.x : o.y, di = i == 0 ? d.x : d.y, lo = i == 0 ? min.x : min.y, hi = i == 0 ? max.x : max.y;
                if (Mathf.Abs(di) < 1e-9f) { if (oi < lo || oi > hi) return false; continue; }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                float s = -1;
                if (t1 > t2) { var tmp = t1; t1 = t2; t2 = tmp; s = 1; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            t = tmin;
            n = axis == 0 ? new Vector2(sign, 0) : axis == 1 ? new Vector2(0, sign) : -d;
            return true;
        }
    }
}

namespace UnityEngine
{
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }

    /// <summary>The 3D body, for the Input System sample's projectile: velocity moves it each fixed step.</summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public bool isKinematic;
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            velocity += mode == ForceMode.Impulse ? force / mass : mode == ForceMode.VelocityChange ? force
                      : mode == ForceMode.Acceleration ? force * Time.fixedDeltaTime : force * Time.fixedDeltaTime / mass;
        }
    }
}
