/*
 * Drives one CameraPoint, trailMainCamera, along a chain of TrailPoints while the player is inside
 * this trigger. The player's position is projected onto the straight line from the first to the
 * last point to get a 0–1 progress value. That progress becomes a distance along the chain of
 * points, and the camera's position, rotation, fov and listener distance are interpolated between
 * the two CameraPoints bounding that segment. Segment lengths and cumulative limits are computed
 * once in Start, so points moved later keep their old measures. Entering snaps the camera into
 * place before starting the shot; leaving ends it.
 */
using System.Collections.Generic;
using UnityEngine;

public class CameraTrail : MonoBehaviour
{
    [SerializeField] float smoothSpeed = 1f;
    [SerializeField] List<TrailPoint> points = new List<TrailPoint>();
    [SerializeField] private CameraPoint trailMainCamera;
    [SerializeField] bool freeRotation;
    /// <summary>
    /// Cumulative distance at the end of each segment; segments 3 and 5 long give limits 3 and 8.
    /// </summary>
    List<float> segmentsLimit = new List<float>();
    List<float> segmentsLength = new List<float>();
    float m_dot;
    int triggersIn;
    bool isActive;
    Transform target;
    Transform activePoint;
    Vector3 pointOnLine;
    float totalLength;
    float lineLength;
    float percent;
    Vector3 pointOnSegment;

    void Start()
    {
        //Calculating properties
        segmentsLimit.Clear();
        segmentsLength.Clear();
        // Walks consecutive pairs only, so fewer than two points leaves every list empty.
        for (int i = 0; i < points.Count - 1; i++)
        {
            Vector3 dist = points[i + 1].t_transform.position - points[i].t_transform.position;
            totalLength += dist.magnitude;
            segmentsLimit.Add(totalLength);
            segmentsLength.Add(dist.magnitude);
        }

        // Straight-line distance from end to end, which turns the projection into a percent.
        if (points.Count > 1) lineLength = (points[points.Count - 1].t_transform.position - points[0].t_transform.position).magnitude;
    }

    void Update()
    {
        if (target == null || !isActive) return;

        //Getting point on line and on segment
        pointOnLine = GetClosestPointOnLine();
        // Must come after GetClosestPointOnLine, which updates percent.
        pointOnSegment = GetPointOnSegment();
    }

    //Calculating point on line
    Vector3 GetClosestPointOnLine()
    {
        //Director
        if (points.Count <= 1) return Vector3.zero;

        Vector3 director = points[points.Count - 1].t_transform.position - points[0].t_transform.position;
        float length = director.magnitude;
        director.Normalize();

        //Target position
        Vector3 pointVector = target.position - points[0].t_transform.position;
        // The target's projection onto the line is clamped to [0, length], so positions before the
        // first point or past the last one hold at the ends; percent is that projection over
        // lineLength.
        m_dot = Vector3.Dot(pointVector, director);
        m_dot = Mathf.Clamp(m_dot, 0f, length);

        //Calculating percent
        percent = m_dot / lineLength;

        return points[0].t_transform.position + director * m_dot;
    }

    Vector3 GetPointOnSegment(bool forcePosition = false)
    {
        float segmentLimit = 0f;
        // Example: percent 0.5 with limits 3 and 8 gives distance 4, which lands in segment 1 (4 ≤
        // 8) at (4 − 3) / 5 = 0.2 of its length.
        float currentDistance = percent * totalLength;

        for (int i = 0; i < segmentsLimit.Count; i++)
        {
            if (currentDistance <= segmentsLimit[i])
            {
                float finalPercent = (currentDistance - segmentLimit) / segmentsLength[i];
                LerpCamera(points[i].t_camera, points[i + 1].t_camera, finalPercent, forcePosition);
                return Vector3.Lerp(points[i].t_transform.position, points[i + 1].t_transform.position, finalPercent);
            }
            segmentLimit = segmentsLimit[i];
        }

        // Returned when no segment matches, as with fewer than two points.
        return Vector3.zero;
    }

