/*
 * Sets itself as main in Awake and plays UI sounds as one-shot FMOD events from the serialized
 * paths.
 */
using UnityEngine;
using FMODUnity;

public class UISoundsManager : Singleton<UISoundsManager>
{
    [Header("FMOD Configuration")]
    [EventRef, SerializeField]
    private string buttonConfirmSfx = "event:/UI/ButtonConfirm", buttonChangeSfx = "event:/UI/ButtonChange";

    [EventRef, SerializeField]
    private string popUpSfx = "event:/UI/PopUp", popDownSfx = "event:/UI/PopDown";

    [EventRef, SerializeField]
    private string crossingActivationSfx = "event:/UI/CrossingActivation";

    private void Awake()
    {
        main = this;
    }

    public void PlayButtonConfirm()
    {
        PlayFmodEvent(buttonConfirmSfx);
    }

    public void PlayButtonChange()
    {
        PlayFmodEvent(buttonChangeSfx);
    }

    public void PlayPopUp()
    {
        PlayFmodEvent(popUpSfx);
    }

    public void PlayPopDown()
    {
        PlayFmodEvent(popDownSfx);
    }

    public void PlayCrossingActivation()
    {
        PlayFmodEvent(crossingActivationSfx);
    }

    private void PlayFmodEvent(string e)
    {
        // Fires the event once, and the caller keeps no handle to it.
        RuntimeManager.PlayOneShot(e);
    }
}
