/*
 * Draws a solid gizmo cube in _color over the world bounds of this object's collider. Start also
 * runs in edit mode, so the collider is found in the editor, and nothing is drawn without one.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EnemyAreaVisualizer : MonoBehaviour
{
    [SerializeField] private Color _color = Color.grey;
    private Collider col;

    void Start ()
    {
        col = GetComponent<Collider> ();
    }

    void OnDrawGizmos ()
    {
        if (col == null) return;

        Gizmos.color = _color;
        Gizmos.DrawCube (col.bounds.center, col.bounds.size);
    }
}
