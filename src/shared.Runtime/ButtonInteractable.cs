/*
 * Lets the player trigger an interaction through context buttons while inside this trigger.
 * Entering shows the actionStart prompt and listens for the A button. Pressing A swaps to the
 * actionEnd prompt on the B button when one is set, and pressing B swaps back; the start and end
 * events fire on each swap. Leaving the trigger removes prompts and listeners, and the active flag
 * keeps enter and exit from running twice. With lockActionButton set, the global action button
 * stays hidden and locked while the player is inside.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class ButtonInteractable : MonoBehaviour, IButtonInteractable
{
    [Header ("Behaviour")]
    [SerializeField] protected ActionTag actionStart;
    [SerializeField] protected ActionTag actionEnd;
    [SerializeField] protected inButton buttonBack = inButton.BButton;
    [SerializeField] protected inButton button;
    [SerializeField] protected bool lockActionButton;

    [Header("•Events")]
    [SerializeField] protected UnityEvent onStartInteractionEvent;
    [SerializeField] protected UnityEvent onEndInteractionEvent;

    protected bool active;
    protected float lastAction;

    protected virtual void OnTriggerEnter (Collider other)
    {
        if (actionStart == ActionTag.none || !other.CompareTag ("Player") || active)
            return;

        active = true;
        if (lockActionButton)
        {
            Singleton<ContextControl>.main.HideActionButton();
            Singleton<GameMaster>.main.LockActionButton = true;
        }

        Singleton<ContextControl>.main.Add (actionStart, ContextPriority.High, button);
        // Only A is subscribed here; B is added after A is pressed, so the two buttons never
        // listen at the same time.
        InputControl.current.Main.AButton.started += OnStartAction;
    }

    protected virtual void OnTriggerExit (Collider other)
    {
        if (actionStart == ActionTag.none || !other.CompareTag ("Player") || !active)
            return;

        active = false;
        if (lockActionButton)
        {
            Singleton<ContextControl>.main.UnhideActionButton();
            Singleton<GameMaster>.main.LockActionButton = false;
        }

        Singleton<ContextControl>.main.Remove (actionStart, button);
        InputControl.current.Main.AButton.started -= OnStartAction;
        // Removing a handler that was never added has no effect on these events, so both are
        // dropped whatever stage was reached.
        InputControl.current.Main.BButton.started -= OnBackAction;
    }

    protected void DisableButton()
    {
        active = false;
        Singleton<ContextControl>.main.Remove (actionStart, button);
    }

    protected virtual void OnStartAction (InputAction.CallbackContext callback)
    {
        // Unsubscribing first stops repeated presses from restarting the interaction. When
        // actionEnd is none, nothing re-subscribes A, so the player must leave and re-enter to
        // interact again.
        InputControl.current.Main.AButton.started -= OnStartAction;
        Singleton<ContextControl>.main.Remove (actionStart, button);

        if (actionEnd != ActionTag.none)
        {
            InputControl.current.Main.BButton.started += OnBackAction;
            Singleton<ContextControl>.main.Add (actionEnd, ContextPriority.Medium, buttonBack);
        }

        ButtonStartInteraction();
    }

    protected virtual void OnBackAction (InputAction.CallbackContext callback)
    {
        InputControl.current.Main.BButton.started -= OnBackAction;
        Singleton<ContextControl>.main.Remove (actionEnd, buttonBack);
        InputControl.current.Main.AButton.started += OnStartAction;
        Singleton<ContextControl>.main.Add (actionStart, ContextPriority.High, button);

        ButtonEndInteraction();
    }

    public virtual void ButtonStartInteraction ()
    {
        lastAction = Time.time + 1f;
        onStartInteractionEvent.Invoke();
    }

    public virtual void ButtonEndInteraction ()
    {
        lastAction = Time.time + 1f;
        onEndInteractionEvent.Invoke();
    }

    protected virtual void OnDestroy()
    {
        InputControl.current.Main.AButton.started -= OnStartAction;
        InputControl.current.Main.BButton.started -= OnBackAction;
    }
}
