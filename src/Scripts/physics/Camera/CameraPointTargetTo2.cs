/*
 * Camera point that turns a pivot every frame to look at its target, by default the object tagged
 * Player. When CameraView's add and remove events have supplied extra targets, it looks at the
 * bounds center of those targets plus the main one instead. FixedUpdate estimates the target's
 * horizontal velocity and smooths it into a lead vector, which Follow adds to the aim only when
 * there are no extra targets. Tracking runs only while the shot is active unless updateOffline is
 * set. StartShot snaps the pivot to face the target before handing over to the base shot logic.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraPointTargetTo2 : CameraPoint
{
    [SerializeField] private float smoothSpeed = 1.8f;
    [SerializeField] private float aheadDistance = 0.7f;
    [SerializeField] private float followAheadSpeed = 1f;
    [SerializeField] private Vector3 offset = Vector3.up;
    [SerializeField] private bool updateOffline;
    [SerializeField] private bool targetIsPlayer = true;
    [SerializeField] private Transform pivot;
    private List<Transform> targets = new List<Transform>();

    private Transform target;
    private bool isActive; //Things are only updated when it is shotting
    private Transform m_pivot;
    private Vector3 targetVelocity;
    private Vector3 lastPosition;
    private Vector3 smoothTargetVelocity;
    private float boundsXSize;

    void Start()
    {
        if (targetIsPlayer) target = GameObject.FindWithTag("Player").transform;
        // Rotates the assigned pivot if there is one, otherwise this object.
        m_pivot = pivot == null ? transform : pivot;
        // Subscribed here and removed in OnDestroy, so Singleton<CameraView>.main must be
        // reachable at both times.
        Singleton<CameraView>.main.OnAddTarget += AddTarget;
        Singleton<CameraView>.main.OnRemoveTarget += RemoveTarget;
    }

    void OnDestroy()
    {
        Singleton<CameraView>.main.OnAddTarget -= AddTarget;
        Singleton<CameraView>.main.OnRemoveTarget -= RemoveTarget;
    }

    void Update()
    {
        // updateOffline lets the pivot keep aiming while another shot has the camera.
        if (target == null || (!isActive && !updateOffline)) return;
        Follow();
    }

    void Follow()
    {
        Vector3 targetDir = GetMiddlePoint() - m_pivot.position;
        // offset raises the aim point (one unit up by default); the velocity lead is left out when
        // framing several targets.
        targetDir += offset + (targets.Count > 0 ? Vector3.zero : smoothTargetVelocity);
        targetDir.Normalize();

        // Normalize leaves a near-zero vector at zero, and LookRotation needs a non-zero
        // direction.
        if (targetDir.sqrMagnitude > 0f)
        {
            Quaternion rot = Quaternion.LookRotation(targetDir, Vector3.up);
            // Frame-dependent easing: with smoothSpeed 1.8 at 60 fps, each frame covers 3% of the
            // remaining angle.
            m_pivot.rotation = Quaternion.Lerp(m_pivot.rotation, rot, smoothSpeed * Time.deltaTime);
        }
    }

    void FixedUpdate()
    {
        // Skipped while inactive or while time is paused.
        if (target == null || !isActive || Time.timeScale <= 0f) return;

        // Lead vector from per-step displacement: moving 0.1 units in a 0.02 s step is 5 units/s,
        // times aheadDistance 0.7 gives a 3.5-unit lead.
        targetVelocity = (target.position - lastPosition) / Time.fixedDeltaTime * aheadDistance;
        targetVelocity.y = 0f;

        lastPosition = target.position;

        //Smooth velocity
        smoothTargetVelocity = Vector3.Lerp(smoothTargetVelocity, targetVelocity, followAheadSpeed * Time.fixedDeltaTime);
    }

    public override void StartShot()
    {
        // Requires target to be set; when targetIsPlayer is false, SetTarget must be called before
        // this.
        Vector3 targetDir = target.position - m_pivot.position;
        targetDir += offset;
        targetDir.Normalize();

        //Setting initial position
        m_pivot.rotation = Quaternion.LookRotation(targetDir, Vector3.up);

        //Get last position of target to avoid overshooting
        lastPosition = target.position;

        // Set before base.StartShot so tracking runs from the first frame of the blend.
        isActive = true;
        base.StartShot();
    }

    public override void EndShot(bool breakSequence = false)
    {
        isActive = false;
        base.EndShot(breakSequence);
    }

    void AddTarget(Transform value)
    {
        // Duplicate adds are ignored.
        if (!targets.Contains(value)) targets.Add(value);
    }

    void RemoveTarget(Transform value)
    {
        if (targets.Contains(value)) targets.Remove(value);
    }

    //For CameraFollower
    public void SetTarget(Transform value)
    {
        target = value;
    }

    Vector3 GetMiddlePoint()
    {
        if (targets.Count == 0)
        {
            boundsXSize = 0f;
            return target.position;
        }
        
        // The box starts at the first extra target and grows to include the main target and every
        // extra; its center is the midpoint of the extremes, not the average position.
        Bounds bounds = new Bounds(targets[0].position, Vector3.zero);
        bounds.Encapsulate(target.position);
        for (int i = 0; i < targets.Count; i++)
        {
            bounds.Encapsulate(targets[i].position);
        }

        return bounds.center;
    }
}
