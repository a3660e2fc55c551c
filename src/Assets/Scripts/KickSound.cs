/*
 * Plays the kick sound at this object's position on every collision it enters.
 */
using FMODUnity;
using UnityEngine;

public class KickSound : MonoBehaviour
{
    [EventRef]
    [SerializeField]
    private string sfx_Kick;

    void OnCollisionEnter(Collision other)
    {
        RuntimeManager.PlayOneShot(sfx_Kick, transform.position);
    }
}
