/*
 * Runs every rendered camera image through the assigned material, in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraEffect : MonoBehaviour
{
    public Material mat;
    private void OnRenderImage(RenderTexture src, RenderTexture dst)
    {
        if (mat != null) Graphics.Blit(src, dst, mat);
    }
}
