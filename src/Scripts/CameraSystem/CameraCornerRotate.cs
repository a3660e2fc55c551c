/*
 * Drives the main camera's angles every frame from where the player stands around a corner
 * transform, for as long as the player stays in this trigger. The player's flat offset from the
 * corner is compared with the corner's forward axis. That dot product, shaped by a curve, blends
 * between the start angles and the end angles. Leaving the trigger stops the loop and leaves the
 * camera where it is.
 */
using UnityEngine;

public class CameraCornerRotate : MonoBehaviour
{
    [SerializeField] private float endYAngle = -90f;
    [SerializeField] private float startXAngle = 30f;
    [SerializeField] private float endXAngle = 30f;
    [SerializeField] private Transform corner;
    [SerializeField] private float startYAngle;
    [SerializeField] private AnimationCurve rotateCurve = new AnimationCurve(new Keyframe(0f, 0), new Keyframe(1f, 1));
    [SerializeField] private Vector2 valueDebug;

    private Coroutine co;

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player")) return;
        // An earlier loop is stopped first so two loops never write the camera at once.
        if (co != null) StopCoroutine(co);
        co = StartCoroutine(RotateCamera(other.transform));
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player")) return;
        if (co != null) StopCoroutine(co);
    }
    private System.Collections.IEnumerator RotateCamera(Transform target)
    {
        Vector3 direction = Vector3.zero;
        float dotValue = 0f;
        float vertAngle = 0f;
        float horizAngle = 0f;
        while(true)
        {
            direction = target.position - corner.position;
            direction.y = 0;

            dotValue = Vector3.Dot(corner.forward, direction.normalized);

            // Positions on the negative side of the corner's right axis count as fully rotated.
            if(Vector3.Dot(corner.right, direction.normalized) < 0)
            {
                dotValue = 1;
            }
            

            // Mathf.Lerp clamps, so a negative curve value gives the start angle.
            vertAngle = Mathf.Lerp(startYAngle, endYAngle, rotateCurve.Evaluate(dotValue));
            horizAngle = Mathf.Lerp(startXAngle, endXAngle, rotateCurve.Evaluate(dotValue));

            CameraView.main.SetCameraAngleDirect(vertAngle, horizAngle);

            yield return null;
        }
    }
}
