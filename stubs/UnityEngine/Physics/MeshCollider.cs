// Stand-in for UnityEngine's MeshCollider: counts as a box; center and size (local space) are stand-in-only
// fields that whoever builds the scene sets to the mesh's bounds.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        internal override PhysicsShape WorldShape()
        {
            return PhysicsShape.Box(transform.TransformPoint(center), transform.rotation, Vector3.Scale(size, transform.lossyScale));
        }
    }
}
