/*
 * Raises child PlatformStep components one by one and lowers them back in a repeating wave while
 * active. Update moves one step per interval and reverses at either end after a cycleInternval
 * pause, so the end step moves twice in a row. If the master is inactive at a checkpoint, Restore
 * is hooked to the temporary reload to reset all steps.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlatformStepsMaster : MonoBehaviour, IRestorable
{
    [SerializeField] private float stepUpInterval = 2f;
    [SerializeField] private float stepDownInterval = 0.5f;
    [SerializeField] private float cycleInternval = 2f;
    [SerializeField] private bool playOnStart;
    private bool isActive;

    private List<PlatformStep> steps = new List<PlatformStep>();

    private bool isGoingUp = true;
    private bool lastMoveUp = true;

    private float nextStep;
    private int index = 0;

    private void Start()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            PlatformStep s = transform.GetChild(i).GetComponent<PlatformStep>();
            if (s != null)
                steps.Add(s);
        }

        isActive = playOnStart;

        CheckpointManager.main.CheckForActives += CheckState;
    }
    private void OnDestroy()
    {
        CheckpointManager.main.CheckForActives -= CheckState;
    }
    public void SetActive(bool value)
    {
        isActive = value;
    }

    void Update()
    {
        if (!isActive)
            return;
        if (nextStep > Time.time)
            return;

        nextStep = Time.time + (isGoingUp ? stepUpInterval : stepDownInterval);
        steps[index].SetPlatform(isGoingUp);

        lastMoveUp = isGoingUp;

        // With three steps the order is 0, 1, 2 up, pause, 2, 1, 0 down, pause, then 0 up again;
        // at a turn the index stays, so the end step moves back.
        if (isGoingUp && index >= steps.Count - 1)
            isGoingUp = false;
        else if (!isGoingUp && index <= 0)
            isGoingUp = true;

        if (lastMoveUp == isGoingUp)
            index += isGoingUp ? 1 : -1;
        else
            nextStep = Time.time + cycleInternval;
    }

    public void RemoveFromCheckpoint() { CheckpointManager.main.OnReload_Temporary -= Restore; }

    private void CheckState()
    {
        // Only an inactive master is queued for restore.
        if (!isActive)
            CheckpointManager.main.OnReload_Temporary += Restore;
    }
    public void Restore()
    {
        isActive = false;
        isGoingUp = true;
        index = 0;

        for (int i = 0; i < steps.Count; i++)
            steps[i].ResetPlatform();
    }
}
