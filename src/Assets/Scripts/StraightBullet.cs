/*
 * A pooled projectile used by ShooterPlant. SetBullet(true) places and launches it, and
 * FixedUpdate moves it along its forward at speed. It explodes when its lifetime ends, on any
 * collision, on touching an "Enemy" trigger, or when pressed or jumped on. Exploding hides it,
 * plays effects and damages each IKillable found in damageRadius. It then stays reported as active
 * for another 0.5 s before the pool may reuse it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class StraightBullet : MonoBehaviour, IBullet, IPressable, IReceiveJumpCallback
{
    [SerializeField] private GameObject artObj = default;
    [SerializeField] private float speed = 1;
    [SerializeField] private float lifeTime = 10;
    [SerializeField] private float damageRadius = 2;
    [SerializeField] private GameObject fx_explosionPrefab;
    [SerializeField] private ParticleSystem fx_trail = default;
    [SerializeField] private LayerMask damageLayer;

    private ParticleSystem fx_explosion;

    private float willDestroyOn;
    private bool isActive;
    private Collider myCollider;
    private Rigidbody rb;
    private MyDelegate explosionShake;
    private Collider[] cols = new Collider[32];
    private Coroutine co;

    [FMODUnity.EventRef]
    [SerializeField] private string sfx_explosion = "";

    private void Start ()
    {
        // The lookups are repeated in SetBullet because ShooterPlant calls SetBullet right after
        // Instantiate, before Start has run.
        if (rb == null)
            rb = GetComponent<Rigidbody>();

        if (myCollider == null)
            myCollider = GetComponent<Collider>();

        // The explosion effect is a child of the bullet, so it plays wherever the bullet explodes.
        fx_explosion = Instantiate(fx_explosionPrefab, transform.position, Quaternion.identity, transform).GetComponent<ParticleSystem>();
        explosionShake = Singleton<CameraShake>.main.MediumShake;
    }
    private void Update ()
    {
        // The collider check stops a bullet that has already exploded from exploding again while
        // it waits out its 0.5 s.
        if (!isActive || !myCollider.enabled)
            return;

        if (Time.time > willDestroyOn)
        {
            isActive = false;
            ExplodeBullet();

            return;
        }
    }
    private void FixedUpdate()
    {
        if (!isActive || !myCollider.enabled)
            return;

        // speed is in units per second.
        rb.MovePosition(transform.position + transform.forward * (Time.deltaTime * speed));
    }

    private void OnCollisionEnter(Collision other)
    {
        ExplodeBullet();
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Enemy"))
        {
            ExplodeBullet();
        }
    }

    private delegate void MyDelegate(Transform t);

    public void SetBullet(bool value, Vector3 startPosition, Quaternion startRotation)
    {
        // Stops a pending TurnInactiveDelay so that a reused bullet is not marked inactive
        // mid-flight.
        if (co != null)
            StopCoroutine(co);

        artObj.SetActive(value);
        isActive = value;

        if (myCollider == null)
            myCollider = GetComponent<Collider>();

        myCollider.enabled = value;

        if (rb == null)
            rb = GetComponent<Rigidbody>();

        rb.isKinematic = !value;

        if (value)
        {
            transform.position = startPosition;
            transform.rotation = startRotation;
            willDestroyOn = Time.time + lifeTime;

            fx_trail.Play();
            
            // Clears velocity left from an earlier use, so only MovePosition moves the bullet.
            rb.velocity = rb.angularVelocity = Vector3.zero;
        }
    }


    public void ExplodeBullet()
    {
        myCollider.enabled = false;
        rb.isKinematic = true;
        artObj.SetActive(false);

        fx_explosion.Play();
        fx_trail.Stop();
        explosionShake(transform);
        Singleton<RumbleManager>.main.Explosion(transform);

        FMODUnity.RuntimeManager.PlayOneShot(sfx_explosion, transform.position);

        if (co != null)
            StopCoroutine(co);

        co = StartCoroutine(TurnInactiveDelay());

        //Check for damage
        cols = Physics.OverlapSphere(transform.position, damageRadius, (int)damageLayer);

        if (cols.Length < 1)
            return;

        IKillable kill = null;
        // Damage uses mushroom kind, the one ShooterPlant.ApplyDamage accepts; each collider found
        // is checked separately.
        for (int i = 0; i < cols.Length; i++)
        {
            kill = cols[i].GetComponent<IKillable>();

            if (kill != null)
            {
                kill.ApplyDamage(1, Vector3.zero, ObjectKind.mushroom);
            }
        }
    }

    System.Collections.IEnumerator TurnInactiveDelay()
    {
        yield return new WaitForSeconds(.5f);
        isActive = false;
    }

    public bool IsActive()
    {
        return isActive;
    }

    public bool Press(IKillable attackOwner)
    {
        ExplodeBullet();
        // Pressing the bullet explodes it and hits the presser back with counterAttack damage; the
        // method returns false.
        attackOwner.ApplyDamage(1, Vector3.zero, ObjectKind.counterAttack);

        return false;
    }    

    public void OnReceiveJump(Transform j_transform = null, IKillable j_killable = null)
    {
        ExplodeBullet();
    }
}
