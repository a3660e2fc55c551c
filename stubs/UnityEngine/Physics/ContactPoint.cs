// Stand-in for UnityEngine's ContactPoint: one contact of a Collision.
namespace UnityEngine
{
    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Collider thisCollider { get; set; }
    }
}
