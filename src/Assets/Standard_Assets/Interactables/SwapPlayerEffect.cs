/*
 * Flies this effect object from one transform to another over travelTime seconds, facing along its
 * path. Travel particles play during the flight and finish particles on arrival, and a new
 * MoveFromTo call stops any flight in progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SwapPlayerEffect : MonoBehaviour
{
    [SerializeField] ParticleSystem fx_travel;
    [SerializeField] ParticleSystem fx_finish;

    private Coroutine co;

    public void MoveFromTo(Transform from, Transform to, float travelTime)
    {
        if (co != null)
        {
            StopCoroutine(co);
        }

        co = StartCoroutine(Move(from, to, travelTime));
    }

    private IEnumerator Move(Transform _from, Transform _to, float _travelTime)
    {
        float t = 0;

        gameObject.SetActive(true);

        var offset = Vector3.up * 0.5f;
        var dir = _to.position - transform.position;
        
        fx_travel.Play();

        while (t < 1)
        {
            // Both ends are read every frame, so moving targets are followed; the half-unit upward
            // offset applies to both.
            transform.position = Vector3.Lerp(_from.position + offset, _to.position + offset, t);
            
            dir = (_to.position + offset) - transform.position;
            transform.rotation = Quaternion.LookRotation(dir.normalized, Vector3.up);
            
            t += Time.deltaTime / _travelTime;
            yield return null;
        }
        
        transform.position = _to.position + offset;

        fx_travel.Stop();

        fx_finish.Play();
    }
}
