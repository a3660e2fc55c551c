using System;
using UnityEngine.Events;

/// <summary>
/// Event raised by a DialogueTrigger when a sentence with this tag shows.
/// </summary>
[Serializable]
public class DialogueSequenceListener
{
    public string trigger;
    public UnityEvent onTriggerEvent = new UnityEvent();
}
