// Stand-in for UnityEngine's CapsuleCollider: a capsule along local X, Y or Z (direction 0/1/2).
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override PhysicsShape WorldShape()
        {
            return CapsuleShape(transform, center, radius, height, direction);
        }

        internal static PhysicsShape CapsuleShape(Transform t, Vector3 center, float radius, float height, int direction)
        {
            var s = t.lossyScale;
            Vector3 axis;
            float axisScale, r;
            if (direction == 0) { axis = Vector3.right; axisScale = System.Math.Abs(s.x); r = radius * MaxAbs(s.y, s.z); }
            else if (direction == 2) { axis = Vector3.forward; axisScale = System.Math.Abs(s.z); r = radius * MaxAbs(s.x, s.y); }
            else { axis = Vector3.up; axisScale = System.Math.Abs(s.y); r = radius * MaxAbs(s.x, s.z); }
            float halfSegment = System.Math.Max(height * axisScale * 0.5f - r, 0f);
            var c = t.TransformPoint(center);
            var w = t.rotation * axis;
            return PhysicsShape.Capsule(c - w * halfSegment, c + w * halfSegment, r);
        }
    }
}
