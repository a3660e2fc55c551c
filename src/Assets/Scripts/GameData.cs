/*
 * Holds the persistent progress that SaveLoad writes with BinaryFormatter and reads back, plus
 * per-level records and checkpoint state. Most progress is packed into uint bit masks, one bit per
 * collectable, so each mask holds at most 32 entries. A check is a test such as (mask & id) != 0,
 * which is how SacisBookFrame reads gnomes and gnomes2. Level entries live in a dictionary keyed
 * by level ID.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public class GameData
{
    [Header("Tutorials")]
    public uint tutors;

    [Header("Game Bools (Bynary IDs)")]
    public uint gamebools_01;
    public uint gamebools_02;

    [Header("Animate New Level")]
    public bool newLv;

    [Header("Last level played")]
    public int lastPlayed;

    [Header("Stored Power up(Binary IDs)")]
    public uint storedPowerUp;

    [Header("Coins")]
    public int spks;

    [Header("Tiles found (bynary IDs)")]
    public uint tiles_w;
    public uint tiles_b;

    [Header("Pieces found (bynary IDs)")]
    public uint pieces;

    [Header("Diary Pages found (bynary IDs)")]
    public uint drPag;

    [Header("Breath Obrs found (bynary IDs)")]
    public uint brOrb;

    [Header("Skins aquired (bynary IDs)")]
    public uint skins;

    [Header("Active Skin")]
    public uint activeSkin;

    [Header("Quests finished (binary IDs)")]
    public uint quests;

    [Header("Defeated Bosses (bynary IDs)")]
    public uint defeatedBosses;

    [Header("Sacis Found (Bynary IDs)")]
    public uint gnomes;

    [Header("Sacis Found pk02 (Bynary IDs)")]
    public uint gnomes2;

    [Header("Lottery")]
    public bool hasbet;
    public int betnum;

    [Header("Coins Piles")]
    public uint piles;

    [Header("Starting Skins")]
    public uint startSkin;

    [Header("Magic Crossings")]
    public uint crossings;

    [Header("Back from Store")]
    public bool backFromStore;
    public uint backFrom;

    [Header("Skins used (Achievements)")]
    public uint skinsUsed;

    [Header("Fruits Cooked (Achievements)")]
    public uint fruitsCooked;

    public float playedTime;

    public int totalDeaths;

    public uint shopItem;

    [Header("Unused")]
    public int flks = 2;

    [Header("Levels")]
    public Dictionary<int, LevelData> levels = new Dictionary<int, LevelData>();

    public List<int> betIds = new List<int>();

    /// <summary>
    /// Keys are Utils.BitIndex of a gnomes ID, or 100 plus Utils.BitIndex of a gnomes2 ID, as built
    /// in SacisBookFrame.CheckWasFound; each value is the moment that saci was first shown as
    /// found.
    /// </summary>
    public Dictionary<int, DateTime> saciTimestamp = new Dictionary<int, DateTime>();

    public GameData()
    {
        flks = 2;
    }
}

[Serializable]
public class LevelData
{
    [Header("Level ID")]
    public int id;

    [Header("Was already finished")]
    public bool fnsh;

    [Header("All Tiles found in this level (bynary)")]
    public uint tiles;

    [Header("All Pieces found in this level (bynary)")]
    public uint pieces;
}

[Serializable]
public class CheckPointData
{
    public int health;
    public int sparks;
    public int sunflakes;
    public PowerUp storedPowerUp;

    public Vector3 cameraViewPosition;
    public Quaternion cameraViewRotation;
}
