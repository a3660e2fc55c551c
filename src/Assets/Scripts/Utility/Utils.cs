using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using Steamworks;

public static class Utils
{
    private const string activeSlotKey = "ActiveSaveSlot";
    private const string defaultSlot = "data";

    // Save slot (file name of the save: "data", "data1" or "data2").
    public static string ActiveSaveSlot()
    {
        return PlayerPrefs.GetString(activeSlotKey, defaultSlot);
    }

    public static void SetActiveSaveSlot(string slot)
    {
        PlayerPrefs.SetString(activeSlotKey, slot);
        PlayerPrefs.Save();
    }

    // Bits
    public static int BitCount(this uint value)
    {
        int count = 0;
        while (value != 0)
        {
            count += (int)(value & 1);
            value >>= 1;
        }
        return count;
    }

    /// <summary>
    /// Index of the lowest bit set (the ID bit of a collectable), -1 when none is.
    /// </summary>
    public static int BitIndex(this uint value)
    {
        for (int i = 0; i < 32; i++)
        {
            if ((value & (1u << i)) != 0)
                return i;
        }
        return -1;
    }

    // Progress
    private const int totalPieces = 32, totalTiles = 64, totalOrbs = 10, totalSacis = 38;

    /// <summary>
    /// Share (0..1) of what can be found that the save holds: chess pieces, tiles, diary pages,
    /// breath orbs, sacis and skins (without the skins GameProgress leaves out).
    /// </summary>
    public static float GetProgress(GameData gameData)
    {
        uint allSkins = AllFlags(typeof(SkinID)) & ~GameProgress.p_dontCountSkins;
        uint allPages = AllFlags(typeof(DiaryPageID));

        int found = BitCount(gameData.pieces)
            + BitCount(gameData.tiles_w) + BitCount(gameData.tiles_b)
            + BitCount(gameData.drPag & allPages)
            + Mathf.Min(BitCount(gameData.brOrb), totalOrbs)
            + Mathf.Min(BitCount(gameData.gnomes) + BitCount(gameData.gnomes2), totalSacis)
            + BitCount(gameData.skins & allSkins);

        int total = totalPieces + totalTiles + BitCount(allPages) + totalOrbs + totalSacis + BitCount(allSkins);

        return Mathf.Clamp01((float)found / total);
    }

    private static uint AllFlags(System.Type flags)
    {
        uint all = 0;
        foreach (object value in System.Enum.GetValues(flags))
        {
            uint bit = System.Convert.ToUInt32(value);
            if (BitCount(bit) == 1)
                all |= bit;
        }
        return all;
    }

    // Analytics: there is no analytics service, events go to the log.
    public static void ReportCustomEvent(string eventName)
    {
        Debug.Log("[Analytics] " + eventName);
    }

    public static void ReportCustomEvent(string eventName, Dictionary<string, object> eventData)
    {
        string data = "";
        foreach (KeyValuePair<string, object> e in eventData)
            data += " " + e.Key + "=" + e.Value;
        Debug.Log("[Analytics] " + eventName + data);
    }

    // Scenes
    public static void CallScene(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }

    public static void ReloadScene()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    // Ranges (x = min, y = max)
    public static float Lerp(Vector2 range, float t)
    {
        return Mathf.Lerp(range.x, range.y, t);
    }

    public static float GetRandomInXYRange(Vector2 range)
    {
        return Random.Range(range.x, range.y);
    }

    // Lists
    public static T GetRandomElement<T>(this List<T> list)
    {
        return list[Random.Range(0, list.Count)];
    }

    public static void Shuffle<T>(this List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            T temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }
    }

    // Decimal digits (index 0 = units)
    public static int GetIntDigitAt(int number, int index)
    {
        return number / (int)Mathf.Pow(10, index) % 10;
    }

    public static int ChangeDigitAtIndex(int number, int digit, int index)
    {
        int power = (int)Mathf.Pow(10, index);
        return number + (digit - GetIntDigitAt(number, index)) * power;
    }

    // Transform snapshots
    public static void SaveObjectState(ObjectState state, out ObjectState newState, Transform t)
    {
        newState = new ObjectState();
        newState.position = t.position;
        newState.rotation = t.rotation;
        newState.localScale = t.localScale;
    }

    public static void Load(ObjectState state, Transform t)
    {
        t.position = state.position;
        t.rotation = state.rotation;
        t.localScale = state.localScale;
    }

    // Steam
    /// <summary>
    /// Steam image (e.g. an achievement icon) as a texture; null when Steam has no such image.
    /// </summary>
    public static Texture2D GetSteamImageAsTexture2D(int imageId)
    {
        uint width, height;
        if (!SteamUtils.GetImageSize(imageId, out width, out height))
            return null;

        byte[] image = new byte[width * height * 4];
        if (!SteamUtils.GetImageRGBA(imageId, image, image.Length))
            return null;

        Texture2D texture = new Texture2D((int)width, (int)height);
        texture.LoadRawTextureData(image);
        texture.Apply();
        return texture;
    }
}
