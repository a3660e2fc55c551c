/*
 * Makes a physics object that the player can carry on an anchor, throw, and, when
 * canDestroyOnCollision is set, burst on a hard impact, press or damage call before respawning
 * where it started. ConfigureResidual records the spawn data, and Start calls it unless it already
 * ran. Start then snapshots the transform and subscribes to CheckpointManager, so each checkpoint
 * takes a new snapshot and registers a reload handler. Grab makes the body kinematic and
 * collision-free while parented, and Drop and Vanish return it to parentFolder. Explode and
 * DeadZone triggers schedule Reborn by name with Invoke, and isInRebornTime keeps those paths from
 * queuing more than one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;

[RequireComponent(typeof(ShowContextButton))]
public class GrabbableObject : MonoBehaviour, IGrabbable, IPressable, IKillable, IRestorable, IResidual
{
    [Header("Debug")]
    [SerializeField] private bool debug;

    [Header("Object Configuration")]
    public GameObject artObject;
    /// <summary>
    /// Explode's switch matches only the exact values crystalWhite and crystalBlack, so any other
    /// value, including a combined flag value, triggers no clone.
    /// </summary>
    [EnumFlag("Kind")] public ObjectKind kind;
    public bool alignPlayerForward;
    /// <summary>
    /// Passed to the clone delegates, together with the explosion position, for crystal kinds.
    /// </summary>
    [SerializeField] protected float value;

    [Header("Colision Configuration")]
    [SerializeField] private int damage = 1;
        
    [Header("Dropping Configuration")]
    [SerializeField] private bool resetRotation;
    [SerializeField] private bool canDestroyOnCollision;
    /// <summary>
    /// Compared against relative speed as squares: with 5, a hit at relative velocity (3,4,0) has
    /// sqrMagnitude 25, which is not below 25, so it counts as hard.
    /// </summary>
    [SerializeField] private float maxCollisionForce = 5f;
    [SerializeField] private GameObject fxParticlePrefab;

    [Header("Respawn Configutarion")]
    [SerializeField] private LayerMask playerLayer;
    [SerializeField] protected bool canReborn = true;
    [SerializeField] protected float rebornTime = 2f;
    /// <summary>
    /// Set back to true by Vanish and Reborn; otherwise it changes only through SetAvailable.
    /// </summary>
    [SerializeField] protected bool isAvailable = true;
        
    [Header("Sound Effects")]
    [EventRef] [SerializeField] protected string sfx_Kick;
    [EventRef] [SerializeField] protected string sfx_Explode;

    [Header("Events")] 
    [SerializeField] protected UnityEvent onGrabEvent;
    [SerializeField] protected UnityEvent onDestroyEvent;
    [SerializeField] protected UnityEvent onRespawnEvent;
        
    protected Transform parentFolder;
    protected Vector3 startPoint;
    /// <summary>
    /// Created only when canDestroyOnCollision is set and null otherwise; Explode uses it, and
    /// every caller of Explode in this class checks that flag first.
    /// </summary>
    protected ParticleSystem fxParticle;
    protected ShowContextButton contextButton;
    protected Rigidbody rb;
    protected bool grab;
    protected bool isInRebornTime = false;

    /// <summary>
    /// Set by ConfigureResidual so that Start does not capture the spawn data a second time when
    /// ConfigureResidual was called earlier.
    /// </summary>
    protected bool initialized = false;

    private PlayerMaster pm;

    public void ConfigureResidual()
    {
        // Drop, Vanish and checkpoint reloads reparent to this parent, and Reborn moves the object
        // back to this position.
        parentFolder = transform.parent;
        startPoint = transform.position;
        
        contextButton = GetComponent<ShowContextButton>();

        if (canDestroyOnCollision)
            fxParticle = Instantiate(fxParticlePrefab, transform).GetComponent<ParticleSystem>();

        initialized = true;
    }

    private void Start()
    {
        if (rb == null)
        {
            rb = GetComponent<Rigidbody>();
        }
        
        if(!initialized) ConfigureResidual();
        
        //This is a kind of callback
        Utils.SaveObjectState(savedState, out savedState, transform);
        // No reload handler exists until CheckForActives first fires and SaveCheckpointState adds
        // LoadCheckpointState to OnReload_Temporary.
        CheckpointManager.main.CheckForActives += SaveCheckpointState;
    }

    private void OnDestroy()
    {
        // Detaches from the manager's event so a destroyed object is not called at the next
        // checkpoint.
        CheckpointManager.main.CheckForActives -= SaveCheckpointState;
    }
    
    #region SaveObjectState Implementation
    private ObjectState savedState;
    private bool saved_Grab;
    private bool saved_IsInRebornTime;
    
    private void SaveCheckpointState()
    {
        if (debug) Debug.Log("[GrabbableObject] SaveCheckpointState()");
        // Captures the held and pending-respawn flags along with the transform, so
        // LoadCheckpointState can rebuild both.
        saved_Grab = grab;
        saved_IsInRebornTime = isInRebornTime;
        Utils.SaveObjectState(savedState, out savedState, transform);
        CheckpointManager.main.OnReload_Temporary += LoadCheckpointState;
    }
    
    private void LoadCheckpointState()
    {
        if (debug) Debug.Log("[GrabbableObject] LoadCheckpointState()");
        Utils.Load(savedState, transform);

        // An object that was held at checkpoint time is detached from the anchor and given physics
        // again; the grab flag itself is not reset here.
        if (saved_Grab)
        {
            transform.SetParent(parentFolder);
            rb.isKinematic = false;
            rb.detectCollisions = true;
        }

        // A respawn that was pending at checkpoint time runs immediately instead of waiting for
        // the Invoke delay.
        if (saved_IsInRebornTime) Reborn();
    }
    #endregion SaveObjectState Implementation
    
    public ObjectKind GetKind()
    {
        return kind;
    }
    
    #region IGrabbable implementation
    public System.Action onGrabCallback = null;
    public System.Action onThrowCallback = null;

    public virtual void Grab(Transform anchor)
    {
        // Stops coroutines such as TurnInKinect; Reborn calls queued by Invoke are not affected by
        // this.
        StopAllCoroutines();
        rb.detectCollisions = false;
        rb.isKinematic = true;
        rb.velocity = rb.angularVelocity = Vector3.zero;
        transform.SetParent(anchor);
        transform.localPosition = Vector3.zero;

        if (alignPlayerForward)
        {
            transform.rotation = anchor.rotation;
        }
        
        grab = true;
        contextButton.Deactivate();

        onGrabEvent.Invoke();

        // onGrabEvent fires first, then the code callback.
        if (onGrabCallback != null) onGrabCallback();
    }

    public virtual void Drop(Vector3 dir, float dropPower)
    {
        StopAllCoroutines();
        transform.SetParent(parentFolder);
        rb.detectCollisions = true;
        rb.isKinematic = false;
        rb.AddForce(dir * dropPower, ForceMode.Impulse);
        // The spin is equal on all three axes and scales with dropPower: with dropPower 10 and
        // Random.value 0.3, the angular velocity is (3,3,3).
        rb.angularVelocity = Vector3.one * (UnityEngine.Random.value * dropPower);

        if (resetRotation)
        {
            AlignRotation(rb);
        }
        
        contextButton.SetInterval(1.5f);

        grab = false;
        
        if (onThrowCallback != null) onThrowCallback();
    }

    //This is called when door opens and deletes them
    public void Vanish()
    {
        //In some cases, objects call Vanish while grabObject is still active and
        //the next player behavioral state has not been determine. 
        if (grab)
        {
            // The player is found by tag on first use and then cached.
            if (pm == null) pm = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerMaster>();  
            pm.ChangeState(pm.idleState);
        }
        
        transform.SetParent(parentFolder);
        // Deactivated rather than destroyed, so Restore can reactivate it and respawn it.
        gameObject.SetActive(false);
        isAvailable = true;
        grab = false;
        contextButton.SetInterval(1.5f);
    }

    public bool IsAvailable()
    {
        return isAvailable;
    }

    public void SetAvailable(bool value)
    {
        isAvailable = value;
    }
    #endregion
        
    #region IPressable implementation
    /// <summary>
    /// Always returns false; when the object is destructible, a press bursts it upward.
    /// </summary>
    public bool Press(IKillable attackOwner)   // Called from player
    {
        if(canDestroyOnCollision)
            Explode(Vector3.up);
        return false;
    }

    /// <summary>
    /// All arguments are ignored: any damage call bursts a destructible object, whatever the
    /// amount.
    /// </summary>
    public void ApplyDamage(int damage, Vector3 damageDir, ObjectKind kind)    // Called from enemy
    {
        if(canDestroyOnCollision)
            Explode(Vector3.up);
    }
    #endregion
        
    private void AlignRotation(Rigidbody rb)
    {
        // Dropping the y part keeps the heading but removes pitch and roll.
        Vector3 normalDir = transform.forward;
        normalDir.y = 0;
        rb.MoveRotation(Quaternion.LookRotation(normalDir));
        Debug.DrawRay(transform.position, normalDir, Color.red, 10f);
    }

    private void OnCollisionEnter(Collision col)
    {
        // Soft hits return here with no sound, no damage and no burst.
        if (col.relativeVelocity.sqrMagnitude < maxCollisionForce * maxCollisionForce)
            return; 
        RuntimeManager.PlayOneShot(sfx_Kick, this.transform.position);
        // Every hard hit damages an IKillable on the other collider, even when this object cannot
        // burst; the damage direction is opposite the first contact normal.
        var killable = col.collider.GetComponent<IKillable>();
        if (killable != null)
        {
            killable.ApplyDamage( damage, -col.contacts[0].normal, kind);
        }
            
        if (!canDestroyOnCollision)
            return;
        
        Explode(col.contacts[0].normal);
        Debug.DrawRay(col.contacts[0].point, col.contacts[0].normal, Color.red, 10f);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("DeadZone"))
        {
            // Freezes the body and hides the art; isInRebornTime stops repeated DeadZone entries
            // from queuing extra Reborn calls.
            rb.detectCollisions = false;
            rb.isKinematic = true;
            artObject.SetActive(false);
            if (!isInRebornTime)
            {
                Invoke("Reborn", rebornTime);
                isInRebornTime = true;
            }
        }
    }

    protected virtual void Explode(Vector3 dir)
    {
        // Freezes the body, fires onDestroyEvent, plays the particle aimed along dir and the
        // sound, queues Reborn when allowed, then for crystal kinds calls the clone delegate at
        // the current position.
        StopAllCoroutines();
        rb.detectCollisions = false;
        rb.isKinematic = true;
        rb.velocity = rb.angularVelocity = Vector3.zero;
        
        onDestroyEvent.Invoke();
        
        fxParticle.transform.rotation = Quaternion.LookRotation(dir);
        fxParticle.Play();

        RuntimeManager.PlayOneShot(sfx_Explode, this.transform.position);
        
        if (canReborn && !isInRebornTime)
        {
            Invoke("Reborn", rebornTime);
            isInRebornTime = true;
        }
        
        switch (kind)
        {
            case ObjectKind.crystalWhite:
                if (debug) Debug.Log("[GrabbableObject] White Clone delegate call");
                RaccooCloneMaster.OnActivateWhiteClone(transform.position, value);
                break;
            case ObjectKind.crystalBlack:
                if (debug) Debug.Log("[GrabbableObject] Black Clone delegate call");
                RaccooCloneMaster.OnActivateBlackClone(transform.position, value);
                break;
        }
    }

    RaycastHit[] results = new RaycastHit[10];
    public virtual void Reborn()
    {
        // Does nothing while the object is inactive in the hierarchy, which is why Restore
        // activates it first. The sphere cast starts 2 units above startPoint and sweeps 1.5 units
        // down with a 0.15 radius, covering the spawn column from +2 to +0.5. Any player-layer hit
        // retries after 1 second, repeating until the spot is clear.
        if (debug) Debug.Log("[GrabbableObject] Reborn()");
        
        if (!gameObject.activeInHierarchy) return;
        
        results = new RaycastHit[8];

        if (Physics.SphereCastNonAlloc(startPoint + new Vector3(0,2,0), 0.15f, Vector3.down, results, 1.5f, playerLayer) != 0)
        {
            if (debug) Debug.Log("[GrabbableObject] There's a player in the spawn place. Trying again in 1 second.");
            Invoke("Reborn", 1f);
            return;
        }
        
        // Rotation resets to identity, not to the rotation the object started with.
        transform.rotation = Quaternion.identity;
        transform.position = startPoint;
        if (rb != null)
        {
            rb.velocity = rb.angularVelocity = Vector3.zero;
            rb.detectCollisions = true;
            rb.isKinematic = false;
        }

        onRespawnEvent.Invoke();
        
        // The body is dynamic for 0.2 seconds so it can settle, then TurnInKinect freezes it.
        StartCoroutine(TurnInKinect(0.2f));
        isInRebornTime = false;
        isAvailable = true;
    }


    public void SetKinematic(bool value)
    {
        // Fetches the Rigidbody here as well, since this may be called before Start has cached it.
        if (rb == null) 
            rb = GetComponent<Rigidbody>();
        
        rb.isKinematic = value;
    }

    /// <summary>
    /// This allows to cariable rotates properly
    /// </summary>
    /// <param name="delay"></param>
    /// <returns></returns>
    protected IEnumerator TurnInKinect(float delay)
    {
        // Grab, Drop and Explode each cancel this through StopAllCoroutines before the delay ends.
        if (debug) Debug.Log("[GrabbableObject] TurnInKinect(float delay)");
        
        yield return new WaitForSeconds(delay);
        if(rb != null) rb.isKinematic = true;
    }
    
    // --------------------------
    // IRestorable implementaion
    //
    // Related with CheckPoints
    // --------------------------
    
    public void Restore()
    {
        if (debug) Debug.Log("[GrabbableObject] Restore()");
        // Reactivates the object first because Reborn returns early on an inactive object.
        gameObject.SetActive(true);
        Reborn();
    }

    private void LateUpdate()
    {
        // The context button is refreshed only while the object is not held; Grab deactivates it.
        if(grab)return;
        contextButton.LateUpdateState();
    }
}
