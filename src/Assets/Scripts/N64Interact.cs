/*
 * Plays a console-playing cutscene in which the player is moved to a set pose, takes the gamepad
 * and turns the TV on until they press back. Pressing A starts the intro: the camera, the player's
 * animation and the TimedActions coroutine, which links the gamepad and only then enables the back
 * button and the TV. Pressing B runs the outro in reverse and re-enables A at its end. The
 * playingAnimation flag is held from the start of the intro to the end of the outro, and it blocks
 * trigger enter and exit in between. _co holds the running sequence so that a new one stops the
 * old one first.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.InputSystem;
using FMOD.Studio;

public class N64Interact : ButtonInteractable
{
    [Header("•General Settings")]
    [SerializeField]
    private Transform playerActionPosition;

    [SerializeField]
    private GameObject gamepad;
    [SerializeField]
    private float linkGamepadDelay;
    [SerializeField]
    private float unlinkGamepadDelay;

    [Header("•TV Settings")]
    [SerializeField]
    private VideoPlayer videoPlayer;
    [SerializeField]
    private Material tvScreenMaterial;
    [SerializeField]
    private List<VideoClip> videos;
    [EventRef]
    [SerializeField]
    private string tvGameBG;

    [EventRef]
    [SerializeField]
    private string tvTurnOn;
    [EventRef]
    [SerializeField]
    private string tvTurnOff;

    [Header("•Cameras")]
    [SerializeField]
    private CameraPoint introCameraPoint;
    [SerializeField]
    private CameraPoint outroCameraPoint;

    bool isActive = false, playingAnimation = false;
    Coroutine _co;
    Vector3 gamepadOriginPos;
    Quaternion gamepadOriginRot;

    EventInstance e_tvBackground;
    ParameterInstance p_tvGame;

    void Start()
    {
        // The gamepad's starting pose is stored so that unlinking can return it to the console.
        gamepadOriginPos = gamepad.transform.localPosition;
        gamepadOriginRot = gamepad.transform.rotation;

        // The screen starts dark and is only lit by SetTV.
        tvScreenMaterial.SetColor("_EmissionColor", Color.black);

        e_tvBackground = RuntimeManager.CreateInstance(tvGameBG);
        e_tvBackground.getParameter("tvGame", out p_tvGame);

        // The same random index chooses the video clip and sets the tvGame audio parameter. For
        // example, rand 2 plays videos[2] with tvGame at 2.
        int rand = Random.Range(0, videos.Count);
        videoPlayer.clip = videos[rand];
        p_tvGame.setValue(rand);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // The looping background event is created in Start, so it is stopped and released here.
        e_tvBackground.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
        e_tvBackground.release();
    }

    protected override void OnTriggerEnter(Collider other)
    {
        if (playingAnimation)
            return;

        // Entering the trigger while carrying something does not offer the interaction.
        if (GameMaster.main.player.isGrabbing)
        {
            return;
        }

        base.OnTriggerEnter(other);
    }

    protected override void OnTriggerExit(Collider other)
    {
        if (playingAnimation)
            return;

        if (!other.CompareTag("Player") || !active) return;

        base.OnTriggerExit(other);
    }

    protected override void OnStartAction(InputAction.CallbackContext callback)
    {
        // Each handler unsubscribes itself and removes its prompt, so a press is only accepted
        // once. TimedActions adds the handler again later.
        InputControl.current.Main.AButton.started -= OnStartAction;
        ContextControl.main.Remove(actionStart, this.button);
        ButtonStartInteraction();
    }

    protected override void OnBackAction(InputAction.CallbackContext callback)
    {
        InputControl.current.Main.BButton.started -= OnBackAction;
        ContextControl.main.Remove(actionEnd, this.buttonBack);
        ButtonEndInteraction();
    }

    public override void ButtonStartInteraction()
    {
        // lastAction is set 2 seconds ahead on start and 1 second ahead on end.
        lastAction = Time.time + 2;
        isActive = true;
        StartAnimation();
        onStartInteractionEvent.Invoke();
    }

    public override void ButtonEndInteraction()
    {
        lastAction = Time.time + 1;
        isActive = false;

        onEndInteractionEvent.Invoke();
        GameMaster.main.player.anim.SetTrigger("stop_play_n64");
        CameraSystemManager.main.GetActiveCamera().EndShot(true);

        outroCameraPoint.StartShot();

        if (_co != null) StopCoroutine(_co);
        _co = StartCoroutine(TimedActions(false));
    }

    public void StartAnimation()
    {
        GameMaster.main.StaticPlayer = true;
        introCameraPoint.StartShot();
        // Root motion is on for the scripted animation and is turned off again in EndAnimation.
        // The player is snapped to the action pose before the trigger fires.
        GameMaster.main.player.anim.applyRootMotion = true;
        GameMaster.main.player.transform.position = playerActionPosition.position;
        GameMaster.main.player.transform.rotation = playerActionPosition.rotation;
        GameMaster.main.player.anim.SetTrigger("start_play_n64");

        playingAnimation = true;

        // A sequence already running is stopped first, so the intro and outro never run at the
        // same time.
        if (_co != null) StopCoroutine(_co);
        _co = StartCoroutine(TimedActions(true));

        Utils.ReportCustomEvent("start_play_n64");
    }

    public void EndAnimation()
    {
        GameMaster.main.player.anim.applyRootMotion = false;
        GameMaster.main.StaticPlayer = false;
        outroCameraPoint.EndShot(false);
        playingAnimation = false;
    }

    public void LinkGamepad(bool value)
    {
        if (value)
        {
            // The gamepad attaches to the hand with no offset, turned -90° about the X axis.
            GameMaster.main.player.LinkObjectToHand(gamepad.transform, Vector3.zero, 
                Quaternion.Euler(Vector3.right * -90));
        } else
        {
            GameMaster.main.player.UnlinkObjectToHand(gamepad.transform, transform,
                gamepadOriginPos, gamepadOriginRot);
        }
    }

    /// <summary>
    /// Intro: wait linkGamepadDelay, take the gamepad, wait 1.5 s, then enable B and turn the TV
    /// on. Outro: release the gamepad, wait 0.5 s, turn the TV off, wait unlinkGamepadDelay, then
    /// enable A and end the animation.
    /// </summary>
    IEnumerator TimedActions(bool isIntro)
    {
        if(isIntro)
        {
            yield return new WaitForSeconds(linkGamepadDelay);

            LinkGamepad(true);

            yield return new WaitForSeconds(1.5f);

            InputControl.current.Main.BButton.started += OnBackAction;
            ContextControl.main.Add(actionEnd, this.buttonBack);

            SetTV(true);

        } else
        {
            LinkGamepad(false);

            yield return new WaitForSeconds(.5f);

            SetTV(false);

            yield return new WaitForSeconds(unlinkGamepadDelay);

            InputControl.current.Main.AButton.started += OnStartAction;
            ContextControl.main.Add(actionStart, this.button);

            EndAnimation();
        }
    }

    public void SetTV(bool value)
    {
        if(value)
        {
            // White times 1.5 goes above 1 for the emission colour, so the lit screen is brighter
            // than plain white.
            tvScreenMaterial.SetColor("_EmissionColor", Color.white * 1.5f);

            videoPlayer.Play();

            e_tvBackground.start();
            RuntimeManager.PlayOneShot(tvTurnOn);
        } else
        {
            tvScreenMaterial.SetColor("_EmissionColor", Color.black);

            videoPlayer.Stop();
            // Stopping with fade-out lets the background audio die away, unlike the immediate stop
            // in OnDestroy.
            e_tvBackground.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            RuntimeManager.PlayOneShot(tvTurnOff);
        }
    }
}
