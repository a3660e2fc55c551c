using UnityEngine;

/// <summary>
/// Arms of Boss 03: while active each hand reaches straight for the target it holds and the head looks at the
/// boss's target; otherwise they go back to rest.
/// </summary>
public class StraightArms : MonoBehaviour
{
    [SerializeField] private Transform head;
    [SerializeField] private Transform leftArm;
    [SerializeField] private Transform rightArm;
    [SerializeField] private float turnSpeed = 8f;

    private Transform lookTo;
    private Transform leftTarget;
    private Transform rightTarget;
    private Quaternion headRest, leftRest, rightRest;
    private bool isActive;

    void Awake()
    {
        headRest = head.localRotation;
        leftRest = leftArm.localRotation;
        rightRest = rightArm.localRotation;
    }

    public void SetLookTo(Transform target)
    {
        lookTo = target;
    }

    public void SetActive(bool value)
    {
        isActive = value;
    }

    // returns the hand that takes the target, -1 if both are busy
    public int SetTarget(Transform target)
    {
        if (rightTarget == target)
            return (int)Hand.Right;
        if (leftTarget == target)
            return (int)Hand.Left;

        if (rightTarget == null)
        {
            rightTarget = target;
            return (int)Hand.Right;
        }
        if (leftTarget == null)
        {
            leftTarget = target;
            return (int)Hand.Left;
        }
        return -1;
    }

    // returns the hand that held the target, -1 if none
    public int RemoveTarget(Transform target)
    {
        if (rightTarget == target)
        {
            rightTarget = null;
            return (int)Hand.Right;
        }
        if (leftTarget == target)
        {
            leftTarget = null;
            return (int)Hand.Left;
        }
        return -1;
    }

    public void ClearTargets()
    {
        leftTarget = null;
        rightTarget = null;
    }

    void LateUpdate()
    {
        float t = turnSpeed * Time.deltaTime;
        Aim(head, isActive ? lookTo : null, headRest, t);
        Aim(leftArm, isActive ? leftTarget : null, leftRest, t);
        Aim(rightArm, isActive ? rightTarget : null, rightRest, t);
    }

    void Aim(Transform bone, Transform target, Quaternion rest, float t)
    {
        if (target == null)
        {
            bone.localRotation = Quaternion.Slerp(bone.localRotation, rest, t);
            return;
        }

        Quaternion to = Quaternion.LookRotation(target.position - bone.position, Vector3.up);
        bone.rotation = Quaternion.Slerp(bone.rotation, to, t);
    }
}
