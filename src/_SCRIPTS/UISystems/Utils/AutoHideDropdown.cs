/*
 * Closes this Dropdown's open list whenever the object is disabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoHideDropdown : MonoBehaviour
{
    private void OnDisable() {
        GetComponent<Dropdown>().Hide();
    }
}
