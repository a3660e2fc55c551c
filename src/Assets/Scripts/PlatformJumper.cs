/*
 * Launches a Player-tagged body with an impulse of throwDirection times throwPower once it has
 * stayed actionDelay seconds in the trigger. Leaving earlier cancels the throw.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlatformJumper : MonoBehaviour
{
    [SerializeField]
    private Vector3 throwDirection = Vector3.up;
    [SerializeField]
    private float throwPower = 5;
    [SerializeField]
    private float actionDelay = 0.2f;
    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;
        StartCoroutine("ThrowDelayed", other);
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;
        // Stopping by name cancels every pending ThrowDelayed on this component, including ones
        // for other colliders.
        StopCoroutine("ThrowDelayed");
    }

    private IEnumerator ThrowDelayed(Collider other)
    {
        yield return new WaitForSeconds(actionDelay);
        other.attachedRigidbody.AddForce(throwDirection * throwPower, ForceMode.Impulse);
    }
}
