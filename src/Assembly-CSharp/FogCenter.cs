/*
 * Copies this object's world position into the fog material's _Center vector every LateUpdate,
 * including in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class FogCenter : MonoBehaviour
{
    public Material fogMat;

    private void LateUpdate()
    {
        if (fogMat == null)
            return;
                
        fogMat.SetVector("_Center", transform.position);
    }
}
