/*
 * Fallback camera point: at Start it registers itself as the manager's defaultPoint, takes the
 * main camera's current field of view and immediately resets the camera to itself. UpdateFocus
 * blends the post-processing depth-of-field focus distance over updateFocusTime seconds toward the
 * starting focusDistance plus an offset, replacing any blend already running.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.PostProcessing;

public class CameraPointDefault : CameraPoint
{
    Transform target;
    float originalFocusDistance;
    float updateFocusTime = 3f;

    //Other
    Coroutine co;

    void Start()
    {
        target = GameObject.FindGameObjectWithTag("Player").transform;
        // Captured once, so UpdateFocus offsets are always measured from the inspector value
        // rather than from earlier offsets.
        originalFocusDistance = focusDistance;
        fov = Camera.main.fieldOfView;
        CameraSystemManager.main.defaultPoint = this;
        CameraSystemManager.main.ResetCamera();
    }

    public void UpdateFocus(float distanceOffset)
    {
        if (co != null) StopCoroutine(co);
        co = StartCoroutine(UpdateFocusIEnum(distanceOffset));
    }

    IEnumerator UpdateFocusIEnum(float distanceOffset)
    {
        float t = 0f;
        // The settings are copied out, changed and assigned back on every step, because the change
        // only takes effect once written back to the profile.
        DepthOfFieldModel.Settings dof = CameraSystemManager.main.activeProfile.depthOfField.settings;
        float f0 = dof.focusDistance;
        float f1 = originalFocusDistance + distanceOffset;

        while (t < 1f)
        {
            dof.focusDistance = Mathf.Lerp(f0, f1, t);
            CameraSystemManager.main.activeProfile.depthOfField.settings = dof;
            // With updateFocusTime 3, t reaches 1 after about 3 seconds of frames whatever the
            // frame rate.
            t += Time.deltaTime / updateFocusTime;
            yield return null;
        }
        // Snaps to the exact target because the loop exits with the last lerp short of t = 1, and
        // stores it in focusDistance so later blends to this point use it.
        dof.focusDistance = f1;
        CameraSystemManager.main.activeProfile.depthOfField.settings = dof;
        focusDistance = f1;
    }

    void UpdateFocusDistance()
    {
        DepthOfFieldModel.Settings dof = CameraSystemManager.main.activeProfile.depthOfField.settings;
        // Focus is set to the distance from this point to one unit above the target.
        dof.focusDistance = Vector3.Distance(transform.position, target.position + Vector3.up);
        CameraSystemManager.main.activeProfile.depthOfField.settings = dof;
    }

    void OnDrawGizmos()
    {
    }
}
