/*
 * Tracks a group of puzzle tiles, gathered from remoteQBerts and from direct children, and fires
 * events as the group becomes all off, partly on or all on. Tiles report into actives: each
 * registers 0 when on and -1 when off, then adds +1 or -1 on each change, so actives is minus the
 * number of off tiles. At each checkpoint, an unsolved puzzle snapshots every tile's state and
 * subscribes RestorePuzzle, which rebuilds the tiles and the count from that snapshot on reload.
 */
using FMODUnity;
using System.Collections.Generic;
using UnityEngine;

public class QBertMaster : MonoBehaviour {
    [Header("Finish Event")]
    [SerializeField]
    private UnityEngine.Events.UnityEvent onFinishEvent;

    [Header("State Events")]
    [SerializeField]
    private UnityEngine.Events.UnityEvent onOneStateEvent;
    [SerializeField]
    private UnityEngine.Events.UnityEvent onMiddleStateEvent;
    [SerializeField]
    private UnityEngine.Events.UnityEvent onZeroStateEvent;

    [Header("Behaviour")]
    [SerializeField]
    private bool finishOnOneState = true;

    [SerializeField]
    private List<Transform> remoteQBerts = new List<Transform>();

    private List<IQBertFloor> floors = new List<IQBertFloor>();

    [Header("Checkpoint restore")]
    [SerializeField]
    private UnityEngine.Events.UnityEvent onRestoreEvent;

    [SerializeField] private List<bool> floorsSnapshot = new List<bool>();

    public int actives;
    private bool solved;
    private bool initialized;
    private _state state;

    private enum _state { none, zero, middle, one }

    [Header("Sound Effects")]
    [EventRef]
    [SerializeField]
    private string sfx_OnSolve;
    private void Start() {
        foreach(Transform t in remoteQBerts) {
            IQBertFloor floor = t.GetComponent<IQBertFloor>();
            if (floor != null) {
                floors.Add(floor);
                floor.SetMaster(this);
            }     
        }


        foreach (Transform t in transform) {
            IQBertFloor floor = t.GetComponent<IQBertFloor>();
            if (floor != null) {
                floors.Add(floor);
                floor.SetMaster(this);
            }
        }



        // Registration ran with initialized false, so only the sum built up. This call sets the
        // starting state without state events, though finishOnOneState can still call Finish if
        // every tile starts on.
        initialized = true;
        AddActive(0, false);

        CheckpointManager.main.CheckForActives += CheckIsSolved;
    }
    private void OnDestroy() {
        CheckpointManager.main.CheckForActives -= CheckIsSolved;
        CheckpointManager.main.OnReload_Temporary -= RestorePuzzle;
    }
    public void Finish() {
        foreach (IQBertFloor floor in floors)
            floor.Finish();

        solved = true;

        onFinishEvent.Invoke();

        FMODUnity.RuntimeManager.PlayOneShot(sfx_OnSolve);
    }
    /// <summary>
    /// Each branch fires only when the state changes. Example with 3 tiles and 1 starting on:
    /// actives is -2, which is the middle state. One more on gives -1, still middle, with no
    /// repeated event. The third gives 0, the one state, and with finishOnOneState it calls Finish.
    /// All off gives -3, which equals -floors.Count and is the zero state.
    /// </summary>
    public void AddActive(int i, bool executeEvents = true) {
        actives += i;

        if (!initialized) {
            return;
        }

        if (actives == 0 && state != _state.one) {
            state = _state.one;

            if (executeEvents)
                onOneStateEvent.Invoke();

            if (finishOnOneState) {
                Finish();
            }

        } else if (-actives == floors.Count && state != _state.zero) {
            state = _state.zero;

            if (executeEvents)
                onZeroStateEvent.Invoke();

        }  else if (state != _state.middle) {
            state = _state.middle;

            if (executeEvents)
                onMiddleStateEvent.Invoke();
        }
    }

    public void RemoveFromCheckpoint() {
        CheckpointManager.main.OnReload_Temporary -= RestorePuzzle;
    }

    /// <summary>
    /// A solved puzzle takes no snapshot and is not subscribed, so a reload leaves it solved.
    /// </summary>
    public void CheckIsSolved() {
        if (solved)
            return;

        CheckpointManager.main.OnReload_Temporary += RestorePuzzle;

        floorsSnapshot.Clear();
        foreach (IQBertFloor floor in floors)
            floorsSnapshot.Add(floor.GetState());
    }

    /// <summary>
    /// Clearing initialized lets the tiles' ResetFloor calls rebuild actives silently. State is
    /// left at none, so the next AddActive after the restore fires the matching state event.
    /// </summary>
    public void RestorePuzzle() {
        actives = 0;
        initialized = false;
        state = _state.none;

        for (int i = 0; i < floors.Count; i++) {

            // Tiles with no snapshot entry, as when no snapshot has been taken yet, reset to off.
            if (floorsSnapshot.Count > i) {
                floors[i].ResetFloor(floorsSnapshot[i]);
            } else {
                floors[i].ResetFloor(false);
            }

        }

        onRestoreEvent.Invoke();
        initialized = true;
    }


    /// <summary>
    /// Marks the puzzle solved and freezes the tiles without onFinishEvent or the solve sound.
    /// </summary>
    public void SetSolved() {
        foreach (IQBertFloor floor in floors) {
            floor.Finish();
        }

        solved = true;
    }

    /// <summary>
    /// Fires a state event by number without changing state: 0 is zero, 1 is middle and 2 is one.
    /// Other values do nothing.
    /// </summary>
    public void ExecuteState(int state) {
        switch (state) {
            case 0:
                onZeroStateEvent.Invoke();
                break;
            case 1:
                onMiddleStateEvent.Invoke();
                break;
            case 2:
                onOneStateEvent.Invoke();
                break;
        }
    }
}
