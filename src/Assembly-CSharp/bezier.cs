/*
 * Computes a quadratic Bezier point by nested lerps; t 0.5 gives 0.25*p0 + 0.5*p1 + 0.25*p2.
 */
using UnityEngine;

public static class Bezier
{
    public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, float t)
    {
        return Vector3.Lerp(
            Vector3.Lerp(p0, p1, t),
            Vector3.Lerp(p1, p2, t),
            t
        );
    }
}
