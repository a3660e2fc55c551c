/*
 * Turns platformObject by rotateDegrees on a repeating timer. Each turn starts with a short tilt
 * of platformArt, snaps the art back, then eases platformObject to its new rotation and schedules
 * the next turn stoppedTime later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlatformTurning : MonoBehaviour
{
    [SerializeField] private Transform platformObject = null;
    [SerializeField] private Transform platformArt = null;
    [SerializeField] private Axis rotateLocalAxis;
    [SerializeField] private float startDelay = 0;
    [SerializeField] private float antecipationTime = 0.5f;
    [SerializeField] private float stoppedTime = 2f;
    [SerializeField] private float moveTime = 0.5f;
    [SerializeField] private float rotateDegrees = 90.0f;
    [SerializeField] private AnimationCurve antecipationCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    [SerializeField] private AnimationCurve turningCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

    private float nextTurn;

    private Coroutine rollCo;

    void Start()
    {
        // This is compared against Time.time, so the first turn comes startDelay seconds after the
        // game clock starts, not after this object spawns.
        nextTurn = startDelay;
    }
    private void Update()
    {
        if (nextTurn > Time.time)
            return;

        // Infinity holds off Update until RollMove sets the next time, so one turn runs at a time.
        nextTurn = float.PositiveInfinity;

        if (rollCo != null)
            StopCoroutine(rollCo);

        rollCo = StartCoroutine(RollMove());
    }

    Quaternion GetNextRotation(float degrees)
    {
        Quaternion nextRot = Quaternion.Euler(0, 0, degrees);
        switch (rotateLocalAxis)
        {
            case Axis.x:
                nextRot = Quaternion.Euler(degrees, 0, 0);
                break;
            case Axis.y:
                nextRot = Quaternion.Euler(0, degrees, 0);
                break;
        }
        return nextRot;
    }

    IEnumerator RollMove()
    {
        float t = 0;
        Quaternion baseRot = platformArt.localRotation;
        // The tilt goes 15 degrees the same way as the turn; multiplying on the left applies it
        // about the parent's axis.
        Quaternion nextRot = GetNextRotation(rotateDegrees > 0 ? 15 : -15) * baseRot;

        while (t < 1)
        {
            platformArt.localRotation = Quaternion.Lerp(baseRot, nextRot, antecipationCurve.Evaluate(t));
            t += Time.deltaTime / antecipationTime;
            yield return null;
        }
        // The art is snapped back whatever the curve ends on, since the tilt is only a lead-in.
        platformArt.localRotation = baseRot;


        t = 0;
        baseRot = platformObject.localRotation;
        nextRot = GetNextRotation(rotateDegrees) * baseRot;

        while (t < 1)
        {
            platformObject.localRotation = Quaternion.Lerp(baseRot, nextRot, turningCurve.Evaluate(t));
            t += Time.deltaTime / moveTime;
            yield return null;
        }
        platformObject.localRotation = nextRot;

        // With the defaults, one cycle is 0.5 + 0.5 + 2 = 3 seconds.
        nextTurn = Time.time + stoppedTime;
    }
}
