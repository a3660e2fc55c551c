// Stand-in for Steamworks.NET's SteamUser and SteamFriends: the one local user of the stand-in's Steam.
using System;

namespace Steamworks
{
    public static class SteamUser
    {
        // Stand-in only: the local user's ID (the first individual account ID of the public universe).
        public static CSteamID steamID = new CSteamID(76561197960265729UL);

        public static CSteamID GetSteamID()
        {
            return steamID;
        }
    }

    public static class SteamFriends
    {
        // Stand-in only: the local user's name, the system user's name unless set.
        public static string personaName = Environment.UserName;

        public static string GetPersonaName()
        {
            return personaName;
        }
    }
}
