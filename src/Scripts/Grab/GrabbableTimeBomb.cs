/*
 * Makes a grabbable bomb that explodes on a hard impact, on a press, on damage, or when its
 * countdown started by Grab runs out. Each explosion damages every IKillable collider within
 * damageRadius, then the bomb respawns at its recorded start position and rotation. Awake caches
 * components; Start records the spawn data, creates the particle effect and takes the same
 * checkpoint snapshot as GrabbableObject. The bomb tracks the triggers it is inside, and after an
 * explosion it tells each of them that this collider has left.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(ShowContextButton))]
public class GrabbableTimeBomb : MonoBehaviour, IGrabbable, IPressable, IKillable, IRestorable
{
    [Header("Object Configuration")]
    [SerializeField] private bool debug;
    public GameObject artObject;
    [EnumFlag("Kind")] public ObjectKind kind;
    
    [Header("Explosion Configuration")]
    [SerializeField] private int damage = 1;
    /// <summary>
    /// Gates impact, press and damage explosions only; a running timer still explodes the bomb when
    /// it ends.
    /// </summary>
    [SerializeField] private bool explodeOnImpact = true;
    [SerializeField] private float damageRadius = 1.5f;
    [SerializeField] private float maxCollisionForce = 5f;

    [Header("Dropping Configuration")]
    [SerializeField] private bool resetRotation;
    [SerializeField] private GameObject fxParticlePrefab;

    /// <summary>
    /// Layers checked by Reborn's sphere cast at the spawn point.
    /// </summary>
    [SerializeField] private LayerMask playerLayer;
    [Header("Respawn Configutarion")]
    public bool canReborn = true;
    /// <summary>
    /// When false, the respawned bomb stays dynamic instead of being frozen after 0.2 seconds.
    /// </summary>
    public bool turnInKinect = true;
    [SerializeField] private float rebornTime = 2f;
    private bool isAvailable = true;
    
    [Header("Timer")]
    [SerializeField] private bool isTimed;
    /// <summary>
    /// Seconds of scaled time that Timer counts down after each Grab when isTimed is set.
    /// </summary>
    [SerializeField] private float timer = 4f;
    
    [Header("Events")] 
    [SerializeField] private UnityEvent onDestroyEvent;
    [SerializeField] private UnityEvent onRespawnEvent;
    
    [Header("Sound Effects")]
    [EventRef] [SerializeField] private string sfx_Explosion;

    private Transform parentFolder;
    private Vector3 startPoint;
    private Quaternion startRotation;
    private ParticleSystem fxParticle;
    /// <summary>
    /// Holds colliders reported by OnTriggerEnter and not yet by OnTriggerExit, with no duplicates;
    /// Explode notifies and clears them.
    /// </summary>
    private List<Collider> triggersEntered = new List<Collider>();
    private Rigidbody rb;
    private ShowContextButton contextButton;
    private bool grab;

    private void Awake()
    {
        // Cached in Awake, so Grab and Drop work even if they are called before Start.
        contextButton = GetComponent<ShowContextButton>();
        rb = GetComponent<Rigidbody>();
    }

    private void Start()
    {
        parentFolder = transform.parent;
        startPoint = transform.position;
        startRotation = transform.rotation;
        // Always created, unlike in GrabbableObject, so every explosion path can use it;
        // fxParticlePrefab must be assigned.
        fxParticle = Instantiate(fxParticlePrefab, transform).GetComponent<ParticleSystem>();
        
        //This is a kind of callback
        Utils.SaveObjectState(savedState, out savedState, transform);
        CheckpointManager.main.CheckForActives += SaveCheckpointState;
    }
    
    private void OnDestroy()
    {
        CheckpointManager.main.CheckForActives -= SaveCheckpointState;
    }
    
    #region SaveObjectState Implementation
    private ObjectState savedState;
    private bool saved_Grab;
    
    private void SaveCheckpointState()
    {
        saved_Grab = grab;
        Utils.SaveObjectState(savedState, out savedState, transform);
        // Registers the reload handler, as GrabbableObject does; only the held flag is saved
        // alongside the transform.
        CheckpointManager.main.OnReload_Temporary += LoadCheckpointState;
    }
    
    private void LoadCheckpointState()
    {
        Utils.Load(savedState, transform);

        // A bomb held at checkpoint time is detached from the anchor and given physics again.
        if (saved_Grab)
        {
            transform.SetParent(parentFolder);
            rb.isKinematic = false;
            rb.detectCollisions = true;
        }
    }
    #endregion SaveObjectState Implementation

    
    public ObjectKind GetKind()
    {
        return kind;
    }

    #region IGrabbable implementation
    public void Grab(Transform anchor)
    {
        // Cancels a running Timer, so grabbing a timed bomb again restarts the full countdown.
        StopAllCoroutines();
        rb.detectCollisions = false;
        rb.isKinematic = true;
        rb.velocity = rb.angularVelocity = Vector3.zero;
        transform.SetParent(anchor);
        transform.localPosition = Vector3.zero;

        if (isTimed)
            StartCoroutine(Timer());
        
        grab = true;

        if (contextButton != null) contextButton.Deactivate();
    }

    public void Drop(Vector3 dir, float dropPower)
    {
        // No coroutines are stopped here, so a thrown timed bomb keeps counting down and can
        // explode in flight.
        transform.SetParent(parentFolder);
        rb.detectCollisions = true;
        rb.isKinematic = false;
        rb.AddForce(dir * dropPower, ForceMode.Impulse);
        rb.angularVelocity = Vector3.one * (UnityEngine.Random.value * dropPower);

        if (resetRotation)
        {
            AlignRotation(rb);
        }
        
        grab = false;
        
        if (contextButton != null) contextButton.SetInterval(1.5f);
    }

    //This is called when door opens and deletes them
    public void Vanish()
    {
        // Only reparents and deactivates; grab, isAvailable and any running timer are left as they
        // are.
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
    #endregion
        
    #region IPressable implementation
    public bool Press(IKillable attackOwner)   // Called from player
    {
        if(explodeOnImpact)
            Explode(Vector3.up);
        return false;
    }

    public void ApplyDamage(int damage, Vector3 damageDir, ObjectKind kind)    // Called from enemy
    {
        if(explodeOnImpact)
            StartCoroutine(ExplodeDelay(0.1f));
    }
    #endregion
    #region CollisionsAndTriggers
    private void AlignRotation(Rigidbody rb)
    {
        Vector3 normalDir = transform.forward;
        normalDir.y = 0;
        rb.MoveRotation(Quaternion.LookRotation(normalDir));
        if(debug)Debug.DrawRay(transform.position, normalDir, Color.red, 10f);
    }

    private void OnCollisionEnter(Collision col)
    {
        if (!explodeOnImpact)
            return;
        
        // The same squared threshold as GrabbableObject: 5 means a relative speed of at least 5.
        if (col.relativeVelocity.sqrMagnitude < maxCollisionForce * maxCollisionForce)
            return;
        
        if(debug)Debug.DrawRay(col.contacts[0].point, col.contacts[0].normal, Color.red, 10f);
        Explode(col.contacts[0].normal);
    }
    
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("DeadZone"))
        {
            rb.detectCollisions = false;
            // Reborn is queued every time a DeadZone is entered, even when canReborn is false.
            Invoke("Reborn", rebornTime);
        }
        
        // The DeadZone collider is tracked like any other trigger.
        if(!triggersEntered.Contains(other))
            triggersEntered.Add(other);
    }

    private void OnTriggerExit(Collider other)
    {
        if(triggersEntered.Contains(other))
            triggersEntered.Remove(other);
    }
    #endregion CollisionsAndTriggers
    private void RemoveTriggersEntered()
    {
        var myCol = GetComponent<Collider>();
        // Sends OnTriggerExit with this bomb's collider to each tracked collider's object;
        // DontRequireReceiver skips objects that have no such handler.
        for (int i = 0; i < triggersEntered.Count; i++)
        {

            triggersEntered[i].SendMessage("OnTriggerExit", myCol, SendMessageOptions.DontRequireReceiver);
        }
        
        triggersEntered.Clear();
    }


    #region Explosion
    private void Explode(Vector3 dir)
    {
        StopAllCoroutines();
        // Detaches from the anchor and clears grab, so a bomb that goes off in hand leaves the
        // player. The bomb's own collider is disabled before damage is applied.
        transform.parent = parentFolder;
        grab = false;
        GetComponent<Collider>().enabled = false;
        CastForIKillables();
        rb.detectCollisions = false;
        rb.isKinematic = true;
        rb.velocity = rb.angularVelocity = Vector3.zero;
        
        onDestroyEvent.Invoke();
        
        // The particle always faces up, whatever dir is passed in.
        fxParticle.transform.rotation = Quaternion.LookRotation(Vector3.up);
        fxParticle.Play();

        CameraShake.main.LargeShake(transform);
        RumbleManager.main.Explosion(transform);

        RuntimeManager.PlayOneShot(sfx_Explosion, transform.position);
        
        if (canReborn)
        { 
            Invoke("Reborn", rebornTime);
        }
   
        // Runs last, after the bomb's own collider has been disabled.
        RemoveTriggersEntered();
    }

    private void CastForIKillables()
    {
        var boxCollider = GetComponent<Collider>();
        // An object with several colliders in range receives ApplyDamage once for each of them;
        // the direction runs from the bomb centre to that collider's transform.
        foreach (var col in Physics.OverlapSphere(transform.position, damageRadius))
        {
            if (col == boxCollider)
                continue;
            
            var killable = col.GetComponent<IKillable>();
            if (killable == null)
                continue;
            
            killable.ApplyDamage(damage, col.transform.position - transform.position, kind);
        }
    }

    RaycastHit[] results = new RaycastHit[10];
    private void Reborn()
    {
        results = new RaycastHit[8];

        // Uses the same spawn-column check as GrabbableObject and retries every second while a
        // player is in the way.
        if (Physics.SphereCastNonAlloc(startPoint + new Vector3(0,2,0), 0.15f, Vector3.down, results, 1.5f, playerLayer) != 0)
        {
            if (debug) Debug.Log("[GrabbableObject] There's a player in the spawn place. Trying again in 1 second.");
            Invoke("Reborn", 1f);
            return;
        }
        
        transform.rotation = startRotation;
        transform.position = startPoint;
        rb.velocity = rb.angularVelocity = Vector3.zero;
        rb.detectCollisions = true;
        rb.isKinematic = false;
        // Re-enables the collider that Explode disabled.
        GetComponent<Collider>().enabled = true;
        
        onRespawnEvent.Invoke();

        if(turnInKinect)
            StartCoroutine(TurnInKinect(0.2f));
    }

    private IEnumerator Timer()
    {
        var timeLeft = timer;
        while (timeLeft > 0)
        {
            // Counts down by frame time: with timer 4 at 60 frames per second, it explodes after
            // about 240 frames.
            timeLeft -= Time.deltaTime;
            yield return null;
        }
        Explode(Vector3.up);
    }

    /// <summary>
    /// This allows to cariable rotates properly
    /// </summary>
    /// <param name="delay"></param>
    /// <returns></returns>
    private IEnumerator TurnInKinect(float delay)
    {
        yield return new WaitForSeconds(delay);
        // Freezes the respawned body once the delay has passed.
        rb.isKinematic = true;
    }
    
    private IEnumerator ExplodeDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        Explode(Vector3.up);
    }

    #endregion
    
    // --------------------------
    // IRestorable implementaion
    //
    // Related with CheckPoints
    // --------------------------
    #region Restorable
    public void Restore()
    {
        // Unlike GrabbableObject, this does not reactivate the object first.
        Reborn();
    }
    #endregion Restorable

    private void LateUpdate()
    {
        if(grab)return;
        // Refreshed only while the bomb is not held.
        if (contextButton != null)
            contextButton.LateUpdateState();
    }
}
