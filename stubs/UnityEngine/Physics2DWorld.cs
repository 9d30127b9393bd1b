// Stand-in for Unity's 2-D physics as data: after each FixedUpdate a Rigidbody2D moves by its velocity (a dynamic one
// also falls with Physics2D.gravity and slows with its drag), box and circle colliders overlap-test by their bounds,
// and overlapping colliders send OnCollisionEnter2D/Stay2D/Exit2D (or OnTrigger*) to both objects. No solver:
// bodies are not pushed apart. Physics2D.GetRayIntersectionAll finds the colliders under a ray's point.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force, Impulse }

    public class PhysicsMaterial2D : Object
    {
        public float bounciness { get; set; }
        public float friction { get; set; } = 0.4f;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        internal override Rect WorldRect()
        {
            var s = transform.lossyScale;
            var c = transform.TransformPoint(offset);
            // The box stays axis-aligned whatever the transform's rotation, while Unity turns the
            // box with its transform; a box rotated 45° is tested here as if it were unrotated.
            float w = Math.Abs(size.x * s.x), h = Math.Abs(size.y * s.y);
            return new Rect(c.x - w / 2, c.y - h / 2, w, h);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        /// <summary>
        /// Circles overlap-test by their bounding squares: two circles of radius 1 whose centres
        /// are 2.5 apart on a diagonal (about 1.77 on each axis) touch here but not in Unity.
        /// </summary>
        internal override Rect WorldRect()
        {
            var s = transform.lossyScale;
            var c = transform.TransformPoint(offset);
            float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            return new Rect(c.x - r, c.y - r, 2 * r, 2 * r);
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public Rigidbody2D rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
        public static implicit operator bool(RaycastHit2D h) { return h.collider != null; }
    }

    public static class SortingLayer
    {
        /// <summary>
        /// Hands the id straight back; Unity returns the layer's place in the sorting order, which
        /// generally differs from its id.
        /// </summary>
        public static int GetLayerValueFromID(int id) { return id; }
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        static readonly HashSet<long> ignored = new HashSet<long>();
        static readonly Dictionary<long, bool> touching = new Dictionary<long, bool>();

        static long Pair(int a, int b) { return a < b ? ((long)a << 32) | (uint)b : ((long)b << 32) | (uint)a; }
        public static void IgnoreLayerCollision(int a, int b, bool ignore = true) { if (ignore) ignored.Add(Pair(a, b)); else ignored.Remove(Pair(a, b)); }
        public static bool GetIgnoreLayerCollision(int a, int b) { return ignored.Contains(Pair(a, b)); }

        static List<Collider2D> Colliders()
        {
            var list = new List<Collider2D>();
            foreach (var go in Engine.SceneObjects())
                if (go.activeInHierarchy)
                    foreach (var c in go.components)
                        if (c is Collider2D col && col.enabled && !col.destroyed) list.Add(col);
            return list;
        }

        // Every enabled collider whose bounds hold the point where the ray crosses z = 0 (the 2-D plane).
        public static RaycastHit2D[] GetRayIntersectionAll(Ray ray, float distance = Mathf.Infinity, int layerMask = -1)
        {
            Vector3 p = ray.origin;
            if (Math.Abs(ray.direction.z) > 1e-6f) p = ray.origin + ray.direction * (-ray.origin.z / ray.direction.z);
            var hits = new List<RaycastHit2D>();
            foreach (var c in Colliders())
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && c.WorldRect().Contains((Vector2)p))
                    hits.Add(new RaycastHit2D { collider = c, point = p, distance = Vector3.Distance(ray.origin, p) });
            return hits.OrderBy(h => h.distance).ToArray();
        }
        public static Collider2D OverlapPoint(Vector2 p, int layerMask = -1)
        {
            return Colliders().FirstOrDefault(c => (layerMask & (1 << c.gameObject.layer)) != 0 && c.WorldRect().Contains(p));
        }

        // Runs after each FixedUpdate pass.
        internal static void Step()
        {
            float dt = Time.fixedDeltaTime;
            foreach (var go in Engine.SceneObjects())
            {
                if (!go.activeInHierarchy) continue;
                var rb = go.GetComponent<Rigidbody2D>();
                if (rb == null) continue;
                if (!rb.isKinematic)
                {
                    rb.velocity += gravity * rb.gravityScale * dt;
                    if (rb.drag > 0) rb.velocity *= Math.Max(0, 1 - rb.drag * dt);
                }
                if (rb.velocity != Vector2.zero) rb.position += rb.velocity * dt;
            }
            Contacts();
        }

        static void Contacts()
        {
            var cols = Colliders();
            var now = new Dictionary<long, bool>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    Collider2D a = cols[i], b = cols[j];
                    if (a.gameObject == b.gameObject) continue;
                    var ra = a.attachedRigidbody; var rb = b.attachedRigidbody;
                    if (ra == null && rb == null || ra == rb) continue;
                    if (GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)) continue;
                    Rect x = a.WorldRect(), y = b.WorldRect();
                    if (!x.Overlaps(y)) continue;
                    long key = Pair(a.GetInstanceID(), b.GetInstanceID());
                    now[key] = true;
                    bool trigger = a.isTrigger || b.isTrigger;
                    string phase = touching.ContainsKey(key) ? "Stay2D" : "Enter2D";
                    Send(a, b, x, y, trigger, phase);
                    Send(b, a, y, x, trigger, phase);
                }
            foreach (var key in touching.Keys)
                if (!now.ContainsKey(key))
                    foreach (var c in exits.Where(e => e.Key == key).Select(e => e.Value).ToList())
                        Send(c.Key, c.Value, new Rect(), new Rect(), c.Key.isTrigger || c.Value.isTrigger, "Exit2D");
            touching.Clear();
            foreach (var k in now.Keys) touching[k] = true;
            exits.RemoveAll(e => !now.ContainsKey(e.Key));
        }
        static readonly List<KeyValuePair<long, KeyValuePair<Collider2D, Collider2D>>> exits = new List<KeyValuePair<long, KeyValuePair<Collider2D, Collider2D>>>();

        // The message to 'self': the other collider, and a contact normal pointing from other to self along the
        // axis of least overlap.
        static void Send(Collider2D self, Collider2D other, Rect s, Rect o, bool trigger, string phase)
        {
            if (self.destroyed || other.destroyed) return;
            long key = Pair(self.GetInstanceID(), other.GetInstanceID());
            if (phase == "Enter2D") exits.Add(new KeyValuePair<long, KeyValuePair<Collider2D, Collider2D>>(key, new KeyValuePair<Collider2D, Collider2D>(self, other)));
            if (trigger) { self.gameObject.SendMessage("OnTrigger" + phase, other, SendMessageOptions.DontRequireReceiver); return; }
            Vector2 normal = Vector2.zero, point = s.center;
            if (phase != "Exit2D")
            {
                float left = s.xMax - o.xMin, right = o.xMax - s.xMin, down = s.yMax - o.yMin, up = o.yMax - s.yMin;
                float m = Math.Min(Math.Min(left, right), Math.Min(down, up));
                normal = m == up ? Vector2.up : m == down ? Vector2.down : m == right ? Vector2.right : Vector2.left;
                point = new Vector2(Mathf.Clamp(s.center.x, o.xMin, o.xMax), Mathf.Clamp(s.center.y, o.yMin, o.yMax));
            }
            // relativeVelocity is never set, so receivers read zero, where Unity fills it with the
            // difference of the two bodies' velocities.
            var col = new Collision2D
            {
                collider = other, otherCollider = self, rigidbody = other.attachedRigidbody,
                contacts = phase == "Exit2D" ? new ContactPoint2D[0] : new[] { new ContactPoint2D { point = point, normal = normal, collider = other, otherCollider = self } },
            };
            self.gameObject.SendMessage("OnCollision" + phase, col, SendMessageOptions.DontRequireReceiver);
        }
    }
}
