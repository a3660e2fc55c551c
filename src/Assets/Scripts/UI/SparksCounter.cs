/*
 * Shows the coin count and redraws it on each sparks event. The listener is removed when the
 * object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class SparksCounter : MonoBehaviour {
    [Header("Counter Configuration"), SerializeField] Text textLabel;

    void Start() {
        GameMaster.main.onChangeSparksEvent.AddListener(OnChangeSparks);
        SetUIValue(GameMaster.main.Coins);
    }

    void OnDestroy() {
        GameMaster.main.onChangeSparksEvent.RemoveListener(OnChangeSparks);
    }

    void OnChangeSparks() {
        SetUIValue(GameMaster.main.Coins);
    }

    public void SetUIValue(int value) {
        // Pads to two digits: 7 shows as "07", and 100 stays "100".
        textLabel.text = value.ToString("00");
    }
}
