/*
 * Runs a harvestable object that starts buried. The first Grab unearths it, and from then on it
 * can be carried and dropped. Once above ground, a press, damage or a hard impact activates it.
 * Every castInterval it then calls OnAttract on each registered attractable within affectRadius,
 * and durabilityTime after the first cast DestroyTruffle releases them all. If canReborn is set,
 * the object is then reset to its buried start pose. Checkpoint broadcasts snapshot its transform
 * and flags and register LoadCheckpointState for a later reload.
 */
using FMOD.Studio;
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class GrabbableTruffle : MonoBehaviour, IGrabbable, IPressable, IKillable, IRestorable
{
    [Header("Object Configuration")]
    public GameObject artObject;
    /// <summary>
    /// Shown only while the truffle is buried: Grab hides it on harvest, Reborn shows it again, and
    /// a checkpoint reload sets it to the opposite of isOverGround.
    /// </summary>
    public GameObject clueObject;

    [EnumFlag("Kind")]
    public ObjectKind kind;
    public bool alignPlayerForward;

   
    [Header("Dropping Configuration")]
    [SerializeField] private bool resetRotation;
    [SerializeField] private GameObject fxParticlePrefab;

    [Header("Attract Configuration")]
    [SerializeField] private float durabilityTime = 10;
    /// <summary>
    /// Compared squared against squared distances in CastForAttractables.
    /// </summary>
    public float affectRadius = 6;
    /// <summary>
    /// Delay between repeated casts while activated; the first cast happens as soon as
    /// AttractionCasting starts.
    /// </summary>
    [SerializeField] private float castInterval = 1;
    /// <summary>
    /// Minimum relative impact speed that activates the truffle, compared squared in
    /// OnCollisionEnter.
    /// </summary>
    [SerializeField] private float maxCollisionForce = 4;

    [Header("Respawn Configutarion")]
    [SerializeField] private bool canReborn = true;
    /// <summary>
    /// Delay after touching a DeadZone before DestroyTruffle runs.
    /// </summary>
    [SerializeField] private float rebornTime = 2;

    [Header("Events")]
    [SerializeField] private UnityEvent onDestroyEvent;
    [SerializeField] private UnityEvent onRespawnEvent;

    [Header("FX Configuration")]
    [SerializeField] private ParticleSystem fxSmellParticle;
    [SerializeField] private ParticleSystem fxHarvestParticle;
    [SerializeField] private GameObject fxDestroyParticlePrefab;
    private ParticleSystem fxDestroyParticle;

    [Header("Sounds")]
    [EventRef]
    [SerializeField] private string sfx_Kick;


    private bool isAvailable = true;
    /// <summary>
    /// Attractables that have received OnAttract since the last destroy; each one gets
    /// EndAttraction in DestroyTruffle.
    /// </summary>
    List<IAttractable> attractList = new List<IAttractable>();
    private Transform parentFolder;
    private Vector3 startPoint;
    private Quaternion startRotation;
    private ParticleSystem fxParticle;
    /// <summary>
    /// False while buried; the first Grab sets it true and Reborn sets it false. Every activation
    /// path requires it to be true.
    /// </summary>
    private bool isOverGround;
    /// <summary>
    /// Set once by SpreadAttraction; it blocks further activation until Reborn clears it.
    /// </summary>
    private bool activated;
    private bool isGrabbing;
    private bool isInRebornTime;
    private Coroutine castingCo;
    /// <summary>
    /// Also acts as the "timer already started" marker in CastForAttractables, which is why Reborn
    /// resets it to null.
    /// </summary>
    private Coroutine destroyCo;
    private ShowContextButton contextButton;
    /// <summary>
    /// Transform snapshot written and read through Utils; refreshed at Start and on every
    /// checkpoint broadcast.
    /// </summary>
    private ObjectState savedState;
    private bool saved_OverGround;
    private bool saved_Activated;
    private bool saved_Grab;
    private bool saved_IsInRebornTime;
    private PlayerMaster pm;

    // Start is called before the first frame update
    void Start()
    {
        //Init
        parentFolder = transform.parent;
        // Start pose that Reborn returns to.
        startPoint = transform.position;
        startRotation = transform.rotation;
        contextButton = GetComponent<ShowContextButton>();
        // Both effect instances are children of the truffle, so they follow it while it is carried
        // or moves.
        fxParticle = Instantiate(fxParticlePrefab, transform).GetComponent<ParticleSystem>();
        fxDestroyParticle = Instantiate(fxDestroyParticlePrefab, transform).GetComponent<ParticleSystem>();

        // Fetch PlayerMaster
        if(pm == null)
        {
            // Requires a GameObject tagged Player that carries a PlayerMaster to exist when Start
            // runs.
            pm = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMaster>();
        }

        //Save the object state to be safe for restore later
        Utils.SaveObjectState(savedState, out savedState, this.transform);

        // Callback of Checkpoint
        CheckpointManager.main.CheckForActives += SaveCheckpointState;
    }

    private void OnDestroy()
    {
        // Matches the subscription made in Start, so the checkpoint manager does not call into a
        // destroyed object.
        CheckpointManager.main.CheckForActives -= SaveCheckpointState;
    }

    /// <summary>
    /// Runs on each CheckForActives broadcast: it captures the transform and the four flags, then
    /// registers LoadCheckpointState on OnReload_Temporary so a reload replays this snapshot.
    /// </summary>
    private void SaveCheckpointState()
    {
        // Save object state
        Utils.SaveObjectState(savedState, out savedState, this.transform);

        // Save booleans states
        saved_Grab = isGrabbing;
        saved_Activated = activated;
        saved_OverGround = isOverGround;
        saved_IsInRebornTime = isInRebornTime;

        // Callback of Reborn player
        CheckpointManager.main.OnReload_Temporary += LoadCheckpointState;
    }

    private void LoadCheckpointState()
    {
        // A truffle that was waiting to respawn when the checkpoint was taken is finished off now.
        // With canReborn set, that puts it back at its start pose.
        if (saved_IsInRebornTime == true)
        {
            DestroyTruffle();
            return;
        }

        // If it was active at save time or is active now, it is destroyed rather than restored,
        // which stops its coroutines and frees attracted objects.
        if (true == saved_Activated || true == activated)
        {
            DestroyTruffle();
            return;
        }

        // If we save an already pressed truffle, no need to reload state
        isOverGround = saved_OverGround;
        // The clue and the action label follow the restored buried or unearthed state.
        clueObject.SetActive(!isOverGround);
        contextButton.SetActionLabel(isOverGround ? ActionTag.toGrab : ActionTag.toHarvest);

        Utils.Load(savedState, this.transform);

        // If the truffle is grabbing, modify it's state
        if (true == saved_Grab)
        {
            // A truffle held at save time is detached from the hand anchor and given physics back,
            // so it does not reload still attached to the player.
            transform.SetParent(parentFolder);
            GetComponent<Rigidbody>().isKinematic = false;
        }
    }

    public ObjectKind GetKind()
    {
        return kind;
    }

    public void Grab(Transform anchor)
    {
        //Stop physic
        Rigidbody rb = GetComponent<Rigidbody>();
        // Collisions are turned off and the body is made kinematic so it follows the anchor
        // without pushing the player.
        rb.detectCollisions = false;
        rb.isKinematic = true;
        // Clearing velocities means a later Drop starts only from its own impulse.
        rb.velocity = rb.angularVelocity = Vector3.zero;

        //Take the transform to the anchor's transform
        transform.SetParent(anchor);
        transform.localPosition = Vector3.zero;
        contextButton.Deactivate();

        if(alignPlayerForward)
        {
            // With alignPlayerForward set, the held object copies the anchor's facing.
            transform.rotation = anchor.rotation;
        }

        //Add data to inspector
        if (!isOverGround)
        {
            // First grab harvests it: this plays the harvest effect, marks it above ground, hides
            // the clue and switches the label from harvest to grab.
            fxHarvestParticle.Play();
            isOverGround = true;
            clueObject.SetActive(false);
            contextButton.SetActionLabel(ActionTag.toGrab);
        }
        isGrabbing = true;
    }

    public void Drop(Vector3 dir, float dropPower)
    {
        //Set truffle free
        transform.SetParent(parentFolder);

        //Add physic
        Rigidbody rb = GetComponent<Rigidbody>();
        rb.detectCollisions = true;
        rb.isKinematic = false;
        // Impulse is divided by mass, so dir (0,0,1) with dropPower 5 on a 1 kg body launches it
        // forward at 5 m/s.
        rb.AddForce(dir * dropPower, ForceMode.Impulse);

        isGrabbing = false;

        // Recover initial rotation
        if (resetRotation)
            AlignRotation(rb);

        //Set timer to avoid player to detect collision immediately
        contextButton.SetInterval(1.5f);
        isGrabbing = false;
    }

    public void Vanish()
    {
        // Detached before hiding so it does not stay parented to the grab anchor.
        transform.SetParent(parentFolder);
        gameObject.SetActive(false);
    }

    public bool IsAvailable()
    {
        return isAvailable;
    }

    public void SetAvailable(bool value)
    {
        isAvailable = value;
    }

    public bool Press(IKillable attackOwner)
    {
        // Returns false in every path; a press only starts attraction on an unearthed, not yet
        // activated truffle.
        if ((true == activated))
        {
            return false;
        }

        if (isOverGround == true)
        {
            SpreadAttraction();
        }

        return false;
    }

    public void ApplyDamage(int damage, Vector3 damageDir, ObjectKind kind)
    {
        if ((true == activated))
        {
            return;
        }

        //No need to check, because there are no regressions
        if (isOverGround == true)
        {
            // Damage amount, direction and kind are ignored. An unearthed truffle activates after
            // a 0.1 s delay, while a buried one ignores the hit.
            StartCoroutine(ExplodeDelay(0.1f));
        }
    }

    void AlignRotation(Rigidbody rb)
    {
        Vector3 front = transform.forward;
        // Zeroing y keeps only the horizontal heading, so the truffle ends upright facing its
        // former yaw.
        front.y = 0;

        rb.MoveRotation(Quaternion.LookRotation(front));
        Debug.DrawRay(transform.position, front, Color.red, 10);
    }

    private void OnCollisionEnter(Collision col)
    {
        // Return if anyone condition is true
        if (false == isOverGround) return;
        if (true == activated) return;

        // Cheack collision force to detonate
        Vector3 collidingForce = col.relativeVelocity;
        // Squared comparison: with maxCollisionForce 4 the limit is 16. A relative velocity of
        // (3,0,3) has sqrMagnitude 18 and triggers activation; (2,0,2) gives 8 and returns.
        if (collidingForce.sqrMagnitude < maxCollisionForce * maxCollisionForce) return;

        //Debug
        Debug.DrawRay(col.contacts[0].point, col.contacts[0].normal, Color.red, 10);

        // Start Spreading
        SpreadAttraction();

        // Play FMOD sFX
        RuntimeManager.PlayOneShot(sfx_Kick);

        // Check for bounce immunity
        if (col.collider.CompareTag("Player") == true)
        {
            // Impacts from the player activate the truffle but skip the bounce.
            return;
        }

        // Bounce contact
        Rigidbody rb = GetComponent<Rigidbody>();
        Vector3 velocity = rb.velocity;
        velocity *= 0.4f;
        rb.velocity = velocity;
        // Keeps 40% of the current velocity, then adds an upward impulse. For example (5,0,0)
        // becomes (2,0,0), plus 4/mass m/s upward.
        rb.AddForce(Vector3.up * 4, ForceMode.Impulse);
    }
    
    private void OnTriggerEnter(Collider other)
    {
        // Deactivate if detect a DeadZone
        if (true == other.CompareTag("DeadZone"))
        {
            // Stops further collisions while it falls through the zone.
            GetComponent<Rigidbody>().detectCollisions = false;

            //Stop corroutines
            if (destroyCo != null) StopCoroutine(destroyCo);
            if (castingCo != null) StopCoroutine(castingCo);

            // DestroyTruffle is invoked by name after rebornTime. isInRebornTime marks this
            // window, so a checkpoint taken during it destroys the truffle on reload.
            Invoke("DestroyTruffle", rebornTime);
            isInRebornTime = true;
        }
    }

    //Set truffle available for attract enemies
    private void SpreadAttraction()
    {
        // Guard so repeated triggers during one activation do nothing; Reborn clears activated.
        if (true == activated)
        {
            return;
        }
        activated = true;

        //Set truffle free
        transform.parent = parentFolder;

        //Set tools
        if (null != castingCo) StopCoroutine(castingCo);
        // Any earlier casting loop is stopped first, so only one loop runs at a time.
        castingCo = StartCoroutine(AttractionCasting());

        //Play visual effects
        fxParticle.transform.rotation = Quaternion.LookRotation(Vector3.up);
        fxParticle.Play();
        fxSmellParticle.Play();

        //Camera Shake
        Singleton<CameraShake>.main.SmallShake(transform);
    }

    /// <summary>
    /// A squared range is compared with squared distances. With affectRadius 6 the limit is 36, so
    /// an attractable 5 units away (25) is attracted. OnAttract is repeated on every cast for each
    /// one in range, while attractList records each one once.
    /// </summary>
    void CastForAttractables()
    {
        //Found all attractables on range
        float sqrRange = affectRadius * affectRadius;
        foreach (IAttractable atractable in SharedManager.attractables)
        {
            if ((transform.position - atractable.GetPosition()).sqrMagnitude < sqrRange)
            {
                atractable.OnAttract(transform);
                if (!attractList.Contains(atractable)) attractList.Add(atractable);
            }
        }

        //Start desactive truffle
        if (destroyCo == null)
            destroyCo = StartCoroutine(AttractionEffect());
    }

    void DestroyTruffle()
    {
        // If the player is still holding it, the player is forced back to idle and the hold flag
        // is cleared.
        if ( true == isGrabbing )
        {
            if( pm == null )
            {
                pm = GameObject.FindGameObjectWithTag( "Player" ).GetComponent<PlayerMaster>();
            }

            pm.ChangeState( pm.idleState );

            isGrabbing = false;
        }

        // Listeners fire before the coroutines stop and before attracted objects are released.
        onDestroyEvent.Invoke();

        //Stop corroutines
        if (castingCo != null) StopCoroutine(castingCo);
        if (destroyCo != null) StopCoroutine(destroyCo);

        //Set enemies free
        foreach (IAttractable atractable in attractList)
        {
            atractable.EndAttraction();
        }
        // A fresh list, so the next activation starts with no attracted objects.
        attractList = new List<IAttractable>();

        //Stop visual effects
        fxSmellParticle.Stop();
        fxDestroyParticle.Play();

        // Without canReborn, activated stays true, so press, damage and impact no longer react.
        if(canReborn)
            Reborn();
    }

    void Reborn()
    {
        transform.rotation = startRotation;
        transform.position = startPoint;
        GetComponent<Rigidbody>().detectCollisions = true;
        // Kinematic so it stays at its start point until grabbed and dropped again.
        GetComponent<Rigidbody>().isKinematic = true;
        GetComponent<Collider>().enabled = true;

        GetComponent<ShowContextButton>().SetActionLabel(ActionTag.toHarvest);

        isOverGround = false;
        activated = false;
        // Nulled so the next activation's first cast starts a new lifetime timer.
        destroyCo = null;

        onRespawnEvent.Invoke();

        clueObject.SetActive(true);

        isInRebornTime = false;
    }

    IEnumerator TurnInKinect(float delay)
    {
        yield return new WaitForSeconds(delay);
        GetComponent<Rigidbody>().isKinematic = true;
    }

    IEnumerator ExplodeDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        // The delay is 0.1 s when called from ApplyDamage; SpreadAttraction still rechecks
        // activated after the wait.
        SpreadAttraction();
    }

    IEnumerator AttractionEffect()
    {
        yield return new WaitForSeconds(durabilityTime);
        // Ends the activation once its lifetime has passed.
        DestroyTruffle();
    }

    IEnumerator AttractionCasting()
    {
        WaitForSeconds wait = new WaitForSeconds(castInterval);
        // Repeats until DestroyTruffle, a new SpreadAttraction or a DeadZone stops it. The single
        // WaitForSeconds instance is reused on each pass.
        while (true)
        {
            CastForAttractables();
            yield return wait;
        }
    }

    public void Restore()
    {
        // Goes straight to Reborn, so onDestroyEvent does not fire and DestroyTruffle's cleanup
        // steps are not run.
        Reborn();
    }

    private void LateUpdate()
    {
        // Return if truffle is being grabbed
        if (true == isGrabbing) return;

        // The context button is refreshed only while the truffle is not held; Grab also
        // deactivates it.
        contextButton.LateUpdateState();
    }
}
