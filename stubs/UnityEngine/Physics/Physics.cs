// Stand-in for UnityEngine's Physics: gravity, ray/sphere queries against the scene's colliders, and the fixed
// step (Simulate) that integrates Rigidbodies and sends OnTriggerEnter/OnTriggerExit.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        // Sweeps and rays with an infinite length stop here.
        private const float MaxQueryDistance = 100000f;

        // ---- Raycast ----

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = RayHits(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        // ---- SphereCast ----

        // Colliders the sphere already overlaps at its start are not hit.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = SphereHits(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, false);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        // Colliders the sphere overlaps at its start are hits at distance 0 (point zero, normal against the cast).
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results,
            float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = SphereHits(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, true);
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        // ---- Overlaps ----

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return SphereOverlaps(position, radius, layerMask, queryTriggerInteraction).ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var found = SphereOverlaps(position, radius, layerMask, queryTriggerInteraction);
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        // ---- queries ----

        // Colliders a query can see: enabled, on active objects, in the mask, triggers as asked.
        private static List<Collider> Candidates(int layerMask, QueryTriggerInteraction qti)
        {
            var list = new List<Collider>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.Counts) continue;
                if (((1 << c.gameObject.layer) & layerMask) == 0) continue;
                // UseGlobal acts here like Collide and lets triggers through. In Unity, UseGlobal
                // follows Physics.queriesHitTriggers, which is true by default, and this stub has
                // no such setting.
                if (c.isTrigger && qti == QueryTriggerInteraction.Ignore) continue;
                list.Add(c);
            }
            return list;
        }

        private static List<RaycastHit> RayHits(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction qti)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f) return hits;
            var dir = direction.normalized;
            foreach (var c in Candidates(layerMask, qti))
            {
                if (c.WorldShape().Raycast(origin, dir, maxDistance, out float d, out var n))
                    hits.Add(new RaycastHit { point = origin + dir * d, normal = n, distance = d, collider = c });
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        private static List<RaycastHit> SphereHits(Vector3 origin, float radius, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction qti, bool keepStartOverlaps)
        {
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f) return hits;
            var dir = direction.normalized;
            float max = Math.Min(maxDistance, MaxQueryDistance);
            foreach (var c in Candidates(layerMask, qti))
            {
                if (!c.WorldShape().Sweep(origin, origin, radius, dir, max, out float d, out var p, out var n, out bool start))
                    continue;
                if (start)
                {
                    if (keepStartOverlaps)
                        hits.Add(new RaycastHit { point = Vector3.zero, normal = -dir, distance = 0f, collider = c });
                    continue;
                }
                hits.Add(new RaycastHit { point = p, normal = n, distance = d, collider = c });
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        private static List<Collider> SphereOverlaps(Vector3 position, float radius, int layerMask, QueryTriggerInteraction qti)
        {
            var found = new List<Collider>();
            foreach (var c in Candidates(layerMask, qti))
                if (c.WorldShape().PointDistance(position, out _, out _) <= radius)
                    found.Add(c);
            return found;
        }

        // ---- the fixed step ----

        // Trigger pairs that overlapped at the last step.
        [NonSerialized] private static HashSet<(Collider, Collider)> s_TriggerPairs = new HashSet<(Collider, Collider)>(new PairComparer());

        static Physics()
        {
            Host.onReset += () =>
            {
                s_TriggerPairs.Clear();
                gravity = new Vector3(0f, -9.81f, 0f);
            };
        }

        internal static void Simulate(float dt)
        {
            foreach (var rb in Object.FindObjectsOfType<Rigidbody>())
                if (rb != null && rb.gameObject.activeInHierarchy)
                    rb.Step(dt);
            UpdateTriggers();
        }

        /// <summary>
        /// Only OnTriggerEnter and OnTriggerExit come from this step. Unity also sends
        /// OnTriggerStay on each step to pairs that keep overlapping, and OnCollisionEnter, Stay
        /// and Exit for solid contacts. This stub sends none of those.
        /// </summary>
        private static void UpdateTriggers()
        {
            var colliders = new List<Collider>();
            var shapes = new List<PhysicsShape>();
            var boxes = new List<Bounds>();
            var bodies = new List<Rigidbody>();
            var moving = new List<bool>();   // has a Rigidbody or is a CharacterController
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.Counts || !c.DetectsCollisions) continue;
                colliders.Add(c);
                var s = c.WorldShape();
                shapes.Add(s);
                boxes.Add(s.Bounds());
                var rb = c.attachedRigidbody;
                bodies.Add(rb);
                moving.Add(rb != null || c is CharacterController);
            }
            var now = new HashSet<(Collider, Collider)>(new PairComparer());
            for (int i = 0; i < colliders.Count; i++)
            {
                if (!colliders[i].isTrigger) continue;
                for (int j = 0; j < colliders.Count; j++)
                {
                    if (i == j || (colliders[j].isTrigger && j < i)) continue;
                    Collider a = colliders[i], b = colliders[j];
                    if (!moving[i] && !moving[j]) continue;
                    if (a.gameObject == b.gameObject) continue;
                    if (bodies[i] != null && bodies[i] == bodies[j]) continue;
                    if (!boxes[i].Intersects(boxes[j])) continue;
                    if (!shapes[i].Overlaps(shapes[j])) continue;
                    now.Add((a, b));
                }
            }
            var entered = new List<(Collider, Collider)>();
            foreach (var p in now) if (!s_TriggerPairs.Contains(p)) entered.Add(p);
            var exited = new List<(Collider, Collider)>();
            foreach (var p in s_TriggerPairs) if (!now.Contains(p)) exited.Add(p);
            s_TriggerPairs = now;
            foreach (var (a, b) in exited)
            {
                Send(a, "OnTriggerExit", b);
                Send(b, "OnTriggerExit", a);
            }
            foreach (var (a, b) in entered)
            {
                Send(a, "OnTriggerEnter", b);
                Send(b, "OnTriggerEnter", a);
            }
        }

        // To the collider's object, and to its Rigidbody's object when that is another one.
        private static void Send(Collider to, string message, Collider other)
        {
            if (to == null || !to.gameObject.activeInHierarchy) return;
            to.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            var rb = to.attachedRigidbody;
            if (rb != null && rb.gameObject != to.gameObject && rb.gameObject.activeInHierarchy)
                rb.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }

        // Pairs are unordered and compared by reference.
        private sealed class PairComparer : IEqualityComparer<(Collider, Collider)>
        {
            public bool Equals((Collider, Collider) x, (Collider, Collider) y)
            {
                return (ReferenceEquals(x.Item1, y.Item1) && ReferenceEquals(x.Item2, y.Item2))
                    || (ReferenceEquals(x.Item1, y.Item2) && ReferenceEquals(x.Item2, y.Item1));
            }

            public int GetHashCode((Collider, Collider) p)
            {
                return RuntimeHelpers.GetHashCode(p.Item1) ^ RuntimeHelpers.GetHashCode(p.Item2);
            }
        }
    }
}
