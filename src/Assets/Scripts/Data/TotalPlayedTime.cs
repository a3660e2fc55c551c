/*
 * Adds the time spent in the current scene to the save's played time when this object is
 * destroyed, then saves the data to the active slot. Start waits three frames and then takes
 * GameData from GameMaster or, failing that, from LevelSelectManager; if neither has any, nothing
 * is added or saved later. SecondsToTimeDate formats seconds as whole hours and two-digit minutes
 * and is also used by the save slot UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TotalPlayedTime : MonoBehaviour
{
    GameData gd;

    IEnumerator Start()
    {
        yield return null; //wait 1 frame for the gamedata to load inside the level
        yield return null; //wait 1 more frame just to be sure
        yield return null;

        GameMaster gameMaster = GameMaster.main;
        if (gameMaster != null)
        {
            gd = gameMaster.LocalGameData;
        }

        if (gd == null)
        {
            LevelSelectManager levelSelect = LevelSelectManager.main;
            if (levelSelect != null)
            {
                gd = levelSelect.LocalGameData;
            }

            if (gd == null)
            {
                Debug.LogWarning("[TotalPlayedTime] Couldn't find any GameData");
                yield break;
            }
        }

        Debug.Log("[TotalPlayedTime] Total: " + SecondsToTimeDate(gd.playedTime));
    }

    private void OnDestroy()
    {
        if (gd == null)
        {
            Debug.LogWarning("[TotalPlayedTime] No GameData to save.");
            return;
        }

        // timeSinceLevelLoad counts from scene load, so the frames spent waiting in Start are
        // still included.
        gd.playedTime += Time.timeSinceLevelLoad;
        Debug.Log("[TotalPlayedTime] On this scene:" + SecondsToTimeDate(Time.timeSinceLevelLoad) + " - Total: " + SecondsToTimeDate(gd.playedTime) + ". Saving game data...");
        SaveLoad.Save<GameData>(gd, Utils.ActiveSaveSlot());
    }

    public static string SecondsToTimeDate(float seconds)
    {
        TimeSpan t = TimeSpan.FromSeconds(seconds);
        // Hours are floored from the total and not wrapped at 24: 3725 s gives "1:02" and 90000 s
        // gives "25:00".
        return string.Format("{0:N0}:{1:D2}", Mathf.Floor((float)t.TotalHours), t.Minutes);
    }
}
