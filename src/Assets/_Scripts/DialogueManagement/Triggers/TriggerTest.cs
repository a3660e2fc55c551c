/*
 * Shows the talk prompt while the player is inside the trigger and polls the legacy Jump button
 * each frame. A press starts the dialogue of the DialogueTrigger on the same object.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(DialogueTrigger))]
public class TriggerTest : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Player"))
            return;

        ContextControl.main.Add(ActionTag.toTalk, ContextPriority.Highest, inButton.AButton);
        StartCoroutine(WaitInput());
    }
    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            StopAllCoroutines();
            ContextControl.main.Remove(ActionTag.toTalk, inButton.AButton);
        }
    }

    private IEnumerator WaitInput()
    {
        while(true)
        {
            InputManager();
            yield return null;
        }
    }
    private void InputManager()
    {
        if(Input.GetButtonDown("Jump"))
        {
            // Polling stops before the dialogue starts, so one press starts it once. The prompt
            // stays until the player leaves.
            StopAllCoroutines();
            GetComponent<DialogueTrigger>().StartDialogue();
        }        
    }
}
