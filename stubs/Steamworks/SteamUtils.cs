// Stand-in for Steamworks.NET's SteamUtils image calls: the images are the achievement icons, blank 64x64 RGBA.
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamUtils
    {
        const int IconSize = 64;
        static readonly List<string> icons = new List<string>();

        // The image handle (from 1) of an achievement's icon.
        internal static int IconHandle(string achievement)
        {
            if (!icons.Contains(achievement))
                icons.Add(achievement);
            return icons.IndexOf(achievement) + 1;
        }

        public static bool GetImageSize(int iImage, out uint pnWidth, out uint pnHeight)
        {
            bool known = iImage > 0 && iImage <= icons.Count;
            pnWidth = known ? IconSize : 0u;
            pnHeight = known ? IconSize : 0u;
            return known;
        }

        public static bool GetImageRGBA(int iImage, byte[] pubDest, int nDestBufferSize)
        {
            return iImage > 0 && iImage <= icons.Count && nDestBufferSize >= IconSize * IconSize * 4;
        }
    }
}
