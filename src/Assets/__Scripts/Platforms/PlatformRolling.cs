/*
 * Spins a platform about an axis set by where objects stand on it, and can slide its parent. Jump
 * and leave-ground callbacks keep the list of transforms on top. LateUpdate turns their middle
 * point into a local axis, and FixedUpdate adds that axis to velocity as angular acceleration,
 * damps, clamps and applies it, then translates the parent in move modes. Speed toggles a sound
 * parameter, and checkpoint events save and restore both transforms.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlatformRolling : MonoBehaviour, IReceiveJumpCallback, ILeaveGroundCallback
{
    [Header("•Move")]
    [SerializeField] private MoveType move = MoveType.none;
    [SerializeField] private Transform limitLeft = null;
    [SerializeField] private Transform limitRight = null;
    public enum MoveType { none, velocity, radius };

    [Header("•Axis")]
    [SerializeField] private Axis onAxis = Axis.z;

    [Header("•Rotation")]
    [SerializeField] private float damp = 0.2f;
    [SerializeField] private float accel = 1f;
    [SerializeField] private float moveValue = 1f;

    [Header("•Limits")]
    [SerializeField] private bool useLimits = true;

    [Header("•Sounds")]
    [SerializeField] [FMODUnity.EventRef] private string sfxRollingPlatform = "";
    private FMOD.Studio.EventInstance eRollingPlatform;
    private FMOD.Studio.ParameterInstance pIsRotating;

    public Vector3 velocity = Vector3.zero;
    private Vector3 direction = Vector3.zero;
    private Vector3 rotation = Vector3.zero;

    private Transform parent;

    private List<Transform> objectsOver = new List<Transform>();

    private const float factor = 0.017453294f;

    private ObjectState savedState, savedState_parent;
    public bool isRotating = false;

    void Start()
    {
        parent = transform.parent;

        if (useLimits)
        {
            // Limits are turned off unless both limit transforms are assigned, so FixedUpdate can
            // read them without null checks.
            if (limitLeft == null || limitRight == null)
                useLimits = false;
        }

        if (!sfxRollingPlatform.Equals(""))
        {
            eRollingPlatform = FMODUnity.RuntimeManager.CreateInstance(sfxRollingPlatform);
            FMODUnity.RuntimeManager.AttachInstanceToGameObject(eRollingPlatform, transform, null);
            eRollingPlatform.getParameter("isRotating", out pIsRotating);
            pIsRotating.setValue(0);
            eRollingPlatform.start();
        }

        CheckpointManager.main.CheckForActives += SaveState;
        CheckpointManager.main.OnReload_Durable += LoadState;
    }
    private void OnDestroy()
    {
        CheckpointManager.main.CheckForActives -= SaveState;
        CheckpointManager.main.OnReload_Durable -= LoadState;

        eRollingPlatform.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        eRollingPlatform.release();
    }
    private void SaveState()
    {
        Utils.SaveObjectState(savedState_parent, out savedState_parent, parent);
        Utils.SaveObjectState(savedState, out savedState, transform);
    }
    private void LoadState()
    {
        Utils.Load(savedState_parent, parent);
        Utils.Load(savedState, transform);
        velocity = Vector3.zero;
    }

    private void OnDisable()
    {
        isRotating = false;
        pIsRotating.setValue(0);
    }

    public void OnReceiveJump(Transform j_transform = null, IKillable j_killable = null)
    {
        // The Contains check keeps each transform in the list once, so the count reflects distinct
        // objects on top.
        if (!objectsOver.Contains(j_transform))
            objectsOver.Add(j_transform);
    }
    public void OnLeaveGround(Transform j_transform = null)
    {
        if (objectsOver.Contains(j_transform))
            objectsOver.Remove(j_transform);
    }

    Vector3 GetMiddlePoint()
    {
        if (objectsOver.Count == 0)
            return transform.position;
        else if (objectsOver.Count == 1)
            return objectsOver[0].position;
        else
        {
            // This is the center of the axis-aligned box around all positions, not their average:
            // positions at x 0, 1 and 4 give x 2.
            Bounds bound = new Bounds(objectsOver[0].position, Vector3.zero);
            for (int i = 0; i < objectsOver.Count; i++)
                bound.Encapsulate(objectsOver[i].position);
            return bound.center;
        }
    }

    private void LateUpdate()
    {
        direction = transform.position - GetMiddlePoint();
        direction.y = 0;
        // Turns the horizontal offset 90 degrees about y, so an object standing +1 on world x
        // gives direction (-1,0,0) and axis (0,0,-1), which is then expressed in local space to
        // match Rotate in Space.Self.
        direction = new Vector3(-direction.z, 0, direction.x);
        rotation = transform.InverseTransformDirection(direction);
    }

    void FixedUpdate()
    {
        Vector3 s = onAxis == Axis.x ? Vector3.right : Vector3.forward;
        s = onAxis == Axis.y ? Vector3.up : s;
        velocity = Vector3.Scale(s, velocity);

        // Time.deltaTime equals the fixed step here, so with damp 0.2 velocity loses about 20
        // percent per second.
        velocity -= velocity * (damp * Time.deltaTime);

        if (useLimits)
        { 
            // This only stops motion heading further past a limit; velocity back toward the range
            // is kept.
            if (parent.localPosition.x < limitLeft.localPosition.x && velocity.z < 0)
                velocity.z = 0;

            if (parent.localPosition.x > limitRight.localPosition.x && velocity.z > 0)
                velocity.z = 0;
        }

        transform.Rotate(velocity * Time.fixedDeltaTime, Space.Self);
        
        // The sound switches on above 1 degree per second of speed (squared magnitude 1) and off
        // at or below it.
        if (!isRotating && velocity.sqrMagnitude > 1)
        {
            isRotating = true;
            pIsRotating.setValue(1);
        }

        if (isRotating && velocity.sqrMagnitude <= 1)
        {
            isRotating = false;
            pIsRotating.setValue(0);
        }

        if (move != MoveType.none)
            Move();

        // With nothing on top no acceleration is added, so damping alone slows the platform.
        if(objectsOver.Count == 0)
            return;

        velocity += rotation * (accel * Time.fixedDeltaTime);
    }

    private void Move()
    {
        float value = moveValue;
        if (move == MoveType.radius)
            value = moveValue * factor;

        // Swaps axes so that spin around local z moves the parent along its x, and spin around x
        // moves it along -z.
        parent.Translate(new Vector3(velocity.z, 0, -velocity.x) * (value * Time.fixedDeltaTime), Space.Self);
    }
}
