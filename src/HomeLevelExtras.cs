/*
 * Keeps a list of button objects set in the Inspector and can turn all of them off at once.
 */
using System.Collections.Generic;
using UnityEngine;

public class HomeLevelExtras : MonoBehaviour
{
    [Header("Buttons")]
    [SerializeField] private List<GameObject> buttons = new List<GameObject>();

    public void HideButtons()
    {
        for (int i = 0; i < buttons.Count; i++)
        {
            buttons[i].SetActive(false);
        }
    }
}
