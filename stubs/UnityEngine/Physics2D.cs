// Stand-in for Unity's 2D physics (Physics2D, Collider2D, BoxCollider2D, CircleCollider2D,
// Rigidbody2D, RaycastHit2D, Bounds): not the real Unity engine. Colliders are axis-aligned boxes
// and circles; queries are geometric; trigger messages are sent for overlapping pairs of which one
// is a trigger, after each FixedUpdate.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        public Vector3 center, size;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
        public Vector3 extents { get { return size * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public Vector2 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
        public static implicit operator bool(RaycastHit2D hit) { return hit.collider != null; }
    }

    /// <summary>Only declared by the game's code, never used.</summary>
    public struct RaycastHit { }

    public class Rigidbody2D : Component
    {
        /// <summary>When false, the body's colliders take no part in physics.</summary>
        public bool simulated = true;
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        public Bounds bounds { get { return new Bounds(Center, Extents * 2f); } }
        internal Vector2 Center
        {
            get { Vector3 s = transform.lossyScale; return (Vector2)transform.position + (Vector2)(transform.rotation * new Vector3(offset.x * s.x, offset.y * s.y)); }
        }
        internal abstract Vector2 Extents { get; }
        internal virtual float Radius { get { return -1f; } }

        internal bool Live
        {
            get
            {
                if (_destroyed || !enabled || !gameObject.activeInHierarchy) return false;
                Rigidbody2D body = gameObject.GetComponent<Rigidbody2D>();
                return body == null || body.simulated;
            }
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Vector2 Extents
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float ex = Mathf.Abs(size.x * s.x) / 2f, ey = Mathf.Abs(size.y * s.y) / 2f;
                float a = transform.eulerAngles.z * Mathf.Deg2Rad, c = Mathf.Abs(Mathf.Cos(a)), sn = Mathf.Abs(Mathf.Sin(a));
                return new Vector2(c * ex + sn * ey, sn * ex + c * ey);
            }
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override float Radius
        {
            get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); }
        }
        internal override Vector2 Extents { get { return new Vector2(Radius, Radius); } }
    }

    public static class Physics2D
    {
        static readonly HashSet<(Collider2D, Collider2D)> _touching = new HashSet<(Collider2D, Collider2D)>();

        internal static void Reset() { _touching.Clear(); }

        internal static IEnumerable<Collider2D> Colliders(int layerMask)
        {
            foreach (GameObject go in EngineLoop.AllObjects())
            {
                if (!go.activeInHierarchy || ((1 << go.layer) & layerMask) == 0) continue;
                foreach (Collider2D c in go.GetComponents<Collider2D>()) if (c.Live) yield return c;
            }
        }

        /// <summary>
        /// The default layerMask of -1 takes in every layer, including Ignore Raycast, whereas
        /// Unity's default for these queries leaves that layer out.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = -1)
        {
            return RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = -1)
        {
            return Cast(origin, Vector2.zero, direction, distance, layerMask);
        }

        /// <summary>
        /// The angle argument is never used, so the swept box always stays axis-aligned; Unity
        /// rotates the box by this angle.
        /// </summary>
        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = Mathf.Infinity, int layerMask = -1)
        {
            return Cast(origin, size / 2f, direction, distance, layerMask).FirstOrDefault();
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = -1)
        {
            return Colliders(layerMask).FirstOrDefault(c => Overlaps(c, point, new Vector2(radius, radius), radius));
        }

        /// <summary>Sweeps a box of the given half size (zero for a ray) and lists what it meets, nearest first.</summary>
        static RaycastHit2D[] Cast(Vector2 origin, Vector2 half, Vector2 direction, float distance, int layerMask)
        {
            Vector2 dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Colliders(layerMask))
            {
                // Each collider is tested as its axis-aligned extents, so a rotated box is met as
                // its enclosing box. Unity tests the rotated shape. A circle is refined to its
                // true outline only for rays, so a box sweep meets it as its square.
                Vector2 ext = c.Extents + half, center = c.Center;
                float tMin = 0f, tMax = distance;
                Vector2 normal = -dir;
                bool hit = true;
                for (int axis = 0; axis < 2 && hit; axis++)
                {
                    float o = axis == 0 ? origin.x : origin.y, d = axis == 0 ? dir.x : dir.y;
                    float lo = (axis == 0 ? center.x : center.y) - (axis == 0 ? ext.x : ext.y);
                    float hi = (axis == 0 ? center.x : center.y) + (axis == 0 ? ext.x : ext.y);
                    if (Mathf.Abs(d) < 1E-08f) { hit = o >= lo && o <= hi; continue; }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                    if (t1 > tMin) { tMin = t1; normal = axis == 0 ? new Vector2(-Mathf.Sign(d), 0f) : new Vector2(0f, -Mathf.Sign(d)); }
                    tMax = Mathf.Min(tMax, t2);
                    hit = tMin <= tMax;
                }
                if (!hit) continue;
                if (c.Radius > 0f && half == Vector2.zero && !RayMeetsCircle(origin, dir, center, c.Radius, distance, ref tMin, ref normal)) continue;
                hits.Add(new RaycastHit2D { collider = c, point = origin + dir * tMin, normal = normal, distance = tMin });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static bool RayMeetsCircle(Vector2 origin, Vector2 dir, Vector2 center, float radius, float distance, ref float t, ref Vector2 normal)
        {
            Vector2 m = origin - center;
            float c = Vector2.Dot(m, m) - radius * radius;
            if (c <= 0f) { t = 0f; normal = -dir; return true; }
            float b = Vector2.Dot(m, dir), disc = b * b - c;
            if (b > 0f || disc < 0f) return false;
            t = -b - Mathf.Sqrt(disc);
            normal = (origin + dir * t - center).normalized;
            return t <= distance;
        }

        /// <summary>Whether a collider overlaps a box (centre, half size) or, with a radius, a circle.</summary>
        internal static bool Overlaps(Collider2D c, Vector2 center, Vector2 half, float radius = -1f)
        {
            if (radius < 0f && c.Radius > 0f) return Overlaps(c.Center, c.Extents, c.Radius, center, half);
            return Overlaps(center, half, radius, c.Center, c.Extents, c.Radius);
        }

        static bool Overlaps(Vector2 aCenter, Vector2 aHalf, float aRadius, Vector2 bCenter, Vector2 bHalf, float bRadius = -1f)
        {
            if (aRadius > 0f && bRadius > 0f) return Vector2.Distance(aCenter, bCenter) < aRadius + bRadius;
            if (aRadius > 0f)
            {
                Vector2 closest = new Vector2(Mathf.Clamp(aCenter.x, bCenter.x - bHalf.x, bCenter.x + bHalf.x),
                                              Mathf.Clamp(aCenter.y, bCenter.y - bHalf.y, bCenter.y + bHalf.y));
                return Vector2.Distance(aCenter, closest) < aRadius;
            }
            return Mathf.Abs(aCenter.x - bCenter.x) < aHalf.x + bHalf.x && Mathf.Abs(aCenter.y - bCenter.y) < aHalf.y + bHalf.y;
        }

        internal static bool Touching(Collider2D a, Collider2D b)
        {
            return a.Radius > 0f ? Overlaps(b, a.Center, a.Extents, a.Radius) : Overlaps(b, a.Center, a.Extents);
        }

        internal static void SendTriggerMessages()
        {
            List<Collider2D> all = Colliders(-1).ToList();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider2D a = all[i], b = all[j];
                    // No Rigidbody2D is needed on either collider of the pair. Unity sends trigger
                    // messages only when at least one of the two has a Rigidbody2D.
                    if ((a.isTrigger || b.isTrigger) && a.gameObject != b.gameObject && Touching(a, b)) now.Add((a, b));
                }
            foreach (var pair in _touching.Where(p => !now.Contains(p)).ToList()) Send(pair, "OnTriggerExit2D");
            foreach (var pair in now) Send(pair, _touching.Contains(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
            _touching.Clear();
            _touching.UnionWith(now);
        }

        static void Send((Collider2D a, Collider2D b) pair, string message)
        {
            if (!pair.a._destroyed && pair.a.gameObject.activeInHierarchy) EngineLoop.SendToObject(pair.a.gameObject, message, pair.b);
            if (!pair.b._destroyed && pair.b.gameObject.activeInHierarchy) EngineLoop.SendToObject(pair.b.gameObject, message, pair.a);
        }
    }
}
