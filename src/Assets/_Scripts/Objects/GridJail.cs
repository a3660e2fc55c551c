/*
 * Drives a sliding gate. Opening moves the art object moveSize units down from its local start
 * position and disables the blocking collider; closing moves it back and re-enables the collider.
 * Open and Close run one Move coroutine at a time, and a timed gate closes itself timer seconds
 * after opening finishes. A looping FMOD instance plays during motion. Each checkpoint broadcast
 * saves isOpen and registers Restore, which snaps the gate to that saved state.
 */
using FMOD.Studio;
using FMODUnity;
using System.Collections;
using UnityEngine;

public class GridJail : MonoBehaviour, IRestorable
{
    [Header("•Prefab Configuration")]
    public GameObject artObj;
    [SerializeField] private GameObject collliderObj;
    [SerializeField] private ParticleSystem fxMove;
    /// <summary>
    /// Maps normalized time to the interpolation factor between start and end positions.
    /// </summary>
    [SerializeField] private AnimationCurve moveCurve;

    [Header("•Movement")]
    public float moveSize = 1.5f;
    [SerializeField] float moveTime = 2;

    [Header("•Behaviour")]
    [SerializeField] private bool isTimed;
    [SerializeField] private float timer = 10f;
    [SerializeField] private bool startOpened;

    [Header("•Sounds")]
    [EventRef]
    [SerializeField] private string sfx_Move;
    /// <summary>
    /// Created in Start, attached to this object, and released in OnDestroy.
    /// </summary>
    private EventInstance e_moveSfx;
    private ParameterInstance p_moveLoop;
    [EventRef]
    [SerializeField] private string sfx_Impact;

    private Coroutine co;
    private Coroutine coTimer;
    private Vector3 initPos;

    public bool isOpen = false;
    public bool savedIsOpen;

    // Start is called before the first frame update
    void Start()
    {
        // Local closed position; the open position is derived from it.
        initPos = artObj.transform.localPosition;

        // Init audio references
        e_moveSfx = RuntimeManager.CreateInstance( sfx_Move );
        // The loop parameter is set to 1 while moving and 0 when motion ends or is reset.
        e_moveSfx.getParameter( "platformMove_loop" , out p_moveLoop );
        RuntimeManager.AttachInstanceToGameObject( e_moveSfx , transform , GetComponent<Rigidbody>() );

        if ( startOpened )
        {
            // Snaps open without animation or sound.
            SetOpened( true );
        }

        CheckpointManager.main.CheckForActives += CheckStatus;
        // Baseline so a reload before any checkpoint has a state to return to.
        savedIsOpen = isOpen;
    }

    public void SaveState()
    {
        savedIsOpen = isOpen;
    }

    void CheckStatus()
    {
        // Saves the current state and registers Restore, so a later reload returns to it.
        savedIsOpen = isOpen;

        // Callback of Reborn player
        CheckpointManager.main.OnReload_Temporary += Restore;
    }

    private void OnDestroy()
    {
        UnsubscribeFromCheckpoint();
        e_moveSfx.release();
    }

    public void UnsubscribeFromCheckpoint()
    {
        CheckpointManager.main.CheckForActives -= CheckStatus;
        CheckpointManager.main.OnReload_Temporary -= Restore;
    }

    public void Open()
    {
        if (isOpen) return;
        if (co != null) StopCoroutine(co);
        co = StartCoroutine(Move(true));
    }

    public void Close()
    {
        // The pending auto-close is cancelled even when the gate is already closed.
        if (coTimer != null) StopCoroutine(coTimer);
        if (!isOpen) return;
        if (co != null) StopCoroutine(co);
        co = StartCoroutine(Move(false));
    }

    public void SetOpened(bool value)
    {
        // Example: initPos (0,2,0) with moveSize 1.5 opens to (0,0.5,0).
        Vector3 pos  = value ? initPos + moveSize * Vector3.down : initPos;
        artObj.transform.localPosition = pos;
        collliderObj.SetActive(!value);
        isOpen = value;
    }

    void TimedClose()
    {
        Close();
    }

    IEnumerator Move(bool toOpen)
    {
        if (toOpen == isOpen) yield break;

        //Init fx
        fxMove.Play();
        p_moveLoop.setValue( 1f );
        e_moveSfx.start();

        //Init movement vars
        Vector3 p0 = artObj.transform.localPosition;
        Vector3 p1 = toOpen ? initPos + moveSize * Vector3.down : initPos;
        float t = 0;

        //Activate physic
        collliderObj.SetActive(!toOpen);
        isOpen = toOpen;

        // t advances by deltaTime / moveTime, so the slide takes about moveTime seconds; the final
        // assignment removes any overshoot.
        while (t < 1)
        {
            artObj.transform.localPosition = Vector3.Lerp(p0, p1, moveCurve.Evaluate(t));
            t += Time.deltaTime / moveTime;
            yield return null;
        }
        artObj.transform.localPosition = p1;

        //Finish Fx
        fxMove.Stop();
        p_moveLoop.setValue( 0f );
        RuntimeManager.PlayOneShot( sfx_Impact , transform.position );

        //Check if timed and is a opening
        if (toOpen && isTimed)
        {
            if (coTimer != null) StopCoroutine(coTimer);
            // The auto-close countdown starts only after the opening motion finishes.
            coTimer = StartCoroutine(Timer());
        }
    }

    IEnumerator Timer()
    {
        yield return new WaitForSeconds(timer);
        Close();
    }

    public void Restore()
    {
        // Both coroutines and the effects are stopped before snapping, so no pending motion or
        // timer overrides the restored state.
        if (coTimer != null) StopCoroutine(coTimer);
        if (co != null) StopCoroutine(co);
        fxMove.Stop();
        p_moveLoop.setValue( 0f );

        Vector3 pos = savedIsOpen ? initPos + moveSize * Vector3.down : initPos;
        artObj.transform.localPosition = pos;
        collliderObj.SetActive( !savedIsOpen );
        isOpen = savedIsOpen;
    }
}
