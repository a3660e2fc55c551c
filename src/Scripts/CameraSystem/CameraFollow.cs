/*
 * Moves this object after a target at a fixed offset, plus a spy offset taken from the right
 * stick. Horizontal position and height are damped separately, each with its own smoothing time.
 * Nothing moves until SetTarget supplies a target.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    [SerializeField] private Vector3 mainOffset;
    [SerializeField][Header("Follow Configuration")] private float horizontalSmoothTime = 0.2f;
    [SerializeField] private float verticalSmoothTime = 0.1f;
    [SerializeField][Header("Camera Spy Configuration")] private float spyDistance = 2f;

    private Transform target;
    private float yRef;
    private Vector3 v3ref = Vector3.zero;

    private void Start()
    {
        if (target == null) return;
        // A zero offset means none was set, so the current gap to the target becomes the offset.
        if (mainOffset.sqrMagnitude == 0) mainOffset = transform.position - target.position;
    }

    private void Update()
    {
        if (target == null) return;
        Follow();
    }

    private void Follow()
    {
        float hInput = Input.GetAxis("RHorizontal");
        float vInput = Input.GetAxis("RVertical");

        // Full stick to the right gives (2, 0, 0) with spyDistance 2; the spy offset never changes
        // height.
        Vector3 spyPos = new Vector3(hInput, 0f, vInput) * spyDistance;

        Vector3 pos = transform.position;
        pos = Vector3.SmoothDamp(pos, target.position + mainOffset + spyPos, ref v3ref, horizontalSmoothTime);

        float yPos = transform.position.y;
        yPos = Mathf.SmoothDamp(yPos, target.position.y + mainOffset.y, ref yRef, verticalSmoothTime);
        // The separately damped height replaces the y value from the full-vector damping.
        pos.y = yPos;

        transform.position = pos;
    }

    public void SetTarget(Transform _target)
    {
        target = _target;
        if (mainOffset.sqrMagnitude == 0) mainOffset = transform.position - target.position;
    }
}
