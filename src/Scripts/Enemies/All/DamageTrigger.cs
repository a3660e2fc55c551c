/*
 * Damages the player once when it enters this trigger, pushing along the flat direction from the
 * trigger to the player, then fires the serialized event.
 */
using UnityEngine;
using UnityEngine.Events;

public class DamageTrigger : MonoBehaviour
{
    [SerializeField]
    private UnityEvent callbackEvent = null;
    [SerializeField] 
    private int damage = 1;
    [EnumFlag("Damage Kind")]
    public ObjectKind damageKind;
    private PlayerMaster player = null;
    /// <summary>
    /// Set on entry and cleared when the player exits, so further player contacts deal no damage
    /// until the player has left.
    /// </summary>
    private bool onTrigger = false;
    private void OnTriggerEnter (Collider other)
    {
        if(!other.CompareTag("Player") || onTrigger) return;

        onTrigger = true;
        Vector3 direction = other.transform.position - transform.position;
        direction.y = 0;
        direction = direction.normalized;

        // The first player component found is cached and reused for later hits.
        if(player == null) player = other.GetComponent<PlayerMaster>();
        player.ApplyDamage(damage, direction, damageKind);

        callbackEvent.Invoke();
    }

    private void OnTriggerExit (Collider other)
    {
        if(!other.CompareTag("Player") || !onTrigger) return;
        onTrigger = false;
    }
}
