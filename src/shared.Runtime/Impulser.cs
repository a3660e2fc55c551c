/*
 * Holds a rigidbody still until Play releases it with gravity and a one-off impulse, and Restore
 * freezes it again at the local pose recorded in Start. Start must run before Play or Restore,
 * since it fetches the Rigidbody.
 */
using UnityEngine;

public class Impulser : MonoBehaviour, IRestorable
{
    [SerializeField] private Vector3 force;
    private Rigidbody rb;
    private Vector3 startLocalPosition;
    private Quaternion startLocalRotation;

    void Start()
    {
        startLocalPosition = transform.localPosition;
        startLocalRotation = transform.localRotation;
        rb = GetComponent<Rigidbody>();
        rb.isKinematic = true;
        rb.useGravity = false;
    }
    public void Play()
    {
        rb.isKinematic = false;
        rb.useGravity = true;
        rb.AddForce(force, ForceMode.Impulse);
    }
    public void Restore()
    {
        rb.isKinematic = true;
        rb.useGravity = false;
        rb.velocity = rb.angularVelocity = Vector3.zero;
        transform.localPosition = startLocalPosition;
        transform.localRotation = startLocalRotation;
    }
}
