/*
 * Bullet contract: switch on or off at a start pose, and query whether active.
 */
using UnityEngine;

public interface IBullet
{
    void SetBullet(bool value, Vector3 startPosition, Quaternion startRotation);
    bool IsActive();
}
