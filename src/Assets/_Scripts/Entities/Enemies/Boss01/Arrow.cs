/*
 * Pooled projectile. SpawnAtAndSetForce places it, activates it and gives it an impulse.
 * LateUpdate turns the nose toward its motion and deactivates it once its lifetime passes. A hit
 * on an IKillable deals damage and hides the arrow, while other hits on the chosen layers leave it
 * stuck to the object. A jump on it or a press of it hurts the caller instead.
 */
using UnityEngine;
using FMODUnity;

public class Arrow : MonoBehaviour, IReceiveJumpCallback, IPressable
{
    [Header("•Collision")]
    [SerializeField] float maxLifeTime = 4f;
    [SerializeField] LayerMask collisionLayer;
    [SerializeField] Collider col;

    [Header("•Effects")]
    [SerializeField] ParticleSystem fx_impact;
    [SerializeField] TrailRenderer trail;
    [SerializeField] StudioEventEmitter emitter;
    [SerializeField, EventRef] string sfx_impact = "";
    Vector3 lastPos;
    Rigidbody rb;
    Transform m_parent;

    float lifeTime;

    void Awake() 
    {
        lastPos = transform.position;
        if(rb == null) rb = GetComponent<Rigidbody>();
        // The pool parent is remembered so a stuck arrow can be moved back under it.
        m_parent = transform.parent;
    }

    private void OnEnable() 
    {
        lastPos = transform.position;
        if(rb == null) rb = GetComponent<Rigidbody>();
        SetPhysics(true);

        // Undoes the parenting done when the arrow stuck to something.
        transform.SetParent(m_parent);    
    }

    private void LateUpdate() 
    {        
        // Blends 20% toward the travel direction each frame, so the arrow turns gradually along
        // its arc.
        if(lastPos != transform.position)
        {
            Vector3 newRot = transform.position - lastPos;
            newRot.Normalize();
            rb.MoveRotation(Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(newRot), 0.2f));
        }

        lastPos = transform.position;

        // lifeTime is set only by SpawnAtAndSetForce. An arrow enabled any other way still holds 0
        // or an old time and deactivates on its first LateUpdate.
        if(Time.time > lifeTime)
        {
            SetPhysics(false);
            gameObject.SetActive(false);
        }
    }

    public void SpawnAtAndSetForce(Vector3 _position, Quaternion _rotation, float _force)
    {
        transform.position = _position;
        transform.rotation = _rotation;

        SetPhysics(true);
        gameObject.SetActive(true);

        // The force is applied along the rotation just set, after physics is enabled, because a
        // kinematic body would ignore it.
        rb.AddForce(transform.forward * _force, ForceMode.Impulse);
        lifeTime = Time.time + maxLifeTime;
        emitter.Play();
    }

    private void OnCollisionEnter(Collision other)
    {
        // Layer mask test: a hit on layer 8 counts only if bit 256 is set in collisionLayer.
        if(((1 << other.gameObject.layer) & collisionLayer) == 0)
            return;
            
        // Freezes the arrow at the impact point so it can stay stuck.
        SetPhysics(false);
        if(fx_impact != null) fx_impact.Play();

        emitter.Stop();
        RuntimeManager.PlayOneShot(sfx_impact, transform.position);

        IKillable iKillable = other.gameObject.GetComponent<IKillable>();
        if(iKillable != null)
        {
            iKillable.ApplyDamage(1, Vector3.zero, ObjectKind.enemy);
            gameObject.SetActive(false);
        }
        else
        {
            // Parenting makes the stuck arrow follow the object it hit.
            transform.SetParent(other.transform);
        }
    }

    void SetPhysics(bool value)
    {
        // With physics off the body is kinematic, so neither gravity nor collisions move it.
        rb.isKinematic = !value;
        rb.useGravity = value;
        rb.detectCollisions = value;
        col.enabled = value;

        if(trail != null) trail.Clear();
    }

    public void OnReceiveJump(Transform j_transform = null, IKillable j_killable = null)
    {
        // Damage goes to the passed j_killable, so callers must pass one despite the null default.
        j_killable.ApplyDamage(1, Vector3.zero, ObjectKind.counterAttack);
        gameObject.SetActive(false);
    }

    public bool Press(IKillable attackOwner)
    {
        attackOwner.ApplyDamage(1, Vector3.zero, ObjectKind.counterAttack);
        gameObject.SetActive(false);

        return false;
    }
}
