/*
 * Debug harness. Awake loads the active save slot into the inspector, and F1, F2 and F3 save, load
 * and delete the file named by gameDataFileName.
 */
using UnityEngine;

public class SaveLoadTester : MonoBehaviour
{
    [Header("Game Data")]
    public string gameDataFileName;
    public GameData gameData;

    [Header("Level Data")]
    public int levelID;
    public LevelData levelData;

    private void Awake()
    {
        // Awake reads Utils.ActiveSaveSlot(), while the keys use gameDataFileName, so the two can
        // point at different files.
        if (SaveLoad.HasData(Utils.ActiveSaveSlot()))
        { 
            gameData = SaveLoad.Load<GameData>(Utils.ActiveSaveSlot());
        }
        else
        {
            Debug.Log("No data to Load.");
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.F1))
        {
            SaveLoad.Save<GameData>(gameData, gameDataFileName);
        }
        if (Input.GetKeyDown(KeyCode.F2))
        {
            if (SaveLoad.HasData(gameDataFileName))
            {
                gameData = SaveLoad.Load<GameData>(gameDataFileName);

                // After a load, levelData shows the entry for levelID if the dictionary has one;
                // otherwise it keeps its previous value.
                if (gameData.levels.ContainsKey(levelID))
                {
                    levelData = gameData.levels[levelID];
                }
                else
                {
                    Debug.Log("No levelData found with this ID");
                }
            }
            else
            {
                Debug.Log("No gameData available");
            }
        }
        if (Input.GetKeyDown(KeyCode.F3))
        {
            SaveLoad.Clear(gameDataFileName);
        }
    }
}