    void LerpCamera(CameraPoint camA, CameraPoint camB, float factor, bool hardMove)
    {
        //Position
        Vector3 pos = Vector3.Lerp(camA.transform.position, camB.transform.position, factor);
        // Without hardMove, the camera eases toward the interpolated pose, closing smoothSpeed ×
        // deltaTime of the gap each frame.
        trailMainCamera.transform.position = hardMove ? pos : Vector3.Lerp(trailMainCamera.transform.position, pos, smoothSpeed * Time.deltaTime);

        //Rotation
        if (!freeRotation)
        {
            // With freeRotation set, rotation is left alone here.
            Quaternion rot = Quaternion.Lerp(camA.transform.rotation, camB.transform.rotation, factor);
            trailMainCamera.transform.rotation = hardMove ? rot : Quaternion.Lerp(trailMainCamera.transform.rotation, rot, smoothSpeed * Time.deltaTime);
        }
            
        //FOV
        float value = Mathf.Lerp(camA.fov, camB.fov, factor);
        // Only the point's fov and listenerDistance fields change; the manager applies them when
        // it blends to this point and, with keepUpdating set, every frame afterward.
        trailMainCamera.fov = hardMove ? value : Mathf.Lerp(trailMainCamera.fov, value, smoothSpeed * Time.deltaTime);

        //Listener distance
        value = Mathf.Lerp(camA.listenerDistance, camB.listenerDistance, factor);
        trailMainCamera.listenerDistance = hardMove ? value : Mathf.Lerp(trailMainCamera.listenerDistance, value, smoothSpeed * Time.deltaTime);
    }

    void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;

        // Only the first player collider activates; another overlapping collider just raises the
        // count.
        if (triggersIn++ >= 0 && !isActive)
        {
            target = other.transform;

            // Called to refresh percent; the returned line point is not used.
            GetClosestPointOnLine();
            // forcePosition snaps the camera to the matching spot before the shot starts, so the
            // manager's blend heads there.
            GetPointOnSegment(true);
            trailMainCamera.StartShot();
            isActive = true;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player")) return;

        // The shot ends when the last player collider leaves.
        if (--triggersIn <= 0)
        {
            isActive = false;
            target = null;
            trailMainCamera.EndShot();
        }
    }

    //Gizmos
    private void OnDrawGizmos()
    {
        if (points.Count == 0) return;

        //Segments
        Gizmos.DrawLine(points[0].t_transform.position, points[points.Count - 1].t_transform.position);

        //Director
        Vector3 axis = (points[points.Count - 1].t_transform.position - points[0].t_transform.position);
        Gizmos.color = Color.yellow;
        Vector3 dir = axis;
        dir.y = 0;
        // Rotating the flattened axis 90° about Y gives the horizontal perpendicular, drawn both
        // ways from the line's midpoint.
        Vector3 ortho = Quaternion.Euler(0f, 90f, 0f) * dir.normalized;
        Gizmos.DrawRay(points[0].t_transform.position + axis * 0.5f, ortho * 5f);
        Gizmos.DrawRay(points[0].t_transform.position + axis * 0.5f, -ortho * 5f);

        if (!isActive) return;

        //pointOnLine - Blue
        Color c = Color.blue;
        Gizmos.color = c;
        Gizmos.DrawSphere(pointOnLine, 0.2f);

        //pointOnSegment - Yellow
        c = Color.yellow;
        Gizmos.color = c;
        Gizmos.DrawSphere(pointOnSegment, 0.2f);

        //Red
        if (activePoint == null) return;
        c = Color.red;
        c.a = 0.3f;
        Gizmos.color = c;
        Gizmos.DrawSphere(activePoint.position, 1f);
        c.a = 0.3f;
    }
}

/// <summary>
/// Pairs a CameraPoint, which supplies pose, fov and listener distance, with the Transform whose
/// position marks that vertex of the trail.
/// </summary>
[System.Serializable]
public class TrailPoint
{
    public CameraPoint t_camera;
    public Transform t_transform;
}
