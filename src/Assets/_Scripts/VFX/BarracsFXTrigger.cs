/*
 * Plays a puff particle effect and a one-shot FMOD sound here whenever an Enemy-tagged collider
 * leaves the trigger.
 */
using UnityEngine;
using FMODUnity;

public class BarracsFXTrigger : MonoBehaviour
{
    [SerializeField] ParticleSystem fxParticle;

    [EventRef, SerializeField] string sfx_Puff;

    void OnTriggerExit(Collider other) 
    {
        if(!other.CompareTag("Enemy")) return;

        fxParticle.Play();
        RuntimeManager.PlayOneShot(sfx_Puff, transform.position);
    }
}
