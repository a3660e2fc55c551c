/*
 * Shows a countdown fill taken from the static mainFill, which every timer shares. ShowTimer calls
 * UpdateValue on each timer, which sets the fill to 1 and keeps the timer on screen. When the fill
 * reaches 0, the timer fades out.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIButtonTimer : UIAnimated {
    [Header("Timer Configuration")]
    public Image counter;
    public static float mainFill;

    public delegate void TimerDelegate();
    public static TimerDelegate ShowTimer;

    protected void Start() {
        ShowTimer += UpdateValue;

        Initialize();
    }

    /// <summary>
    /// Replaces the base OnDestroy but calls it, so the timer also leaves the static delegates.
    /// </summary>
    protected new void OnDestroy() {
        base.OnDestroy();
        ShowTimer -= UpdateValue;
    }

    void Update() {
        counter.fillAmount = mainFill;

        // the timer ran out or was cleared
        if (keepOnScreen && mainFill <= 0) {
            keepOnScreen = false;
            Hide();
        }
    }

    public override void OnUpdateValue() {
        mainFill = 1;
        keepOnScreen = true;
    }
}
