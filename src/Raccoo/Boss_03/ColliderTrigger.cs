using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Raises its event the first time the player enters; the collider is disabled until ResetTrigger.
/// </summary>
[RequireComponent(typeof(Collider))]
public class ColliderTrigger : MonoBehaviour
{
    [SerializeField] private UnityEvent onTriggerEvent;

    private bool triggered;

    private void OnTriggerEnter(Collider other)
    {
        if (triggered || !other.CompareTag("Player"))
            return;

        triggered = true;
        // Disabling the collider as well as setting the flag stops further enter callbacks until
        // ResetTrigger turns both back.
        GetComponent<Collider>().enabled = false;
        onTriggerEvent.Invoke();
    }

    public void ResetTrigger()
    {
        triggered = false;
        GetComponent<Collider>().enabled = true;
    }
}
