// Stand-in for UnityEngine's CharacterController: an upright capsule collider that Move sweeps against the solid
// colliders of the scene, stopping at the first one and sliding along it (up to 3 times), as Unity's does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class CharacterController : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public float slopeLimit { get; set; } = 45f;
        public float stepOffset { get; set; } = 0.3f;
        public float skinWidth { get; set; } = 0.08f;
        public bool detectCollisions { get; set; } = true;

        [field: NonSerialized] public bool isGrounded { get; private set; }
        [field: NonSerialized] public CollisionFlags collisionFlags { get; private set; }
        [field: NonSerialized] public Vector3 velocity { get; private set; }

        internal override PhysicsShape WorldShape()
        {
            return CapsuleCollider.CapsuleShape(transform, center, radius, height, 1);
        }

        internal override bool DetectsCollisions => detectCollisions;

        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled || !gameObject.activeInHierarchy) return CollisionFlags.None;
            var start = transform.position;
            var solids = Solids(motion.magnitude + stepOffset);
            Depenetrate(solids);
            var flags = CollisionFlags.None;
            var rem = motion;
            float maxSlopeY = (float)Math.Cos(slopeLimit * Mathf.Deg2Rad);
            for (int i = 0; i < 3; i++)
            {
                float len = rem.magnitude;
                if (len < 1e-6f) break;
                var dir = rem / len;
                bool hit = SweepSolids(solids, dir, len, out float dist, out var point, out var normal);
                transform.position = transform.position + dir * dist;
                if (!hit) break;
                var f = Classify(point, normal);
                rem = dir * (len - dist);
                // Something that blocks the way forward (not the floor under it): maybe a step to climb.
                if (f != CollisionFlags.Above && normal.y < 0.999f && rem.x * normal.x + rem.z * normal.z < -1e-7f
                    && TryStep(solids, ref rem, point, maxSlopeY))
                {
                    flags |= CollisionFlags.Below;
                    continue;
                }
                flags |= f;
                float into = Vector3.Dot(rem, normal);
                if (into < 0f) rem -= normal * into;
                // Too steep to walk up.
                if (normal.y > 0f && normal.y < maxSlopeY && rem.y > 0f) rem.y = 0f;
            }
            float dt = Time.deltaTime;
            velocity = dt > 0f ? (transform.position - start) / dt : Vector3.zero;
            collisionFlags = flags;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }

        // Solid colliders near the capsule that it can bump into (not its own object's or its children's).
        private List<Collider> Solids(float reach)
        {
            var shape = WorldShape().Bounds();
            var own = new Bounds(shape.center, shape.size + Vector3.one * (2f * (reach + skinWidth) + 0.1f));
            var list = new List<Collider>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.Counts || c.isTrigger || !c.DetectsCollisions) continue;
                if (c.transform.IsChildOf(transform)) continue;
                if (!c.WorldShape().Bounds().Intersects(own)) continue;
                list.Add(c);
            }
            return list;
        }

        // Pushes the capsule out of solids it sinks into (a platform that moved into it), back to skinWidth off them,
        // sliding along the solids it meets on the way (the ground it stands on) instead of passing through them.
        private void Depenetrate(List<Collider> solids)
        {
            foreach (var c in solids)
            {
                var own = WorldShape();
                float d = c.WorldShape().SegmentDistance(own.a, own.b, out _, out _, out var n);
                if (d >= own.radius) continue;
                var push = n * (own.radius + skinWidth - d);
                for (int i = 0; i < 2; i++)
                {
                    float len = push.magnitude;
                    if (len < 1e-6f) break;
                    bool hit = SweepSolids(solids, push / len, len, out float dist, out _, out var normal);
                    transform.position = transform.position + push / len * dist;
                    if (!hit) break;
                    push = push / len * (len - dist);
                    push -= normal * Vector3.Dot(push, normal);
                }
            }
        }

        // First solid the capsule reaches moving along dir, kept skinWidth away. Contacts it only grazes or moves
        // away from don't stop it.
        private bool SweepSolids(List<Collider> solids, Vector3 dir, float maxDistance, out float distance, out Vector3 point, out Vector3 normal)
        {
            var own = WorldShape();
            distance = maxDistance;
            point = normal = Vector3.zero;
            bool any = false;
            foreach (var c in solids)
            {
                var shape = c.WorldShape();
                if (!shape.Sweep(own.a, own.b, own.radius + skinWidth, dir, maxDistance, out float d, out var p, out var n, out _))
                    continue;
                if (Vector3.Dot(dir, n) > -0.01f) continue;
                if (d < distance || !any)
                {
                    distance = d;
                    point = p;
                    normal = n;
                    any = true;
                }
            }
            return any;
        }

        // A walkable face right under point (on a ledge's edge the contact normal leans, its top doesn't).
        private bool FloorUnder(List<Collider> solids, Vector3 point, float maxSlopeY)
        {
            var origin = point + Vector3.up * (stepOffset + 0.01f);
            float best = float.PositiveInfinity;
            var normal = Vector3.zero;
            foreach (var c in solids)
                if (c.WorldShape().Raycast(origin, Vector3.down, stepOffset + 0.1f, out float d, out var n) && d < best)
                {
                    best = d;
                    normal = n;
                }
            return normal.y >= maxSlopeY;
        }

        // Below: the contact is under the capsule's lower sphere (or the surface is floor-like); Above likewise.
        private CollisionFlags Classify(Vector3 point, Vector3 normal)
        {
            var own = WorldShape();
            float low = Math.Min(own.a.y, own.b.y), high = Math.Max(own.a.y, own.b.y);
            if (normal.y > 0.7f || (normal.y > 0.05f && point.y < low - 1e-4f)) return CollisionFlags.Below;
            if (normal.y < -0.7f || (normal.y < -0.05f && point.y > high + 1e-4f)) return CollisionFlags.Above;
            return CollisionFlags.Sides;
        }

        // Climbs a ledge no higher than stepOffset above the capsule's bottom: up, along, back down onto it (a floor
        // no steeper than slopeLimit).
        private bool TryStep(List<Collider> solids, ref Vector3 rem, Vector3 point, float maxSlopeY)
        {
            var own = WorldShape();
            float bottom = Math.Min(own.a.y, own.b.y) - own.radius - skinWidth;
            var flat = new Vector3(rem.x, 0f, rem.z);
            if (stepOffset <= 0f || point.y - bottom > stepOffset || flat.sqrMagnitude < 1e-10f) return false;
            var before = transform.position;
            SweepSolids(solids, Vector3.up, stepOffset, out float up, out _, out _);
            transform.position = transform.position + Vector3.up * up;
            float flen = flat.magnitude;
            SweepSolids(solids, flat / flen, flen, out float along, out _, out _);
            transform.position = transform.position + flat / flen * along;
            bool landed = SweepSolids(solids, Vector3.down, up + skinWidth, out float down, out var p, out var n)
                && (n.y >= maxSlopeY || FloorUnder(solids, p + flat / flen * 0.01f, maxSlopeY));
            // It must end up higher than it was (on the ledge), else the obstacle is a wall.
            if (!landed || up - down < 1e-3f)
            {
                transform.position = before;
                return false;
            }
            transform.position = transform.position + Vector3.down * down;
            rem = flat / flen * (flen - along);
            return true;
        }
    }
}
