/*
 * Runs the single scene camera rig. The pivot tagged CameraPivot is reparented under the active
 * CameraPoint and eased to its origin, while field of view, depth-of-field focus and the audio
 * listener offset blend to that point's values. Started points are appended to cameraList, and
 * ResetCamera returns to the newest one still listed, or to defaultPoint when the list is empty.
 * One Move coroutine runs at a time, and activeId tells each CameraPoint which one owns the view.
 * Awake sets the static main, so other scripts may use it only after this Awake.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.PostProcessing;

public class CameraSystemManager : MonoBehaviour
{
    public static CameraSystemManager main;
    /// <summary>
    /// -1 means no point is active; CameraPoint ids start at 0.
    /// </summary>
    public static int activeId = -1;
    
    public CameraPointDefault defaultPoint;
    public PostProcessingProfile activeProfile;
    public Transform audioListener;
    static Coroutine co;
    List<CameraPoint> cameraList = new List<CameraPoint>();
    bool smoothMove;
    Camera cam;
    Transform camPivot;

    void Awake()
    {
        main = this;
        cam = Camera.main;
        camPivot = GameObject.FindGameObjectWithTag("CameraPivot").transform;

        // Falls back to the main camera's first child as the listener.
        if (audioListener == null) audioListener = cam.transform.GetChild(0);
    }

    public void SwitchCamera(CameraPoint cameraPoint)
    {
        // Interrupts any running blend; the new blend starts from wherever the pivot is now.
        if (co != null) StopCoroutine(co);

        // The newest point goes last; ResetCamera and GetActiveCamera read from the end.
        cameraList.Add(cameraPoint);

        co = StartCoroutine(Move(cameraPoint));
    }

    public void SetListenerDistance(float l_distance)
    {
        audioListener.localPosition = Vector3.forward * l_distance;
    }

    public void ResetCamera()
    {
        // Already on the default view, so there is nothing to do.
        if (activeId == defaultPoint.myId) return;

        if (co != null)StopCoroutine(co);

        if (cameraList.Count == 0)
        {
            co = StartCoroutine(Move(defaultPoint));
            return;
        }

        // Returns to the most recently started point that is still registered.
        co = StartCoroutine(Move(cameraList[cameraList.Count - 1]));
    }

    public void RemoveCamera(CameraPoint cameraPoint)
    {
        if (cameraList.Contains(cameraPoint)) cameraList.Remove(cameraPoint);
    }

    public CameraPoint GetActiveCamera()
    {
        if (cameraList.Count == 0) return defaultPoint;
        return cameraList[cameraList.Count - 1];
    }

    IEnumerator Move(CameraPoint point)
    {
        // activeId switches when the blend starts, not when it finishes.
        activeId = point.myId;
        // Reparenting keeps the pivot's world pose, so its local position and rotation now hold
        // the offset from the new point, which the blend drives to zero.
        camPivot.parent = point.transform;
        smoothMove = true;

        //Getting initial views
        Vector3 p0 = camPivot.localPosition;
        Quaternion r0 = camPivot.localRotation;
        float f0 = cam.fieldOfView;
        DepthOfFieldModel.Settings dof = activeProfile.depthOfField.settings;
        float dof0 = dof.focusDistance;
        Vector3 al0 = audioListener.localPosition;
        Vector3 al1 = Vector3.forward * point.listenerDistance;

        // A blendTime of 0 or less skips the loop and snaps straight to the final view.
        if (point.blendTime > 0f)
        {
            float t = 0f;
            float a = 0f;

            //Moving
            while (smoothMove && t < 1f)
            {
                // The curve maps linear time to blend amount; with blendTime 0.7 at 60 fps, t
                // grows by about 0.024 per frame.
                a = point.blendCurve.Evaluate(t);
                camPivot.localPosition = Vector3.Lerp(p0, Vector3.zero, a);
                camPivot.localRotation = Quaternion.Lerp(r0, Quaternion.identity, a);
                cam.fieldOfView = Mathf.Lerp(f0, point.fov, a);
                dof.focusDistance = Mathf.Lerp(dof0, point.focusDistance, a);
                activeProfile.depthOfField.settings = dof;
                audioListener.localPosition = Vector3.Lerp(al0, al1, a);

                t += Time.deltaTime / point.blendTime;
                yield return null;
            }
        }

        //Settiing view
        camPivot.localPosition = Vector3.zero;
        camPivot.localRotation = Quaternion.identity;
        cam.fieldOfView = point.fov;
        dof.focusDistance = point.focusDistance;
        activeProfile.depthOfField.settings = dof;
        audioListener.localPosition = al1;
        // SetValues is ignored until here, so a point that keeps updating cannot fight the blend.
        smoothMove = false;

        // autoNext points end one frame after arriving, moving on to their nextCamera or to the
        // reset view.
        if (point.autoNext)
        {
            yield return null;
            point.EndShot();
        }
        else
        {
            if (point.keepUpdating) point.KeepUpdating();
        }
    }

    public void SetValues(float _fieldOfView, float _listenerDistance)
    {
        if (smoothMove) return;
        cam.fieldOfView = _fieldOfView;
        audioListener.localPosition = Vector3.forward * _listenerDistance;
    }

    public void ForceFinalPosition()
    {
        // Clearing the flag stops a running blend loop, which then snaps to the final view.
        smoothMove = false;
    }
}
