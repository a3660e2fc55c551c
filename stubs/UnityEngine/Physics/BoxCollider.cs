// Stand-in for UnityEngine's BoxCollider: an oriented box (center, size in local space, scaled by the transform).
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override PhysicsShape WorldShape()
        {
            return PhysicsShape.Box(transform.TransformPoint(center), transform.rotation, Vector3.Scale(size, transform.lossyScale));
        }
    }
}
