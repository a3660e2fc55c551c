/*
 * Starts a dialogue through DialogueManager for a player inside this trigger, either at once on
 * entry or after an A-button press while a context prompt is shown. isActive tracks whether the
 * player is inside, and triggered lets triggerOnce block repeats. StartDialogue is public and can
 * also be called by other components. The A-button handler is subscribed on entry and removed on
 * exit, on the press, and on destroy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Events;

public class DialogueTrigger : MonoBehaviour
{
    [Header("•Behaviour")]
    [SerializeField] private bool isTrigger = true;
    [SerializeField] private bool playOnTriggerEnter = false;
    [SerializeField] private bool triggerOnce = false;
    [SerializeField] private ActionTag actionTag = ActionTag.toTalk;
    [SerializeField] private bool staticPlayer = true;

    [Header("•Dialogue Configuration")]
    [SerializeField] private DialogueRoot dialogueRoot = null;
    [SerializeField] private List<DialogueSequenceListener> listeners = new List<DialogueSequenceListener>();

    [Header("•Events")]
    [SerializeField] private UnityEvent onTriggerDialogueEvent = null;
    [SerializeField] private UnityEvent onEndDialogueEvent = null;
    private bool isActive, triggered;

    public void StartDialogue()
    {
        // triggered is set on every call but only blocks further calls when triggerOnce is on.
        if (triggerOnce && triggered)
            return;

        triggered = true;
        // The trigger event and prompt removal happen even when dialogueRoot is null, in which
        // case no dialogue starts.
        onTriggerDialogueEvent.Invoke();
        if (actionTag != ActionTag.none)
            ContextControl.main.Remove(actionTag, inButton.AButton);

        if (dialogueRoot == null)
            return;

        // SequenceListener is handed to the dialogue only when there are listeners to match.
        if (listeners.Count > 0)
            DialogueManager.main.StartDialogue(dialogueRoot, EndCallback, staticPlayer, SequenceListener);
        else
            DialogueManager.main.StartDialogue(dialogueRoot, EndCallback, staticPlayer, null);
    }

    public void EndCallback() { onEndDialogueEvent.Invoke(); }
    public void ReplaceDialogueRoot(DialogueRoot newDialogueRoot) { dialogueRoot = newDialogueRoot; }

    private void OnTriggerEnter(Collider other)
    {
        if (!isTrigger)
            return;

        if (!other.CompareTag("Player") || isActive)
            return;

        isActive = true;
        if (playOnTriggerEnter)
        {
            StartDialogue();
            // With triggerOnce, later entries take the prompt path instead, where StartDialogue
            // returns at once because triggered is already true.
            if (triggerOnce)
            {
                playOnTriggerEnter = false;
                return;
            }
        }
        else
        {
            if (actionTag != ActionTag.none)
                ContextControl.main.Add(actionTag, ContextPriority.Highest, inButton.AButton);
            InputControl.current.Main.AButton.started += AButtonAction;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!isTrigger)
            return;

        if (!other.CompareTag("Player") || !isActive)
            return;

        isActive = false;
        InputControl.current.Main.AButton.started -= AButtonAction;
        if (actionTag != ActionTag.none)
            ContextControl.main.Remove(actionTag, inButton.AButton);
    }
    private void AButtonAction(InputAction.CallbackContext callback)
    {
        // Unsubscribed before starting, so one press starts at most one dialogue.
        InputControl.current.Main.AButton.started -= AButtonAction;
        StartDialogue();
    }

    private void SequenceListener(string _callback)
    {
        for (int i = 0; i < listeners.Count; i++)
        {
            // Only the first listener whose trigger matches the callback string is invoked. Later
            // duplicates are skipped.
            if (_callback.Equals(listeners[i].trigger))
            {
                listeners[i].onTriggerEvent.Invoke();
                break;
            }
        }
    }

    private void OnDestroy()
    {
        InputControl.current.Main.AButton.started -= AButtonAction;
    }
}
