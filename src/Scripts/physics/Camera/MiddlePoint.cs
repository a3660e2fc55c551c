/*
 * Moves this object each LateUpdate to the bounds center of the listed targets, or onto the single
 * target when there is only one; an empty list leaves it in place.
 */
using System.Collections.Generic;
using UnityEngine;

public class MiddlePoint : MonoBehaviour
{
    [SerializeField] private List<Transform> targets;
    // Update is called once per frame
    void LateUpdate()
    {
        if (targets.Count == 0) return;
        transform.position = GetMiddlePoint();
    }
    Vector3 GetMiddlePoint()
    {
        if (targets.Count == 1) return targets[0].position;
        
        Bounds bounds = new Bounds(targets[0].position, Vector3.zero);
        foreach (Transform t in targets) bounds.Encapsulate(t.position);

        return bounds.center;
    }
}
