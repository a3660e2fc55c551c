/*
 * Collectible that applies an effect when a player-tagged collider enters its trigger. The effect
 * is chosen by pickupKind: health, breath, coins, stamina or a virtual power-up hook. Every
 * accepted pickup plays the child particle effect and onPickupEvent, marks the object caught, and,
 * if respawn is set, schedules Restore after respawnDelay. Restore is also tied to checkpoint
 * reloads: at each checkpoint, Check subscribes Restore only while the object is not caught, so
 * pickups that were still uncollected at the checkpoint come back on reload. The triggered flag
 * allows one pickup per stay inside the trigger and is cleared again on exit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PickupableObject : MonoBehaviour, IRestorable {
    [SerializeField]
    private bool respawn;

    public bool normalizeGroundDistance = true;
    [SerializeField]
    private bool subscribeToCheckpoint = true;
    [SerializeField]
    protected float respawnDelay = 5;
    [SerializeField]
    private int objectValue = 1;

    [SerializeField]
    private UnityEngine.Events.UnityEvent onPickupEvent;
    [SerializeField]
    private UnityEngine.Events.UnityEvent onRestoreEvent;

    [SerializeField]
    private PickupKind pickupKind;

    /// <summary>
    /// Set once a pickup is applied. Check reads it to decide on checkpoint restore, and Restore
    /// clears it.
    /// </summary>
    private bool caught;
    private Coroutine co;
    /// <summary>
    /// Blocks repeat pickups while a player collider stays inside. OnTriggerExit or Restore clears
    /// it.
    /// </summary>
    private bool triggered;

    [SerializeField]
    private GameObject fxParticlePrefab;
    private ParticleSystem fxParticle;

    /// <summary>
    /// Places the object 0.5 units above the first surface hit within 3 units straight down. If
    /// nothing is hit, the object is left where it is.
    /// </summary>
    public void SetGroundDistance() {
        RaycastHit hit;
        if (Physics.Raycast(transform.position, Vector3.down, out hit, 3.0f)) {
            transform.position = hit.point + Vector3.up * 0.5f;
        }
    }

    private void Awake() {
        // Spawns the effect prefab as a child so it follows the object. The prefab must carry a
        // ParticleSystem.
        fxParticle = Instantiate(fxParticlePrefab, transform).GetComponent<ParticleSystem>();
    }
    private void Start() {
        if (subscribeToCheckpoint)
            CheckpointManager.main.CheckForActives += Check;
    }
    /// <summary>
    /// Runs when a checkpoint is taken. Only objects not yet caught get Restore on the reload
    /// event.
    /// </summary>
    public void Check() {
        if (!caught)
            CheckpointManager.main.OnReload_Temporary += Restore;
    }
    public void Restore() {
        if (co != null)
            StopCoroutine(co);

        onRestoreEvent.Invoke();
        caught = false;
        triggered = false;
    }

    private void OnTriggerEnter(Collider other) {
        // Falling into a dead zone just disables the object, ahead of the triggered check.
        if (other.CompareTag("DeadZone")) {
            gameObject.SetActive(false);
            return;
        }

        if (triggered)
            return;

        if (!other.CompareTag("Player") && !other.CompareTag("PlayerCollider") && !other.CompareTag("SecPlayer") && !other.CompareTag("BlackRaccoo") && !other.CompareTag("WhiteRaccoo"))
            return;

        triggered = true;

        PlayerPru PP = null;
        switch (pickupKind) {
            case PickupKind.health:
                if (GameMaster.main.state == _GameState.secPlayer) {
                    PP = other.GetComponent<PlayerPru>();
                    if (PP != null) {
                        RumbleManager.main.StartRumble(RumbleManager.highPulse);
                        // A false return refuses the pickup: no effect, event or respawn follows,
                        // and triggered stays set until the collider leaves.
                        if (!PP.AddHealth(objectValue))
                            return;
                    }
                } else {
                    // At 6 or more health the pickup is refused with a health bar pop and a sound,
                    // so the object stays available.
                    if (GameMaster.main.Health >= 6) {
                        HealthBar.Pop();

                        GameMaster.main.sfx.PlayHealFull();
                        return;
                    }

                    GameMaster.main.AddHealth(objectValue);
                    RumbleManager.main.StartRumble(RumbleManager.highPulse);
                }
                break;
            case PickupKind.breath:
                GameMaster.main.breathBar.ResetBreath();
                GameMaster.main.sfx.PlayAirBubble();
                RumbleManager.main.StartRumble(RumbleManager.highPulse);
                break;
            case PickupKind.coin:
                GameMaster.main.AddCoins(objectValue);
                break;
            case PickupKind.powerUp:
                OnPickupPowerUp();

                break;
            case PickupKind.pruSeed:
                PP = other.GetComponent<PlayerPru>();
                if (PP != null) {
                    PP.ResetStamina();
                    RumbleManager.main.StartRumble(RumbleManager.highPulse);
                }

                GameMaster.main.sfx.PlayPruSeed();

                break;
        }

        fxParticle.Play();


        onPickupEvent.Invoke();

        caught = true;
        // Restarting the timer cancels any pending respawn, so Restore runs once, respawnDelay
        // after the latest pickup.
        if (respawn) {
            if (co != null)
                StopCoroutine(co);

            co = StartCoroutine(Respawn());
        }

    }
    private void OnTriggerExit(Collider other) {
        if (!triggered)
            return;

        if (!other.CompareTag("Player") && !other.CompareTag("PlayerCollider") && !other.CompareTag("BlackRaccoo") && !other.CompareTag("WhiteRaccoo") && !other.CompareTag("SecPlayer"))
            return;

        triggered = false;
    }

    private IEnumerator Respawn() {
        yield return new WaitForSeconds(respawnDelay);

        Restore();
    }

    public virtual void OnPickupPowerUp() { }
    /// <summary>
    /// page, chessLow and chessHigh have no case in the switch, so they only get the shared effect,
    /// event and respawn.
    /// </summary>
    enum PickupKind {
        health,
        breath,
        coin,
        page,
        chessLow,
        chessHigh,
        powerUp,
        pruSeed
    }
}
