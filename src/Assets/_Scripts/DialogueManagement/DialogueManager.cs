using System;
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Shows a dialogue one sentence at a time on its panel; A goes to the next one.
/// </summary>
public class DialogueManager : Singleton<DialogueManager>
{
    [Header("•Panel")]
    [SerializeField] private GameObject panel;
    [SerializeField] private Text sentenceLabel;

    private Coroutine co;
    private bool next;
    private bool frozen;
    private Action endCallback;

    void Awake()
    {
        // The singleton instance is assigned here, so StartDialogue must not be called before
        // Awake.
        main = this;
        panel.SetActive(false);
    }

    public void StartDialogue(DialogueRoot root, Action onEndCallback = null, bool staticPlayer = true, Action<string> onSentenceCallback = null)
    {
        // a new dialogue replaces the one showing, which ends as it would: the player it froze is let go and its
        // end callback runs (that callback may start a dialogue of its own, replaced in turn)
        while (co != null)
        {
            StopCoroutine(co);
            // The stopped coroutine never reaches its own unsubscribe, so it is done here.
            InputControl.current.Main.AButton.started -= NextAction;
            co = null;

            // frozen records whether this dialogue froze the player, so a replaced dialogue
            // releases only what it set.
            if (frozen)
                Singleton<GameMaster>.main.StaticPlayer = false;
            frozen = false;

            // The field is cleared before invoking so a dialogue started from the callback cannot
            // run the same callback twice.
            Action replacedCallback = endCallback;
            endCallback = null;
            if (replacedCallback != null)
                replacedCallback();
        }

        endCallback = onEndCallback;
        co = StartCoroutine(ShowDialogue(root, onEndCallback, staticPlayer, onSentenceCallback));
    }

    IEnumerator ShowDialogue(DialogueRoot root, Action onEndCallback, bool staticPlayer, Action<string> onSentenceCallback)
    {
        // starts on the next frame: the press or the state change that asked for it is over
        yield return null;

        if (staticPlayer)
            Singleton<GameMaster>.main.StaticPlayer = frozen = true;

        panel.SetActive(true);
        InputControl.current.Main.AButton.started += NextAction;

        for (int i = 0; i < root.sentences.Count; i++)
        {
            // Reset per sentence so a press during the previous one does not skip ahead.
            next = false;
            sentenceLabel.text = Lang.GetString(root.sentences[i].text);

            if (onSentenceCallback != null && !string.IsNullOrEmpty(root.sentences[i].trigger))
                onSentenceCallback(root.sentences[i].trigger);

            yield return new WaitUntil(() => next);
        }

        InputControl.current.Main.AButton.started -= NextAction;
        panel.SetActive(false);
        // Cleared before the end callback, so a dialogue it starts is not treated as a
        // replacement.
        co = null;
        frozen = false;

        if (staticPlayer)
            Singleton<GameMaster>.main.StaticPlayer = false;

        if (onEndCallback != null)
            onEndCallback();
    }

    private void NextAction(InputAction.CallbackContext callback)
    {
        next = true;
    }

    private void OnDestroy()
    {
        InputControl.current.Main.AButton.started -= NextAction;
    }
}
