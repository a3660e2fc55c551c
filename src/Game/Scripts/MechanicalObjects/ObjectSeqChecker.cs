/*
 * Solves a sequence puzzle once all child ObjectSeqComponent pads are active at the same time.
 * Start registers this checker as master of each child pad and counts objectsToActivate down by
 * one per pad. Each pad then adds 1 on activation and -1 on release. When the count returns to
 * zero, the activation event fires, the puzzle is finished and every pad is locked. Checkpoint
 * hooks save the finished flag and, on reload, restore an unsolved puzzle.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

using FMODUnity;

public class ObjectSeqChecker : MonoBehaviour
{
    [Header("•Start Events")]
    [SerializeField]
    UnityEvent onStartEvent;
    [SerializeField]
    UnityEvent onStartDelayedEvent;

    [Header("•Checker Events")]
    [SerializeField]
    UnityEvent onActivateEvent;
    [SerializeField]
    UnityEvent onRestoreEvent;

    [Header("•Sounds")]
    [EventRef, SerializeField]
    string sfx_solve = "";



    List<ObjectSeqComponent> objs = new List<ObjectSeqComponent>();

    int objectsToActivate;
    bool finished;



    /// <summary>
    /// The finished flag as captured at the last checkpoint check.
    /// </summary>
    bool s_finished;

    // CHECKPOINT METHODS:
    #region


    private void SaveState()
    {
        s_finished = finished;
    }

    private void LoadState()
    {
        // A puzzle solved at the checkpoint stays solved; otherwise finished is cleared and
        // onRestoreEvent runs.
        if (s_finished) return;

        finished = s_finished;
        onRestoreEvent.Invoke();
    }
    #endregion

    // Start is called before the first frame update
    IEnumerator Start()
    {
        objs.Clear();

        for (int i = 0; i < transform.childCount; i++)
        {
            ObjectSeqComponent sc = transform.GetChild(i).GetComponent<ObjectSeqComponent>();

            if (sc != null)
            {
                objs.Add(sc);
                sc.SetupMaster(this);
                // For example, three pads leave the count at -3, so three activations bring it to
                // zero.
                objectsToActivate--;
            }
        }

        // With no pads the count is already zero and the puzzle starts solved.
        if (objectsToActivate == 0)
        {
            finished = true;
        }

        onStartEvent.Invoke();

        yield return null; // necessary delay due StopLevel test

        onStartDelayedEvent.Invoke();

        // Subscribed after the delayed events, one frame after Start began.
        CheckpointManager.main.CheckForActives += SaveState;
        CheckpointManager.main.OnReload_Durable += LoadState;
    }

    private void OnDestroy()
    {
        if (CheckpointManager.main == null) return;

        CheckpointManager.main.CheckForActives -= SaveState;
        CheckpointManager.main.OnReload_Durable -= LoadState;
    }

    public void AddItem(int value)
    {
        // Once the puzzle is solved, later pad changes are ignored.
        if (finished) return;

        objectsToActivate += value;

        CheckActivation();
    }

    private void CheckActivation()
    {
        if (objectsToActivate != 0)
        {
            return;
        }

        // ACTIVATE
        onActivateEvent.Invoke();
        finished = true;

        // objs = objects to be solved
        for (int i = 0; i < objs.Count; i++)
        {
            objs[i].SetFinish(true);
        }

        // SFX
        if (!sfx_solve.Equals(""))
            RuntimeManager.PlayOneShot(sfx_solve, transform.position);
    }
}
