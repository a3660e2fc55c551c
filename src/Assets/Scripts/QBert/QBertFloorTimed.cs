/*
 * Puzzle tile that turns on when stepped on and turns itself off after a countdown, reporting to
 * QBertMaster the same way the toggle tile does. A step while the tile is off and past the
 * cooldown activates it and loads innerTime. Update then drains innerTime each frame, drives the
 * renderer's _Factor shader value and an optional UI fill, and resets the tile to off at zero.
 * Leaving the tile only raises the pad and never stops the countdown. Finish freezes the tile in
 * its solved look, and a game over forces it off while keeping the master's count in step.
 */
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QBertFloorTimed : MonoBehaviour, IQBertFloor, IParentTrigger {
    [SerializeField]
    private float delay = 0.2f;
    [SerializeField]
    private Vector2 padYOffset = new Vector2(0.02f, -0.04f);
    [SerializeField]
    private float moveTime = 0.2f;

    [Header("Prefab Configs")]
    [SerializeField]
    private GameObject floorOn;
    [SerializeField]
    private GameObject floorOff;
    [SerializeField]
    private Renderer rend;

    [Header("Pad")]
    [SerializeField]
    private Transform pad;


    [Header("Timer")]
    [SerializeField]
    private float timer = 4;

    [SerializeField]
    private float initDelay = 0.7f;

    [SerializeField]
    private bool showUiTimer;

    [Header("Visual Effects")]
    [SerializeField]
    private ParticleSystem fxActivation;
    [SerializeField]
    private ParticleSystem fxDeactivation;

    [Header("Events")]
    [SerializeField]
    private UnityEngine.Events.UnityEvent onActivateEvent;
    [SerializeField]
    private UnityEngine.Events.UnityEvent onDeactivateEvent;


    private bool active;
    private float lastActivation;

    [HideInInspector]
    public QBertMaster master;
    [HideInInspector]
    public bool finished;

    private float innerTime;

    private Coroutine co;
    private bool playerHover;

    [Header("Sound Effects")]
    [EventRef]
    [SerializeField]
    private string sfx_On = "";
    [EventRef]
    [SerializeField]
    private string sfx_Off = "";
    [EventRef]
    [SerializeField]
    private string sfx_Activate = "";
    [EventRef]
    [SerializeField]
    private string sfx_Deactivate = "";

    private void Start() {
        active = false;

        // The static subscription is removed in OnDestroy so a destroyed tile is not called.
        GameMaster.GameOverDelegate += GameOverReset;
    }

    private void OnDestroy() {
        GameMaster.GameOverDelegate -= GameOverReset;
    }

    private void GameOverReset() {
        // Only an active tile has added +1, so only an active tile is taken back off the count.
        if (active && master != null)
            master.AddActive(-1);

        active = false;
        innerTime = 0;
        // Forced off silently, with no effects or events, unlike the countdown path.
        floorOn.SetActive(false);
        floorOff.SetActive(true);

        if (showUiTimer)
            UIButtonTimer.mainFill = 0;
    }

    private void Update() {
        if (!active || finished)
            return;

        // Countdown over: ResetFloor runs UpdateState, which plays the deactivation effects and
        // subtracts 1 from the master.
        if (innerTime <= 0) {
            active = false;
            ResetFloor(false);

            return;
        }

        // innerTime drops by 1 every timer seconds. Mathf.Lerp clamps its input, so _Factor stays
        // at 1 while innerTime is above 1 and falls toward 0.05 as it nears 0.
        innerTime -= Time.deltaTime / timer;
        rend.material.SetFloat("_Factor", Mathf.Lerp(0.05f, 1.0f, innerTime));

        if (showUiTimer)
            UIButtonTimer.mainFill = innerTime;

    }

    public void UpdateState() {
        if (active) {
            fxActivation.Play();
            FMODUnity.RuntimeManager.PlayOneShot(sfx_Activate, transform.position);
            onActivateEvent.Invoke();
        } else {
            fxDeactivation.Play();
            FMODUnity.RuntimeManager.PlayOneShot(sfx_Deactivate, transform.position);
            onDeactivateEvent.Invoke();
        }

        floorOn.SetActive(active);
        floorOff.SetActive(!active);

        if (master != null)
            master.AddActive(active ? 1 : -1);
    }
    public void SetMaster(QBertMaster _master) {
        master = _master;

        floorOn.SetActive(active);
        floorOff.SetActive(!active);

        // A timed tile starts inactive, so it registers as off (-1) and the master sees no events.
        master.AddActive(-1, false);
    }
    /// <summary>
    /// The finished flag stops Update, and the shader is pinned to full and solved.
    /// </summary>
    public void Finish() {
        finished = true;

        fxActivation.Play();

        rend.material.SetFloat("_Factor", 1.0f);
        rend.material.SetFloat("_Solved", 1.0f);

        if (showUiTimer)
            UIButtonTimer.mainFill = 0;
    }
    /// <summary>
    /// Returns to inactive whatever _state holds. UpdateState then plays the deactivation effects
    /// and subtracts 1, which during a master restore only rebuilds the count.
    /// </summary>
    public void ResetFloor(bool _state) {
        finished = false;
        active = false;

        UpdateState();
    }

    public bool GetState() {
        return active;
    }
    private IEnumerator MovePad(float toPos) {
        Vector3 oldPos = pad.localPosition;
        Vector3 newPos = oldPos;
        newPos.y = toPos;

        float t = 0.0f;
        while (t < 1.0f) {

            pad.localPosition = Vector3.Lerp(oldPos, newPos, Mathf.SmoothStep(0.0f, 1.0f, t));
            t += Time.deltaTime / moveTime;

            yield return null;
        }

        pad.localPosition = newPos;
    }


    public void OnChildTriggerEnter(Collider other) {
        if (!other.CompareTag("Player") && !other.CompareTag("PlayerCollider") && !other.CompareTag("SecPlayer") && !other.CompareTag("BlackRaccoo") && !other.CompareTag("WhiteRaccoo") || playerHover)
            return;
        playerHover = true;

        if (co != null)
            StopCoroutine(co);
        co = StartCoroutine(MovePad(padYOffset.y));

        FMODUnity.RuntimeManager.PlayOneShot(sfx_On, transform.position);

        // Stepping on again while active does not refill the timer.
        if (active || finished)
            return;

        if (lastActivation > Time.time)
            return;

        lastActivation = Time.time + delay;

        active = true;
        UpdateState();

        // The extra initDelay/timer is a grace period before the drain shows. With timer 4 and
        // initDelay 0.7, innerTime starts at 1.175 and reaches 0 after 4.7 s, and the first 0.7 s
        // stay at full _Factor.
        innerTime = 1.0f + (initDelay / timer);        
        rend.material.SetFloat("_Factor", 1.0f);

        if (showUiTimer)
            UIButtonTimer.ShowTimer();
    }
    public void OnChildTriggerExit(Collider other) {
        if (!other.CompareTag("Player") && !other.CompareTag("PlayerCollider") && !other.CompareTag("SecPlayer") && !other.CompareTag("BlackRaccoo") && !other.CompareTag("WhiteRaccoo") || !playerHover)
            return;
        playerHover = false;

        if (co != null)
            StopCoroutine(co);
        // Exit only raises the pad and plays a sound, while the countdown keeps running.
        co = StartCoroutine(MovePad(padYOffset.x));

        FMODUnity.RuntimeManager.PlayOneShot(sfx_Off, transform.position);
    }
}
