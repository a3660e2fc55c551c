/*
 * Each frame casts a ray up to 20 units down on layer and puts projector groundOffset above the
 * hit, or at this object if nothing is hit; the projector's active state follows this component's.
 */
using UnityEngine;

public class PlayerShadow : MonoBehaviour
{
    public float groundOffset = 0.02f;
    public LayerMask layer;
    public Transform projector;
    void LateUpdate()
    {
        RaycastHit hitInfo;
        if (Physics.Raycast(new Ray(transform.position, Vector3.down), out hitInfo, 20f, layer))
            projector.position = hitInfo.point + Vector3.up * groundOffset;
        else
            projector.position = transform.position;
    }
    private void OnDisable()
    {
        projector.gameObject.SetActive(false);
    }
    private void OnEnable()
    {
        if(projector != null)
            projector.gameObject.SetActive(true);
    }
}
