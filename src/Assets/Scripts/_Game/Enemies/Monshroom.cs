/*
 * Runs a mushroom enemy as a small state machine: Update calls whichever method stateUpdate holds,
 * and each state swaps in the next one. It sleeps until it sees a player, wakes, chases by moving
 * the NavMeshAgent along its facing, then switches to a physics jump. It explodes on a hard
 * collision, on damage, or when pressed or jumped on. The explosion damages nearby killables,
 * which chains to other Monshrooms. A timer or a checkpoint reload then calls Respawn to put it
 * back asleep at its start pose. lastAction is the shared timer each state waits on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class Monshroom : MonoBehaviour, IKillable, IPressable, IReceiveJumpCallback
{
    [SerializeField] private bool debug;

    [Header("•Art Objects")]
    [SerializeField] private GameObject artSleep;
    [SerializeField] private GameObject artAwake;

    [Header("•Awake")]
    [SerializeField] private float awakeDistance = 3f;

    [Header("•Behaviour")]
    [SerializeField] private float runningSpeed = 2.7f;
    [SerializeField] private float runningVariation = 0.4f;
    [Space(16)]
    [SerializeField] private float turningSpeed = 200;
    [SerializeField] private float turningVariation = 20f;
    [Space(16)]
    [SerializeField] private float momentum = 1.5f;
    [SerializeField] private float momentumVariation = 0.3f;
    [Space(16)]
    [SerializeField] private float awakeIntervel = 1.2f;
    [SerializeField] private float startRunIntervel = 1.2f;
    [SerializeField] private float chaseMaxTime = 20f;
    [SerializeField] AnimationCurve turnCurve = new AnimationCurve(new Keyframe(-1, -1), new Keyframe(1, 1));
    [SerializeField] bool canReborn = true;
    [SerializeField] float rebornDelay = 6f;

    [Header("•Jump"), SerializeField]
    private float minJumpDistance = 2f;
    [SerializeField]
    private Vector3 jumpPower;
    [SerializeField]
    private float jumpDelay = 0.7f;

    [Header("•Vision Sight")]
    [SerializeField] float sightPointHeight = 0.4f;
    [SerializeField] private LayerMask sightObstacleLayer;

    [Header("•Damage")]
    [SerializeField] private float damageRadius = 2.5f;
    [SerializeField] GameObject explosionfx_prefab;
    [Header("•Sound FX"), SerializeField, FMODUnity.EventRef] string sfx_explosion = "";


    /// <summary>
    /// Seconds a target stays remembered after its last sighting.
    /// </summary>
    float forgetTime = 30;

    float rotatingVel;

    NavMeshAgent agent;
    Rigidbody rb;
    Collider col;
    Animator anim;
    public Transform activeTarget;
    /// <summary>
    /// Round-robin cursor, so CanSeeTarget tests one player per call.
    /// </summary>
    int targetCheckIndex = 0;
    float willForgetOn;
    float lastAction;
    ParticleSystem fx_explosion;
    Vector3 startPosition;
    Quaternion startRotation;
    ObjectState savedState;
    Coroutine co;
    Vector3 lastPosition;
    /// <summary>
    /// Only ever written; the phase that actually runs is whatever stateUpdate holds.
    /// </summary>
    [SerializeField] myStates state;


    private delegate void MyDelegate();
    private MyDelegate stateUpdate = () => { };

    private enum myStates
    {
        sleeping,
        awakening,
        chasing,
        jumping,
        dead
    }
    

    // Start is called before the first frame update
    void Start()
    {
        // randomFactor lies in [-1, 1] and is shared by all three values, so a faster instance
        // also turns harder and has more momentum. For example, 0.5 gives runningSpeed 2.7 + 0.2 =
        // 2.9 and turningSpeed 210.
        float randomFactor = (Random.value - 0.5f) * 2;


        // Setting randomization
        runningSpeed += (runningVariation * randomFactor);
        turningSpeed += (turningVariation * randomFactor);
        momentum += (momentumVariation * randomFactor);

        artAwake.SetActive(false);
        artSleep.SetActive(true);
        rb = GetComponent<Rigidbody>();
        agent = GetComponent<NavMeshAgent>();
        col = GetComponent<Collider>();
        anim = GetComponent<Animator>();

        agent.speed = runningSpeed;
        stateUpdate = SleepingUpdate;
        // The explosion effect is a child, so it moves with the enemy; Explode resets its world
        // rotation before playing it.
        fx_explosion = Instantiate(explosionfx_prefab, transform.position, Quaternion.identity, transform).GetComponent<ParticleSystem>();
        fx_explosion.gameObject.transform.localPosition = Vector3.zero;
        // The local pose is stored because Respawn restores local values.
        startPosition = transform.localPosition;
        startRotation = transform.localRotation;
        lastAction = Time.time + awakeIntervel;
        lastPosition = transform.position;


        CheckpointManager.main.CheckForActives += SaveCheckpoint;
    }
    private void OnDestroy()
    {
        CheckpointManager.main.CheckForActives -= SaveCheckpoint;

    }

    void SaveCheckpoint()
    {
        // Each checkpoint save adds Respawn to the temporary reload event, so a reload resets this
        // enemy from any state.
        CheckpointManager.main.OnReload_Temporary += Respawn;
    }

    // Update is called once per frame
    void Update()
    {
        stateUpdate();
    }

    void SleepingUpdate()
    {
        // awakeIntervel delays the first sight check after start or respawn.
        if (Time.time < lastAction)
            return;

        if (CanSeeTarget())
        {
            Debug.Log("Player is visible");
            state = myStates.awakening;
            artAwake.SetActive(true);
            artSleep.SetActive(false);
            anim.SetTrigger("awake");
            stateUpdate = AwakeningState;
            lastAction = Time.time + startRunIntervel;
        }
    }
    void AwakeningState()
    {
        if (Time.time < lastAction)
            return;

        state = myStates.chasing;
        stateUpdate = ChaseUpdate;
        lastAction = Time.time + chaseMaxTime;
    }
    void ChaseUpdate()
    {
        bool seeTarget = CanSeeTarget();
        // Without a target it steers by its own forward, so turn is zero and rotatingVel decays
        // toward running straight.
        Vector3 dir = seeTarget ? activeTarget.position - transform.position : transform.forward;

        // Moving
        agent.Move(transform.forward * (Time.deltaTime * runningSpeed));
        // Speed is measured from last frame's position. result is squared speed over squared
        // runningSpeed, so half speed gives 0.25.
        Vector3 velocity = transform.position - lastPosition;
        velocity /= Time.deltaTime;
        float result = velocity.sqrMagnitude / (runningSpeed * runningSpeed);
        anim.SetFloat("speed", result);

        // Convert to Jumping
        if (Time.time > lastAction || (seeTarget && dir.sqrMagnitude < minJumpDistance * minJumpDistance))
        {
            // Switches to the jump when chaseMaxTime runs out or the target is within
            // minJumpDistance. The agent is disabled so the Rigidbody can take over, and the
            // turning below still runs this frame.
            state = myStates.jumping;
            agent.isStopped = true;
            agent.enabled = false;
            anim.SetTrigger("jumpStart");
            stateUpdate = StartJump;
            lastAction = Time.time + jumpDelay;

        }

        // Turning
        float turn = Vector3.Dot(transform.right, dir.normalized);
        // turn is the sine of the side angle to dir, positive to the right. momentum sets how fast
        // rotatingVel follows it, and turnCurve maps it to a fraction of turningSpeed in degrees
        // per second.
        rotatingVel = Mathf.Lerp(rotatingVel, turn, Time.deltaTime * momentum);
        transform.Rotate(Vector3.up, turningSpeed * turnCurve.Evaluate(rotatingVel) * Time.deltaTime);

        lastPosition = transform.position;
    }

    void StartJump()
    {
        if (Time.time < lastAction)
        {
            // During jumpDelay it faces the target on the horizontal plane; with no target it
            // keeps its heading.
            if (activeTarget == null)
                return;

            var dir = activeTarget.position - transform.position;
            dir.Normalize();
            dir.y = 0;
            transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
            return;
        }

        // Hands the body to physics and kicks it with jumpPower in local axes. The reborn timer
        // starts now, so the enemy respawns even if it never hits anything hard enough to explode.
        rb.isKinematic = false;
        rb.useGravity = true;
        rb.constraints = RigidbodyConstraints.None;
        anim.SetTrigger("jump");
        rb.AddRelativeForce(jumpPower, ForceMode.Impulse);

        if (co != null)
            StopCoroutine(co);
        co = StartCoroutine(RebornTimer());

        // From here on, only collisions, damage, pressing, jumps or the timer act.
        stateUpdate = () => { };
    }

    private void OnCollisionEnter(Collision other)
    {
        // Explodes when the impact speed exceeds about 1.41 units per second (2 squared).
        if (other.relativeVelocity.sqrMagnitude > 2)
        {
            Explode();
        }
            
    }

    public bool CanSeeTarget()
    {
        // Review player state
        if (activeTarget != null && !SharedManager.players.Contains(activeTarget))
            activeTarget = null;

        // If has no active players, return false.
        if (SharedManager.players.Count <= 0)
            return false;

        // Tests one player per call and wraps the cursor back to 0 when it passes the end of the
        // list.
        int checkIndex = targetCheckIndex++;
        if (checkIndex >= SharedManager.players.Count)
            targetCheckIndex = checkIndex = 0;

        Vector3 dir = (SharedManager.players[checkIndex].position - transform.position);

        // A player counts as seen when within awakeDistance and no sightObstacleLayer hit lies
        // along the full distance to it.
        bool isSeen = (dir.sqrMagnitude < awakeDistance * awakeDistance) && (!Physics.Raycast(transform.position + Vector3.up * sightPointHeight, dir, dir.magnitude, sightObstacleLayer));

        dir.Normalize();

        // Debug
        if (debug)
        {
            Debug.DrawRay(transform.position + Vector3.up * sightPointHeight, dir * awakeDistance,
                isSeen ? Color.green : (activeTarget == SharedManager.players[checkIndex]) && (willForgetOn > Time.time) ? Color.yellow : Color.red);
        }


        // A visible player becomes the target if there is none, refreshes the memory if it already
        // is the target, and replaces the current target only when it is closer.
        if (isSeen)
        {
            if (activeTarget == null)
            {
                activeTarget = SharedManager.players[checkIndex];
                willForgetOn = Time.time + forgetTime;
                return true;
            }
            else if (activeTarget == SharedManager.players[checkIndex])
            {
                willForgetOn = Time.time + forgetTime;
                return true;
            }
            else
            {
                Vector3 otherDir = activeTarget.position - transform.position;
                float otherMag = otherDir.sqrMagnitude;

                dir = SharedManager.players[checkIndex].position - transform.position;

                if (dir.sqrMagnitude < otherMag)
                {
                    activeTarget = SharedManager.players[checkIndex];
                    willForgetOn = Time.time + forgetTime;
                    return true;
                }
            }
        }


        // An unseen target is kept until willForgetOn passes, so the result can be true while the
        // target is out of sight.
        if (willForgetOn < Time.time)
            activeTarget = null;

        return activeTarget != null;
    }

    void Explode()
    {
        // Dead: no state updates, no collider, a kinematic body and hidden art until Respawn.
        state = myStates.dead;
        stateUpdate = () => { };

        activeTarget = null;
        rb.useGravity = false;
        rb.isKinematic = true;
        col.enabled = false;

        fx_explosion.gameObject.transform.rotation = Quaternion.identity;
        fx_explosion.Play();
        artAwake.SetActive(false);
        artSleep.SetActive(false);


        Singleton<CameraShake>.main.LargeShake(transform);
        Singleton<RumbleManager>.main.Explosion(transform);
        FMODUnity.RuntimeManager.PlayOneShot(sfx_explosion, transform.position);

        CastForIKillables();

        if (co != null)
            StopCoroutine(co);

        // Without canReborn, the earlier timer is stopped and none restarts, so only a checkpoint
        // reload brings the enemy back.
        if(canReborn)
            co = StartCoroutine(RebornTimer());
    }

    void CastForIKillables()
    {
        // To prevent self collision
        Collider selfCollider = GetComponent<Collider>();

        // Colliding
        Collider[] colliders = Physics.OverlapSphere(transform.position, damageRadius);

        // Hits every other collider within damageRadius that has an IKillable, passing the raw,
        // unnormalized offset from this enemy as the direction.
        foreach (var col in colliders)
        {
            if (col == selfCollider)
                continue;

            IKillable iKillableObj = col.GetComponent<IKillable>();

            if (iKillableObj != null)
            {
                iKillableObj.ApplyDamage(1, col.transform.position - transform.position, ObjectKind.counterAttack);
            }
        }
    }

    void Respawn()
    {
        transform.localPosition = startPosition;
        transform.localRotation = startRotation;

        col.enabled = true;
        rb.useGravity = false;
        rb.isKinematic = true;
        // FreezePosition holds the body in place until the next jump clears the constraints.
        rb.constraints = RigidbodyConstraints.FreezePosition;

        agent.enabled = true;
        agent.isStopped = false;
        anim.Rebind();

        artSleep.SetActive(true);
        artAwake.SetActive(false);

        rotatingVel = 0;

        state = myStates.sleeping;
        stateUpdate = SleepingUpdate;

        // Restarts the awake delay so the enemy does not wake on the frame it respawns.
        lastAction = Time.time + awakeIntervel;
    }

    public void ApplyDamage(int damage, Vector3 damageDir, ObjectKind kind)
    {
        // Repeated hits restart the 0.1 second delay, and any pending reborn timer is cancelled;
        // Explode starts a new one. The delay staggers the chained explosions of neighbours.
        if (co != null)
            StopCoroutine(co);
        co = StartCoroutine(ChainExplosion());
    }

    IEnumerator ChainExplosion()
    {
        yield return new WaitForSeconds(0.1f);
        Explode();
    }

    IEnumerator RebornTimer()
    {
        yield return new WaitForSeconds(rebornDelay);
        Respawn();
    }

    public bool Press(IKillable attackOwner)
    {
        // Pressing explodes the enemy at once, without the chain delay, and always returns false.
        Explode();
        return false;
    }

    public void OnReceiveJump(Transform j_transform = null, IKillable j_killable = null)
    {
        // A received jump also explodes it at once; both arguments are ignored.
        Explode();
    }
}
