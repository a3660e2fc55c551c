/*
 * Keeps this object's collider, and its renderer if present, off until
 * PowerUpManager.OnVisionStart fires, and turns them off again on OnVisionEnd. The surface can
 * thus be stood on and seen only while vision runs.
 */
using UnityEngine;

public class InvisibleSurfaceCollider : MonoBehaviour
{
    private Collider col;
    private Renderer rend;

    private void Start()
    {
        col = GetComponent<Collider>();
        rend = GetComponent<Renderer>();

        col.enabled = false;

        if (rend != null)
            rend.enabled = false;

        PowerUpManager.OnVisionStart += EnableCollider;
        PowerUpManager.OnVisionEnd += DisableCollider;
    }

    private void OnDestroy()
    {
        PowerUpManager.OnVisionStart -= EnableCollider;
        PowerUpManager.OnVisionEnd -= DisableCollider;
    }

    void EnableCollider()
    {
        col.enabled = true;

        if (rend != null)
            rend.enabled = true;
    }

    void DisableCollider()
    {
        col.enabled = false;

        if (rend != null)
            rend.enabled = false;
    }
}
