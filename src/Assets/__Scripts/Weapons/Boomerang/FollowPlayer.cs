/*
 * Each frame sphere-casts down from this object plus castOffset and places projector groundOffset
 * above the hit, or at this object if nothing is hit.
 */
using UnityEngine;

public class FollowPlayer : MonoBehaviour
{
    public Vector3 offset = Vector3.up;
    public float groundOffset = 0.02f;
    [Header("Shadow caster")]
    public LayerMask layer;
    public float radius = 0.15f;
    public Transform projector;
    public Vector3 castOffset;
    void LateUpdate()
    {
        RaycastHit hitInfo;
        if (Physics.SphereCast(transform.position + castOffset, radius, Vector3.down, out hitInfo, 20f, layer))
            projector.position = hitInfo.point + Vector3.up * groundOffset;
        else
            projector.position = transform.position;
    }
}
