using UnityEngine;

/// <summary>
/// Corner of a platform path, rounded with this radius.
/// </summary>
public class PathCorner : MonoBehaviour
{
    /// <summary>
    /// Distance along each adjacent segment from the corner to where the rounded curve starts.
    /// </summary>
    public float radius = 0.5f;

    public Vector3 Position
    {
        get { return transform.position; }
    }
}
