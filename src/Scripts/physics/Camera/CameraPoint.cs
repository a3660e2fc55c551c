/*
 * Defines a camera shot that hands itself to CameraSystemManager.main when started and leaves when
 * ended, optionally chaining to a next point. StartShot registers the point with the manager,
 * turns on any attached CameraHandShake, fires the start event and schedules the delayed event
 * after eventDelay seconds. EndShot removes the point from the manager's list. Only if it was the
 * active shot does it go on, either starting nextCamera with any stored callback or resetting the
 * manager and running the callback once. Each instance gets a sequential id in Awake, and the
 * manager stores it in activeId to mark which point owns the view.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Audio;
using UnityEngine.AI;
using UnityEngine;

public class CameraPoint : MonoBehaviour
{
    [Header("•Camera Configuration")]
    public float blendTime = 0.7f;
    public AnimationCurve blendCurve = new AnimationCurve(new Keyframe[]{new Keyframe(0f, 0f), new Keyframe(1f, 1f)});
    public float fov = 60f;
    public bool keepUpdating;
    public float focusDistance = 12f;
    public float listenerDistance = 12f;

    [Header("•Sequencer")]
    public bool autoNext;
    [SerializeField] protected CameraPoint nextCamera;
    [SerializeField] private float eventDelay;

    [Header("•Events")]
    [SerializeField] UnityEvent onStartShotEvent = new UnityEvent();
    [SerializeField] UnityEvent onStartDelayedEvent = new UnityEvent();
    [SerializeField] UnityEvent onEndShotEvent = new UnityEvent();
    
    //Other
    System.Action m_callback;
    /// <summary>
    /// Shared id counter: the first point to run Awake gets 0, the next 1, and so on.
    /// </summary>
    static int instances;
    /// <summary>
    /// Compared against CameraSystemManager.activeId throughout to decide whether this point
    /// currently owns the camera.
    /// </summary>
    [HideInInspector] public int myId;
    CameraHandShake handcamShake;
    Coroutine co;

    protected void Awake()
    {
        myId = instances;
        instances++;
    }

    public virtual void StartShot()
    {
        // Starting a shot that is already active does nothing, so repeated triggers neither
        // restart the blend nor fire the events again.
        if (CameraSystemManager.activeId == myId) return;

        CameraSystemManager.main.SwitchCamera(this);

        if (handcamShake != null)
            handcamShake.SetActive(true);

        onStartShotEvent.Invoke();
        // Invoke finds the method by its name string, so this call depends on DelayedEvent keeping
        // that exact name.
        Invoke("DelayedEvent", eventDelay);
    }

    void DelayedEvent()
    {
        onStartDelayedEvent.Invoke();
    }

    public virtual void StartShot(System.Action callback)
    {
        if (CameraSystemManager.activeId == myId)
        {
            Debug.Log("Already active. ID: " + myId);
            return;
        }

        CameraSystemManager.main.SwitchCamera(this);
        // Stored so it can be passed down the nextCamera chain and run once when the sequence
        // finally resets.
        m_callback = callback;

        if (handcamShake != null)
            handcamShake.SetActive(true);

        onStartShotEvent.Invoke();
        Invoke("DelayedEvent", eventDelay);
    }

    public virtual void EndShot(bool breakSequence = false)
    {
        // Stops the updater started by KeepUpdating so this point stops pushing its fov and
        // listener distance.
        if (co != null) StopCoroutine(co);
        // Removal happens before the active check, so a point that was stacked but not showing
        // still leaves the manager's list.
        CameraSystemManager.main.RemoveCamera(this);

        if (handcamShake != null)
            handcamShake.SetActive(false);

        if (CameraSystemManager.activeId != myId) return; //Does not go to default point if it is not active
        
        // breakSequence forces the reset branch even when nextCamera is set; CameraPointTrigger
        // passes its breakSequenceOnExit flag here.
        if (nextCamera != null && !breakSequence)
        {
            onEndShotEvent.Invoke();
            // The next point takes over the callback, so the callback runs only when the chain
            // resets.
            if (m_callback != null) nextCamera.StartShot(m_callback);
            else nextCamera.StartShot();
        }
        else
        {
            // ResetCamera blends to the newest point still in the manager's list, or to the
            // default point when none remains.
            CameraSystemManager.main.ResetCamera();
            if (m_callback != null)
            {
                m_callback();
                // Cleared so the same callback cannot run a second time.
                m_callback = null;
            }
            onEndShotEvent.Invoke();
        }
    }

    /// <summary>
    /// Ends the chain at this point whatever nextCamera is set to, running the same reset, callback
    /// and end event as EndShot's last branch.
    /// </summary>
    public virtual void FinishSequence()
    {
        CameraSystemManager.main.RemoveCamera(this);
        if (CameraSystemManager.activeId != myId) return;

        CameraSystemManager.main.ResetCamera();
        if (m_callback != null)
        {
            m_callback();
            m_callback = null;
        }
        onEndShotEvent.Invoke();   
    }

    public void SetHandcamShake(CameraHandShake cameraHandShake)
    {
        handcamShake = cameraHandShake;
    }

    //To set camera FOV and listener distance is is the main camera
    public void KeepUpdating()
    {
        if (co != null) StopCoroutine(co);
        // Restarting replaces any earlier updater, so each point runs at most one.
        co = StartCoroutine(ValueUpdater());
    }

    IEnumerator ValueUpdater()
    {
        while (true)
        {
            // Loops every frame while the coroutine lives but writes only while this point is
            // active; SetValues itself ignores calls during a manager blend.
            if (CameraSystemManager.activeId == myId)
                CameraSystemManager.main.SetValues(fov, listenerDistance);

            yield return null;
        }
    }

    //Gizmos
    private void OnDrawGizmos()
    {
        if (transform.parent != null)
        {
            Gizmos.color = new Color(0f, 0f, 0f, 0.5f);
            Gizmos.DrawLine(transform.position, transform.parent.position);
        }
            
        Gizmos.DrawIcon(transform.position, "CameraPoint Icon.psd", true);

        //Frustum
        Gizmos.color = Color.blue;
        // The gizmo matrix places the frustum at the point's own position and rotation.
        Gizmos.matrix = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one);
        Gizmos.DrawFrustum(Vector3.forward * 0.2f, 20f, 1f, 0.3f, 1f);
    }
}
