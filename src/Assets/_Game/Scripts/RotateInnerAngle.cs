/*
 * Swings platform back and forth between minAngle and maxAngle about one local axis, with each
 * half of the swing taking moveTime seconds and shaped by curve. Time t runs from 0 to 2 over a
 * full cycle: the first half goes from min to max and the second from max back to min. With loop
 * off, it stops after one half or one full cycle, fires onDisableEvent and disables itself.
 */
using UnityEngine;
using UnityEngine.Events;

public class RotateInnerAngle : MonoBehaviour
{
    public bool disableWhenNotVisible = true;
    public Renderer rend;
    public Transform platform;
    public float moveTime = 5;
    public A axis = A.y;
    public float minAngle;
    public float maxAngle = 180;
    public bool halfCycle;
    public AnimationCurve curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    public bool clockwise = true;
    public bool loop = true;
    public bool timeLocked = true;
    public UnityEvent onDisableEvent;

    public enum A { x, y, z };
    private float rotatedAngle;
    private float t; private float f;

    // Use this for initialization
    private void Start()
    {
        t = 0;
        if (!loop)
        {
            // A non-looping run needs its own t counted from zero, since Time.time would start
            // partway through a cycle.
            timeLocked = false;
        }
    }

    // Update is called once per frame
    private void Update()
    {
        if (disableWhenNotVisible)
            if (!rend.isVisible)
                return;

        t = (timeLocked) ? Time.time / moveTime :
                            t + (Time.deltaTime / moveTime);

        f = t % 2;

        if (!loop)
        {
            // Stops at t 1 with halfCycle, otherwise at t 2; the platform keeps the previous
            // frame's angle.
            if (t >= ((halfCycle) ? 1 : 2))
            {
                t = 0;

                onDisableEvent.Invoke();

                enabled = false;
                return;
            }
        }
        clockwise = f < 1;

        // Folds f into a triangle wave: raw f 1.5 becomes 0.5, and the return half then evaluates
        // curve at 1 - f = 0.5 going from max to min.
        f = 1 - Mathf.Abs(f - 1);

        rotatedAngle = (clockwise) ? Mathf.Lerp(minAngle, maxAngle, curve.Evaluate(f)) :
                                      Mathf.Lerp(maxAngle, minAngle, curve.Evaluate(1 - f));

        Vector3 dir;

        switch (axis)
        {
            case A.x: dir = Vector3.right; break;
            case A.z: dir = Vector3.forward; break;
            default: dir = Vector3.up; break;
        }

        platform.localRotation = Quaternion.Euler(dir * rotatedAngle);
    }

}
