/*
 * Shows a congratulations panel with the given text until HidePanel is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class UICongratsPanel : MonoBehaviour {
    [Header("Panel Configuration"), SerializeField] GameObject panel;
    [SerializeField] Text textLabel;

    public void ShowPanel(string text) {
        textLabel.text = text;
        panel.SetActive(true);
    }

    public void HidePanel() {
        panel.SetActive(false);
    }
}
