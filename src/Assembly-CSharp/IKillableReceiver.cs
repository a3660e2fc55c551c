/*
 * Relays damage to a linked IKillable object first, then fires onReceiveDamage when the damage
 * kind overlaps receiveDamageFrom.
 */
using UnityEngine;
using UnityEngine.Events;

public class IKillableReceiver : MonoBehaviour, IKillable
{
    public GameObject LinkedIKillable;
    public ObjectKind receiveDamageFrom;
    public UnityEvent onReceiveDamage;
    public void ApplyDamage (int damage, Vector3 damageDir, ObjectKind kind)
    {
        if (LinkedIKillable != null)
            LinkedIKillable.GetComponent<IKillable>().ApplyDamage(damage, damageDir, kind);

        // This is a bit overlap test; for example, kind 4 against mask 6 gives 4, so the event
        // fires.
        if (((int)kind & (int)receiveDamageFrom) > 0)
            onReceiveDamage.Invoke();
    }
}
