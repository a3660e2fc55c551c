/*
 * Moves platformObj along one local axis between offset*stepSize and the origin. SetPlatform(true)
 * eases it to the origin with moveCurve and false eases it back out with moveBackCurve, in one
 * coroutine that replaces any running one, while ResetPlatform snaps it out. A looping sound event
 * is started if stopped, and its loop parameter is 1 during a move and 0 after.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlatformStep : MonoBehaviour
{
    [SerializeField] private float stepSize = 3;
    [SerializeField] private Axis direction = Axis.z;
    [SerializeField] private float moveTime = 1f;
    [SerializeField] private AnimationCurve moveCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    [SerializeField] private AnimationCurve moveBackCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    [Header("•Sounds")]
    [FMODUnity.EventRef] [SerializeField] private string platformMoveSfx = "";

    [SerializeField] private Transform platformObj;

    private Vector3 offset = Vector3.forward;

    private FMOD.Studio.EventInstance e_platformMove;
    private FMOD.Studio.ParameterInstance p_platformMove_loop;
    private FMOD.Studio.PLAYBACK_STATE s_platformMove;

    private Coroutine co;
    private void Start()
    {
        // offset starts as forward, so z needs no case.
        switch (direction)
        {
            case Axis.x:
                offset = Vector3.right;
                break;
            case Axis.y:
                offset = Vector3.up;
                break;
        }

        platformObj.localPosition = offset * stepSize;

        e_platformMove = FMODUnity.RuntimeManager.CreateInstance(platformMoveSfx);
        FMODUnity.RuntimeManager.AttachInstanceToGameObject(e_platformMove, transform, GetComponent<Rigidbody>());
        e_platformMove.getParameter("platformMove_loop", out p_platformMove_loop);
    }
    private void OnDestroy()
    {
        e_platformMove.release();
    }
    public void SetPlatform(bool value)
    {
        // Stopping the old move lets the new one start from wherever the platform is now, with no
        // jump.
        if(co != null)
            StopCoroutine(co);

        co = StartCoroutine(Move(value));
    }
    IEnumerator Move(bool value)
    {
        p_platformMove_loop.setValue(1);

        e_platformMove.getPlaybackState(out s_platformMove);
        if (s_platformMove == FMOD.Studio.PLAYBACK_STATE.STOPPED)
            e_platformMove.start();

        float t = 0;
        Vector3 p0 = platformObj.localPosition;
        Vector3 p1 = value ? Vector3.zero : offset * stepSize;
        AnimationCurve curve = value ? moveCurve : moveBackCurve;
        while (t < 1)
        {
            platformObj.localPosition = Vector3.Lerp(p0, p1, curve.Evaluate(t));
            // moveTime scales progress: with 1 s at 60 frames per second, t grows by about 0.017
            // per frame.
            t += Time.deltaTime / moveTime;
            yield return null;
        }
        // The loop exits once t reaches 1 without evaluating the curve there, so the platform is
        // snapped to the exact target.
        platformObj.localPosition = p1;
        p_platformMove_loop.setValue(0);
    }
    public void ResetPlatform()
    {
        if (co != null)
            StopCoroutine(co);
        p_platformMove_loop.setValue(0);

        platformObj.localPosition = offset * stepSize;
    }
}
