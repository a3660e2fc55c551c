// Stand-in for UnityEngine's Collider: base of the collider shapes; enabled, isTrigger, attachedRigidbody, bounds.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal override bool IsEnabled() { return enabled; }

        // The Rigidbody on this object or the nearest parent that has one.
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var rb = t.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        // World-space axis-aligned box around the shape.
        public Bounds bounds => WorldShape().Bounds();

        // The collider's shape in world space (from the transform and the collider's own sizes).
        internal virtual PhysicsShape WorldShape()
        {
            return PhysicsShape.Box(transform.position, transform.rotation, Vector3.zero);
        }

        // Takes part in queries and contacts: not destroyed, enabled, on an active object.
        internal bool Counts => this != null && enabled && gameObject.activeInHierarchy;

        // Takes part in contacts and triggers (a Rigidbody or CharacterController with detectCollisions off doesn't).
        internal virtual bool DetectsCollisions
        {
            get
            {
                var rb = attachedRigidbody;
                return rb == null || rb.detectCollisions;
            }
        }

        internal static float MaxAbs(float a, float b) => System.Math.Max(System.Math.Abs(a), System.Math.Abs(b));
    }
}
