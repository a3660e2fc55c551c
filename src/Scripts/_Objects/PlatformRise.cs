/*
 * Moves a platform between three anchors (top, middle and bottom) with a timed, curve-shaped
 * coroutine, playing dust particles, camera shake and a looping FMOD sound during each move.
 * startAt holds the last requested destination: the Move methods set it and restart the coroutine,
 * while the Force methods snap the platform straight there. On checkpoints, SaveStatus captures
 * that destination and the current position. LoadStatus restores them, resuming an unfinished move
 * or snapping to the anchor if the platform had arrived.
 */
using System.Collections;
using UnityEngine;
using FMOD.Studio;
using FMODUnity;

public class PlatformRise : MonoBehaviour
{
    [SerializeField] private Transform platform;
    public Transform pointUp;
    public Transform pointMiddle;
    public Transform pointDown;
    [SerializeField] private float moveTime = 1f;
    [SerializeField] private AnimationCurve moveCurve;
    [SerializeField] private ParticleSystem fxDust;
    [SerializeField] private Shake shake;
    [SerializeField] private bool useDustEffect = true;

    [Header("Start Behaviour")]
    [SerializeField] private _pos startAt = _pos.bottom;

    [Header("Sounds Configuration")]
    [EventRef, SerializeField] private string platformMoveSfx;
    EventInstance e_platformMove;
    ParameterInstance p_platformMove_loop;
    PLAYBACK_STATE s_platformMove;




    Coroutine co;
    void Start()
    {
        // Bottom has no case, so a bottom start leaves the platform where it was placed in the
        // scene.
        switch (startAt)
        {
            case _pos.top:
                platform.position = pointUp.position;
                break;
            case _pos.middle:
                platform.position = pointMiddle.position;
                break;
        }

        if (CheckpointManager.main != null)
        {
            CheckpointManager.main.CheckForActives += SaveStatus;
            CheckpointManager.main.OnReload_Durable += LoadStatus;
        }

        // One event instance is created here, attached so the sound follows this object, and
        // reused for every move. It is released in OnDestroy.
        e_platformMove = FMODUnity.RuntimeManager.CreateInstance(platformMoveSfx);
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(e_platformMove, transform, GetComponent<Rigidbody>());
        // This parameter is set to 1 while the platform moves and back to 0 when it stops.
        e_platformMove.getParameter("platformMove_loop", out p_platformMove_loop);
    }

    private void OnDestroy()
    {
        if (CheckpointManager.main != null)
        {
            CheckpointManager.main.CheckForActives -= SaveStatus;
            CheckpointManager.main.OnReload_Durable -= LoadStatus;
        }

        e_platformMove.release();
    }

    public void MoveUp()
    {
        // startAt is set before the move begins, so a checkpoint saved mid-move records where the
        // platform is heading.
        startAt = _pos.top;
        // Stopping the running coroutine lets the new command take over; the new Move starts from
        // wherever the old one left the platform.
        if (co != null)
        {
            StopCoroutine(co);
        }

        co = StartCoroutine(Move(pointUp.position));
    }

    public void MoveDown()
    {
        startAt = _pos.bottom;
        if (co != null)
        {
            StopCoroutine(co);
        }

        co = StartCoroutine(Move(pointDown.position));
    }



    public void MoveMiddle()
    {
        startAt = _pos.middle;
        if (co != null)
        {
            StopCoroutine(co);
        }

        co = StartCoroutine(Move(pointMiddle.position));
    }

    Vector3 savedPlatformPos;
    _pos savedStatus;
    public void SaveStatus()
    {
        savedPlatformPos = platform.position;
        savedStatus = startAt;
    }

