/*
 * Counts defeated enemies reported through RemoveEnemy or RemoveEnemies. Once the count reaches
 * enemiesToDefeat, it marks itself revealed, can freeze the player for a camera shot, fires
 * OnDefeatAllEvent and plays a sound. When subscribed to the checkpoint manager, each
 * CheckForActives call that comes while still unrevealed snapshots the count and hooks Restore
 * onto OnReload_Temporary, so a reload rolls the count back and clears the revealed flag. Start
 * subscribes, waits one frame and then fires OnStartEvent.
 */
using UnityEngine;
using UnityEngine.Events;

public class OnDefeatEnemiesRevealer : MonoBehaviour
{
    [Header("•Configuration")]
    [SerializeField]
    private bool debug;
    [SerializeField]
    private bool freezePlayer = true;
    [SerializeField]
    private int enemiesToDefeat;
    [SerializeField]
    private CameraPoint cameraPoint;
    [SerializeField]
    private bool delayedRestore = false;

    [SerializeField, FMODUnity.EventRef]
    private string sfx_solve = "";

    [Header("•Events")]
    [SerializeField]
    private UnityEvent OnStartEvent;
    [SerializeField]
    private UnityEvent OnDefeatAllEvent;
    [SerializeField]
    private UnityEvent OnRestoreEvent;

    [SerializeField]
    private bool subscribeToCheckpoint = true;

    /// <summary>
    /// Set on reveal; while true, CheckEnemies does nothing until Restore or SetFinished clears it.
    /// </summary>
    private bool relevead;

    [SerializeField]
    private int enemiesDefeated;
    /// <summary>
    /// Snapshot of enemiesDefeated taken in CheckState and copied back on restore.
    /// </summary>
    private int s_enemiesDefeated;

    private System.Collections.IEnumerator Start()
    {
        if (subscribeToCheckpoint == true)
        {
            CheckpointManager.main.CheckForActives += CheckState;
        }

        yield return null;

        OnStartEvent.Invoke();
    }

    private void OnDestroy()
    {
        if (subscribeToCheckpoint == true)
        {
            CheckpointManager.main.CheckForActives -= CheckState;
        }
    }

    public void RemoveEnemy()
    {
        enemiesDefeated++;

        CheckEnemies();
    }

    public void RemoveEnemies(int value)
    {
        if (debug) UnityEngine.Debug.Log("[OnDefeatEnemiesRevealer] Remove enemies: " + value);

        enemiesDefeated += value;

        CheckEnemies();
    }

    private void CheckEnemies()
    {
        if (relevead)
        {
            return;
        }

        // The count has already been raised before this check, so a later call can still reveal if
        // the game state changes.
        if (
            GameMaster.main.state == _GameState.finished
            || GameMaster.main.state == _GameState.gameover
            )
        {
            return;
        }

        // With enemiesToDefeat 3, two RemoveEnemy calls leave the count at 2 and the third makes 3
        // >= 3 and reveals; a value of 0 reveals on the first call.
        if (enemiesDefeated >= enemiesToDefeat)
        {
            relevead = true;

            // The player is frozen only when a camera shot will run, because Callback, which
            // unfreezes, is reached only through that shot.
            if (freezePlayer && cameraPoint != null) GameMaster.main.StaticPlayer = true;

            if (cameraPoint != null)
            {
                cameraPoint.StartShot(Callback);
            }

            OnDefeatAllEvent.Invoke();

            if (!sfx_solve.Equals(""))
            {
                FMODUnity.RuntimeManager.PlayOneShot(sfx_solve, transform.position);
            }
        }
    }

    private void Callback()
    {
        if (freezePlayer) GameMaster.main.StaticPlayer = false;
    }

    private void CheckState()
    {
        // Restore is hooked only while unrevealed, so a reveal that happened before the checkpoint
        // survives reloads.
        if (relevead)
        {
            return;
        }

        CheckpointManager.main.OnReload_Temporary += Restore;

        // store amounts
        s_enemiesDefeated = enemiesDefeated;
    }

    private void Restore()
    {
        if (delayedRestore)
        {
            // The delayed path applies the same reset two frames later through DelayedRestore
            // instead of now.
            StartCoroutine(DelayedRestore());
            return;
        }

        relevead = false;

        enemiesDefeated = s_enemiesDefeated;

        OnRestoreEvent.Invoke();
    }

    /// <summary>
    /// Marks the revealer done or not without firing any event; true makes later enemy counts
    /// ignored.
    /// </summary>
    public void SetFinished(bool value)
    {
        relevead = value;
    }

    System.Collections.IEnumerator DelayedRestore()
    {
        // Wait a little (we are talking about 1 or 2 frames here)
        yield return null;
        yield return null;

        relevead = false;

        enemiesDefeated = s_enemiesDefeated;

        OnRestoreEvent.Invoke();
    }
}
