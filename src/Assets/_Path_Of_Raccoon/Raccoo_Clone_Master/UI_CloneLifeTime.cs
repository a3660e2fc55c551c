/*
 * Life timer widget for a clone. Each frame it copies mainFill into the counter image and marks
 * the timer as on screen while the fill is below 1. SetFlick starts or stops a coroutine that
 * cycles the background color through a gradient.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UICloneLifeTime : UIAnimated {

    [Header("Timer Configuration")]
    public Image counter;
    public Image counterBg;

    [Header("Flick")]
    public Gradient colorGrad;
    public float mainFill;
    public float flickFreq = 2f;

    Animator anim;
    Coroutine timerCo;
    bool onScreen;
    bool flick;

    protected void Start() {
        anim = GetComponent<Animator>();
        Initialize();
    }

    protected new void OnDestroy() {
        base.OnDestroy();
    }

    private void Update() {
        if(!onScreen && mainFill < 1f) {
            onScreen = true;
        }
        if (onScreen && mainFill >= 1f) {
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
        if(flick == value) {
            return;
        }

        if (value) {
            // StartCoroutine runs Flick up to its first yield at once, so flick is already true
            // and a repeat SetFlick(true) returns early.
            StartCoroutine(Flick());
        } else {
            flick = false;
        }
    }

    IEnumerator Flick() {
        float v = 0f;
        flick = true;
        while (flick) {
            // v swings between 0 and 1; with flickFreq 2 a full cycle takes 1 s.
            v = Mathf.Sin(Time.time * Mathf.PI * flickFreq) * .5f + .5f;
            counterBg.color = colorGrad.Evaluate(v);
            yield return null;
        }
        // Once the loop ends, the background returns to the gradient's start color.
        counterBg.color = colorGrad.Evaluate(0f);
    }
    
}
