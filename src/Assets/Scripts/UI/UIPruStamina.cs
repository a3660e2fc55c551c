/*
 * Shows a stamina fill bar driven by the static mainFill, which any code can set and Update copies
 * to the bar each frame. The static ShowTimer, HideTimer and HideTimerImmediately delegates let
 * other code trigger this instance's show and hide without a reference; Start subscribes them and
 * OnDestroy removes them. SetFlick(true) pulses the background color through a gradient until
 * SetFlick(false).
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIPruStamina : UIAnimated {
    [Header("Timer Configuration")]
    public Image counter;
    public Image counterBg;
    [Header("Flick")]
    public Gradient colorGrad;
    public float flickFreq = 2;

    private Animator anim;
    private Coroutine timerCo;
    private bool onScreen = false;
    private bool flick;
    public static float mainFill;

    public delegate void TimerDelegate();
    public static TimerDelegate ShowTimer;
    public static TimerDelegate HideTimer;
    public static TimerDelegate HideTimerImmediately;

    protected void Start() {
        anim = GetComponent<Animator>();
        ShowTimer += UpdateValue;
        HideTimer += Hide;
        HideTimerImmediately += HideImmediately;

        Initialize();
    }

    protected void OnDestroy() {
        base.OnDestroy();
        ShowTimer -= UpdateValue;
        HideTimer -= Hide;
        HideTimerImmediately -= HideImmediately;
    }

    /// <summary>
    /// onScreen is true while the fill is under 1 and false once it reaches 1.
    /// </summary>
    void Update() {
        if (!onScreen && mainFill < 1) {
            onScreen = true;
        }
        if (onScreen && mainFill >= 1) {
            onScreen = false;
        }
        counter.fillAmount = mainFill;
    }

    public override void OnUpdateValue() {
        anim.SetTrigger("pop");
        onScreen = true;
    }

    public void PopUp() {
        anim.SetTrigger("pop");
    }

    public void SetFlick(bool value) {
        if (value) {
            StartCoroutine(Flick());
        } else {
            flick = false;
        }
    }

    IEnumerator Flick() {
        float value = 0;
        flick = true;
        while (flick) {
            // The sine is mapped to 0 to 1; with flickFreq 2, one full pulse takes 1 second.
            value = Mathf.Sin(Time.time * Mathf.PI * flickFreq) * .5f + .5f;
            counterBg.color = colorGrad.Evaluate(value);
            yield return null;
        }
        counterBg.color = colorGrad.Evaluate(0);
    }
}
