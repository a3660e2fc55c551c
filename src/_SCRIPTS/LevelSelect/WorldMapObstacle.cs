/*
 * Blocks a map path until the player has enough pieces and tiles. Entering the trigger opens
 * LevelSelectManager's obstacle panel, which compares the save's counts with MinPieces and
 * MinTiles; when both are met, confirming sets myID in the crossings bitmask, saves and starts
 * UnlockAction. Start tests the same bit, so an unlocked obstacle only replays its final event on
 * later loads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class WorldMapObstacle : MonoBehaviour
{
    [Header("•Obstacle Configurations")]
    public Crossings myID;
    [SerializeField] private int minPieces;
    [SerializeField] private int minTiles;

    // Cosas internas:
    [SerializeField] private Collider m_trigger;
    [SerializeField] private PlatformRise obstacleRune;

    [Header("•Unlock With Animation")]
    [SerializeField] private float totalEventTime;
    [SerializeField] private float startDelay;
    [SerializeField] private UnityEvent OnUnlockObstacleStartEvent, OnUnlockObstacleDelayedEvent, OnUnlockObstacleEndEvent;

    [Header("•Unlock without Animation")]
    [SerializeField] UnityEvent OnAlreadyUnlockedEvent;

    bool isActive;

    public int MinPieces { get => minPieces; }
    public int MinTiles { get => minTiles; }

    private void Start() {
        if ((LevelSelectManager.main.LocalGameData.crossings & (uint)myID) != 0)
            AlreadyUnlocked();
    }

    /// <summary>
    /// Realiza una animación para mostrar la plataforma al actualizar el local gamedata.
    /// </summary>
    public IEnumerator UnlockAction() {
        // Deshabilitar trigger para que no salga el menú anterior.
        m_trigger.enabled = false;

        // State Cutscene
        LevelSelectManager.main.state = LevelSelectManager._State.cutscene;

        OnUnlockObstacleStartEvent.Invoke();
        // The sequence lasts startDelay + totalEventTime, for example 1 + 2 = 3 s, while the
        // cutscene state keeps the player static.
        yield return new WaitForSeconds(startDelay);

        OnUnlockObstacleDelayedEvent.Invoke();
        obstacleRune.MoveDown();

        RumbleManager.main.StartRumble(RumbleManager.crossing);

        yield return new WaitForSeconds(totalEventTime);

        OnUnlockObstacleEndEvent.Invoke();
        // Invoked after the end event so both unlock paths leave the obstacle looking the same.
        OnAlreadyUnlockedEvent.Invoke();

        // State Play
        LevelSelectManager.main.state = LevelSelectManager._State.play;

    }

    public void AlreadyUnlocked() {
        OnAlreadyUnlockedEvent.Invoke();
    }

    private void OnTriggerEnter(Collider other) {

        // isActive pairs each panel opening with one closing and ignores repeated enters or exits.
        if (!other.CompareTag("Player") || isActive)
            return;

        isActive = true;
        LevelSelectManager.main.ShowObstaclePanel(this);
    }

    private void OnTriggerExit(Collider other) {
        if (!other.CompareTag("Player") || !isActive)
            return;

        isActive = false;
        LevelSelectManager.main.HideObstaclePanel();
    }

}
