/*
 * Makes grabbable objects ride along with this trigger by parenting them to it on entry and
 * restoring their recorded parent on exit.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlatfObjectsTrigger : MonoBehaviour
{
    Dictionary<Collider, Transform> objs = new Dictionary<Collider, Transform>();

    private void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<IGrabbable>() == null) return;

        if (!objs.ContainsKey(other))
        {
            objs.Add(other, other.transform.parent);
        }
        other.transform.SetParent(transform);
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.GetComponent<IGrabbable>() == null) return;

        if (objs.ContainsKey(other))
        {
            // Restores only if the object is still parented here, so one grabbed away meanwhile
            // keeps its new parent.
            if (other.transform.parent == transform)
            {
                other.transform.SetParent(objs[other]);
            }
            objs.Remove(other);
        }
    }
}
