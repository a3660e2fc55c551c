/*
 * Starts a camera point when the player or secondary player enters this trigger and ends it when
 * they leave, counting overlapping colliders per tag.
 */
using UnityEngine;

public class CameraPointTrigger : MonoBehaviour
{
    public CameraPoint cameraPoint;
    public bool breakSequenceOnExit;
    [SerializeField] int triggersIn;
    [SerializeField] int secTriggersIn;

    void OnTriggerEnter(Collider other)
    {
        // Post-increment: a shot starts only when the count was zero before this entry.
        if (other.CompareTag("Player") && triggersIn++ <= 0) cameraPoint.StartShot();
        if (other.CompareTag("SecPlayer") && secTriggersIn++ <= 0) cameraPoint.StartShot();
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player") && --triggersIn <= 0) cameraPoint.EndShot(breakSequenceOnExit);
        if (other.CompareTag("SecPlayer") && --secTriggersIn <= 0) cameraPoint.EndShot(breakSequenceOnExit);
    }
}
