/*
 * Turns incoming hits into a single UnityEvent. ApplyDamage fires it for a matching ObjectKind bit
 * or for damage of zero or less. Press fires it only when fromGroundPound is set, and
 * RemoteActivation fires it every time.
 */
using UnityEngine;
using UnityEngine.Events;

public class DamageReceiverEvent : MonoBehaviour, IKillable, IPressable
{
    public bool fromGroundPound = false;
    public ObjectKind receiveDamageFrom = ObjectKind.mushroom;
    public UnityEvent onReceiveDamage;

    public void ApplyDamage(int damage, Vector3 damageDir, ObjectKind kind)
    {
        // A non-matching kind still fires the event when damage is 0 or negative.
        if ((receiveDamageFrom & kind) <= 0)
        {
            if (damage > 0)
                return;
        }

        onReceiveDamage.Invoke();
    }

    public bool Press(IKillable attackOwner)
    {
        if (!fromGroundPound) return false;

        onReceiveDamage.Invoke();
        return false;
    }

    public void RemoteActivation()
    {
        onReceiveDamage.Invoke();
    }
}
