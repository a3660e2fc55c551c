/*
 * Interactable book that shows one page per configured saci. Start waits three frames, reads
 * LocalGameData, sorts the frame list and spawns one SacisBookFrame per entry. It chains each
 * page's CheckWasFound onto OnShowFrames, so ShowPanel(true) refreshes every page.
 * ButtonStartInteraction either plays the hidden dialogue when the pictures flag is unset, or
 * moves the camera and hooks the B button. While isActive, Update turns horizontal stick pushes
 * into page flips.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using FMODUnity;
using System.Collections;
using System.Collections.Generic;

public class UISacisBook : ButtonInteractable
{
    [Header("•Camera")]
    [SerializeField] private CameraPoint cameraPointShow;
    [SerializeField] private CameraPoint cameraPointHidden;

    [SerializeField] private List<SaciFrame> frames = new List<SaciFrame>();

    [Header("•UI Configuration")]
    [SerializeField] private GameObject panel;
    [SerializeField] private Transform framesHolder;
    [SerializeField] private GameObject framePrefab;

    [SerializeField] private DialogueRoot dialogueHidden;

    [Header("•SFX")]
    [SerializeField] [EventRef] private string sfx_flip = "";

    private bool changed;
    private bool isActive;
    private MyDelagate OnShowFrames;

    private float nextAction;

    float deadZone = 0.2f;
    float cooldown = 0.16f;

    private bool canShowPictures;
    private GameData gd;

    IEnumerator Start()
    {
        panel.SetActive(false);
        framePrefab.SetActive(false);

        yield return null;
        yield return null;
        yield return null;

        gd = GameMaster.main.LocalGameData;
        // The flag is read once here, so if it is set later in the same scene the book does not
        // see it until Start runs again.
        canShowPictures = (gd.gamebools_01 & (uint)GameBools01.BookSaciPictures) != 0;

        frames.Sort();

        for (int i = 0; i < frames.Count; i++)
        {
            GameObject go = Instantiate(framePrefab, framesHolder, false);
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            // The name uses the first-pack bit index plus one, shown as two digits.
            go.name = "Frame_" + (Utils.BitIndex((uint)frames[i].saciID) + 1).ToString("00");

            go.GetComponent<SacisBookFrame>().Setup(frames[i].saciPicture, (uint)frames[i].saciID, (uint)frames[i].saciID2);

            go.SetActive(true);

            OnShowFrames += go.GetComponent<SacisBookFrame>().CheckWasFound;
        }
    }

    private void Update()
    {
        if (!isActive || nextAction > Time.time)
            return;

        // changed latches after one flip and clears only when the stick returns inside the dead
        // zone, so a held push flips once. The squared test is abs(x) < deadZone without calling
        // Abs. On top of that, nextAction adds a 0.16 s cooldown after each flip.
        if (!changed)
        {
            if (InputControl.current.Main.Move.ReadValue<Vector2>().x > deadZone)
            {
                changed = true;
                ChangeFrame(1);
            }
        }
        if (!changed)
        {
            if (InputControl.current.Main.Move.ReadValue<Vector2>().x < -deadZone)
            {
                changed = true;
                ChangeFrame(-1);
            }
        }
        if (changed)
        {
            if ((InputControl.current.Main.Move.ReadValue<Vector2>().x * InputControl.current.Main.Move.ReadValue<Vector2>().x) < (deadZone * deadZone))
            {
                changed = false;
            }
        }
    }

    public void ShowPanel(bool value)
    {
        if (value)
        {
            OnShowFrames();
            panel.SetActive(true);
        }
        else
        {
            panel.AnimExit();
        }

        isActive = value;
        GameMaster.main.StaticPlayer = value;
    }

    private void ChangeFrame(int value)
    {
        nextAction = Time.time + cooldown;

        RuntimeManager.PlayOneShot(sfx_flip, transform.position);

        if (value > 0)
        {
            // Forward flips act on the last child of the holder, and backward flips act on child
            // 0.
            framesHolder.GetChild(framesHolder.childCount - 1).GetComponent<SacisBookFrame>().SendFront();
        }
        else if (value < 0)
        {
            framesHolder.GetChild(0).GetComponent<SacisBookFrame>().SendBack();
        }
        return;
    }

    protected override void OnStartAction(InputAction.CallbackContext callback)
    {
        // Unsubscribes first, so a single A press starts the interaction once.
        InputControl.current.Main.AButton.started -= OnStartAction;

        ContextControl.main.Remove(actionStart, button);
        ButtonStartInteraction();
    }

    public override void ButtonStartInteraction()
    {
        base.ButtonStartInteraction();

        if (!canShowPictures)
        {
            // Without the pictures flag the book only plays the hidden dialogue. When the dialogue
            // ends it closes the hidden shot and raises the end event; no back button or
            // static-player state is set on this path.
            DialogueManager.main.StartDialogue(dialogueHidden, () => {
                
                cameraPointHidden.EndShot();

                onEndInteractionEvent.Invoke();
            });
            cameraPointHidden.StartShot();
            return;
        }

        cameraPointShow.StartShot();

        // The player is held still until ButtonEndInteraction clears StaticPlayer.
        GameMaster.main.StaticPlayer = true;

        InputControl.current.Main.BButton.started += OnBackAction;
        ContextControl.main.Add(actionEnd, 3, buttonBack);
    }

    public override void ButtonEndInteraction()
    {
        base.ButtonEndInteraction();

        cameraPointShow.EndShot();

        GameMaster.main.StaticPlayer = false;

        ShowPanel(false);
    }

    private delegate void MyDelagate();


}
