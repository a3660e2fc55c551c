// Stand-in for UnityEngine's RaycastHit: what a ray or sweep query hit.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }

        // The hit Rigidbody's transform if the collider has one, else the collider's.
        public Transform transform
        {
            get
            {
                if (collider == null) return null;
                var rb = collider.attachedRigidbody;
                return rb != null ? rb.transform : collider.transform;
            }
        }
    }
}
