/*
 * Draws gizmo lines between consecutive children of this transform in pathColor, closing the loop
 * from the last child back to the first when loopingPath is set.
 */
using UnityEngine;
using UnityEngine.Events;


[ExecuteInEditMode]
public class PathGroupVisualizer : MonoBehaviour
{
    [SerializeField]
    private Color pathColor = Color.white;
    [SerializeField]
    private bool loopingPath = true;

    void OnDrawGizmos()
    {
		Gizmos.color = pathColor;

		for (int i = 0; i < transform.childCount; i++) 
		{
            Vector3 nextPos;

            if (i < transform.childCount - 1)
            {
                nextPos = transform.GetChild(i+1).position;
            }
            else
            {
                // Without looping, the last child gets no segment; with a single child and
                // looping, a zero-length line to itself is drawn.
                if(!loopingPath)
                    break;

                nextPos = transform.GetChild(0).position;
            }

            Gizmos.DrawLine(transform.GetChild(i).position, nextPos);

		}
    }

}
