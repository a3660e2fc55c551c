/*
 * Makes six FMOD snapshot instances in Awake from the serialized paths and sets itself as main.
 * Each Set...Snapshot call starts its snapshot for true and stops it with fade-out for false. Each
 * snapshot is separate, so several can run at once. OnDestroy stops all six before releasing the
 * instances.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class AudioManager : Singleton<AudioManager>
{
    [Header("FMOD Snapshots")]
    [EventRef, SerializeField]
    private string noMusicSnapshot = "snapshot:/NoMusic";

    [EventRef, SerializeField]
    private string pauseSnapshot = "snapshot:/Pause";

    [EventRef, SerializeField]
    private string battleSnapshot = "snapshot:/Battle";

    [EventRef, SerializeField]
    private string loadingSnapshot = "snapshot:/Loading";

    [EventRef, SerializeField]
    private string dialogueSnapshot = "snapshot:/Dialogue";

    [EventRef, SerializeField]
    private string underwaterSnapshot = "snapshot:/Underwater";

    /// <summary>
    /// One instance per snapshot path. Each is valid from Awake until OnDestroy releases it.
    /// </summary>
    private EventInstance s_noMusic, s_pause, s_battle, s_loading, s_dialogue, s_underwater;

    private void Awake()
    {
        main = this;

        s_noMusic = RuntimeManager.CreateInstance(noMusicSnapshot);
        s_pause = RuntimeManager.CreateInstance(pauseSnapshot);
        s_battle = RuntimeManager.CreateInstance(battleSnapshot);
        s_loading = RuntimeManager.CreateInstance(loadingSnapshot);
        s_dialogue = RuntimeManager.CreateInstance(dialogueSnapshot);
        s_underwater = RuntimeManager.CreateInstance(underwaterSnapshot);
    }

    private void OnDestroy()
    {
        // Stops every snapshot before the instances are released, so none is left running.
        ResetAllSnapshots();

        s_noMusic.release();
        s_pause.release();
        s_battle.release();
        s_loading.release();
        s_dialogue.release();
        s_underwater.release();
    }

    public void SetNoMusicSnapshot(bool value)
    {
        SetSnapshot(s_noMusic, value);
    }

    public void SetPauseSnapshot(bool value)
    {
        SetSnapshot(s_pause, value);
    }

    public void SetBattleSnapshot(bool value)
    {
        SetSnapshot(s_battle, value);
    }

    public void SetLoadingSnapshot(bool value)
    {
        SetSnapshot(s_loading, value);
    }

    public void SetDialogueSnapshot(bool value)
    {
        SetSnapshot(s_dialogue, value);
    }

    public void SetUnderwaterSnapshot(bool value)
    {
        SetSnapshot(s_underwater, value);
    }

    public void ResetAllSnapshots()
    {
        SetSnapshot(s_noMusic, false);
        SetSnapshot(s_pause, false);
        SetSnapshot(s_battle, false);
        SetSnapshot(s_loading, false);
        SetSnapshot(s_dialogue, false);
        SetSnapshot(s_underwater, false);
    }

    /// <summary>
    /// EventInstance is a handle struct, so the copy passed in still controls the same FMOD
    /// instance.
    /// </summary>
    private void SetSnapshot(EventInstance snapshot, bool value)
    {
        if (value)
            snapshot.start();
        else
            snapshot.stop(STOP_MODE.ALLOWFADEOUT);
    }
}
