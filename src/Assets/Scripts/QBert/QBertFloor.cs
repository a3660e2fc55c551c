/*
 * Puzzle tile whose child trigger switches it between an on look and an off look when a player
 * collider steps on, and which reports each change to its QBertMaster. Toggle tiles flip on each
 * step, while push-button tiles are on only while stood on. Each change passes a delay cooldown
 * before UpdateState swaps floorOn and floorOff, fires events and effects, and adds +1 or -1 to
 * the master's count. SetMaster and ResetFloor register the starting state as 0 for on and -1 for
 * off, and the master sums these values to tell when every tile is on.
 */
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class QBertFloor : MonoBehaviour, IQBertFloor, IParentTrigger {
    [Header("•Behaviour")]
    [SerializeField]
    private bool startsOn;

    [SerializeField]
    private float delay = 0.2f;
    [SerializeField]
    private Vector2 padYOffset = new Vector2(0.02f, -0.04f);
    [SerializeField]
    private float moveTime = 0.2f;

    [SerializeField]
    private bool isPushButton;

    [Header("•Events")]
    [SerializeField]
    private UnityEngine.Events.UnityEvent onActivateEvent;
    [SerializeField]
    private UnityEngine.Events.UnityEvent onDeactivateEvent;

    [Header("•Prefab Configs")]
    [SerializeField]
    private GameObject floorOn;
    [SerializeField]
    private GameObject floorOff;

    [Header("•Pad")]
    [SerializeField]
    private Transform pad;

    [Header("•Visual Effects")]
    [SerializeField]
    private ParticleSystem fxActivation;

    private bool active;
    /// <summary>
    /// Time before which further changes are ignored. For example, with delay 0.2, a change at 10.0
    /// s blocks changes until 10.2 s.
    /// </summary>
    private float lastActivation;

    [HideInInspector]
    public QBertMaster master;
    /// <summary>
    /// Once Finish sets this, stepping on the tile still moves the pad and plays a sound but no
    /// longer changes state.
    /// </summary>
    [HideInInspector]
    public bool finished;
    [HideInInspector]
    public int innerId = -1;
    private Coroutine co;
    private bool playerHover;

    [Header("•Sound Effects")]
    [EventRef]
    [SerializeField]
    private string sfx_On = "";
    [EventRef]
    [SerializeField]
    private string sfx_Off = "";
    [EventRef]
    [SerializeField]
    private string sfx_Activate = "";

    private void Start() {
        active = startsOn;
    }

    public void UpdateState() {

        if (master != null)
            master.AddActive(active ? 1 : -1);

        floorOn.SetActive(active);
        floorOff.SetActive(!active);

        if (active) {
            onActivateEvent.Invoke();
            fxActivation.Play();
            FMODUnity.RuntimeManager.PlayOneShot(sfx_Activate, transform.position);
        } else {
            onDeactivateEvent.Invoke();
        }
    }
    public void SetMaster(QBertMaster _master) {
        master = _master;

        floorOn.SetActive(startsOn);
        floorOff.SetActive(!startsOn);

        // Baseline registration without events: an on tile counts 0 and an off tile counts -1, so
        // the master's sum is minus the number of off tiles.
        master.AddActive(startsOn ? 0 : -1, true);
    }
    public void Finish() {
        finished = true;
    }
    /// <summary>
    /// Called on checkpoint restore. Sets the look directly without events or effects and registers
    /// the baseline the same way SetMaster does.
    /// </summary>
    public void ResetFloor(bool _state) {
        finished = false;
        active = _state;

        floorOn.SetActive(active);
        floorOff.SetActive(!active);

        master.AddActive(active ? 0 : -1, true);
    }

    public bool GetState() {
        return active;
    }

    /// <summary>
    /// Eases the pad's local height from its current value to toPos over about moveTime seconds.
    /// The final assignment is needed because the loop ends before drawing at t = 1.
    /// </summary>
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

    private void ToggleState() {

        if (lastActivation > Time.time)
            return;

        lastActivation = Time.time + delay;

        active = !active;
        UpdateState();
    }
    private void SetState(bool state) {
        if (lastActivation > Time.time)
            return;

        if (active == state)
            return;

        lastActivation = Time.time + delay;
        active = state;
        UpdateState();
    }

    /// <summary>
    /// Changes the state and the look only. The master's count is not updated here.
    /// </summary>
    public void SetFloorActive(bool value) {
        active = value;
        floorOn.SetActive(active);
        floorOff.SetActive(!active);
    }


    public void OnChildTriggerEnter(Collider other) {
        // Only the first qualifying collider presses the tile, because playerHover ignores further
        // enters until an exit.
        if (!other.CompareTag("Player") && !other.CompareTag("PlayerCollider") && !other.CompareTag("SecPlayer") && !other.CompareTag("BlackRaccoo") && !other.CompareTag("WhiteRaccoo") || playerHover)
            return;
        playerHover = true;

        // Stopping the running pad coroutine keeps two from fighting. The new one starts from
        // wherever the pad is now.
        if (co != null)
            StopCoroutine(co);
        co = StartCoroutine(MovePad(padYOffset.y));

        FMODUnity.RuntimeManager.PlayOneShot(sfx_On, transform.position);

        if (finished)
            return;

        if (isPushButton) {
            SetState(true);
        } else {
            ToggleState();
        }
    }
    public void OnChildTriggerExit(Collider other) {
        if (!other.CompareTag("Player") && !other.CompareTag("PlayerCollider") && !other.CompareTag("SecPlayer") && !other.CompareTag("BlackRaccoo") && !other.CompareTag("WhiteRaccoo") || !playerHover)
            return;
        playerHover = false;


        if (co != null)
            StopCoroutine(co);
        co = StartCoroutine(MovePad(padYOffset.x));

        FMODUnity.RuntimeManager.PlayOneShot(sfx_Off, transform.position);
        if (finished)
            return;

        // Toggle tiles keep their state on exit, and only push buttons turn off.
        if (isPushButton) {
            SetState(false);
        }
    }
}
