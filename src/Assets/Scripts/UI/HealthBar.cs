using UnityEngine;
using UnityEngine.UI;

public class HealthBar : UIAnimated {
    [Header("Health Configuration")]
    [SerializeField] Image[] units;

    // health shown by a bar that is not the player's (Pru's bar)
    public int remoteValue;

    void Start() {
        Initialize();
    }

    // the hearts follow the health whenever it changes, shown or not
    void Update() {
        OnUpdateValue();
    }

    public override void OnUpdateValue() {
        int value = this == GameMaster.main.healthBar ? GameMaster.main.Health : remoteValue;
        for (int i = 0; i < units.Length; i++)
            units[i].fillAmount = i < value ? 1 : 0;
    }

    public static void Pop() {
        GameMaster.main.healthBar.UpdateValue();
    }
}
