/*
 * Brings the enemy back to its Start pose. OnEnter sends the agent home; within 0.2 units,
 * OnUpdate starts a coroutine that halts the agent and turns it to the start rotation over one
 * second. OnExit stops that coroutine.
 */
using System.Collections;
using UnityEngine;

public class PatrolBadmoodillo : PatrolPattern
{
    private Vector3 myPosition;
    private Quaternion myRotation;
    private bool onPosition;

    void Start()
    {
        myPosition = transform.position;
        myRotation = transform.rotation;
    }

    public override void OnEnter(State<EnemyMachine> lastState = null)
    {
        onPosition = false;
        agent.SetDestination(myPosition);
    }

    public override void OnExit(State<EnemyMachine> nextState = null)
    {
        StopAllCoroutines();
    }

    public override void OnUpdate()
    {
        // The flag makes the arrival coroutine start only once per entry.
        if (onPosition)
        {
            return;
        }
        if (Vector3.Distance(transform.position, myPosition) < 0.2f)
        {
            onPosition = true;
            StartCoroutine(AlignRotation());
        }
    }

    IEnumerator AlignRotation()
    {
        // Setting the destination to the current position stops movement during the turn.
        agent.SetDestination(transform.position);
        Quaternion fromRot = transform.rotation;
        float progress = 0;
        while (progress < 1)
        {
            transform.rotation = Quaternion.Lerp(fromRot, myRotation, progress);
            progress += Time.deltaTime / 1;
            yield return null;
        }
        transform.rotation = myRotation;
    }
}
