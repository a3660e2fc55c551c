/*
 * Runs the opening sequence once per save. Start waits one frame. If the save flag marks the intro
 * as done, it hides the intro objects. Otherwise it shows the sleeping player, hides the real one,
 * starts the first camera shot and the cutscene, and mutes music. The cutscene calls
 * StartDialogueIntro. A "StartZoom" sentence switches to the end camera, and the dialogue's end
 * switches to the awake camera and wakes the sleeper. FinishIntro is called from outside; it
 * restores the player, saves the intro flag and brings the UI back.
 */
using UnityEngine;

public class GameIntro : MonoBehaviour
{
    [Header("•Preface")]
    [SerializeField] private Game_CutsceneIntro cutsceneIntro;

    [Header("•Cameras")]
    [SerializeField] private CameraPoint startCamera;
    [SerializeField] private CameraPoint endCamera;
    [SerializeField] private CameraPoint awakeCamera;

    [Header("•Player")]
    [SerializeField] private GameObject sleepingPlayerPrefab;

    [Header("•Dialogue")]
    [SerializeField] private DialogueRoot dialogueRoot;

    [Header("•Events")]
    [SerializeField] private UnityEngine.Events.UnityEvent onDialogueEndEvent;

    /// <summary>
    /// When true, the intro plays even if the save marks it as done.
    /// </summary>
    [SerializeField] private bool debug;
    private Animator playerAnim;

    private System.Collections.IEnumerator Start()
    {
        // Waits one frame before touching GameMaster and the save data.
        yield return null;

        // if already intro
        if (!debug && (GameMaster.main.LocalGameData.gamebools_01 & (uint)GameBools01.isIntroDone) > 0)
        {
            // Intro already done: only the intro objects are hidden and nothing else runs.
            sleepingPlayerPrefab.SetActive(false);
            cutsceneIntro.gameObject.SetActive(false);
            yield break;
        }

        playerAnim = sleepingPlayerPrefab.GetComponent<Animator>();

        // Keeps UI from showing during the intro; FinishIntro turns it back on.
        UIAnimated.showOnInitialize = false;

        sleepingPlayerPrefab.SetActive(true);
        GameMaster.main.HidePlayer = true;

        // shot
        startCamera.StartShot();

        // cutscene
        cutsceneIntro.gameObject.SetActive(true);
        // The cutscene reaches StartDialogueIntro through this callback.
        cutsceneIntro.SetupCallback(StartDialogueIntro);

        // sfx
        Singleton<AudioManager>.main.SetNoMusicSnapshot(true);
    }

    private void StartDialogueIntro()
    {
        // sfx
        Singleton<AudioManager>.main.SetNoMusicSnapshot(false);

        // The dialogue's end goes to DialogueEndCallback, and each sentence value goes to
        // SentenceCallback.
        DialogueManager.main.StartDialogue(dialogueRoot, DialogueEndCallback, false, SentenceCallback);
    }
    public void EndCameraSequence()
    {
        // Every camera switch here ends the active shot first, then starts the next one.
        CameraSystemManager.main.GetActiveCamera().FinishSequence();
    }

    private void DialogueEndCallback()
    {
        EndCameraSequence();
        awakeCamera.StartShot();

        playerAnim.SetTrigger("awake");

        onDialogueEndEvent.Invoke();
    }

    /// <summary>
    /// Only the exact value "StartZoom" triggers a change; other sentence values are ignored.
    /// </summary>
    private void SentenceCallback(string value)
    {
        if (value == "StartZoom")
        {
            EndCameraSequence();
            endCamera.StartShot();
        }

    }

    public void FinishIntro()
    {
        sleepingPlayerPrefab.SetActive(false);
        GameMaster.main.HidePlayer = false;

        EndCameraSequence();

        // save
        GameMaster.main.LocalGameData.gamebools_01 |= (uint)GameBools01.isIntroDone;
        // The bit is OR-ed into the field and saved, so later loads skip the intro.
        GameMaster.main.SaveGameData();

        // quick reset
        UIAnimated.showOnInitialize = true;
        // QuickView is invoked after re-enabling showOnInitialize to bring the UI back at once.
        UIAnimated.QuickView.Invoke();
    }
}
