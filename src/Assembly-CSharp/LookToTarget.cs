/*
 * Turns a head bone, and a chest bone by half as much, toward a target after animation has posed
 * them. The target direction is taken in character space and clamped to a cone of maxLookAngle
 * around forward. It is then eased from last frame's head forward by headMoveSpeed. Nothing
 * happens unless isActive is set and both the target and the head bone are assigned; the setters
 * below switch that state.
 */
using UnityEngine;

public class LookToTarget : MonoBehaviour
{
    [Header ("Head look to")]
    [SerializeField] private float maxLookAngle = 70f;
    [SerializeField] private float headMoveSpeed = 12f;
    [SerializeField] private Transform headBone;
    [SerializeField] private Vector3 headBoneAxis;
    [SerializeField] private Vector3 lookOffset;
    private Vector3 lastHeadBoneForward = new Vector3 (0, 0, 1);
    [SerializeField] private Transform chestBone;
    [SerializeField] private Transform activeTarget;
    public bool isActive = false;

    private void LateUpdate() {
        if (activeTarget == null || headBone == null || !isActive)
        {
            // The stored forward is reset so that the next active frame eases from straight ahead.
            lastHeadBoneForward = Vector3.forward;
            return;
        }

        var cosAngle = Mathf.Cos (maxLookAngle * Mathf.Deg2Rad);
        var sinAngle = Mathf.Sin (maxLookAngle * Mathf.Deg2Rad);

        // Clamp target direction to a cone around the head's forward axis
        var headTargetDirection = (activeTarget.position - headBone.position + lookOffset).normalized;
        var characterTargetDirection = (Quaternion.Inverse (transform.rotation) * headTargetDirection);
        // Outside the cone, the direction snaps to the cone's horizontal edge; at 70 degrees, a
        // target straight to the right, (1, 0, 0), becomes about (0.94, 0, 0.34).
        if (characterTargetDirection.z < cosAngle)
        {
            characterTargetDirection.z = cosAngle;
            characterTargetDirection.x = characterTargetDirection.x > 0 ? sinAngle : -sinAngle;
            characterTargetDirection.y = 0;
        }

        characterTargetDirection = Vector3.Lerp (lastHeadBoneForward, characterTargetDirection, Time.deltaTime * headMoveSpeed);

        // Turn into look rotation and rotate by up vector to account for head bone model orientation
        var lookRotation = Quaternion.LookRotation (characterTargetDirection, transform.up);
        lookRotation *= Quaternion.FromToRotation (Vector3.forward, headBoneAxis);
        if (chestBone != null)
            chestBone.rotation *= Quaternion.Lerp (Quaternion.identity, lookRotation, 0.5f);
        headBone.rotation = transform.rotation * lookRotation;

        // This is stored in character space so that next frame's Lerp compares like with like.
        lastHeadBoneForward = transform.InverseTransformDirection (headBone.forward);
    }

    public void SetTarget(Transform target)
    {
        activeTarget = target;
    }
    public void ClearTarget()
    {
        activeTarget = null;
    }
    public void SetActive(bool value)
    {
        isActive = value;
    }
}
