// Stand-in for UnityEngine's physics engine: the world-space shape of a collider (an oriented box, or a capsule
// that is a sphere when its two ends meet) and the distance, ray and sweep math the queries and moves use.
using System;

namespace UnityEngine
{
    internal struct PhysicsShape
    {
        public bool isBox;
        // Box: center, unit axes and half sizes along them.
        public Vector3 center;
        public Vector3 axisX, axisY, axisZ;
        public Vector3 half;
        // Capsule / sphere: segment a-b and radius.
        public Vector3 a, b;
        public float radius;

        public static PhysicsShape Box(Vector3 center, Quaternion rotation, Vector3 size)
        {
            var s = new PhysicsShape { isBox = true, center = center };
            s.axisX = rotation * Vector3.right;
            s.axisY = rotation * Vector3.up;
            s.axisZ = rotation * Vector3.forward;
            s.half = new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)) * 0.5f;
            return s;
        }

        public static PhysicsShape Capsule(Vector3 a, Vector3 b, float radius)
        {
            return new PhysicsShape { isBox = false, a = a, b = b, radius = radius, center = (a + b) * 0.5f };
        }

        public Bounds Bounds()
        {
            if (isBox)
            {
                var e = new Vector3(
                    Math.Abs(axisX.x) * half.x + Math.Abs(axisY.x) * half.y + Math.Abs(axisZ.x) * half.z,
                    Math.Abs(axisX.y) * half.x + Math.Abs(axisY.y) * half.y + Math.Abs(axisZ.y) * half.z,
                    Math.Abs(axisX.z) * half.x + Math.Abs(axisY.z) * half.y + Math.Abs(axisZ.z) * half.z);
                return new Bounds(center, e * 2f);
            }
            var r = new Vector3(radius, radius, radius);
            var bounds = new Bounds((a + b) * 0.5f, Vector3.zero);
            bounds.SetMinMax(Vector3.Min(a, b) - r, Vector3.Max(a, b) + r);
            return bounds;
        }

        // ---- point queries ----

        // Signed distance from p to the shape's surface (negative inside), the nearest surface point, and the
        // outward normal there.
        public float PointDistance(Vector3 p, out Vector3 surface, out Vector3 normal)
        {
            if (isBox) return BoxPointDistance(p, out surface, out normal);
            var c = ClosestOnSegment(a, b, p);
            var d = p - c;
            float len = d.magnitude;
            normal = len > 1e-6f ? d / len : Vector3.up;
            surface = c + normal * radius;
            return len - radius;
        }

        private float BoxPointDistance(Vector3 p, out Vector3 surface, out Vector3 normal)
        {
            var d = p - center;
            float lx = Vector3.Dot(d, axisX), ly = Vector3.Dot(d, axisY), lz = Vector3.Dot(d, axisZ);
            float qx = Math.Abs(lx) - half.x, qy = Math.Abs(ly) - half.y, qz = Math.Abs(lz) - half.z;
            if (qx > 0f || qy > 0f || qz > 0f)
            {
                float cx = Math.Clamp(lx, -half.x, half.x), cy = Math.Clamp(ly, -half.y, half.y), cz = Math.Clamp(lz, -half.z, half.z);
                surface = center + axisX * cx + axisY * cy + axisZ * cz;
                var o = p - surface;
                float len = o.magnitude;
                normal = len > 1e-6f ? o / len : axisY;
                return len;
            }
            // Inside: the nearest face.
            if (qx >= qy && qx >= qz)
            {
                normal = lx >= 0f ? axisX : -axisX;
                surface = p + normal * (-qx);
                return qx;
            }
            if (qy >= qz)
            {
                normal = ly >= 0f ? axisY : -axisY;
                surface = p + normal * (-qy);
                return qy;
            }
            normal = lz >= 0f ? axisZ : -axisZ;
            surface = p + normal * (-qz);
            return qz;
        }

        // ---- segment queries ----

        // Signed distance between segment p-q and the shape; the nearest points on the segment and on the shape,
        // and the normal from the shape towards the segment.
        public float SegmentDistance(Vector3 p, Vector3 q, out Vector3 onSegment, out Vector3 surface, out Vector3 normal)
        {
            if (!isBox)
            {
                ClosestSegmentSegment(p, q, a, b, out onSegment, out var c2);
                var d = onSegment - c2;
                float len = d.magnitude;
                normal = len > 1e-6f ? d / len : Vector3.up;
                surface = c2 + normal * radius;
                return len - radius;
            }
            if ((q - p).sqrMagnitude < 1e-12f)
            {
                onSegment = p;
                return BoxPointDistance(p, out surface, out normal);
            }
            // The distance to a convex set is convex along the segment: golden-section search in the box's frame.
            var dp = p - center;
            var lp = new Vector3(Vector3.Dot(dp, axisX), Vector3.Dot(dp, axisY), Vector3.Dot(dp, axisZ));
            var dq = q - center;
            var lq = new Vector3(Vector3.Dot(dq, axisX), Vector3.Dot(dq, axisY), Vector3.Dot(dq, axisZ)) - lp;
            float tolerance = 1e-5f / (q - p).magnitude;
            const float g = 0.618034f;
            float lo = 0f, hi = 1f;
            float x1 = hi - g, x2 = g;
            float f1 = LocalBoxDistance(lp + lq * x1), f2 = LocalBoxDistance(lp + lq * x2);
            for (int i = 0; i < 40 && hi - lo > tolerance; i++)
            {
                if (f1 <= f2) { hi = x2; x2 = x1; f2 = f1; x1 = hi - g * (hi - lo); f1 = LocalBoxDistance(lp + lq * x1); }
                else { lo = x1; x1 = x2; f1 = f2; x2 = lo + g * (hi - lo); f2 = LocalBoxDistance(lp + lq * x2); }
            }
            float u = (lo + hi) * 0.5f;
            float fu = LocalBoxDistance(lp + lq * u);
            if (LocalBoxDistance(lp) < fu) { u = 0f; fu = LocalBoxDistance(lp); }
            if (LocalBoxDistance(lp + lq) < fu) u = 1f;
            onSegment = p + (q - p) * u;
            return BoxPointDistance(onSegment, out surface, out normal);
        }

        // Signed distance to the box of a point given in the box's frame.
        private float LocalBoxDistance(Vector3 l)
        {
            float qx = Math.Abs(l.x) - half.x, qy = Math.Abs(l.y) - half.y, qz = Math.Abs(l.z) - half.z;
            float ox = Math.Max(qx, 0f), oy = Math.Max(qy, 0f), oz = Math.Max(qz, 0f);
            return (float)Math.Sqrt(ox * ox + oy * oy + oz * oz) + Math.Min(Math.Max(qx, Math.Max(qy, qz)), 0f);
        }

        // ---- overlaps ----

        public bool Overlaps(PhysicsShape other)
        {
            if (isBox && other.isBox) return BoxesOverlap(this, other);
            if (!isBox) return other.SegmentDistance(a, b, out _, out _, out _) <= radius;
            return SegmentDistance(other.a, other.b, out _, out _, out _) <= other.radius;
        }

        private static bool BoxesOverlap(PhysicsShape A, PhysicsShape B)
        {
            var axesA = new[] { A.axisX, A.axisY, A.axisZ };
            var axesB = new[] { B.axisX, B.axisY, B.axisZ };
            var t = B.center - A.center;
            bool Separated(Vector3 axis)
            {
                if (axis.sqrMagnitude < 1e-10f) return false;
                float ra = Math.Abs(Vector3.Dot(A.axisX, axis)) * A.half.x + Math.Abs(Vector3.Dot(A.axisY, axis)) * A.half.y + Math.Abs(Vector3.Dot(A.axisZ, axis)) * A.half.z;
                float rb = Math.Abs(Vector3.Dot(B.axisX, axis)) * B.half.x + Math.Abs(Vector3.Dot(B.axisY, axis)) * B.half.y + Math.Abs(Vector3.Dot(B.axisZ, axis)) * B.half.z;
                return Math.Abs(Vector3.Dot(t, axis)) > ra + rb;
            }
            foreach (var ax in axesA) if (Separated(ax)) return false;
            foreach (var ax in axesB) if (Separated(ax)) return false;
            foreach (var ax in axesA)
                foreach (var bx in axesB)
                    if (Separated(Vector3.Cross(ax, bx))) return false;
            return true;
        }

        // ---- ray ----

        // First entry of the ray (unit direction) into the shape, within maxDistance. A ray that starts inside
        // the shape does not hit it.
        public bool Raycast(Vector3 origin, Vector3 dir, float maxDistance, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            if (PointDistance(origin, out _, out _) <= 0f) return false;
            float t;
            if (isBox)
            {
                if (!RayBox(origin, dir, out t, out normal)) return false;
            }
            else
            {
                if (!RayCapsule(origin, dir, out t)) return false;
                var c = ClosestOnSegment(a, b, origin + dir * t);
                normal = (origin + dir * t - c).normalized;
            }
            if (t > maxDistance) return false;
            distance = t;
            return true;
        }

        private bool RayBox(Vector3 origin, Vector3 dir, out float tHit, out Vector3 normal)
        {
            var d = origin - center;
            var axes = new[] { axisX, axisY, axisZ };
            var halves = new[] { half.x, half.y, half.z };
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            normal = Vector3.zero;
            tHit = 0f;
            for (int i = 0; i < 3; i++)
            {
                float o = Vector3.Dot(d, axes[i]);
                float v = Vector3.Dot(dir, axes[i]);
                if (Math.Abs(v) < 1e-9f)
                {
                    if (Math.Abs(o) > halves[i]) return false;
                    continue;
                }
                float t1 = (-halves[i] - o) / v, t2 = (halves[i] - o) / v;
                Vector3 n1 = -axes[i];
                if (t1 > t2) { (t1, t2) = (t2, t1); n1 = axes[i]; }
                if (t1 > tmin) { tmin = t1; normal = n1; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (tmin < 0f) return false;
            tHit = tmin;
            return true;
        }

        private bool RayCapsule(Vector3 origin, Vector3 dir, out float tHit)
        {
            float best = float.PositiveInfinity;
            var ba = b - a;
            var oa = origin - a;
            float baba = Vector3.Dot(ba, ba);
            if (baba > 1e-12f)
            {
                float bard = Vector3.Dot(ba, dir), baoa = Vector3.Dot(ba, oa), rdoa = Vector3.Dot(dir, oa), oaoa = Vector3.Dot(oa, oa);
                float A = baba - bard * bard;
                if (A > 1e-9f)
                {
                    float B = baba * rdoa - baoa * bard;
                    float C = baba * oaoa - baoa * baoa - radius * radius * baba;
                    float h = B * B - A * C;
                    if (h >= 0f)
                    {
                        float t = (-B - (float)Math.Sqrt(h)) / A;
                        float y = baoa + t * bard;
                        if (t >= 0f && y >= 0f && y <= baba) best = t;
                    }
                }
            }
            if (RaySphere(origin, dir, a, radius, out var ta) && ta < best) best = ta;
            if (RaySphere(origin, dir, b, radius, out var tb) && tb < best) best = tb;
            tHit = best;
            return !float.IsPositiveInfinity(best);
        }

        private static bool RaySphere(Vector3 origin, Vector3 dir, Vector3 c, float r, out float t)
        {
            var oc = origin - c;
            float B = Vector3.Dot(oc, dir);
            float C = Vector3.Dot(oc, oc) - r * r;
            float h = B * B - C;
            t = 0f;
            if (h < 0f) return false;
            t = -B - (float)Math.Sqrt(h);
            return t >= 0f;
        }

        // ---- sweeps ----

        // Sweeps a capsule p-q of the given radius along unit dir up to maxDistance and finds the first distance at
        // which it comes within `radius` of this shape. startOverlap: it already does at distance 0. The returned
        // distance is on the free side of the contact.
        public bool Sweep(Vector3 p, Vector3 q, float r, Vector3 dir, float maxDistance,
            out float distance, out Vector3 point, out Vector3 normal, out bool startOverlap)
        {
            var self = this;
            float F(float t) => self.SegmentDistance(p + dir * t, q + dir * t, out _, out _, out _) - r;
            distance = 0f;
            startOverlap = false;
            float f0 = F(0f);
            // Unity's casts skip colliders that the swept shape already overlaps at the start;
            // this sweep reports them as a hit at distance 0 with startOverlap set.
            if (f0 <= 0f)
            {
                startOverlap = true;
                SegmentDistance(p, q, out _, out point, out normal);
                return true;
            }
            float hi;
            if (F(maxDistance) <= 0f) hi = maxDistance;
            else
            {
                float tm = MinimizeConvex(F, 0f, maxDistance, 1e-5f);
                if (F(tm) > 0f)
                {
                    point = normal = Vector3.zero;
                    return false;
                }
                hi = tm;
            }
            float lo = 0f;
            for (int i = 0; i < 60 && hi - lo > 1e-5f; i++)
            {
                float mid = (lo + hi) * 0.5f;
                if (F(mid) > 0f) lo = mid; else hi = mid;
            }
            distance = lo;
            SegmentDistance(p + dir * hi, q + dir * hi, out _, out point, out normal);
            return true;
        }

        // ---- helpers ----

        internal static float MinimizeConvex(Func<float, float> f, float lo, float hi, float tolerance)
        {
            const float g = 0.618034f;
            float x1 = hi - g * (hi - lo), x2 = lo + g * (hi - lo);
            float f1 = f(x1), f2 = f(x2);
            for (int i = 0; i < 80 && hi - lo > tolerance; i++)
            {
                if (f1 <= f2) { hi = x2; x2 = x1; f2 = f1; x1 = hi - g * (hi - lo); f1 = f(x1); }
                else { lo = x1; x1 = x2; f1 = f2; x2 = lo + g * (hi - lo); f2 = f(x2); }
            }
            float m = (lo + hi) * 0.5f;
            float fm = f(m);
            float flo = f(lo), fhi = f(hi);
            if (flo < fm) { m = lo; fm = flo; }
            if (fhi < fm) m = hi;
            return m;
        }

        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            var ab = b - a;
            float len2 = Vector3.Dot(ab, ab);
            if (len2 < 1e-12f) return a;
            float t = Math.Clamp(Vector3.Dot(p - a, ab) / len2, 0f, 1f);
            return a + ab * t;
        }

        internal static void ClosestSegmentSegment(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2, out Vector3 c1, out Vector3 c2)
        {
            var d1 = q1 - p1;
            var d2 = q2 - p2;
            var r = p1 - p2;
            float a = Vector3.Dot(d1, d1), e = Vector3.Dot(d2, d2), f = Vector3.Dot(d2, r);
            float s, t;
            if (a <= 1e-12f && e <= 1e-12f) { c1 = p1; c2 = p2; return; }
            if (a <= 1e-12f)
            {
                s = 0f;
                t = Math.Clamp(f / e, 0f, 1f);
            }
            else
            {
                float c = Vector3.Dot(d1, r);
                if (e <= 1e-12f)
                {
                    t = 0f;
                    s = Math.Clamp(-c / a, 0f, 1f);
                }
                else
                {
                    float b = Vector3.Dot(d1, d2);
                    float denom = a * e - b * b;
                    s = denom > 1e-12f ? Math.Clamp((b * f - c * e) / denom, 0f, 1f) : 0f;
                    t = (b * s + f) / e;
                    if (t < 0f) { t = 0f; s = Math.Clamp(-c / a, 0f, 1f); }
                    else if (t > 1f) { t = 1f; s = Math.Clamp((b - c) / a, 0f, 1f); }
                }
            }
            c1 = p1 + d1 * s;
            c2 = p2 + d2 * t;
        }
    }
}
