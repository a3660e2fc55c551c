using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Clase responsable del manejo del shader de disolver caminos.
/// </summary>
public class TrackDissolver : MonoBehaviour
{
    [SerializeField] Renderer myTrack;
    [SerializeField] float startOffsetValue;
    [SerializeField] float finalOffsetValue;
    [SerializeField] float motionTime;

    Material mat;

    /// <summary>
    /// Coloca la textura en el valor inicial y oculta la ruta.
    /// </summary>
    public void HideTrack() {
        if (myTrack == null)
            return;
        
        // Renderer.material returns this renderer's own instance, so tracks sharing the asset are
        // not changed.
        mat = myTrack.material;

        Vector2 mat_offSet = mat.GetTextureOffset("_RampTex");
        mat_offSet.y = startOffsetValue;
        mat.SetTextureOffset("_RampTex", mat_offSet);
    }

    /// <summary>
    /// Revela la ruta animando la textura hasta el valor final.
    /// </summary>
    public void RevealTrack() {

        if (myTrack == null)
            return;

        mat = myTrack.material;
        StartCoroutine(RevealTrackEnum());
    }

    public void SetRevealed() {
        if (myTrack == null)
            return;

        mat = myTrack.material;

        Vector2 mat_offSet = mat.GetTextureOffset("_RampTex");
        mat_offSet.y = finalOffsetValue;
        mat.SetTextureOffset("_RampTex", mat_offSet);
    }

    /// <summary>
    /// t grows by deltaTime / motionTime each frame, and SmoothStep eases both ends. For example,
    /// motionTime 2 at 60 fps takes about 120 frames. The last loop step stops short of 1, so the
    /// final value is set after the loop.
    /// </summary>
    IEnumerator RevealTrackEnum() {
        float t = 0;
        Vector2 mat_offSet = mat.GetTextureOffset("_RampTex");
        while (t < 1f) {
            mat_offSet.y = Mathf.Lerp(startOffsetValue, finalOffsetValue, Mathf.SmoothStep(0, 1, t));
            mat.SetTextureOffset("_RampTex", mat_offSet);
            t += (Time.deltaTime / motionTime);
            yield return null;
        }

        mat_offSet.y = finalOffsetValue;
        mat.SetTextureOffset("_RampTex", mat_offSet);
    }
}
