/*
 * Drives a material's _Flick float: StartFlick runs one coroutine that sets it to 1, toggles it
 * for flickingTime seconds, then leaves it at 0, and calls made while one is running are ignored.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerDamageFlicker : MonoBehaviour
{
    [SerializeField] private float flickingTime = 1.5f;
    [SerializeField] private float flickingFreq = 20;

    public Material mat;

    Coroutine co = null;

    void Start()
    {
        mat.SetFloat("_Flick", 0);
    }

    void OnDisable()
    {
        if (co == null) return;
        mat.SetFloat("_Flick", 0);
        co = null;
    }

    public void StartFlick()
    {
        if (co == null)
            co = StartCoroutine(Flick());
    }

    IEnumerator Flick()
    {
        mat.SetFloat("_Flick", 1);

        float t = 0;
        // f is the toggle period: at 20 per second the value flips every 0.05 s, while t, scaled
        // by flickingTime, reaches 1 after 1.5 s.
        float f = 1 / flickingFreq;
        float lastFlick = Time.time;
        bool flick = false;
        while (t < 1)
        {
            if (lastFlick + f < Time.time)
            {
                mat.SetFloat("_Flick", flick ? 1 : 0);
                flick = !flick;
                lastFlick = Time.time;
            }
            t += Time.deltaTime / flickingTime;
            yield return null;
        }

        mat.SetFloat("_Flick", 0);
        co = null;
    }
}
