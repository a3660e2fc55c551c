/*
 * Moves a platform around the world positions of pathGroup's children, which are read once in
 * Start. Each frame it steers a smoothed heading toward the current target point and moves on to
 * the next point once it is within minDistance. The heading, virtualDir, is blended toward the
 * true direction rather than snapped, so corners are cut into curves. OnDrawGizmos draws the path
 * as straight lines from the live children.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlatformPathLinear : MonoBehaviour
{
    [SerializeField] private Transform platform;
    public Transform pathGroup;
    public Color pathColor = Color.white;
    public bool closeLastFirst = true;

    public float moveSpeed = 1f;

    public float minDistance = 1f;
    [Range(0, 1)] public float curveFactor = 0.2f;

    private List<Vector3> path = new List<Vector3>();
    private Vector3 virtualDir = Vector3.forward;

    private int actualPoint;

    // Use this for initialization
    void Start()
    {
        foreach(Transform child in pathGroup)
        {
            path.Add(child.position);
        }

        // At least two children are needed. Seeding the heading along the first segment keeps the
        // platform from swerving in its first frames.
        virtualDir = (path[1] - path[0]).normalized;
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 dir = path[actualPoint] - platform.position;

        if(dir.sqrMagnitude < minDistance * minDistance)
        {
            // Update always wraps back to the first point, whatever closeLastFirst is set to; that
            // flag only changes the drawn gizmo.
            actualPoint++;
            if(actualPoint >= pathGroup.childCount)
            {
                actualPoint = 0;
            }
        }

        dir.Normalize();

        // With curveFactor 0.2 the heading moves a fifth of the way toward the target direction
        // each frame, so a higher value turns more tightly.
        virtualDir = Vector3.Lerp(virtualDir, dir, curveFactor);
        virtualDir.Normalize();

        platform.Translate(virtualDir * moveSpeed * Time.deltaTime);

        Debug.DrawRay(platform.position, dir, Color.magenta);
        Debug.DrawRay(platform.position, virtualDir, Color.green);
    }

    private void OnDrawGizmos()
    {
        if (pathGroup == null) return;

        Gizmos.color = pathColor;

        Vector3 endPos;
        for (int i = 0; i < pathGroup.childCount; i++)
        {
            if (i >= pathGroup.childCount - 1)
            {
                if (closeLastFirst)
                {
                    endPos = pathGroup.GetChild(0).position;
                }
                else
                {
                    break;
                }
            }
            else
            {
                endPos = pathGroup.GetChild(i + 1).position;
            }

            Gizmos.DrawLine(pathGroup.GetChild(i).position, endPos);
        }
    }
}
