// Stand-in for UnityEngine.Application: persistentDataPath as Unity's Linux player makes it (settable by the host's part), Quit recorded.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string dataPath;

        public static string companyName { get; set; } = "DefaultCompany";

        public static string productName { get; set; } = "Raccoo";

        // ~/.config/unity3d/<companyName>/<productName> unless the host's part sets another folder.
        public static string persistentDataPath
        {
            get
            {
                return dataPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", companyName, productName);
            }
            set { dataPath = value; }
        }

        // Set when the game asks to quit; the host's part reads it.
        public static bool quitRequested;

        public static void Quit() { quitRequested = true; }
    }
}
