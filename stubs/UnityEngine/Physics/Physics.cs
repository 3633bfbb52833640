// Stand-in for Unity's Physics, RaycastHit and QueryTriggerInteraction: ray, sweep and overlap queries answered from the colliders' world bounds, and trigger messages from bounds overlap each fixed step.
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal float m_Distance;

        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get { return m_Distance; } }
        public Collider collider { get { return m_Collider; } }
        // The rigidbody's transform when the collider belongs to one, as in Unity.
        public Transform transform
        {
            get
            {
                if (m_Collider == null) return null;
                Rigidbody rb = m_Collider.attachedRigidbody;
                return rb ? rb.transform : m_Collider.transform;
            }
        }
    }

    public static class Physics
    {
        internal const int DefaultRaycastLayers = ~(1 << 2), AllLayers = -1;
        const float Inf = float.PositiveInfinity;
        const QueryTriggerInteraction Global = QueryTriggerInteraction.UseGlobal;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // ---------- rays ----------
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = Global)
        { return Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction); }
        /// <summary>
        /// Every ray, sweep and overlap in this stub tests each collider's world axis-aligned
        /// bounds, so spheres, capsules, turned boxes and meshes are hit as those boxes; Unity
        /// tests the real shapes.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = Global)
        { return Nearest(Cast(origin, Vector3.zero, direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo); }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = Global)
        { return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction); }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = Global)
        { return Cast(origin, Vector3.zero, direction, maxDistance, layerMask, queryTriggerInteraction, false).ToArray(); }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = Global)
        { return RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction); }
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = Global)
        { return Fill(Cast(origin, Vector3.zero, direction, maxDistance, layerMask, queryTriggerInteraction, false), results); }

        // ---------- sweeps (the *All forms also report what the shape starts in, at distance 0) ----------
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = Global)
        { return Nearest(Cast(origin, Vector3.one * radius, direction, maxDistance, layerMask, queryTriggerInteraction, false), out hitInfo); }
        /// <summary>
        /// The sphere is swept as a cube of half size radius, so its corners can touch colliders a
        /// real sphere would pass.
        /// </summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = Global)
        { return Cast(origin, Vector3.one * radius, direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray(); }
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = Global)
        { return SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction); }

        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction) { return BoxCastAll(center, halfExtents, direction, Quaternion.identity); }
        /// <summary>
        /// A turned box is swept as the axis-aligned box around it, which is larger than the box
        /// Unity sweeps.
        /// </summary>
        public static RaycastHit[] BoxCastAll(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = Global)
        { return Cast(center, Collider.TurnedHalf(orientation, halfExtents), direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray(); }
        public static int BoxCastNonAlloc(Vector3 center, Vector3 halfExtents, Vector3 direction, RaycastHit[] results, Quaternion orientation, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = Global)
        { return Fill(Cast(center, Collider.TurnedHalf(orientation, halfExtents), direction, maxDistance, layerMask, queryTriggerInteraction, true), results); }

        /// <summary>
        /// The capsule is swept as the axis-aligned box around both end spheres, which is larger
        /// than the capsule Unity sweeps.
        /// </summary>
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = Inf, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = Global)
        { return Cast((point1 + point2) * 0.5f, Collider.Abs(point2 - point1) * 0.5f + Vector3.one * radius, direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray(); }

        // ---------- overlaps ----------
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = Global)
        { return Live(layerMask, queryTriggerInteraction).Where(c => (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray(); }
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = Global)
        {
            // A turned box is widened to the axis-aligned box around it, so this can report
            // colliders that Unity's turned box would not touch.
            var box = new Bounds(center, Collider.TurnedHalf(orientation, halfExtents) * 2f);
            return Fill(Live(layerMask, queryTriggerInteraction).Where(c => c.bounds.Intersects(box)).ToList(), results);
        }

        // ---------- shared ----------
        // Enabled colliders on active scene objects in the mask; triggers unless ignored.
        static List<Collider> Live(int layerMask, QueryTriggerInteraction q)
        {
            // UseGlobal always includes triggers here; Unity follows Physics.queriesHitTriggers,
            // which is true by default.
            var list = new List<Collider>();
            foreach (GameObject go in Engine.AllObjects())
                if (go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0)
                    foreach (Component c in go.m_Components)
                        if (c is Collider col && col.enabled && !(col.isTrigger && q == QueryTriggerInteraction.Ignore)) list.Add(col);
            return list;
        }

        // Sweeps a box of half size `half` from origin: each collider whose bounds grown by it the centre line enters within
        // maxDistance; the ones it starts inside only when startHits (then at distance 0, point zero, normal against the sweep).
        static List<RaycastHit> Cast(Vector3 origin, Vector3 half, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q, bool startHits)
        {
            var hits = new List<RaycastHit>();
            Vector3 d = direction.normalized;
            foreach (Collider c in Live(layerMask, q))
            {
                Bounds b = c.bounds;
                if (!Enter(new Bounds(b.center, b.size + half * 2f), origin, d, out float t, out int axis)) continue;
                if (t < 0f)
                {
                    if (startHits) hits.Add(new RaycastHit { m_Collider = c, normal = -d });
                    continue;
                }
                if (t > maxDistance) continue;
                Vector3 n = Vector3.zero;
                n[axis] = d[axis] > 0f ? -1f : 1f;
                hits.Add(new RaycastHit { m_Collider = c, m_Distance = t, point = b.ClosestPoint(origin + d * t), normal = n });
            }
            return hits;
        }

        // Slab test: distance where the line enters the box (negative when it starts inside) and the axis of that face.
        static bool Enter(Bounds b, Vector3 o, Vector3 d, out float tEnter, out int axis)
        {
            Vector3 lo = b.min, hi = b.max;
            float tExit = Inf;
            tEnter = float.NegativeInfinity;
            axis = 1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tEnter) { tEnter = t1; axis = i; }
                tExit = Math.Min(tExit, t2);
            }
            return tEnter <= tExit && tExit >= 0f;
        }

        static bool Nearest(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = hits.OrderBy(h => h.m_Distance).FirstOrDefault();
            return hits.Count > 0;
        }

        static int Fill<T>(List<T> found, T[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            found.CopyTo(0, results, 0, n);
            return n;
        }

        // ---------- trigger messages ----------
        static Dictionary<(int, int), (Collider, Collider)> s_Touching = new Dictionary<(int, int), (Collider, Collider)>();

        /// <summary>One fixed step: OnTriggerEnter/Stay/Exit for every pair with a trigger whose bounds overlap.</summary>
        internal static void Simulate()
        {
            List<Collider> all = Live(AllLayers, QueryTriggerInteraction.Collide);
            Bounds[] bounds = all.Select(c => c.bounds).ToArray();
            GameObject[] bodies = all.Select(Body).ToArray();
            var now = new Dictionary<(int, int), (Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    // Any overlapping pair with a trigger counts in this stub; Unity sends trigger
                    // messages only when one of the two also has a Rigidbody or
                    // CharacterController.
                    if (!a.isTrigger && !b.isTrigger || bodies[i] == bodies[j] || !bounds[i].Intersects(bounds[j])) continue;
                    var key = a.GetInstanceID() < b.GetInstanceID() ? (a.GetInstanceID(), b.GetInstanceID()) : (b.GetInstanceID(), a.GetInstanceID());
                    now[key] = (a, b);
                    Send(a, b, s_Touching.ContainsKey(key) ? "OnTriggerStay" : "OnTriggerEnter");
                }
            foreach (var pair in s_Touching)
                if (!now.ContainsKey(pair.Key)) Send(pair.Value.Item1, pair.Value.Item2, "OnTriggerExit");
            s_Touching = now;
        }

        // Colliders of one rigidbody (or one object) do not trigger each other.
        static GameObject Body(Collider c)
        {
            Rigidbody rb = c.attachedRigidbody;
            return rb ? rb.gameObject : c.gameObject;
        }

        static void Send(Collider a, Collider b, string message)
        {
            Notify(a, b, message);
            Notify(b, a, message);
        }

        static void Notify(Collider self, Collider other, string message)
        {
            if (!self || !self.gameObject.activeInHierarchy) return;
            GameObject go = self.gameObject, body = Body(self);
            foreach (GameObject target in body != go ? new[] { go, body } : new[] { go })
                foreach (MonoBehaviour mb in target.GetComponents<MonoBehaviour>())
                    if (mb) Engine.CallMessage(mb, message, other);
        }
    }
}
