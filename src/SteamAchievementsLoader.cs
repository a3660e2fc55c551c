/*
 * Builds the achievement list UI from Steam data. Start registers two Steamworks callbacks and
 * requests the current user's stats; the first UserStatsReceived builds one row per configured
 * AchievementObject, and each UserAchievementIconFetched builds the row for the achievement whose
 * icon just arrived. CreateAchievementObject reads the hidden flag, achieved state, icon, name,
 * description and stat, then instantiates the prefab under container.
 */
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

public class SteamAchievementsLoader : MonoBehaviour
{

    [SerializeField] private GameObject container;
    [SerializeField] private GameObject UIAchivementObjPrefab;
    [SerializeField] private List<AchievementObject> allAchievements;

    protected Callback<UserStatsReceived_t> m_userStatsReceived;
    protected Callback<UserAchievementIconFetched_t> m_userAchievementIconFetched;

    bool callback_called;

    private void Start()
    {

        // Without Steam, no callbacks are registered and no rows are created.
        if (!SteamManager.Initialized)
        {
            Debug.Log("[SteamAchievementsLoader] SteamManager is not initialized");
            return;
        }

        // Callbacks are registered before the request so its answer is not missed; the fields keep
        // them alive until OnDestroy disposes them.
        m_userAchievementIconFetched = Callback<UserAchievementIconFetched_t>.Create(OnUserAchievementIconFetched);
        m_userStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);

        //Intiate requesting stats
        SteamUserStats.RequestCurrentStats();
    }

    private void OnDestroy()
    {
        if (m_userAchievementIconFetched != null) m_userAchievementIconFetched.Dispose();
        if (m_userStatsReceived != null) m_userStatsReceived.Dispose();
    }

    private void OnUserStatsReceived(UserStatsReceived_t pCallback)
    {
        Debug.Log("[UserStatsReceived] Callback");

        // Only the first stats callback builds the list, so later ones add no duplicate rows.
        if (callback_called)
            return;
        callback_called = true;

        //Build achievements list
        for (int i = 0; i < allAchievements.Count; i++)
        {
            CreateAchievementObject(allAchievements[i]);
        }
    }
    
    private  void OnUserAchievementIconFetched(UserAchievementIconFetched_t pCallback)
    {
        Debug.Log("[UserAchievementIconFetched] Callback - " + pCallback.m_rgchAchievementName);
        
        for (int i = 0; i < allAchievements.Count; i++)
        {
            AchievementObject ao = allAchievements[i];
            // The enum name of sku is compared with the name Steam returns, so the enum names must
            // match the Steam API names.
            if(ao.sku.ToString().Equals(pCallback.m_rgchAchievementName))
            {
                CreateAchievementObject(allAchievements[i]);
            }
        }
        
    }

    private void CreateAchievementObject(AchievementObject a_object)
    {
        string sku = a_object.sku.ToString();

        //Check if achievement is hidden
        int hidden = int.Parse(SteamUserStats.GetAchievementDisplayAttribute(sku, "hidden"));
        bool achieved = false;
        SteamUserStats.GetAchievement(sku, out achieved);

        //Don't show hidden achievements
        if(!achieved && hidden != 0)
        {
            Instantiate(UIAchivementObjPrefab, container.transform, false).GetComponent<SteamAchievementObject>().SetupAchievement(null, "", "", false, 0, true);
            return;
        }

        //Check image id
        int imageId = SteamUserStats.GetAchievementIcon(sku);
        Debug.Log("[SteamAchievementsLoader] iImage for " + sku + " is: " + imageId);

        // An image id of 0 or less gives no row here; for an icon still loading, Steam later sends
        // UserAchievementIconFetched, which calls this method again.
        if (imageId <= 0)
            return;

        //Load image as Texture2D
        Texture2D icon = Utils.GetSteamImageAsTexture2D(imageId);
        
        // If the texture can't be built, the row is likewise left to the icon callback.
        if (icon == null)
        {
            Debug.Log("[SteamAchievementsLoader] Error loading image. Waiting for callback from Steamworks");
            return;
        }

        Debug.Log("[SteamAchievementsLoader] Creating Achievement Object");

        //Load achievement propertyes
        string name = SteamUserStats.GetAchievementDisplayAttribute(sku, "name");
        string desc = SteamUserStats.GetAchievementDisplayAttribute(sku, "desc");

        // Progress 1 fills the bar for an achieved entry, and -1 hides it for an unachieved one.
        float progress = achieved? 1:-1;
        if (a_object.isProgressive)
        {
            int stat;
            if(SteamUserStats.GetStat(a_object.stat.ToString(), out stat))
            {
                Debug.Log("[SteamAchievementsLoader] " + a_object.stat + " Stat progress: "+stat);
                // For progressive entries the stat sets the fill instead, e.g. a stat of 30 with
                // maxValue 100 gives 0.3; if the stat can't be read, the 1 or -1 above stays.
                progress = ((float)stat / a_object.maxValue);
            }else{
                Debug.Log("[SteamAchievementsLoader] Failed to get stat progress: " + a_object.stat);
            }
        }

        //Create and setup the Achievement Object
        Instantiate(UIAchivementObjPrefab, container.transform, false).GetComponent<SteamAchievementObject>().SetupAchievement(icon, name, desc, achieved, progress);


    }
}
