/*
 * Compares the active skin with a configured SkinID and fires one of two events, latching after
 * the first match; the latch is saved and restored along with checkpoints.
 */
using UnityEngine;
using UnityEngine.Events;

public class SkinChecker : MonoBehaviour
{

    [SerializeField] private SkinID compareSkin;
    [SerializeField] private UnityEvent onTrueEvent;
    [SerializeField] private UnityEvent onFalseEvent;

    public bool activated;
    public bool s_activated; //Saved state

    void Start()
    {
        //Subscibe State Recovery
        CheckpointManager.main.CheckForActives += SaveState;
        // SaveState copies the latch when the checkpoint manager polls for actives, and LoadState
        // restores it on a durable reload, so a match made after the last checkpoint is undone.
        CheckpointManager.main.OnReload_Durable += LoadState;
    }

    private void OnDestroy()
    {
        //Unsubscibe State Recovery
        CheckpointManager.main.CheckForActives -= SaveState;
        CheckpointManager.main.OnReload_Durable -= LoadState;
    }

    public void CompareSkin()
    {
        // Once matched, further calls do nothing; a mismatch fires onFalseEvent on every call
        // without latching.
        if (activated)
            return;

        if(compareSkin == SkinManager.activeSkin.id)
        {
            onTrueEvent.Invoke();
            activated = true;
        }else{
            onFalseEvent.Invoke();
        }
    }

    private void SaveState()
    {
        s_activated = activated;
    }

    private void LoadState()
    {
        activated = s_activated;
    }
}