    void LoadStatus()
    {
        // The running move, the particles, the shake and the sound loop are all cleared first, so
        // the restore starts from a quiet state.
        if (co != null)
        {
            StopCoroutine(co);
        }
        
        if (useDustEffect && fxDust != null)
        {
            fxDust.Stop();
        }

        Singleton<CameraShake>.main.StopEndlessShake();
        p_platformMove_loop.setValue(0);


        startAt = savedStatus;
        switch (savedStatus)
        {
            case _pos.bottom:
                // A distance over 0.2 units means the save caught the platform mid-move. It is put
                // back at the saved spot and the move restarts from there, taking a full moveTime
                // again; within 0.2 units it snaps to the anchor.
                if (Vector3.Distance(savedPlatformPos, pointDown.position) > 0.2f)
                {
                    platform.position = savedPlatformPos;
                    MoveDown();
                }
                else
                {
                    platform.position = pointDown.position;
                }
                
                break;
            case _pos.middle:
                if(Vector3.Distance(savedPlatformPos, pointMiddle.position) > 0.2f)
                {
                    platform.position = savedPlatformPos;
                    MoveMiddle();
                }
                else
                {
                    platform.position = pointMiddle.position;
                }
                break;
            case _pos.top:
                if (Vector3.Distance(savedPlatformPos, pointUp.position) > 0.2f)
                {
                    platform.position = savedPlatformPos;
                    MoveUp();
                }
                else
                {
                    platform.position = pointUp.position;
                }
                break;
        }
    }

    /// <summary>
    /// Animates from the platform's position at call time to toPos.
    /// </summary>
    IEnumerator Move(Vector3 toPos)
    {
        float f = 0;

        Vector3 tempPos = platform.position;
        p_platformMove_loop.setValue(1);
        e_platformMove.getPlaybackState(out s_platformMove);
        // Starting the event only when it is stopped keeps the sound from restarting when one move
        // interrupts another.
        if (s_platformMove == PLAYBACK_STATE.STOPPED)
            e_platformMove.start();

        if (useDustEffect && fxDust != null)
        {
            fxDust.Play();
        }
        // Shake starts only for a positive duration, but StopEndlessShake is still called at the
        // end of every move.
        if (shake.duration > 0)
        {
            Singleton<CameraShake>.main.StartEndlessShake(shake);
        }
        // The last Lerp inside the loop uses an f below 1, so after the loop the position is set
        // to toPos exactly.
        while (f < 1)
        {
            // f is normalised time, and the curve maps it to a blend factor. With moveTime 2 at 60
            // fps, f grows by about 0.0083 per frame and the loop runs for about 120 frames.
            platform.position = Vector3.Lerp(tempPos, toPos, moveCurve.Evaluate(f));
            f += Time.deltaTime / moveTime;

            yield return null;
        }

        //Die Particles
        platform.position = toPos;
        if (useDustEffect && fxDust != null)
        {
            fxDust.Stop();
        }

        Singleton<CameraShake>.main.StopEndlessShake();
        p_platformMove_loop.setValue(0);
    }

    /// <summary>
    /// Jumps to the top anchor immediately, with no sound, dust or shake.
    /// </summary>
    public void ForceTop()
    {
        startAt = _pos.top;
        platform.position = pointUp.position;
    }

    public void ForceMiddle()
    {
        startAt = _pos.middle;
        platform.position = pointMiddle.position;
    }

    public void ForceBottom()
    {
        startAt = _pos.bottom;
        platform.position = pointDown.position;
    }

    /// <summary>
    /// Draws flat 2 by 0.1 by 2 pads just below the top and middle anchors; the bottom anchor gets
    /// no pad.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (pointUp != null)
        {
            Gizmos.color = new Color(1, 1, 0.2f, 0.9f);
            Gizmos.DrawCube(pointUp.position - Vector3.up * 0.05f, new Vector3(2, 0.1f, 2));
        }

        if (pointMiddle != null)
        {
            Gizmos.color = new Color(1, 1, 0.7f, 0.8f);
            Gizmos.DrawCube(pointMiddle.position - Vector3.up * 0.05f, new Vector3(2, 0.1f, 2));
        }
    }

    /// <summary>
    /// The anchor values stored in startAt and savedStatus.
    /// </summary>
    private enum _pos
    {
        top,
        middle,
        bottom
    }
}
