/*
 * Sets one GameBools01 flag in the live game data by bitwise OR, keeping the other flags, then
 * saves.
 */
using UnityEngine;

public class GameboolsSaver : MonoBehaviour
{
    [SerializeField] private GameBools01 gameBoolToSave;

    public void SaveGameBool()
    {
        Singleton<GameMaster>.main.LocalGameData.gamebools_01 |= (uint)gameBoolToSave;
        Singleton<GameMaster>.main.SaveGameData();
    }
}
