/*
 * Drives Steamworks calls from keyboard keys: Start logs the Steam persona name, and Update maps P
 * to shutting down the Steam API, keys 1, 4 and 5 to adding 1, 100 and 500 to three stats, keys 2
 * and 3 to toggling two achievements, and key 6 to resetting stats and achievements.
 * SetAchievementTest, IncrementStat and ResetStats return early when SteamManager is not
 * initialized and call StoreStats after their writes.
 */
using UnityEngine;
using Steamworks;
using UnityEngine.UI;

public class SteamScript : MonoBehaviour
{

    [SerializeField] private Image ImgToShow;
    [SerializeField] private Texture2D texture;

    // Start is called before the first frame update
    void Start()
    {
        if (SteamManager.Initialized)
        {
            string name = SteamFriends.GetPersonaName();
            Debug.Log("MY STEAMWORKS: Steam name: " + name);
        }
        else
        {
            Debug.Log("MY STEAMWORKS: Steam not initialized");
        }

    }

    void SetAchievementTest(string sku)
    {
        if (!SteamManager.Initialized)
            return;

        bool achieved = false;
        // Toggles: an unlocked achievement is cleared and a locked one is set, so pressing the key
        // twice returns it to its first state.
        SteamUserStats.GetAchievement(sku, out achieved);
        if (achieved)
        {
            SteamUserStats.ClearAchievement(sku);
        }
        else
        {
            SteamUserStats.SetAchievement(sku);
        }

        SteamUserStats.StoreStats();

        Debug.Log("MY STEAMWORKS: '" + sku + "' set: " + (!achieved).ToString());
    }

    void IncrementStat(string stat, int value, string sku, uint maxProgress)
    {
        if (!SteamManager.Initialized)
            return;

        int currStat = 0;
        SteamUserStats.GetStat(stat, out currStat);
        SteamUserStats.SetStat(stat, currStat + value);
        SteamUserStats.StoreStats();

        // The stat is read again after storing, so the log shows the value Steam now reports.
        SteamUserStats.GetStat(stat, out currStat);
        Debug.Log("MY STEAMWORKS: Stat '" + stat + "': " + currStat);

        // An empty sku skips the progress popup; every call from Update passes an empty sku and 0.
        if (sku.Equals(""))
            return;

        SteamUserStats.IndicateAchievementProgress(sku, (uint)currStat, maxProgress);
        Debug.Log("MY STEAMWORKS: " + sku + " progress is " + currStat + " of " + maxProgress);

    }

    void ResetStats()
    {
        if (!SteamManager.Initialized)
            return;

        // Sets three named stats to 0 and clears seven named achievements, then stores once.
        SteamUserStats.SetStat("stat_tilesFound", 0);
        SteamUserStats.SetStat("stat_killedTatus", 0);
        SteamUserStats.SetStat("stat_maxCoins", 0);

        SteamUserStats.ClearAchievement("sku_00_tiles");
        SteamUserStats.ClearAchievement("sku_05_aurora");
        SteamUserStats.ClearAchievement("sku_10_crossings");
        SteamUserStats.ClearAchievement("sku_20_terminator");
        SteamUserStats.ClearAchievement("sku_30_1kCoins");
        SteamUserStats.ClearAchievement("sku_31_5kCoins");
        SteamUserStats.ClearAchievement("sku_32_10kCoins");

        SteamUserStats.StoreStats();

        Debug.Log("MY STEAMWORKS: Stats cleared.");
    }

    // Update is called once per frame
    void Update()
    {

        if (Input.GetKeyDown(KeyCode.P))
        {
            if (!SteamManager.Initialized)
            {
                Debug.Log("SteamManager is not initialized");
                // Without Steam, P logs and returns, skipping the other keys for that frame.
                return;
            }

            Debug.Log("ShutDown");
            SteamAPI.Shutdown();
        }

        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            IncrementStat("stat_tilesFound", 1, "", 0);
        }

        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            SetAchievementTest("sku_05_aurora");
        }

        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            SetAchievementTest("sku_10_crossings");
        }

        if (Input.GetKeyDown(KeyCode.Alpha4))
        {
            IncrementStat("stat_killedTatus", 100, "", 0);
        }

        if (Input.GetKeyDown(KeyCode.Alpha5))
        {
            IncrementStat("stat_maxCoins", 500, "", 0);
        }

        if (Input.GetKeyDown(KeyCode.Alpha6))
        {
            ResetStats();
        }
    }

    

    void GetAchievementIcon(string sku)
    {
        int iImage = SteamUserStats.GetAchievementIcon(sku);

        texture = Utils.GetSteamImageAsTexture2D(iImage);

        // Builds a full-texture sprite with a centred pivot and 100 pixels per unit from the icon
        // handle's texture.
        ImgToShow.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);

    }
}
