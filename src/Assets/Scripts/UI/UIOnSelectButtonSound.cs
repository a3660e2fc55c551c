/*
 * Plays the button-change sound when this UI element is selected, if a sound manager exists.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public class UIOnSelectButtonSound : MonoBehaviour , ISelectHandler {
    public void OnSelect(BaseEventData eventData) {
        if (UISoundsManager.main == null) {
            return;
        }
        UISoundsManager.main.PlayButtonChange();
    }
}
