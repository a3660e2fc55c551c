/*
 * Moves a platform in a closed loop through the active child corners of pathGroup, rounding each
 * corner with a run of curve points. Start flattens the corners into the positions list once, and
 * Update then walks that list point by point, wrapping back to the start. Checkpoint events save
 * and restore the playing flag, the index and the platform position. OnDrawGizmos redraws the
 * rounded path from the live children so it can be previewed while editing.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlatformPathRoundCorners : MonoBehaviour
{
    [Header("Platform configuration")]
    public Transform platform;
    [Header("Path Configuration")]
    public Transform pathGroup;
    [SerializeField] private float moveSpeed = 1f;
    [SerializeField] private float minDist = 0.2f;
    [SerializeField] private bool playOnStart = true;
    [SerializeField] private int curveSegments = 8;
    private List<PathCorner> path = new List<PathCorner>();
    private List<Vector3> positions = new List<Vector3>();

    private int index = 0;

    private bool isPlaying = true;

    
    private bool c_isPlaying;
    private int c_index;
    private Vector3 c_platPosition;

    void Start()
    {
        foreach (Transform child in pathGroup)
        {
            // Inactive children are skipped, and every active child must carry a PathCorner. At
            // least two corners are needed, since path[0] and path[1] are read.
            if (child.gameObject.activeInHierarchy)
                path.Add(child.GetComponent<PathCorner>());
        }

        //Calculate Round Corners
        PathCorner P1;
        PathCorner P2;
        Vector3 A; //First point A
        Vector3 B; //Second point B
        Vector3 C; //Third point C
        for (int i = 0; i < path.Count; i++)
        {
            // P1 is the corner being rounded and P2 is the corner after it. Both wrap around the
            // list, so the last segment closes back to the first corner.
            P1 = i == path.Count - 1 ? path[0] : path[i + 1];   //End Point
            P2 = (i == path.Count - 1) ? path[1] : (i == path.Count - 2 ? path[0] : path[i + 2]);   //P3 -> End Point

            // A lies on the segment leaving corner i, radius units past that corner. It equals the
            // previous iteration's C, so each curve joins the next straight run.
            A = path[i].Position + (P1.Position - path[i].Position).normalized * path[i].radius;
            positions.Add(A);
            B = P1.Position + (path[i].Position - P1.Position).normalized * P1.radius;
            C = P1.Position + (P2.Position - P1.Position).normalized * P1.radius;


            // t runs from 0 to (n-1)/n: for 8 segments that is 0, 0.125 up to 0.875. The t = 1
            // point, C, comes from the next iteration's A, so each corner adds curveSegments + 1
            // positions.
            for (int j = 0; j < curveSegments; j++)
            {
                A = Bezier.GetPoint(B, P1.Position, C, (1f / curveSegments) * j);
                positions.Add(A);
            }
        }

        isPlaying = playOnStart;
        // These subscriptions are removed again in OnDestroy, and CheckpointManager.main must
        // already exist by Start.
        CheckpointManager.main.CheckForActives += SaveSnapshot;
        CheckpointManager.main.OnReload_Durable += LoadSnapshot;
    }

    private void OnDestroy()
    {
        CheckpointManager.main.CheckForActives -= SaveSnapshot;
        CheckpointManager.main.OnReload_Durable -= LoadSnapshot;
    }

    void Update()
    {

        // The pause, wait and isPlaying checks only run when a GameMaster instance exists.
        if (Singleton<GameMaster>.main != null)
        {
            if (Singleton<GameMaster>.main.isPaused || Singleton<GameMaster>.main.wait || !isPlaying)
                return;
        }

        Vector3 dir = positions[index] - platform.position;


        platform.Translate(dir.normalized * Time.deltaTime * moveSpeed);

        // The distance tested here is the one measured before this frame's step.
        if (dir.sqrMagnitude < minDist * minDist)
        {
            index++;
            if (index >= positions.Count)
            {
                index = 0;
            }
        }
    }

    public void Play()
    {
        isPlaying = true;
    }

    public void Stop()
    {
        isPlaying = false;
    }

    /// <summary>
    /// Runs on the checkpoint's CheckForActives event; LoadSnapshot puts these values back on a
    /// durable reload.
    /// </summary>
    public void SaveSnapshot()
    {
        c_isPlaying = isPlaying;
        c_index = index;
        c_platPosition = platform.position;
    }

    private void LoadSnapshot()
    {
        isPlaying = c_isPlaying;
        index = c_index;
        platform.position = c_platPosition;
    }


    private void OnDrawGizmos()
    {
        List<PathCorner> testPositions = new List<PathCorner>();
        // The corners are rebuilt from the children on every call, so edits show at once, even
        // outside play mode.
        foreach (Transform child in pathGroup)
        {
            if (child.gameObject.activeInHierarchy)
                testPositions.Add(child.GetComponent<PathCorner>());
        }

        PathCorner P1;
        Vector3 A, A2, A3; //First point A
        Vector3 B; //Second point B
        Vector3 C; //Third point C
        Vector3 lastPoint = testPositions[0].Position + (testPositions[1].Position - testPositions[0].Position).normalized * testPositions[0].radius;
        for (int i = 0; i < testPositions.Count; i++)
        {
            P1 = i == testPositions.Count - 1 ? testPositions[0] : testPositions[i + 1];   //End Point

            A = testPositions[i].Position + (P1.Position - testPositions[i].Position).normalized * testPositions[i].radius;
            B = P1.Position + (testPositions[i].Position - P1.Position).normalized * P1.radius;


            Gizmos.color = Color.white;
            // White lines are the straight runs between corners. The cyan polyline below starts at
            // B and ends at C when j reaches curveSegments.
            Gizmos.DrawLine(A, B);
            lastPoint = B;

            //For mid point
            if (i == testPositions.Count - 1)
            {
                A2 = testPositions[1].Position;
            }
            else if (i == testPositions.Count - 2)
            {
                A2 = testPositions[0].Position;
            }
            else
            {
                A2 = testPositions[i+2].Position;
            }

            A3 = A2 - P1.Position;
            C = P1.Position + A3.normalized * P1.radius;

            Gizmos.color = Color.cyan;
            for (int j = 1; j <= curveSegments; j++)
            {
                Vector3 point2 = Bezier.GetPoint(B, P1.Position, C, j * (1f / curveSegments));
                Gizmos.DrawLine(lastPoint, point2);
                lastPoint = point2;
            }
        }

        // positions is only filled by Start, so these cubes mark the runtime points during play.
        if (positions.Count > 1)
        {
            foreach (Vector3 child in positions)
            {
                Gizmos.DrawCube(child, Vector3.one * 0.05f);
            }
        }
    }
}
