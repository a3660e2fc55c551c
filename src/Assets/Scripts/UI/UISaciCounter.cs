/*
 * Shows the total set bits of the two saved gnome masks as a two-digit count and hides the panel
 * when the total is 0, caching the game data on first enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISaciCounter : MonoBehaviour {

    [Header("Counter Configuration")]
    [SerializeField] Text counterLabel;
    [SerializeField] GameObject counterPanel;

    GameData gameData = null;

    void GetGameData() {
        if (gameData == null) {
            gameData = GameMaster.main.LocalGameData;
        }
    }

    void OnEnable() {
        GetGameData();
        int totalCount = Utils.BitCount(gameData.gnomes) + Utils.BitCount(gameData.gnomes2);
        if (totalCount > 0) {
            counterPanel.SetActive(true);
            counterLabel.text = totalCount.ToString("00");
        } else {
            counterPanel.SetActive(false);
        }
    }
}
