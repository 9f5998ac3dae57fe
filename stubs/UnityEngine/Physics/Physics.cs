// Stand-in for Unity's engine API (UnityEngine): Physics queries, LayerMask and the fixed-step collider world
// (rigidbody integration, push-out from static solids with contact friction, trigger and collision messages).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    [Flags]
    public enum RigidbodyConstraints
    {
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezeRotation = 112, FreezeAll = 126
    }

    /// <summary>
    /// Only point and transform are filled in here; Unity's RaycastHit also gives distance, normal
    /// and collider.
    /// </summary>
    public struct RaycastHit
    {
        internal Collider _collider;
        public Vector3 point { get; internal set; }
        public Transform transform
        {
            get { var r = _collider.attachedRigidbody; return r != null ? r.transform : _collider.transform; }
        }
    }

    public struct LayerMask
    {
        static Dictionary<string, int> _layers = new Dictionary<string, int>();
        int _mask;
        public int value { get => _mask; set => _mask = value; }
        public static implicit operator int(LayerMask mask) => mask._mask;
        public static implicit operator LayerMask(int value) => new LayerMask { _mask = value };

        /// <summary>Stand-in only: the host sets the project's layer table (name -> index 0..31).</summary>
        public static void SetLayers(IDictionary<string, int> nameToIndex) => _layers = new Dictionary<string, int>(nameToIndex);
        public static int NameToLayer(string layerName) => _layers.TryGetValue(layerName, out var i) ? i : -1;

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }

    // Every collider is a core (point, segment or box) inflated by a radius, so one closest-point routine serves
    // sphere queries, casts (sphere tracing), pair overlaps and contacts (alternating projection between cores).
    public static class Physics
    {
        internal static readonly Vector3 Gravity = new Vector3(0, -9.81f, 0);
        const float Margin = 0.01f, Friction = 0.6f;
        internal static readonly List<Collider> Colliders = new List<Collider>();
        internal static readonly List<Rigidbody> Bodies = new List<Rigidbody>();
        static Dictionary<long, (Collider a, Collider b)> _inside = new Dictionary<long, (Collider a, Collider b)>();
        static readonly HashSet<long> _ignoredPairs = new HashSet<long>();
        static readonly int[] _ignoredLayers = new int[32];

        /// <summary>
        /// UseGlobal always hits triggers here, while Unity follows Physics.queriesHitTriggers,
        /// which is true by default.
        /// </summary>
        public static bool CheckSphere(Vector3 position, float radius, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(position, radius, layerMask, queryTriggerInteraction).Any();

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Overlap(position, radius, layerMask, queryTriggerInteraction).ToArray();

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = -1,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int n = 0;
            foreach (var c in Overlap(position, radius, layerMask, queryTriggerInteraction))
            {
                if (n == results.Length) break;
                results[n++] = c;
            }
            return n;
        }

        public static bool Raycast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) =>
            Cast(ray.origin, ray.direction, 0, maxDistance, layerMask, queryTriggerInteraction, out _);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Cast(ray.origin, ray.direction, 0, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal, out hitInfo);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Cast(origin, direction, radius, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal, out hitInfo);

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) _ignoredPairs.Add(Key(collider1, collider2));
            else _ignoredPairs.Remove(Key(collider1, collider2));
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { _ignoredLayers[layer1] |= 1 << layer2; _ignoredLayers[layer2] |= 1 << layer1; }
            else { _ignoredLayers[layer1] &= ~(1 << layer2); _ignoredLayers[layer2] &= ~(1 << layer1); }
        }

        /// <summary>One physics step (Engine.Step calls it after FixedUpdate).</summary>
        internal static void Simulate(float dt)
        {
            foreach (var r in Bodies.ToArray()) r.Integrate(dt);
            var cols = Colliders.ToArray();
            foreach (var c in cols) { c.Fetch(); c._rigidbody = c.attachedRigidbody; }

            // dynamic bodies against static solids: push out, drop the velocity into the surface, friction, OnCollisionStay
            foreach (var x in cols)
            {
                var r = x._rigidbody;
                if (r == null || r.isKinematic || x.isTrigger || !x._registered) continue;
                foreach (var s in cols)
                {
                    if (s._rigidbody != null || s.isTrigger || !s._registered || !Near(x, s, Margin) || Ignored(x, s)) continue;
                    float gap = Gap(x, s, out var px, out var ps);
                    if (gap > Margin) continue;
                    if (gap < 0)
                    {
                        var n = px - ps;
                        n = n.sqrMagnitude > 1e-10f ? n.normalized : (x._center - s._center).normalized;
                        r.transform.position += r.Freeze(n * -gap);
                        float vn = Vector3.Dot(r._velocity, n);
                        if (vn < 0)
                        {
                            // contact friction (Unity's default material): the sliding speed loses up to Friction
                            // times the speed taken off into the surface
                            r._velocity -= n * vn;
                            float vt = r._velocity.magnitude;
                            if (vt > 0) r._velocity *= Mathf.Max(0, vt + Friction * vn) / vt;
                        }
                        x.Fetch();
                    }
                    // The message goes with a null argument, and OnCollisionEnter and
                    // OnCollisionExit are never sent, unlike Unity, which sends all three with a
                    // Collision.
                    r.gameObject.SendEngineMessage("OnCollisionStay", null);
                    s.gameObject.SendEngineMessage("OnCollisionStay", null);
                }
            }

            // trigger overlaps: a trigger on one side, a rigidbody on at least one side
            foreach (var c in cols) if (c._rigidbody != null) c.Fetch();
            var now = new Dictionary<long, (Collider a, Collider b)>();
            for (int i = 0; i < cols.Length; i++)
                for (int j = i + 1; j < cols.Length; j++)
                {
                    Collider a = cols[i], b = cols[j];
                    if (!a.isTrigger && !b.isTrigger || a._rigidbody == null && b._rigidbody == null
                        || ReferenceEquals(a._rigidbody, b._rigidbody) || !Near(a, b, 0) || Ignored(a, b)
                        || Gap(a, b, out _, out _) > 0) continue;
                    now[Key(a, b)] = (a, b);
                }
            var messages = now.Select(p => (_inside.ContainsKey(p.Key) ? "OnTriggerStay" : "OnTriggerEnter", p.Value))
                .Concat(_inside.Where(p => !now.ContainsKey(p.Key)).Select(p => ("OnTriggerExit", p.Value))).ToList();
            _inside = now;
            foreach (var (name, (a, b)) in messages)
                if (name == "OnTriggerExit" || _inside.ContainsKey(Key(a, b))) Trigger(name, a, b);
        }

        /// <summary>
        /// A collider leaves the world (disabled, deactivated, destroyed): its trigger pairs are dropped without
        /// OnTriggerExit, as in Unity 5; overlapping again later sends OnTriggerEnter again.
        /// </summary>
        internal static void Remove(Collider c)
        {
            Colliders.RemoveAll(x => ReferenceEquals(x, c));
            foreach (var p in _inside.Where(p => ReferenceEquals(p.Value.a, c) || ReferenceEquals(p.Value.b, c)).ToList())
                _inside.Remove(p.Key);
        }

        static void Trigger(string name, Collider a, Collider b) { Send(name, a, b); Send(name, b, a); }

        static void Send(string name, Collider to, Collider other)
        {
            to.gameObject.SendEngineMessage(name, other);
            var r = to._rigidbody;
            if (r != null && r.gameObject != to.gameObject) r.gameObject.SendEngineMessage(name, other);
        }

        static long Key(Collider a, Collider b)
        {
            long x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? x << 32 | y : y << 32 | x;
        }

        static bool Ignored(Collider a, Collider b) =>
            (_ignoredLayers[a.gameObject.layer] >> b.gameObject.layer & 1) != 0 || _ignoredPairs.Contains(Key(a, b));

        static bool Near(Collider a, Collider b, float margin)
        {
            float d = a._bound + b._bound + margin;
            return (a._center - b._center).sqrMagnitude <= d * d;
        }

        // distance between the two collider surfaces (negative: penetration depth), with the closest core points
        static float Gap(Collider x, Collider y, out Vector3 px, out Vector3 py)
        {
            px = x._center;
            py = y.Core(px);
            for (int i = 0; i < 8; i++) { px = x.Core(py); py = y.Core(px); }
            return (px - py).magnitude - x._radius - y._radius;
        }

        static IEnumerable<Collider> Query(int layerMask, QueryTriggerInteraction q)
        {
            foreach (var c in Colliders)
                if ((layerMask >> c.gameObject.layer & 1) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore))
                {
                    c.Fetch();
                    yield return c;
                }
        }

        static IEnumerable<Collider> Overlap(Vector3 p, float r, int layerMask, QueryTriggerInteraction q) =>
            Query(layerMask, q).Where(c => (p - c.Core(p)).magnitude <= r + c._radius);

        // nearest hit of a ray (radius 0) or sphere along dir; colliders the cast starts inside are skipped, as in Unity
        static bool Cast(Vector3 o, Vector3 dir, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q, out RaycastHit hit)
        {
            hit = default;
            var d = dir.normalized;
            foreach (var c in Query(layerMask, q))
            {
                float t = March(c, o, d, radius, maxDistance);
                if (t < 0) continue;
                maxDistance = t;
                var p = o + d * t;
                var k = c.Core(p);
                hit = new RaycastHit { _collider = c, point = k + (p - k).normalized * c._radius };
            }
            return hit._collider is object;
        }

        static float March(Collider c, Vector3 o, Vector3 d, float radius, float maxDistance)
        {
            float Dist(float t) { var p = o + d * t; return (p - c.Core(p)).magnitude - c._radius - radius; }
            if (Dist(0) <= 0) return -1;
            var oc = c._center - o;
            float tc = Vector3.Dot(oc, d), b = c._bound + radius, h = b * b - (oc.sqrMagnitude - tc * tc);
            if (h < 0) return -1;
            float s, t0 = Mathf.Max(0, tc - Mathf.Sqrt(h));
            for (int i = 0; i < 64 && t0 <= maxDistance; i++, t0 += s)
                if ((s = Dist(t0)) < 1e-3f) return t0;
            return -1;
        }
    }
}
