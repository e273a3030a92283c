// Stand-in for UnityEngine's physics (Physics, colliders 3D and 2D, CharacterController, Rigidbody,
// Collision/Collision2D): a plain engine replacement written from src/'s callers; bodies overlap by
// their world bounds (axis-aligned boxes), nothing more.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum CollisionFlags { None = 0, Below = 4 }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>True if the ray meets a collider's bounds within maxDistance (a ray starting inside a collider does not hit it).</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            Vector3 d = direction.normalized;
            if (d.sqrMagnitude == 0) return false;
            return PhysicsWorld.Live<Collider>().Any(c => (layerMask & (1 << c.gameObject.layer)) != 0 && PhysicsWorld.RayHits(c.bounds, origin, d, maxDistance));
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Bounds bounds => PhysicsWorld.WorldBox(transform, LocalCenter, LocalSize);
        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalSize => Vector3.zero;
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 LocalSize => size;
    }

    public class SphereCollider : Collider
    {
        /// <summary>
        /// Read-only here, unlike Unity, where radius can be set; overlaps use the sphere's
        /// bounding box, not the sphere.
        /// </summary>
        public float radius { get; } = 0.5f;
        internal override Vector3 LocalSize => Vector3.one * (2 * radius);
    }

    public class MeshCollider : Collider
    {
        /// <summary>Stand-in hook: the mesh's bounds in local space (no meshes exist here).</summary>
        public Bounds StandInMeshBounds { get; set; }
        internal override Vector3 LocalCenter => StandInMeshBounds.center;
        internal override Vector3 LocalSize => StandInMeshBounds.size;
    }

    public class CharacterController : Collider
    {
        /// <summary>
        /// Read-only here, unlike Unity, where height can be set.
        /// </summary>
        public float height { get; } = 2f;
        public bool isGrounded { get; private set; }
        internal override Vector3 LocalSize => new Vector3(1f, height, 1f);

        /// <summary>Moves the transform; a downward move stops on the top of a non-trigger collider below.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            Bounds before = bounds;
            transform.position += motion;
            isGrounded = false;
            // Only a downward move is stopped, and only Below is reported; Unity's
            // CharacterController also blocks sideways and upward moves and reports Sides and
            // Above.
            if (motion.y < 0 && PhysicsWorld.GroundBelow(before, bounds, c => c.transform.IsChildOf(transform)) is float top)
            {
                transform.position += new Vector3(0, top - bounds.min.y, 0);
                isGrounded = true;
            }
            return isGrounded ? CollisionFlags.Below : CollisionFlags.None;
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
    }

    public class Collision
    {
        internal Collision(Collider other) { gameObject = other.gameObject; }
        public GameObject gameObject { get; }
    }

    public class Collider2D : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Bounds bounds => PhysicsWorld.WorldBox(transform, Vector3.zero, LocalSize);
        internal virtual Vector3 LocalSize => Vector3.zero;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Vector3 LocalSize => new Vector3(size.x, size.y, 0);
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override Vector3 LocalSize => new Vector3(2 * radius, 2 * radius, 0);
    }

    public class CapsuleCollider2D : Collider2D
    {
        internal override Vector3 LocalSize => new Vector3(0.5f, 1f, 0);
    }

    public class Collision2D
    {
        internal Collision2D(Collider2D other) { gameObject = other.gameObject; }
        public GameObject gameObject { get; }
    }

    /// <summary>The core runs FixedStep after each fixed step's FixedUpdate: bodies move, then overlaps start and end.</summary>
    internal static class PhysicsWorld
    {
        private sealed class Contact { public (int, int) key; public Component a, b; public bool trigger, is2D; }
        private static readonly Dictionary<(int, int), Contact> contacts = new Dictionary<(int, int), Contact>();

        private static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);

        static PhysicsWorld() => StandIn.OnReset += contacts.Clear;

        private static Rigidbody Body(Collider c) => c.GetComponentInParent<Rigidbody>();

        internal static IEnumerable<T> Live<T>() where T : Component
            => Object.FindObjectsOfType<T>().Where(c => c is Collider c3 ? c3.enabled : !(c is Collider2D c2) || c2.enabled);

        internal static Bounds WorldBox(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 h = size * 0.5f;
            var b = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(t.TransformPoint(center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z)));
            return b;
        }

        internal static bool RayHits(Bounds b, Vector3 o, Vector3 d, float maxDistance)
        {
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            Vector3 lo = b.min, hi = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
            }
            return enter <= exit && enter >= 0 && enter <= maxDistance;
        }

        /// <summary>The highest top of a non-trigger collider that a box moving down from `before` to `after` passed onto.</summary>
        internal static float? GroundBelow(Bounds before, Bounds after, Func<Collider, bool> ignore)
        {
            float? top = null;
            foreach (Collider c in Live<Collider>())
            {
                if (c.isTrigger || ignore(c)) continue;
                Bounds o = c.bounds;
                if (o.max.y > before.min.y + 1e-3f || o.max.y < after.min.y) continue;
                if (after.max.x <= o.min.x || after.min.x >= o.max.x || after.max.z <= o.min.z || after.min.z >= o.max.z) continue;
                if (top == null || o.max.y > top) top = o.max.y;
            }
            return top;
        }

        internal static void FixedStep()
        {
            float dt = Time.fixedDeltaTime;
            foreach (Rigidbody rb in Live<Rigidbody>())
            {
                // Every live body falls here; Unity leaves out bodies with useGravity off or
                // isKinematic on, settings this stub lacks.
                rb.velocity += gravity * dt;
                Collider[] own = rb.GetComponentsInChildren<Collider>().Where(c => c.enabled && !c.isTrigger && Body(c) == rb).ToArray();
                Bounds[] before = own.Select(c => c.bounds).ToArray();
                rb.transform.position += rb.velocity * dt;
                if (rb.velocity.y >= 0) continue;
                float lift = 0;
                for (int i = 0; i < own.Length; i++)
                    if (GroundBelow(before[i], own[i].bounds, c => Body(c) == rb) is float top) lift = Math.Max(lift, top - own[i].bounds.min.y);
                if (lift > 0) { rb.transform.position += new Vector3(0, lift, 0); rb.velocity = new Vector3(rb.velocity.x, 0, rb.velocity.z); }
            }
            var all = Live<Collider>().Select(c => (c: (Component)c, b: c.bounds, trig: c.isTrigger, body: (Object)Body(c)))
                .Concat(Live<Collider2D>().Select(c => (c: (Component)c, b: c.bounds, trig: c.isTrigger, body: (Object)null))).ToList();
            UpdateContacts(all);
        }

        private static void UpdateContacts(List<(Component c, Bounds b, bool trig, Object body)> all)
        {
            var now = new Dictionary<(int, int), Contact>();
            var entered = new List<Contact>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    var (x, y) = (all[i], all[j]);
                    bool is2D = x.c is Collider2D;
                    // Any two overlapping colliders on different objects make a contact here,
                    // unlike Unity, which sends trigger and collision messages only when at least
                    // one of the pair has a Rigidbody (Rigidbody2D in 2D).
                    if (is2D != (y.c is Collider2D) || x.c.gameObject == y.c.gameObject || (x.body != null && x.body == y.body)) continue;
                    if (!Overlap(x.b, y.b, is2D)) continue;
                    int ia = x.c.GetInstanceID(), ib = y.c.GetInstanceID();
                    var key = ia < ib ? (ia, ib) : (ib, ia);
                    if (!contacts.TryGetValue(key, out Contact contact))
                        entered.Add(contact = new Contact { key = key, a = x.c, b = y.c, trigger = x.trig || y.trig, is2D = is2D });
                    now[key] = contact;
                }
            List<Contact> exited = contacts.Where(kv => !now.ContainsKey(kv.Key)).Select(kv => kv.Value).ToList();
            contacts.Clear();
            foreach (var kv in now) contacts[kv.Key] = kv.Value;

            foreach (Contact c in exited.Where(c => c.trigger))
            {
                string exit = c.is2D ? "OnTriggerExit2D" : "OnTriggerExit";
                Send(c.a, exit, c.b);
                Send(c.b, exit, c.a);
            }
            // Only the enter messages and trigger exits go out; Unity also sends the Stay messages
            // and OnCollisionExit.
            foreach (Contact c in entered)
            {
                if (!IsLive(c.a) || !IsLive(c.b)) { contacts.Remove(c.key); continue; }
                if (c.trigger)
                {
                    string enter = c.is2D ? "OnTriggerEnter2D" : "OnTriggerEnter";
                    Send(c.a, enter, c.b);
                    Send(c.b, enter, c.a);
                }
                else if (c.is2D)
                {
                    Send(c.a, "OnCollisionEnter2D", new Collision2D((Collider2D)c.b));
                    Send(c.b, "OnCollisionEnter2D", new Collision2D((Collider2D)c.a));
                }
                else
                {
                    Send(c.a, "OnCollisionEnter", new Collision((Collider)c.b));
                    Send(c.b, "OnCollisionEnter", new Collision((Collider)c.a));
                }
            }
        }

        private static bool Overlap(Bounds p, Bounds q, bool is2D)
        {
            Vector3 a0 = p.min, a1 = p.max, b0 = q.min, b1 = q.max;
            for (int i = 0; i < (is2D ? 2 : 3); i++)
                if (a1[i] < b0[i] || b1[i] < a0[i]) return false;
            return true;
        }

        private static bool IsLive(Component c)
            => c && c.gameObject.activeInHierarchy && (c is Collider c3 ? c3.enabled : ((Collider2D)c).enabled);

        private static void Send(Component receiver, string message, object arg)
        {
            if (receiver && receiver.gameObject.activeInHierarchy) receiver.gameObject.SendMessageToAll(message, arg);
        }
    }
}
