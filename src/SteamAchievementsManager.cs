/*
 * Wraps Steam user stats and achievements behind the Achivevement_SKU and SteamStats_APIname
 * enums, whose names are passed as the Steam API names. Every public method returns at once when
 * SteamManager is not initialized, and writes are followed by StoreStats so they are uploaded.
 */
using UnityEngine;
using Steamworks;

public class SteamAchievementsManager : Singleton<SteamAchievementsManager>
{

    private void Awake()
    {
        // The newest instance takes over main, and any earlier one has its GameObject destroyed.
        if (SteamAchievementsManager.main != null)
            Destroy(SteamAchievementsManager.main.gameObject);

        SteamAchievementsManager.main = this;
    }

    void Start()
    {
        //Request stats
        if (SteamManager.Initialized)
        {
            // Requests the current user's stats from Steam at start when Steam is available.
            SteamUserStats.RequestCurrentStats();
        }
    }

    public void SetAchievement(Achivevement_SKU sku)
    {
        if (!SteamManager.Initialized)
            return;

        bool result = SteamUserStats.SetAchievement(sku.ToString());
        SteamUserStats.StoreStats();

        Debug.Log("[SteamAchievementsManager] Set Achievement: " + sku + " -- Successed : " + result.ToString());
    }

    public void SetStatValue(SteamStats_APIname stat_name, int value)
    {
        if (!SteamManager.Initialized)
            return;

        bool result = SteamUserStats.SetStat(stat_name.ToString(), value);
        SteamUserStats.StoreStats();

        Debug.Log("[SteamAchievementsManager] Set stat: " + stat_name + " ("+value+") -- Successed : " + result.ToString());
    }

    public void IncrementStatValue(SteamStats_APIname stat_name, int value)
    {
        if (!SteamManager.Initialized)
            return;

        int currrentValue;
        // Read, add, write: with a stored value of 3 and value 2, the stat becomes 5. If the read
        // fails, nothing is written and only the failure is logged.
        bool getSuccess = SteamUserStats.GetStat(stat_name.ToString(), out currrentValue);
        bool setSuccess;
        if (getSuccess)
        {
            setSuccess = SteamUserStats.SetStat(stat_name.ToString(), currrentValue + value);
            SteamUserStats.StoreStats();
            Debug.Log("[SteamAchievementsManager] Set stat: " + stat_name + " (" + (currrentValue + value) + ") -- Successed : " + setSuccess.ToString());

        }else{
            Debug.Log("[SteamAchievementsManager] Set stat: " + stat_name + " -- Successed : " + getSuccess.ToString());
        }

        
    }

    public void ShowAchievementProgress(Achivevement_SKU sku, SteamStats_APIname stat, uint maxValue)
    {
        if (!SteamManager.Initialized)
            return;

        int currrentValue;
        // The read result is not checked; the current value is cast to uint and shown against
        // maxValue, e.g. 40 of 100.
        SteamUserStats.GetStat(stat.ToString(), out currrentValue);
        SteamUserStats.IndicateAchievementProgress(sku.ToString(), (uint)currrentValue, maxValue);

        Debug.Log("[SteamAchievementsManager] Showing stat progress: " + sku + ": " + stat);
    }

    public void ClearAchievementsAndStats()
    {
        if (!SteamManager.Initialized)
            return;

        bool testResult = false;

        // Goes through every enum name, clearing each achievement and setting each stat to 0, then
        // stores once at the end.
        foreach (string sku in System.Enum.GetNames(typeof(Achivevement_SKU)))
        {
            testResult = SteamUserStats.ClearAchievement(sku);
            Debug.Log("[] Clear achievement: " + sku + " - Successed: " + testResult.ToString());
        }

        foreach (string stat in System.Enum.GetNames(typeof(SteamStats_APIname)))
        {
            testResult = SteamUserStats.SetStat(stat, 0);
            Debug.Log("[] Clear stat: " + stat + " - Successed: " + testResult.ToString());
        }

        SteamUserStats.StoreStats();
    }
}
