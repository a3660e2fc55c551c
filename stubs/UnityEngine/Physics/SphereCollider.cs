// Stand-in for UnityEngine's SphereCollider: a sphere (center in local space, radius scaled by the largest scale axis).
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;

        internal override PhysicsShape WorldShape()
        {
            var s = transform.lossyScale;
            var c = transform.TransformPoint(center);
            return PhysicsShape.Capsule(c, c, radius * MaxAbs(MaxAbs(s.x, s.y), s.z));
        }
    }
}
