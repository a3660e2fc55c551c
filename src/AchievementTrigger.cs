/*
 * Forwards inspector-set achievement and stat values to the SteamAchievementsManager singleton;
 * each public method does nothing when no manager exists, and stat_value is either written as is
 * or added to the current stat.
 */
using UnityEngine;

public class AchievementTrigger : MonoBehaviour
{
    [SerializeField] private Achivevement_SKU achivevement;
    [SerializeField] private SteamStats_APIname stat_name;
    [SerializeField] private int stat_value;

    public void SetAchievement()
    {
        if (SteamAchievementsManager.main != null)
        {
            SteamAchievementsManager.main.SetAchievement(achivevement);
        }
    }

    public void SetStatValue()
    {
        if (SteamAchievementsManager.main != null)
        {
            SteamAchievementsManager.main.SetStatValue(stat_name, stat_value);
        }
    }

    public void IncrementStatValue()
    {
        if (SteamAchievementsManager.main != null)
        {
            // Adds stat_value to the stored stat rather than replacing it, e.g. a stored 4 with
            // stat_value 1 gives 5.
            SteamAchievementsManager.main.IncrementStatValue(stat_name, stat_value);
        }
    }
}
