using UnityEngine;

public class UISettingsManager : MonoBehaviour
{
    /// <summary>
    /// Item of the dropdown list that is open in the settings, null when none is.
    /// </summary>
    public static RectTransform openedDropdown;
}
