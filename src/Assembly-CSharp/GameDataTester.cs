/*
 * Inspector tool that loads one save file, chosen by the DataFile enum, into editable fields,
 * writes the edited fields back, or deletes the file. ReadData turns the packed bit fields of
 * GameData into binary strings and flag enums and flattens the levels dictionary into two parallel
 * lists. InjectData reverses each conversion into the held gameData and saves it under the same
 * name. Fields of gameData not mirrored here are saved with whatever values the held instance has,
 * so reading before injecting keeps them as loaded.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GameDataTester : MonoBehaviour
{
    [Header ("•Tiles (Bynary)")]
    [SerializeField] private string tilesWhite;
    [SerializeField] private string tilesBlack;
    [Header ("•Pieces  (Bynary)")]
    [SerializeField] private string pieces;
    [Header ("•Game")]
    [SerializeField] private bool animateNewLevel;
    [Header ("•Tutorials")]
    [EnumFlag ("Tutors")]
    public Tutorials tutors;
    [Header ("•Game Bools")]
    [EnumFlag ("Gamebools_01")]
    public GameBools01 bools01;
    [Header ("•Skins")]
    [EnumFlag ("Skins Aquired")]
    public SkinID skins;
    public SkinID activeSkin;
    [Header ("•Pages")]
    [EnumFlag ("Pages Found")]
    public DiaryPageID pages;
    [Header ("•Breath Orbs")]
    [EnumFlag ("Breath Orbs")]
    public BreathOrbID breathOrbs;
    [Header ("•Sacis")]
    [EnumFlag ("Sacis 01")]
    public GnomeID sacis01;
    [EnumFlag ("Sacis 02")]
    public Gnome2ID sacis02;
    public int sacisFound;
    [Header ("•Shop Items")]
    [EnumFlag ("Shop Items")]
    public ShopExtraItem shopItems;

    [Space (16)]
    [Header ("•Levels")]
    [SerializeField] private List<int> levelID;
    [SerializeField] private List<LevelData> levelData;

    [Header ("•Game Data")]
    [SerializeField] private GameData gameData;
    [Header ("•Data to load")]
    [SerializeField] private DataFile dataName;
    [Header ("•File")]
    public string activeFile = "";

    public void ReadData ()
    {
        activeFile = Utils.ActiveSaveSlot();
        gameData = SaveLoad.Load<GameData>(dataName.ToString());

        var n = gameData.pieces;
        // Each value becomes binary text for inspector editing; for example, 5 becomes "101", and
        // leading zeros are dropped.
        pieces = Convert.ToString ((long)n, 2);
        n = gameData.tiles_b;
        tilesBlack = Convert.ToString ((long)n, 2);
        n = gameData.tiles_w;
        tilesWhite = Convert.ToString ((long)n, 2);
        animateNewLevel = gameData.newLv;

        levelID.Clear ();
        levelData.Clear ();
        // Dictionary order decides list order, and levelID[i] and levelData[i] stay paired by
        // index.
        foreach (KeyValuePair<int, LevelData> e in gameData.levels)
        {
            levelID.Add (e.Key);
            levelData.Add (e.Value);
        }

        bools01     = (GameBools01)gameData.gamebools_01;
        skins       = (SkinID)gameData.skins;
        activeSkin  = (SkinID)gameData.activeSkin;
        tutors      = (Tutorials)gameData.tutors;
        pages       = (DiaryPageID)gameData.drPag;
        sacis01     = (GnomeID)gameData.gnomes;
        sacis02     = (Gnome2ID)gameData.gnomes2;
        // The total found is the set-bit count of both gnome masks; for example, 0b1011 and 0b1
        // give 3 + 1 = 4.
        sacisFound  = Utils.BitCount (gameData.gnomes) + Utils.BitCount (gameData.gnomes2);
        breathOrbs  = (BreathOrbID)gameData.brOrb;
        shopItems   = (ShopExtraItem)gameData.shopItem;

        Debug.Log ("[GameDataTester] " + dataName + " loaded.");
    }

    public void InjectData ()
    {
        // Convert.ToUInt32 with base 2 throws on characters other than 0 and 1 or on more than 32
        // digits.
        var n = Convert.ToUInt32 (tilesWhite, 2);
        gameData.tiles_w = n;
        n = Convert.ToUInt32 (tilesBlack, 2);
        gameData.tiles_b = n;
        n = Convert.ToUInt32 (pieces, 2);
        gameData.pieces = n;
        gameData.newLv = animateNewLevel;
        // Levels are rebuilt from the parallel lists: a repeated ID makes Dictionary.Add throw,
        // and levelData must be at least as long as levelID.
        gameData.levels.Clear ();
        for (int i = 0; i < levelID.Count; i ++)
        {
            gameData.levels.Add (levelID[i], levelData[i]);
        }
        gameData.gamebools_01 = (uint)bools01;
        gameData.skins = (uint)skins;
        gameData.activeSkin = (uint)activeSkin;
        gameData.tutors = (uint)tutors;
        gameData.drPag = (uint)pages;
        gameData.gnomes = (uint)sacis01;
        gameData.gnomes2 = (uint)sacis02;
        gameData.brOrb = (uint)breathOrbs;
        gameData.shopItem = (uint)shopItems;

        SaveLoad.Save<GameData>(gameData, dataName.ToString());

        Debug.Log ("[GameDataTester] " + dataName + " saved.");
    }

    public void DeleteData ()
    {
        SaveLoad.Clear (dataName.ToString());

        Debug.Log ("[GameDataTester] " + dataName + " deleted.");
    }

    private enum DataFile{
        data,
        data1,
        data2
    }
}
