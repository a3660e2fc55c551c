/*
 * Grabbed onto an anchor, dropped with a direction and power, vanished, with availability readable
 * and settable.
 */
using UnityEngine;

public interface IGrabbable
{
    ObjectKind GetKind();
    void Grab(Transform anchor);
    void Drop(Vector3 dir, float dropPower);
    void Vanish();
    bool IsAvailable();
    void SetAvailable(bool value);
}
