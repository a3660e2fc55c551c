/*
 * Runs a scripted intro for an enemy on a bike: its public methods start the dialogue audio, the
 * escape animation and a barrier explosion. They also drop a chess table that is later swapped for
 * a collectible. A looping boss motif instance is created in Start, started when talking begins,
 * faded out at the explosion and released on destroy. Delayed steps go through Invoke by method
 * name, so renaming SwapChess or EndShake breaks them without a compile error.
 */
using FMODUnity;
using UnityEngine;

public class IntroEnemy : MonoBehaviour
{
    [Header("•Table Drop")]
    [SerializeField] private float swapDelay = 2f;
    [SerializeField] private GameObject chesstableToDrop;
    [SerializeField] private GameObject chesstableCollectible;

    [Header("Bike VFXs")]
    [SerializeField] private ParticleSystem startVFX;
    [SerializeField] private ParticleSystem runningVFX;

    [Header("•Explosion")]
    [SerializeField] private GameObject bombs;
    [SerializeField] private Shake explosionShake;

    [Header("SFX Conguration")]
    [EventRef, SerializeField] string sfx_StartTalk = "";
    [EventRef, SerializeField] string sfx_Escape = "";
    [EventRef, SerializeField] string sfx_Outro = "";
    [EventRef, SerializeField] string sfx_BossMotif = "";

    [Header("Events")]
    [SerializeField] UnityEngine.Events.UnityEvent onFinishIntroEvent;

    private FMOD.Studio.EventInstance e_motif;
    private Rigidbody chessRb;
    private Animator anim;

    #region Engine Methods
    private void Start()
    {
        anim = GetComponent<Animator>();
        bombs.SetActive(false);

        e_motif = RuntimeManager.CreateInstance(sfx_BossMotif);
    }


    private void OnDestroy()
    {
        e_motif.release();
    }
    #endregion

    public void ReleaseChess()
    {
        // Detaches the table and hands it to physics. Velocities are cleared first so the upward
        // impulse and the fixed spin start from rest.
        chessRb = chesstableToDrop.GetComponent<Rigidbody>();
        chesstableToDrop.transform.SetParent(null);
        chessRb.isKinematic = false;
        chessRb.velocity = chessRb.angularVelocity = Vector3.zero;
        chessRb.AddForce(Vector3.up * 4, ForceMode.Impulse);
        chessRb.angularVelocity = new Vector3(5, 2, 3);
        Invoke("SwapChess", swapDelay);

        // EndCutscene
        Debug.Log("Save Game bool");
        // ORs a bit into the saved flags and writes the save at once, so the intro's completion
        // persists even before SwapChess runs.
        Singleton<GameMaster>.main.LocalGameData.gamebools_01 |= 64;
        Singleton<GameMaster>.main.SaveGameData();


    }

    void SwapChess()
    {
        chesstableToDrop.SetActive(false);
        chesstableCollectible.SetActive(true);
        // onFinishIntroEvent fires only here, swapDelay seconds after ReleaseChess.
        onFinishIntroEvent.Invoke();
    }

    public void ExplodeBarrier()
    {
        // The endless shake has no end of its own; EndShake stops it 2.5 seconds later.
        Singleton<CameraShake>.main.StartEndlessShake(explosionShake);
        Invoke("EndShake", 2.5f);
        Singleton<RumbleManager>.main.StartRumble(RumbleManager.trincaTroncoIntro);
        Singleton<AudioManager>.main.SetDialogueSnapshot(false);
        e_motif.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
        
    }

    void EndShake()
    {
        Singleton<CameraShake>.main.StopEndlessShake();
    }

    public void StartTalkingAnimation()
    {
        Singleton<AudioManager>.main.SetDialogueSnapshot(true);
        e_motif.start();
        RuntimeManager.PlayOneShot(sfx_StartTalk, transform.position);

        string eventName = "enemy01_intro";
        Utils.ReportCustomEvent(eventName);
    }

    public void StartEscapeAnimation()
    {
        anim.SetTrigger("escape");
        RuntimeManager.PlayOneShot(sfx_Escape, transform.position);
        RuntimeManager.PlayOneShot(sfx_Outro, transform.position);
    }

    void StartEngine()
    {
        startVFX.Play();
        runningVFX.Play();
    }

    void ReleaseBombs()
    {
        bombs.SetActive(true);
    }

}
