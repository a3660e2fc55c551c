/*
 * Animates the blit material's _Cutoff between 0 and 1 over transitionTime seconds after a delay.
 * It enables the effect first and disables it once the value is back at 0.
 */
using UnityEngine;

public class CameraEffectCutoff : CameraEffect
{
    [SerializeField] private float transitionTime = 1.2f;

    public void CutOut(float delay)
    {
        mat.SetFloat("_Cutoff", 0f);
        enabled = true;
        StartCoroutine(Cutoff(1, delay));
    }
    public void CutIn(float delay)
    {
        mat.SetFloat("_Cutoff", 1f);
        enabled = true;
        StartCoroutine(Cutoff(0, delay));
    }
    private System.Collections.IEnumerator Cutoff(int dest, float delay)
    {
        yield return new WaitForSeconds(delay);
        float t = 0;
        while(t < 1f)
        {
            // Abs((1 - dest) - t) gives t when heading to 1 and 1 - t when heading to 0.
            mat.SetFloat("_Cutoff", Mathf.Abs((1 - dest) - t));
            t += Time.deltaTime / transitionTime;
            yield return null;
        }
        mat.SetFloat("_Cutoff", dest);
        if (dest == 0) enabled = false;
    }
}
