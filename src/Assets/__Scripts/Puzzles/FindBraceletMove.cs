/*
 * Plays a player pose with sound and particles: StartMove freezes the player and sets the
 * animator's bracelet flag and a dialogue audio snapshot, while FinishMove undoes them and raises
 * onFinishMoveEvent.
 */
using UnityEngine.Events;
using UnityEngine;

public class FindBraceletMove : MonoBehaviour
{
    [FMODUnity.EventRef] [SerializeField] private string sfx_foundBracelet = "";
    [SerializeField] private ParticleSystem fx_bracelet = null;
    [SerializeField] private UnityEvent onFinishMoveEvent = null;

    private Animator anim;
    private System.Collections.IEnumerator Start()
    {
        // Waits one frame before reading the player's animator; both moves need it, so they must
        // not run before then.
        yield return null;
        anim = Singleton<GameMaster>.main.player.anim;
    }

    public void StartMove()
    {
        Singleton<GameMaster>.main.StaticPlayer = true;
        anim.SetBool("bracelet", true);

        Singleton<AudioManager>.main.SetDialogueSnapshot(true);
        FMODUnity.RuntimeManager.PlayOneShot(sfx_foundBracelet, transform.position);
        fx_bracelet.Play();
    }
    public void FinishMove()
    {
        Singleton<AudioManager>.main.SetDialogueSnapshot(false);

        anim.SetBool("bracelet", false);
        Singleton<GameMaster>.main.StaticPlayer = false;
        onFinishMoveEvent.Invoke();
    }
}
