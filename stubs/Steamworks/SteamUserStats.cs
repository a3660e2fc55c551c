// Stand-in for Steamworks.NET's SteamUserStats: stats and achievements kept in memory per API name (a stat never
// set reads 0, an achievement never set is not achieved); RequestCurrentStats queues a UserStatsReceived_t.
// Each achievement's icon is an image handle of SteamUtils (a blank 64x64 image).
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUserStats
    {
        // Stand-in only: what Steam holds (emptied by Host.Reset); tests set stats with SetStat as the game does.
        public static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
        public static readonly Dictionary<string, bool> achievements = new Dictionary<string, bool>();
        // Stand-in only: the last progress shown per achievement (current, max).
        public static readonly Dictionary<string, (uint current, uint max)> progressShown = new Dictionary<string, (uint, uint)>();

        static SteamUserStats()
        {
            UnityEngine.Host.onReset += Reset;
        }

        public static bool RequestCurrentStats()
        {
            SteamAPI.Post(new UserStatsReceived_t());
            return true;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            stats.TryGetValue(pchName, out pData);
            return true;
        }

        public static bool SetStat(string pchName, int nData)
        {
            stats[pchName] = nData;
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            achievements.TryGetValue(pchName, out pbAchieved);
            return true;
        }

        public static bool SetAchievement(string pchName)
        {
            achievements[pchName] = true;
            return true;
        }

        public static bool ClearAchievement(string pchName)
        {
            achievements[pchName] = false;
            return true;
        }

        public static bool StoreStats()
        {
            return true;
        }

        public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
        {
            progressShown[pchName] = (nCurProgress, nMaxProgress);
            return true;
        }

        // "name" is the API name itself, "desc" is empty, "hidden" is "0": the stand-in has no achievement texts.
        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            switch (pchKey)
            {
                case "name": return pchName;
                case "hidden": return "0";
                default: return "";
            }
        }

        public static int GetAchievementIcon(string pchName)
        {
            return SteamUtils.IconHandle(pchName);
        }

        // Host.Reset forgets what Steam holds.
        static void Reset()
        {
            stats.Clear();
            achievements.Clear();
            progressShown.Clear();
        }
    }
}
