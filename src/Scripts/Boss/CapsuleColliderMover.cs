/*
 * Switches the CapsuleCollider on this object between two serialized shapes, the original one and
 * an optional one. Each public call schedules its change through Invoke after its own delay, so
 * the collider changes only once that delay has passed. Calls made in quick succession take effect
 * in the order their delays expire.
 */
using UnityEngine;

public class CapsuleColliderMover : MonoBehaviour
{
    [Header("Original Collider Configuration")]
    [SerializeField] 
    private float 
        originalDelay = 0.1f;
    [SerializeField]
    private Vector3 originalCenter = new Vector3(0, 0.5f, 0);
    [SerializeField]
    private float originalRadius = 0.3f;
    [SerializeField]
    private float originalHeight = 1.0f;
    /// <summary>
    /// Unity capsule direction: 0 is the X axis, 1 is Y, 2 is Z.
    /// </summary>
    [SerializeField]
    private int originalDirection = 1;
 
    [Header("Optional Collider Configuration")]
    [SerializeField]
    private float optionalDelay = 0.1f;
    [SerializeField]
    private Vector3 optionalCenter = new Vector3(0, 0.5f, 0);
    [SerializeField]
    private float optionalRadius = 0.3f;
    [SerializeField]
    private float optionalHeight = 1.0f;
    [SerializeField]
    private int optionalDirection = 1;

    public void SetOriginalCollider()
    {
        // Invoke finds the method by its name string, so renaming SetOriginal or SetOptional
        // silently stops the change.
        Invoke("SetOriginal", originalDelay);
    }
 
    public void SetOptionalCollider()
    {
        Invoke("SetOptional", optionalDelay);
    }
 
    private void SetOriginal()
    {
        var capsuleCollider = GetComponent<CapsuleCollider>();
        capsuleCollider.center = originalCenter;
        capsuleCollider.height = originalHeight;
        capsuleCollider.radius = originalRadius;
        capsuleCollider.direction = originalDirection;
    }

    private void SetOptional()
    {
        var capsuleCollider = GetComponent<CapsuleCollider>();
        capsuleCollider.center = optionalCenter;
        capsuleCollider.height = optionalHeight;
        capsuleCollider.radius = optionalRadius;
        capsuleCollider.direction = optionalDirection;
    }
}
