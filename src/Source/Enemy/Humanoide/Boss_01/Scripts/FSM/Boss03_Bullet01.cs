/*
 * Moves a projectile that is placed by PlaceAndSetup. Setup snaps it above the ground, faces it
 * along the given direction and starts Entry, which shows the art and arms the projectile after a
 * delay. While armed, FixedUpdate moves it forward and Update turns it off once lifeTime has
 * passed. Hitting a non-ignored layer, or a trigger tagged Player, SecPlayer or Enemy, makes it
 * explode, which disables it and deals 1 damage to every IKillable within 1 unit.
 */
using System.Collections;
using UnityEngine;

public class Boss03Bullet01 : MonoBehaviour
{
    //Required Data
    public float speed { get; set; }
    public Vector3 direction { get; set; }

    [SerializeField]
    GameObject artObject;

    [SerializeField]
    LayerMask groundLayer;

    [SerializeField]
    LayerMask ignoreLayer;

    [SerializeField]
    ParticleSystem fxExplosion;

    [SerializeField]
    ParticleSystem fxTrail;

    [SerializeField]
    private float groundDistance = 0.5f;

    [SerializeField]
    private float lifeTime = 5f;

    private bool isActive = false;

    Coroutine co_move;

    Rigidbody rb;

    float vanishTime;

    private void Update()
    {
        if (isActive == false) { return; }

        if (vanishTime < Time.time) 
        {
            SetEnable(false);
        }
    }

    private void Awake() 
    {
        rb = GetComponent<Rigidbody>();
        // Moving the explosion effect out from under the projectile keeps it playing when
        // SetEnable(false) deactivates this GameObject.
        fxExplosion.transform.SetParent(transform.parent);
    }

    void FixedUpdate()
    {
        if (isActive == false) { return; }
        // Moves along transform.forward, set by MoveRotation in PlaceAndSetup; inside FixedUpdate,
        // Time.deltaTime gives the fixed step.
        rb.MovePosition(transform.position + transform.forward * (speed * Time.deltaTime));
    }

    private void OnCollisionEnter(Collision other)
    {
        // Shifting 1 by the layer index and masking tests whether that layer is in ignoreLayer.
        if ((1 << other.gameObject.layer & ignoreLayer) != 0) { return; }
        Explode();
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player") || other.CompareTag("SecPlayer") || other.CompareTag("Enemy"))
        {
            Explode();
            Debug.Log("HIT SOMEONE");
        }
    }

    void Explode()
    {
        SetEnable(false);
        fxExplosion.transform.position = transform.position;
        fxExplosion.Play();

        //Add damage radius
        Collider[] results = Physics.OverlapSphere(transform.position, 1.0f);

        if (results.Length < 1) { return; }

        IKillable enemy = null;

        for (int i = 0; i < results.Length; i++)
        {
            enemy = results[i].GetComponent<IKillable>();

            if (enemy != null)
            {
                // Every IKillable in the radius takes 1 damage with no direction, including
                // whatever was hit.
                enemy.ApplyDamage(1, Vector3.zero, ObjectKind.mushroom);
            }
        }
    }

    void SetEnable(bool value) 
    {
        isActive = value;
        artObject.SetActive(value);
        // Deactivating the GameObject also stops its Update and FixedUpdate until it is set up
        // again.
        gameObject.SetActive(value);

        if (value == true)
        {
            fxTrail.Play();
        }
        else
        {
            fxTrail.Stop();
        }
    }

    public void PlaceAndSetup(Vector3 _direction, float _speed, float _delay)
    {
        RaycastHit hit;

        // Casts down 10 units from 0.5 above the projectile on groundLayer; with no hit the
        // position is left as is.
        if (Physics.Raycast(transform.position + Vector3.up * 0.5f, Vector3.down, out hit, 10, groundLayer))
        {
            transform.position = hit.point + Vector3.up * groundDistance;
            Debug.DrawRay(hit.point, hit.normal, Color.red, 5.0f);

        }

        speed = _speed;
        // Clears any leftover motion from a previous use.
        rb.angularVelocity = rb.velocity = Vector3.zero;
        rb.MoveRotation(Quaternion.LookRotation(_direction, Vector3.up));

        if (co_move != null) { StopCoroutine(co_move); }

        co_move = StartCoroutine(Entry(_delay));

        // Lifetime counts from setup, so the entry delay uses part of it.
        vanishTime = Time.time + lifeTime;
    }

    /// <summary>
    /// Movement and the lifetime check start only once isActive is set after the delay; before that
    /// the art is shown but the projectile stays still.
    /// </summary>
    IEnumerator Entry(float delay)
    {
        artObject.SetActive(true);
        yield return new WaitForSeconds(delay);
        isActive = true;
        fxTrail.Play();
    }
}
