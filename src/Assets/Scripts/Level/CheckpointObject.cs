/*
 * A checkpoint trigger that saves through CheckpointManager the first time the Player enters it.
 * Activation swaps the art from inactive to active and plays an optional sound and particles.
 * Unless this is the start point, it also shows a title and switches to the resave trigger. With
 * manual saving enabled, leaving and re-entering an active checkpoint shows a context button and
 * subscribes to the Y button; pressing it unsubscribes and saves again with its own sound and
 * particles. Respawn hides that button, drops the subscription and plays respawn particles.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using FMODUnity;

public class CheckpointObject : MonoBehaviour
{

    [Header("•Player Spawn Position")]
    public Transform spawnPosition;
    [SerializeField] private bool isStartPoint;

    [Header("•Art Configuration")]
    [SerializeField] private GameObject inactiveObj;
    [SerializeField] private GameObject activeObj;


    [Header("•Visual Effects")]
    [SerializeField] private ParticleSystem vfxParticles;
    [SerializeField] private ParticleSystem vfxResaveParticles;
    public ParticleSystem vfxRespawnParticles;

    [Header("•Sound Effects")]
    [FMODUnity.EventRef]
    [SerializeField] private string sfx_Checkpoint = "";
    [FMODUnity.EventRef]
    [SerializeField] private string sfx_CheckpointResave = "";

    [Header("•Manual Saving")]
    [SerializeField] private bool canSaveManually;
    [SerializeField] private GameObject contextButton;
    [SerializeField] private GameObject normalTrigger;
    [SerializeField] private GameObject resaveTrigger;

    [Header("Events")]
    [SerializeField] UnityEvent onActivateEvent;

    // PRIVATE -------
    private bool active = false;
    private bool canResave;
    private Coroutine coInput;



    void Start(){
        if (inactiveObj != null) inactiveObj.SetActive(true);
        if (activeObj != null) activeObj.SetActive(false);
        if (contextButton != null) contextButton.SetActive(false);
        if(resaveTrigger != null) {
            // Both triggers are swapped only when resaveTrigger is assigned, so normalTrigger must
            // be assigned whenever resaveTrigger is.
            normalTrigger.SetActive(true);
            resaveTrigger.SetActive(false);
        }
    }

    private void OnDestroy() {
        // Removes the Y button handler so the input callback no longer points at this object.
        // Removing a handler that was never added does nothing for a C# event.
        InputControl.current.Main.YButton.started -= YButtonAction;
    }


    void OnTriggerEnter(Collider other){
        if (!other.CompareTag("Player")) return;
        // Entering a checkpoint that is already active never saves from here. With manual saving,
        // the button is offered only once an earlier exit has set canResave.
        if (active) {
            if (!canSaveManually) return;
            if (canResave && (contextButton != null)){
                contextButton.SetActive(true);
                InputControl.current.Main.YButton.started += YButtonAction;               
            }
            return;
        }
        
        Activate();

    }


    void OnTriggerExit(Collider other) {
        if (!canSaveManually || !other.CompareTag("Player")) return;

        if (active) {
            if (canResave && (contextButton != null)) {
                MenuUtils.AnimExit(contextButton);
                InputControl.current.Main.YButton.started -= YButtonAction;
            }
            // The first exit after activation only sets canResave, so the button appears from the
            // next entry on. For example, the sequence activate, exit, enter shows the button.
            canResave = true;
            return;
        }
    }


    void Activate(){
        active = true;
        CheckpointManager.main.Save(this);
        onActivateEvent.Invoke();

        if(!sfx_Checkpoint.Equals(""))
            RuntimeManager.PlayOneShot(sfx_Checkpoint, transform.position);

        if (vfxParticles != null) vfxParticles.Play();
        if (inactiveObj != null) inactiveObj.SetActive(false);
        if (activeObj != null) activeObj.SetActive(true);

        // The start point stays on its normal trigger and shows no title.
        if (isStartPoint)
            return;

        if (Singleton<GameMaster>.main != null)
            Singleton<GameMaster>.main.ShowScreenTitle("CHECKPOINT", 2.5f);

        if (resaveTrigger != null) {
            normalTrigger.SetActive(false);
            resaveTrigger.SetActive(true);
        }

    }


    public void Respawn() {
        if (contextButton != null) {
            contextButton.SetActive(false);
            if (coInput != null) StopCoroutine(coInput);
            InputControl.current.Main.YButton.started -= YButtonAction;
        }

        if (vfxRespawnParticles != null) vfxRespawnParticles.Play();
    }


    private void YButtonAction(InputAction.CallbackContext callback) {
        InputControl.current.Main.YButton.started -= YButtonAction;
        Resave();
    }

    private void Resave() {
        CheckpointManager.main.Save(this);
        if (Singleton<GameMaster>.main != null)
            Singleton<GameMaster>.main.ShowScreenTitle("CHECKPOINT", 2.5f);
        MenuUtils.AnimExit(contextButton);

        if (!sfx_CheckpointResave.Equals(""))
            RuntimeManager.PlayOneShot(sfx_CheckpointResave, transform.position);

        if (vfxResaveParticles != null) vfxResaveParticles.Play();
    }

}
