/*
 * Runs the wardrobe scene: a row of hangers for the skins the player owns, a choice screen for
 * browsing, and a confirm screen with a rotating podium. Start enables the matching hangers, lines
 * them up, puts the slider on the current skin and hooks A and B. Update then routes stick input
 * according to the state. A goes from choice to confirm, and from confirm it saves the skin and
 * leaves. B leaves from choice, or goes back from confirm to choice. inTransition is set by every
 * coroutine and blocks the buttons and browsing until the motion ends.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using System.Collections;
using System.Collections.Generic;

public class SkinChanger : MonoBehaviour
{
    [Header("•Behaviour")]
    [SerializeField] private string levelHomeSceneName;
    [SerializeField] private string level00SceneName;
    [SerializeField] private float hangerMoveTime = 0.4f;

    [Header("•Camera")]
    [SerializeField] private CameraPoint confirmCamera;

    [Header("•UI Panels")]
    [SerializeField] private GameObject panel_blackBG;
    [SerializeField] private GameObject panel_choice;
    [SerializeField] private GameObject panel_confirm;

    [Header("•Player Podium")]
    [SerializeField] private Transform podiumTransform;
    [SerializeField] private float rotateSpeed;
    [SerializeField] private AnimationCurve returnRotationCurve;

    [Header("•Hangers")]
    [SerializeField] private SkinManager playerSkinManager;
    [SerializeField] private GameObject hangersRoot;
    [SerializeField] private GameObject hangersSlider;
    [SerializeField] private float deadZone = 0.2f;

    [SerializeField] private List<SkinHanger> hangers = new List<SkinHanger>();
    [SerializeField] private float hangerDistance = 1.5f;
    [SerializeField] private float hangerYOffset = 4f;

    [Header("•UI Configuration")]
    [SerializeField] private Text skinLabel;
    [SerializeField] private Text skinSubtitleLabel;
    [SerializeField] private Text skinConfirmLabel;
    [SerializeField] private Text skinSubtitleConfirmLabel;

    private Animator podiumAnim;
    private myState state;
    private bool autoRotate = true;
    private enum myState
    {
        choiceScreen,
        confirmScreen
    }
    private Coroutine co;

    /// <summary>List with all the active skins for this level</summary>
    public List<SkinHanger> activeHangers = new List<SkinHanger>();

    /// <summary>
    /// Position of the selected hanger in activeHangers. Start sets it to the current skin's hanger
    /// and keeps the serialized value if none matches.
    /// </summary>
    [SerializeField] private int index;
    private bool inTransition;
    private SkinID activeSkinID;

    private IEnumerator Start()
    {
        panel_choice.SetActive(false);
        panel_confirm.SetActive(false);
        skinSubtitleLabel.text = skinSubtitleConfirmLabel.text = "";

        // One frame passes before GameMaster.main and the podium animator are read.
        yield return null;

        podiumAnim = podiumTransform.GetComponent<Animator>();

        GameMaster.main.state = _GameState.skinChanger;

        //Setup Hangers
        for (int i = 0; i < hangers.Count; i++)
        {
            hangers[i].gameObject.SetActive(false);

            //Check if this skin was found
            for (int k = 0; k < playerSkinManager.availableSkins.Count; k++)
            {
                // A hanger shows only when its id matches an owned skin. skinIndex keeps that
                // skin's position in availableSkins for the later SetSkin calls.
                if (playerSkinManager.availableSkins[k].id == hangers[i].id)
                {
                    hangers[i].gameObject.SetActive(true);
                    activeHangers.Add(hangers[i]);
                    hangers[i].skinIndex = k;
                }
            }
        }

        //Get the index of this Hanger (based on skin bynary id)
        activeHangers.Sort();
        for (int i = 0; i < activeHangers.Count; i++)
        {
            //Position active hangers
            activeHangers[i].transform.localPosition = -Vector3.forward * hangerDistance * i;

            if (activeHangers[i].id == SkinManager.activeSkin.id)
            {
                index = i;
                string thisClosetName = playerSkinManager.availableSkins[activeHangers[i].skinIndex].name;
                skinLabel.text = skinConfirmLabel.text = Lang.GetString(thisClosetName).ToUpper();

                if (Lang.ContainsString(thisClosetName + "_subtitle"))
                {
                    skinSubtitleLabel.text = skinSubtitleConfirmLabel.text = Lang.GetString(thisClosetName + "_subtitle");
                }
            }
        }
        //Set slider to last position
        hangersSlider.transform.localPosition = Vector3.forward * hangerDistance * index;

        panel_choice.SetActive(true);

        // Buttons are hooked only after setup, so A and B do nothing during the wait frame.
        InputControl.current.Main.AButton.started += AButtonAction;
        InputControl.current.Main.BButton.started += BButtonAction;
    }

    private void OnDestroy() {
        InputControl.current.Main.AButton.started -= AButtonAction;
        InputControl.current.Main.BButton.started -= BButtonAction;
    }

    private void Update()
    {
        switch (state)
        {
            case myState.choiceScreen:
                ChoiceCommands();
                return;

            case myState.confirmScreen:
                ConfirmCommands();
                return;
        }
    }

    private void AButtonAction(InputAction.CallbackContext callback)
    {
        if (inTransition) return;

        switch (state)
        {
            case myState.choiceScreen:
                ToggleScreen();
                return;

            case myState.confirmScreen:
                // Only this path saves the skin. B from the choice screen leaves with the
                // previewed skin applied but unsaved.
                playerSkinManager.SaveActiveSkin();
                StartCoroutine(CallScene());
                return;
        }
    }

    private void BButtonAction(InputAction.CallbackContext callback)
    {
        if (inTransition) return;

        switch (state)
        {
            case myState.choiceScreen:
                StartCoroutine(CallScene());
                return;

            case myState.confirmScreen:
                ToggleScreen();
                return;
        }
    }

    private void ChoiceCommands()
    {
        if (inTransition) return;

        float xInput = InputControl.current.Main.Move.ReadValue<Vector2>().x;

        // A held stick keeps browsing: each MoveSlider clears inTransition at its end and the next
        // frame starts another. This stops when index reaches either end of activeHangers.
        if (xInput > deadZone && index < activeHangers.Count - 1)
        {
            // StartCoroutine runs MoveSlider up to its first yield at once, so inTransition is
            // already true on the next frame.
            StartCoroutine(MoveSlider(1));
        }
        else if (xInput < -deadZone && index > 0)
        {
            StartCoroutine(MoveSlider(-1));
        }

        return;
    }

    //• SKIN CHANGE
    private void ConfirmCommands()
    {
        float x = InputControl.current.Main.Move.ReadValue<Vector2>().x;

        // Any nonzero x, even inside the dead zone, stops the 45 degrees per second spin until
        // GotoConfirmScreen resets autoRotate.
        if (autoRotate && ((x * x) > 0))
        {
            autoRotate = false;
        }

        if (autoRotate)
        {
            podiumTransform.Rotate(Vector3.up, 45 * Time.deltaTime);
        }
        else
        {
            // The manual turn is -x * rotateSpeed degrees per second, so pushing right turns the
            // podium the negative way about the up axis.
            podiumTransform.Rotate(Vector3.up, -x * rotateSpeed * Time.deltaTime);
        }

        return;
    }

    private void ToggleScreen()
    {
        Singleton<UISoundsManager>.main.PlayButtonConfirm();

        switch (state)
        {
            case myState.choiceScreen:
                // Stopping the running screen coroutine keeps two transitions from driving the
                // same transforms at once.
                if (co != null) StopCoroutine(co);
                co = StartCoroutine(GotoConfirmScreen());
                return;

            case myState.confirmScreen:
                if (co != null) StopCoroutine(co);
                co = StartCoroutine(GotoChoiceScreen());
                return;
        }
    }

    private IEnumerator MoveSlider(int step)
    {
        inTransition = true;
        Singleton<UISoundsManager>.main.PlayButtonChange();

        // index changes before the slide, while the label and the skin update only after it.
        index += step;

        float t = 0;
        Vector3 p0 = hangersSlider.transform.localPosition;
        Vector3 p1 = p0 + Vector3.forward * hangerDistance * step;

        CanvasGroup group = skinLabel.GetComponent<CanvasGroup>();
        skinSubtitleLabel.text = skinSubtitleConfirmLabel.text = "";

        while (t < 1)
        {
            hangersSlider.transform.localPosition = Vector3.Lerp(p0, p1, Mathf.SmoothStep(0, 1, t));

            // Label alpha is 1 at t = 0, 0.5 at t = 0.25, and 0 from t = 0.5 on, so the old name
            // fades out during the first half of the slide.
            group.alpha = Mathf.Clamp((1 - t) * 2 - 1, 0, 1);

            // t grows by deltaTime / hangerMoveTime, so with 0.4 the slide takes about 0.4 s. The
            // end position is then set exactly.
            t += Time.deltaTime / hangerMoveTime;
            yield return null;
        }

        hangersSlider.transform.localPosition = p1;

        //Set player skin
        string thisClosetName = playerSkinManager.availableSkins[activeHangers[index].skinIndex].name;
        skinLabel.text = skinConfirmLabel.text = Lang.GetString(thisClosetName).ToUpper();

        group.alpha = 1;

        if (Lang.ContainsString(thisClosetName + "_subtitle"))
        {
            skinSubtitleLabel.text = skinSubtitleConfirmLabel.text = Lang.GetString(thisClosetName + "_subtitle");
        }

        podiumAnim.SetTrigger("pop");
        playerSkinManager.SetSkin(playerSkinManager.availableSkins[activeHangers[index].skinIndex]);

        inTransition = false;
    }

    private IEnumerator GotoConfirmScreen()
    {
        inTransition = true;

        autoRotate = true;

        confirmCamera.StartShot();

        // The state switches at once, so Update runs ConfirmCommands during the rise.
        state = myState.confirmScreen;

        panel_choice.GetComponent<Animator>().SetTrigger("exit");

        float t = 0;
        bool panelSwap = false;

        Vector3 p0 = hangersRoot.transform.localPosition;
        Vector3 p1 = p0 + Vector3.up * hangerYOffset;

        while (t < 1)
        {
            hangersRoot.transform.localPosition = Vector3.Lerp(p0, p1, returnRotationCurve.Evaluate(t));

            // t grows by raw deltaTime, so both screen moves last about one second. The next panel
            // appears once t passes 0.4, which is checked after each yield.
            t += Time.deltaTime;
            yield return null;

            if (t > 0.4f && !panelSwap)
            {
                panelSwap = true;
                panel_confirm.SetActive(true);
            }
        }

        hangersRoot.transform.localPosition = p1;
        inTransition = false;
        yield break;
    }

    private IEnumerator GotoChoiceScreen()
    {
        inTransition = true;

        confirmCamera.EndShot();

        state = myState.choiceScreen;

        panel_confirm.GetComponent<Animator>().SetTrigger("exit");

        Quaternion rot0 = podiumTransform.rotation;
        Quaternion rot1 = Quaternion.identity;

        Vector3 p0 = hangersRoot.transform.localPosition;
        // Hangers return to the local origin rather than to where the rise started, and the podium
        // returns to identity rotation.
        Vector3 p1 = Vector3.zero;

        float t = 0;
        bool panelSwap = false;

        while (t < 1)
        {
            podiumTransform.rotation = Quaternion.Lerp(rot0, rot1, returnRotationCurve.Evaluate(t));
            hangersRoot.transform.localPosition = Vector3.Lerp(p0, p1, returnRotationCurve.Evaluate(t));

            t += Time.deltaTime;
            yield return null;

            if (t > 0.4f && !panelSwap)
            {
                panelSwap = true;
                panel_choice.SetActive(true);
            }
        }

        podiumTransform.rotation = rot1;
        hangersRoot.transform.localPosition = p1;
        inTransition = false;
        yield break;
    }

    IEnumerator CallScene()
    {
        // inTransition is never cleared here, so input stays blocked until the scene changes.
        inTransition = true;

        panel_blackBG.GetComponent<Animator>().SetTrigger("exit");
        if (panel_choice.activeInHierarchy) panel_choice.GetComponent<Animator>().SetTrigger("exit");
        if (panel_confirm.activeInHierarchy) panel_confirm.GetComponent<Animator>().SetTrigger("exit");

        GameMaster.main.cutoff.CutOut(0f);

        yield return new WaitForSeconds(1.2f);

        // The spawn-point flag picks the target scene: when it is set the scene is
        // level00SceneName, otherwise levelHomeSceneName.
        if ((GameMaster.main.LocalGameData.gamebools_01 & (uint)GameBools01.spawnPoint_skinChangerReturn) > 0)
        {
            Utils.CallScene(level00SceneName);
        }
        else
        {
            Utils.CallScene(levelHomeSceneName);
        }


        yield break;
    }
}
