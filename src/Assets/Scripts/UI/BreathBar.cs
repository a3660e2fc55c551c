/*
 * Drives the HUD breath bar. Each unit is one unitTime of breath, and GameMaster.main.Breath is
 * how many units the player has. StartBreath stores the drown callback and starts the drain.
 * Update then plays a sound each time a whole unit empties. At zero it plays the damage sound,
 * calls onDrown and stops. While not breathing, OnUpdateValue refills breath to the full amount,
 * so the bar shows the player's whole capacity out of the water. StopBreath refills and fades the
 * bar out.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class BreathBar : UIAnimated {
    [Header("Breath Configuration")]
    [SerializeField] Image[] units;
    [SerializeField] float unitTime = 1f; // seconds of breath in one unit

    private float breath;
    private bool breathing;
    private bool paused;
    private Action onDrown;

    void Start() {
        breath = GameMaster.main.Breath;
        Initialize();
    }

    void Update() {
        if (!breathing || paused)
            return;

        // Going from 3.02 to 2.99 moves the ceiling from 4 to 3, so a unit sound plays exactly
        // when breath crosses a whole number.
        int lastUnit = Mathf.CeilToInt(breath);
        breath -= Time.deltaTime / unitTime;

        if (breath <= 0) {
            breath = 0;
            // This is drawn while breathing is still true, so the bar shows empty. After breathing
            // is cleared, OnUpdateValue would refill it.
            OnUpdateValue();
            breathing = false;
            keepOnScreen = false;
            GameMaster.main.sfx.PlayBreathBarDamage();
            // breathing is cleared before this call, so onDrown runs only once per StartBreath.
            onDrown();
            return;
        }

        if (Mathf.CeilToInt(breath) < lastUnit)
            GameMaster.main.sfx.PlayBreathBarUnit();

        OnUpdateValue();
    }

    public void StartBreath(bool reset, Action onDrown) {
        this.onDrown = onDrown;
        if (reset)
            breath = GameMaster.main.Breath;
        breathing = true;
        paused = false;
        keepOnScreen = true;
        UpdateValue();
    }

    public void SetBreathPause(bool value) {
        paused = value;
    }

    public void StopBreath() {
        breathing = false;
        paused = false;
        keepOnScreen = false;
        breath = GameMaster.main.Breath;
        Hide();
    }

    public void ResetBreath() {
        breath = GameMaster.main.Breath;
        UpdateValue();
    }

    public override void OnUpdateValue() {
        // out of the water the bar shows all the breath the player has
        if (!breathing)
            breath = GameMaster.main.Breath;

        int max = GameMaster.main.Breath;
        for (int i = 0; i < units.Length; i++) {
            units[i].gameObject.SetActive(i < max);
            // With breath 2.4, the units fill to 1, 1 and 0.4. Units at or beyond the max are
            // hidden.
            units[i].fillAmount = Mathf.Clamp01(breath - i);
        }
    }
}
