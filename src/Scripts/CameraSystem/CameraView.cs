/*
 * A rig that follows one or more targets. Each LateUpdate it damps toward the centre of the
 * targets' bounds plus a lead in the main target's direction of travel. It also moves its first
 * child along local z to zoom out as the targets spread apart, and FixedUpdate measures the
 * horizontal velocity used for that lead. Angle changes animate through one coroutine, and
 * distance changes go through an offset that is also passed to CameraSystemManager. Checkpoint
 * events save and restore rotation, angles, offset and holder position. After
 * SetGameOverCamera(true), following stops and the rig drifts by a fixed world vector each frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraView : Singleton<CameraView>, IRestorable
{
    /// <summary>
    /// Only an instance with isMain set becomes main; other instances are reached by direct
    /// reference.
    /// </summary>
    [SerializeField][Header("•Follow Settings")] private bool isMain = true;
    [SerializeField] private Transform target;
    [SerializeField] private float horizontalSmoothTime = 0.2f;
    [SerializeField] private float verticalSmoothTime = 0.1f;
    public float camVerticalOffset = 0.5f;
    /// <summary>
    /// These are the last requested x and y angles. ChangeHorizontalAngle sets them when an
    /// animation starts, so readers see the destination rather than the current rotation.
    /// </summary>
    public Vector3 targetAngles = Vector3.zero;
    [SerializeField] private float angleChangeTime = 0.2f;
    [SerializeField] private float smoothing = 1f;

    [SerializeField][Header("•Multiple Targets")] private float camDistance = 12f;
    [SerializeField] private float camMaxDistance = 20f;
    /// <summary>
    /// The spread of the targets is mapped onto camDistance to camMaxDistance. A spread at or below
    /// x uses camDistance, and a spread at or above y uses camMaxDistance.
    /// </summary>
    [SerializeField] private Vector2 zoomDistanceRegion = new Vector2(10f,25f);
    [SerializeField] private float zBoundsMultiplier = 1.5f;

    [SerializeField][Header("•Move Prediction")] private bool followAhead = true;
    [SerializeField] private float aheadDistance = 2f;
    [SerializeField] private float followAheadSpeed = 1f;

    [Header("•Gameover Movement"), SerializeField] private Vector3 gOverMovement;

    public MyDelegate OnAddTarget;
    public MyDelegate OnRemoveTarget;

    private Transform cameraHolder;
    private List<Transform> targets = new List<Transform>();
    private Vector3 vRef = Vector3.zero;
    private float yRef;

    private Vector3 lastPos = Vector3.zero;
    private Vector3 targetVelocity = Vector3.zero;
    private Vector3 smoothTargetVelocity = Vector3.zero;

    private bool isGameOver;

    private float boundsXSize;

    private float camDistanceOffset;

    private float defaultCamMaxDistance;
    private float defaultZBoundsMultiplier;

    private Coroutine co;

    //Saved
    private SavedData savedData;

    /// <summary>
    /// The distance the camera is asked to hold, before any zoom from spread-out targets.
    /// </summary>
    public float GetCamDistance => (camDistanceOffset + camDistance);
    private void Awake()
    {
        if (isMain) main = this;
    }
    private void Start()
    {
        // The main target goes first in targets, and GetMiddlePoint follows it alone while it is
        // the only entry.
        if (target == null) target = GameObject.FindGameObjectWithTag("Player").transform;

        targets.Add(target);

        // The first child is the holder that moves along z to zoom.
        cameraHolder = transform.GetChild(0);

        lastPos = target.position;

        targetAngles.x = transform.rotation.eulerAngles.x;
        targetAngles.y = transform.rotation.eulerAngles.y;
        targetAngles.z = 0f;

        defaultCamMaxDistance = camMaxDistance;
        defaultZBoundsMultiplier = zBoundsMultiplier;

        if(CheckpointManager.main != null)
        {
            CheckpointManager.main.CheckForActives += SaveCheckpoint;
            CheckpointManager.main.OnReload_Durable += Restore;
        }
    }
    private void OnDestroy()
    {
        if (CheckpointManager.main != null)
        {
            CheckpointManager.main.CheckForActives -= SaveCheckpoint;
            CheckpointManager.main.OnReload_Durable -= Restore;
        }
    }

    private void LateUpdate()
    {
        if (target == null) return;
        // A zero time scale pauses the camera.
        if (Time.timeScale == 0f) return;

        if(isGameOver)
        {
            GameOverMovement();
        }
        else
        {
            Follow();
        }
    }

    private void Follow()
    {
        Vector3 middlePoint = GetMiddlePoint();

        Vector3 pos = transform.position;
        // Aims at the bounds centre plus the smoothed lead from FixedUpdate.
        pos = Vector3.SmoothDamp(pos, middlePoint + smoothTargetVelocity, ref vRef, horizontalSmoothTime);

        // Resets a NaN damping velocity, which would otherwise carry into every later frame.
        if (float.IsNaN(yRef)) yRef = 0f;
        float yPos = transform.position.y;
        yPos = Mathf.SmoothDamp(yPos, middlePoint.y + camVerticalOffset, ref yRef, verticalSmoothTime);
        pos.y = yPos;

        // A further lerp by smoothing * deltaTime damps the motion on top of SmoothDamp.
        transform.position = Vector3.Lerp(transform.position, pos, smoothing * Time.deltaTime);

        Vector3 holderPos = cameraHolder.transform.localPosition;
        // Mathf.Lerp clamps t. With the defaults, one target (spread 0) gives 12, a spread of 17.5
        // gives t = 0.5 and 16, and a spread of 25 or more gives 20. The offset is added and the
        // sum negated to place the holder behind the rig.
        holderPos.z = Mathf.Lerp(holderPos.z,-camDistanceOffset - Mathf.Lerp(camDistance, camMaxDistance, (boundsXSize - zoomDistanceRegion.x) / (zoomDistanceRegion.y - zoomDistanceRegion.x)), Time.deltaTime);

        cameraHolder.transform.localPosition = holderPos;
    }
    private void FixedUpdate()
    {
        if (!followAhead || isGameOver || target == null || Time.timeScale <= 0f) return;

        // This is per-second velocity times aheadDistance. Moving 0.1 units in a 0.02 s step is 5
        // units/s, which gives a 10-unit lead with aheadDistance 2, before smoothing.
        targetVelocity = (target.position - lastPos) / Time.fixedDeltaTime * aheadDistance;
        targetVelocity.y = 0f;
        lastPos = target.position;
        smoothTargetVelocity = Vector3.Lerp(smoothTargetVelocity, targetVelocity, followAheadSpeed * Time.fixedDeltaTime);
    }

    public void AddCameraTarget(Transform value)
    {
        // A duplicate is ignored and raises no event.
        if (targets.Contains(value)) return;
        targets.Add(value);

        if (OnAddTarget != null) OnAddTarget(value);
    }
    public void RemoveCameraTarget(Transform value)
    {
        if (targets.Contains(value))
        {
            targets.Remove(value);
            if (OnRemoveTarget != null) OnRemoveTarget(value);
        }
    }

    public delegate void MyDelegate(Transform value);

    private Vector3 GetMiddlePoint()
    {
        if(targets.Count == 1)
        {
            boundsXSize = 0f;
            return target.position;
        }
        // Starting from a zero-size box at the first target keeps the world origin out of the
        // bounds.
        Bounds bounds = new Bounds(targets[0].position, Vector3.zero);
        for (int i = 0; i < targets.Count; i++)
        {
            bounds.Encapsulate(targets[i].position);
        }

        // Depth spread is weighted by zBoundsMultiplier, so targets apart in z zoom out sooner.
        // For example, 4 wide and 6 deep with 1.5 gives 9.
        boundsXSize = Mathf.Max(bounds.size.x, bounds.size.z * zBoundsMultiplier);

        return bounds.center;
    }

    private void GameOverMovement()
    {
        transform.Translate(gOverMovement, Space.World);
    }

    public void SetCamDistance(float newDistance)
    {
        // Stored as an offset from camDistance: asking for 15 with camDistance 12 stores 3, and
        // GetCamDistance then returns 15.
        camDistanceOffset = newDistance - camDistance;
        CameraSystemManager.main.defaultPoint.UpdateFocus(camDistanceOffset);
        CameraSystemManager.main.SetListenerDistance(newDistance);
    }

    public void SetCameraAngle(float newXAngle,float newYAngle = 0f)
    {
        // A running angle change is stopped so two never fight over the rotation.
        if (co != null) StopCoroutine(co);
        co = StartCoroutine(ChangeHorizontalAngle(newXAngle, newYAngle));
    }
    /// <summary>
    /// Sets the rotation at once. The first argument becomes the y angle and the second the x
    /// angle.
    /// </summary>
    public void SetCameraAngleDirect(float valueY, float valueX)
    {
        targetAngles.x = valueX;
        targetAngles.y = valueY;
        transform.rotation = Quaternion.Euler(targetAngles);
    }

    public void ResetCamDistance()
    {
        camDistanceOffset = 0f;
        CameraSystemManager.main.defaultPoint.UpdateFocus(0f);
    }

    public void HardReset()
    {
        CameraSystemManager.main.ResetCamera();

        // Clears the damping and lead state so following resumes from rest at the target.
        transform.position = target.position + (Vector3.up * camVerticalOffset);
        vRef = Vector3.zero;
        yRef = 0f;
        targetVelocity = Vector3.zero;
        lastPos = target.position;
        smoothTargetVelocity = Vector3.zero;
    }

    public void SetGameOverCamera(bool status)
    {
        isGameOver = status;
    }

    private System.Collections.IEnumerator ChangeHorizontalAngle(float newHAngle, float newVAngle)
    {
        float t = 0f;

        Vector3 initEulerAngle = transform.rotation.eulerAngles;
        initEulerAngle.z = 0f;

        targetAngles.x = newHAngle;
        targetAngles.y = newVAngle;

        while(t < 1f)
        {
            // SmoothStep eases in and out, and the loop ends by snapping to the exact target
            // angles.
            transform.rotation = Quaternion.Lerp(Quaternion.Euler(initEulerAngle),Quaternion.Euler(targetAngles),Mathf.SmoothStep(0f,1f,t));
            t += Time.deltaTime / angleChangeTime;
            yield return null;
        }

        transform.rotation = Quaternion.Euler(targetAngles);
    }

    private void SaveCheckpoint()
    {
        savedData.s_rotation = transform.rotation;
        savedData.s_targetAngles = targetAngles;
        savedData.s_camDistanceOffset = camDistanceOffset;
        savedData.s_holderPos = cameraHolder.transform.localPosition;
    }
    public void Restore()
    {
        // Snaps the rig to the target and clears its motion state first, then applies the saved
        // view on top.
        HardReset();
        transform.rotation = savedData.s_rotation;
        targetAngles = savedData.s_targetAngles;
        camDistanceOffset = savedData.s_camDistanceOffset;
        cameraHolder.transform.localPosition = savedData.s_holderPos;
    }
    /// <summary>
    /// Overrides the zoom limit and depth weighting; SetDefaultValues returns them to the values
    /// read in Start.
    /// </summary>
    public void SetValues(float _camMaxDistance, float _zBoundsMultiplier)
    {
        camMaxDistance = _camMaxDistance;
        zBoundsMultiplier = _zBoundsMultiplier;
    }
    public void SetDefaultValues()
    {
        camMaxDistance = defaultCamMaxDistance;
        zBoundsMultiplier = defaultZBoundsMultiplier;
    }
    private struct SavedData
    {
        public Vector3 s_position;
        public Vector3 s_targetAngles;
        public Quaternion s_rotation;
        public float s_camDistanceOffset;
        public Vector3 s_holderPos;
    }
}
