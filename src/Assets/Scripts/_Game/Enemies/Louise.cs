/*
 * Moves an enemy round a looping path of waypoints taken from the children of pathGroup. A
 * downward raycast keeps it snapped to the ground, or it falls when there is none. It dies only
 * from mushroom damage, then dissolves after a delay and counts a kill. A checkpoint save stores
 * its pose, waypoint and running flag, and the following reload restores them. Global freeze
 * events pause it, and unfreeze resumes it only if it was running when frozen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Louise : MonoBehaviour, IKillable, IRestorable, IPressable
{
    [SerializeField] private float startDelay;

    [Header("•Path")]
    [SerializeField] Transform pathGroup;

    [Header("•Movement")]
    [SerializeField] private float moveSpeed = 1;
    [SerializeField] private float turnSpeed = 15;
    [SerializeField] private float accellTime = 0.5f;
    [SerializeField] private float pointMinDistance = 0.05f;
    [SerializeField] private bool playOnStart = true;

    [Header("•Ground")]
    [SerializeField] private LayerMask walkableLayer;
    [SerializeField] private float raycastOffset = 0.2f;
    [SerializeField] private float groundOffset = 0.02f;

    [Header("•Effects")]
    [SerializeField] GameObject vfxDissolvePrefab;

    [Header("•Events")]
    [SerializeField] UnityEvent onDieEvent;
    [SerializeField] UnityEvent onDestroyEvent;
    [SerializeField] UnityEvent onRestoreEvent;

    /// <summary>
    /// Filled once in Start, in child order. With fewer than two points, Update skips all path
    /// movement.
    /// </summary>
    private List<Transform> path = new List<Transform>();
    private int index;

    private float align;
    /// <summary>
    /// Dot-product threshold: the enemy speeds up only when facing within about 37 degrees of its
    /// next waypoint (cos 37° ≈ 0.8). Otherwise it slows while RotateTowards turns it.
    /// </summary>
    private float minAlign = 0.8f;
    private float speed;
    private bool isRunning;
    private bool isAlive = true;
    private bool wasFrozen;

    private float gravity = 9.81f;
    private float gravityForce;

    private Animator anim;
    private ParticleSystem particleDissolve;
    private Coroutine co;

    /// <summary>
    /// Forward movement is held until this time, but speed, turning and animation still update
    /// before then.
    /// </summary>
    private float startAt;

    [Space(32)] public Vector3 savedPosition;
    public Quaternion savedRotation;
    public int savedIndex;
    public bool savedIsPlaying;
    public bool isGrounded;


    void Start()
    {
        if (pathGroup != null)
        {
            for (int i = 0; i < pathGroup.childCount; i++)
            {
                path.Add(pathGroup.GetChild(i));
            }
        }

        // Defining path initial index
        float dist = float.PositiveInfinity;
        for (int i = 0; i < path.Count; i++)
        {
            float sqrDist = (path[i].position - transform.position).sqrMagnitude;
            if (sqrDist < dist)
            {
                dist = sqrDist;
                index = i;
            }
        }

        isRunning = playOnStart;
        anim = GetComponent<Animator>();

        // Saving Particles components
        var obj = Instantiate(vfxDissolvePrefab, transform);
        particleDissolve = obj.GetComponent<ParticleSystem>();

        startAt = Time.time + startDelay;

        // Subscribing on events
        CheckpointManager.main.CheckForActives += CheckState;
        GameMaster.OnFreezePlayer += FreezeThisEnemy;
        GameMaster.OnUnfreezePlayer += UnfreezeThisEnemy;
    }

    private void OnDestroy()
    {
        CheckpointManager.main.CheckForActives -= CheckState;
        GameMaster.OnFreezePlayer -= FreezeThisEnemy;
        GameMaster.OnUnfreezePlayer -= UnfreezeThisEnemy;
    }

    void Update()
    {
        if (isAlive)
        {
            ApplyGravity();
        }

        // Gravity runs before this early return, so an enemy with no usable path still sticks to
        // or falls onto the ground.
        if (path.Count <= 1)
            return;


        Vector3 dir = path[index].position - transform.position;
        align = Vector3.Dot(transform.forward, dir.normalized);

        // Check if reached point
        if (dir.sqrMagnitude <= pointMinDistance * pointMinDistance)
        {
            // Moves on to the next waypoint and wraps to 0, so the path loops.
            index++;
            if (index >= path.Count)
            {
                index = 0;
            }
        }

        // Setting speed value
        speed = Mathf.Lerp(speed, (isRunning && align >= minAlign) ? moveSpeed : 0, accellTime * Time.deltaTime);

        // Forward Lerping
        transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(dir.normalized), turnSpeed * Time.deltaTime);

        if (startAt < Time.time)
            Move();

        // Animation
        anim.SetFloat("speed", speed / moveSpeed);
        // The turn parameter is 0 when facing the waypoint and reaches 1 at a right angle.
        anim.SetFloat("turn", 1 - align);
    }

    void Move()
    {
        transform.Translate(Vector3.forward * (Time.deltaTime * speed), Space.Self);
    }

    void ApplyGravity()
    {
        isGrounded = false;

        RaycastHit hit;
        // Casts down the local up axis from raycastOffset above the pivot, reaching 0.55 units.
        // With the default values it finds ground up to 0.35 below the pivot.
        if (Physics.Raycast(transform.position + transform.up * raycastOffset, -transform.up, out hit, 0.55f, walkableLayer))
        {
            isGrounded = true;
            Vector3 groundPos = hit.point + transform.up * groundOffset;
            // Snaps only when more than 0.01 units off (0.0001 squared), which avoids tiny
            // corrections every frame.
            if ((groundPos - transform.position).sqrMagnitude > 0.0001f)
                transform.position = groundPos;

            // Tilts the body toward the surface normal, eased by 12·deltaTime per frame.
            Quaternion groundRot = Quaternion.FromToRotation(transform.up, hit.normal) * transform.rotation;
            transform.rotation = Quaternion.Lerp(transform.rotation, groundRot, Time.deltaTime * 12);

            gravityForce = 0;

            return;
        }
        else
        {
            // With no ground hit, fall speed builds by 9.81 per second and resets to zero on the
            // next hit.
            gravityForce += gravity * Time.deltaTime;
        }

        transform.position += Vector3.down * (gravityForce * Time.deltaTime);
    }

    public void SetIsRunning(bool value)
    {
        isRunning = value;
    }

    public void ApplyDamage(int damage, Vector3 damageDir, ObjectKind kind)
    {
        // Any kind lacking the mushroom flag is ignored entirely.
        if (!(kind.HasFlag(ObjectKind.mushroom)))
            return;

        isRunning = false;
        isAlive = false;

        onDieEvent.Invoke();
        anim.SetTrigger("die");
        if (co != null)
            StopCoroutine(co);
        // Replaces any running dissolve so that only one is active.
        co = StartCoroutine(DissolveEnemy());
    }

    IEnumerator DissolveEnemy()
    {
        // The 1.2 second wait leaves time for the die animation before the dissolve effect plays
        // and the kill is counted.
        yield return new WaitForSeconds(1.2f);
        onDestroyEvent.Invoke();
        particleDissolve.Play();

        Singleton<GameMaster>.main.AddKill();
    }

    private void CheckState()
    {
        if (!isAlive)
            return;

        // Subscribes Restore for the coming reload and snapshots the state. A dead enemy skips
        // both, so that reload does not bring it back.
        CheckpointManager.main.OnReload_Temporary += Restore;
        savedPosition = transform.position;
        savedRotation = transform.rotation;
        savedIndex = index;
        savedIsPlaying = isRunning;
    }

    public void Restore()
    {
        if (co != null)
            StopCoroutine(co);

        transform.position = savedPosition;
        transform.rotation = savedRotation;
        index = savedIndex;
        isRunning = savedIsPlaying;
        isAlive = true;

        // Rebind resets the Animator, which clears the die state.
        anim.Rebind();
        onRestoreEvent.Invoke();
    }

    private void FreezeThisEnemy()
    {
        // wasFrozen marks only the enemies this freeze actually stopped, so unfreeze leaves
        // enemies that were already stopped idle.
        if(isRunning)
        {
            wasFrozen = true;
            SetIsRunning(false);
        }
    }

    private void UnfreezeThisEnemy()
    {
        if(wasFrozen)
        {
            wasFrozen = false;
            SetIsRunning(true);
        }
    }

    public bool Press(IKillable attackOwner)
    {
        if (!isAlive)
            return false;

        // Counter-attacks the presser while alive; the method returns false in every case.
        attackOwner.ApplyDamage(1, Vector3.up, ObjectKind.counterAttack);
        return false;
    }
}
