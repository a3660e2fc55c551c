using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ContextControl : Singleton<ContextControl>
{
    // One prompt and one label per button, in the order of inButton's values
    [Header("•Button Prompts")]
    [SerializeField] private GameObject[] prompts;
    [SerializeField] private Text[] labels;

    // The button whose prompts HideActionButton hides (drop/throw, locked by GameMaster.LockActionButton)
    [SerializeField] private inButton actionButton = inButton.XButton;

    // Every prompt asked for and not removed yet, in the order they were added
    private List<(ActionTag tag, int priority, inButton button)> stack = new List<(ActionTag tag, int priority, inButton button)>();
    private bool actionButtonHidden;

    private void Awake()
    {
        main = this;
    }

    private void Start()
    {
        ShowIcons(InputDetector.current);
        InputDetector.UpdateButtonIcon += ShowIcons;
    }

    private void OnDestroy()
    {
        InputDetector.UpdateButtonIcon -= ShowIcons;
    }

    // Each prompt shows its button's sprite from the icons of the device in use (none without an InputDetector)
    private void ShowIcons(InputIcons icons)
    {
        if (icons == null)
            return;

        Sprite[] sprites = { icons.southButton, icons.eastButton, icons.westButton, icons.northButton };   // A, B, X, Y
        for (int i = 0; i < prompts.Length; i++)
            prompts[i].GetComponent<Image>().sprite = sprites[i];
    }

    public void Add(ActionTag tag, int priority, inButton button)
    {
        stack.Add((tag, priority, button));
        UpdatePrompt(button);
    }

    public void Add(ActionTag tag, inButton button)
    {
        Add(tag, 0, button);
    }

    public void Remove(ActionTag tag, inButton button)
    {
        for (int i = stack.Count - 1; i >= 0; i--)
        {
            if (stack[i].tag == tag && stack[i].button == button)
            {
                stack.RemoveAt(i);
                break;
            }
        }
        UpdatePrompt(button);
    }

    public void HideActionButton()
    {
        actionButtonHidden = true;
        UpdatePrompt(actionButton);
    }

    public void UnhideActionButton()
    {
        actionButtonHidden = false;
        UpdatePrompt(actionButton);
    }

    // Shows the prompt of highest priority for the button; the latest added wins a tie
    private void UpdatePrompt(inButton button)
    {
        int shown = -1;
        for (int i = 0; i < stack.Count; i++)
        {
            if (stack[i].button == button && (shown < 0 || stack[i].priority >= stack[shown].priority))
                shown = i;
        }

        int index = (int)button;
        if (shown < 0 || (button == actionButton && actionButtonHidden))
        {
            prompts[index].SetActive(false);
            return;
        }

        labels[index].text = Lang.GetString(stack[shown].tag.ToString());
        prompts[index].SetActive(true);
    }
}
