/*
 * A delayed area strike: Place moves and activates it, then Shot waits the given delay, plays the
 * shot effect and charging sound, waits explosionDelay, fades the sound out, shakes the camera,
 * plays the explosion and damages IKillables within radius. Start creates the charging sound
 * instance, which OnDestroy releases.
 */
using UnityEngine;
using PlayerInput = UnityEngine.InputSystem.PlayerInput;
using System.Collections;
using FMOD.Studio;
using FMODUnity;


public class Boss03Bullet03 : MonoBehaviour
{
    [SerializeField] private float radius = 1.25f;
    [SerializeField] private float explosionDelay = 1.4f;
    [SerializeField] private ParticleSystem fxShot;
    [SerializeField] private LayerMask damageLayer;
    [EventRef][SerializeField] private string sfxExplosion = "";
    [EventRef][SerializeField] private string sfxChaging = "";

    /// <summary>
    /// Reused buffer; any overlaps beyond 32 colliders are not reported.
    /// </summary>
    private Collider[] cols = new Collider[32];
    private WaitForSeconds explosionWait;
    private FMOD.Studio.EventInstance eCharging;

    void Start()
    {
        explosionWait = new WaitForSeconds(explosionDelay);
        eCharging = RuntimeManager.CreateInstance(sfxChaging);
    }

    void OnDestroy()
    {
        eCharging.release();
    }

    public void Place(Vector3 position, float delay)
    {
        transform.position = position;
        gameObject.SetActive(true);
        StartCoroutine(Shot(delay));
    }

    IEnumerator Shot(float delay)
    {
        yield return new WaitForSeconds(delay);
        fxShot.Play();
        eCharging.start();       

        yield return explosionWait;

        eCharging.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);       
        CameraShake.main.MediumShake(transform);
        RuntimeManager.PlayOneShot(sfxExplosion, transform.position);

        CastIKillables();
    }

    void CastIKillables()
    {
        // Collide includes trigger colliders in the search.
        int size = Physics.OverlapSphereNonAlloc(transform.position, radius, cols, damageLayer, QueryTriggerInteraction.Collide);

        for (int i = 0; i < size; i++)
        {
            // Each collider is checked on its own, so an object with two colliders in range gets
            // two damage calls.
            var ik = cols[i].GetComponent<IKillable>();
            if (ik != null)
                ik.ApplyDamage(1, Vector3.zero, ObjectKind.mushroom);        
        }        
    }
}
