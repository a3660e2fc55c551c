/*
 * Takes damage as an amount, a direction and the ObjectKind of the attack.
 */
using UnityEngine;

public interface IKillable
{
    void ApplyDamage(int damage, Vector3 damageDir, ObjectKind kind);
}
