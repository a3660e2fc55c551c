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
        if ((Utils.BitCount(gameData.gnomes) + Utils.BitCount(gameData.gnomes2)) > 0) {
            counterPanel.SetActive(true);
            counterLabel.text = (Utils.BitCount(gameData.gnomes) + Utils.BitCount(gameData.gnomes2)).ToString("00");
        } else {
            counterPanel.SetActive(false);
        }
    }
}
