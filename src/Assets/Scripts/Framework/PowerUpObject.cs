/*
 * Pickup that passes its PowerUp asset and value to the GameMaster and fires its inspector event.
 * If the asset is restorable, it calls Restore after restoreDelay plus value plus the inherited
 * respawnDelay seconds.
 */
using UnityEngine;

public class PowerUpObject : PickupableObject
{
    [Header("Power Up Configuration")]
    [SerializeField] private PowerUp _powerUp;
    [SerializeField] private float value;


    [SerializeField] UnityEngine.Events.UnityEvent onPickUpEvent;

    public override void OnPickupPowerUp()
    {
        Singleton<GameMaster>.main.UsePowerUp(_powerUp, gameObject, value);
        onPickUpEvent.Invoke();

        if (_powerUp.restorable)
        {
            Invoke("RestorePowerUp", _powerUp.restoreDelay + value + respawnDelay);
        }
    }

    void RestorePowerUp()
    {
        Restore();
    }
}
