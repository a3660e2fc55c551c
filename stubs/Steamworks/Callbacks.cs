// Stand-in for the Steamworks.NET callback structs the game listens to.
namespace Steamworks
{
    /// <summary>
    /// Empty here; Steamworks.NET's struct carries the game ID, the result and the user ID.
    /// </summary>
    public struct UserStatsReceived_t
    {
    }

    public struct UserAchievementIconFetched_t
    {
        public string m_rgchAchievementName;
    }

    public struct GameOverlayActivated_t
    {
        public byte m_bActive;
    }
}
