/*
 * Damages the first player-tagged collider that enters, through IKillable.ApplyDamage with a flat
 * direction from the trigger to the target, then invokes callbackEvent. The onTrigger latch blocks
 * further hits until an accepted collider leaves or ResetOnTrigger is called.
 */
using UnityEngine;
using UnityEngine.Events;

public class SecondaryPlayerDamageTrigger : MonoBehaviour
{
  [SerializeField] private int damage = 1;
  [SerializeField] private UnityEvent callbackEvent;

  [EnumFlag("Damage Kind")]
  public ObjectKind damageKind;

  private IKillable k;
  private bool onTrigger;

  private void OnTriggerEnter(Collider other)
  {
    if (!other.CompareTag("Player") && !other.CompareTag("SecPlayer") && !other.CompareTag("BlackRaccoo") && !other.CompareTag("WhiteRaccoo"))
      return;
    // With several accepted colliders inside, only the first to enter is hit, and the first to
    // leave re-arms the trigger.
    if (onTrigger) return;

    onTrigger = true;

    // The direction is horizontal only; a target directly above gives a zero vector.
    Vector3 _direction = other.transform.position - transform.position;
    _direction.y = 0f;
    _direction = _direction.normalized;

    k = other.GetComponent<IKillable>();

    if (k != null)
    {
      k.ApplyDamage(damage, _direction, damageKind);
    }

    // Invoked even when the collider has no IKillable.
    callbackEvent.Invoke();
  }

  private void OnTriggerExit(Collider other)
  {
    if (!other.CompareTag("Player") && !other.CompareTag("SecPlayer") && !other.CompareTag("BlackRaccoo") && !other.CompareTag("WhiteRaccoo"))
      return;
    if (!onTrigger) return;

    onTrigger = false;
  }

  public void ResetOnTrigger()
  {
    onTrigger = false;
  }
}
