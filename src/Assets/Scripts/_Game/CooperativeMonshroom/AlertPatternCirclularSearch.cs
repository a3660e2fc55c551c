/*
 * Runs an alert behaviour that, after a short delay, drives the NavMeshAgent forward by hand while
 * easing its facing toward its own right side, so the enemy sweeps round in a circle. OnEnter
 * halts automatic pathing and arms the delay, and OnExit hands control back.
 */
using UnityEngine;

public class AlertPatternCirclularSearch : AlertPattern
{
    [SerializeField] float alertSpeed = 0.4f;
    [SerializeField] private float turningSpeed = 3;
    [SerializeField]
    private float delay = 1;

    float entryTime;

    public override void OnEnter(State<EnemyMachine> lastState = null)
    {
        agent.isStopped = true;
        entryTime = Time.time + delay;
    }

    public override void OnExit(State<EnemyMachine> nextState = null)
    {
        agent.isStopped = false;
        agent.SetDestination(transform.position);
    }

    public override void OnUpdate()
    {
        if (entryTime > Time.time)
            return;

        agent.Move(transform.forward * alertSpeed * Time.deltaTime);
        // The target rotation is taken from the current right vector every frame, so the turn
        // never completes and the circling keeps going.
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(transform.right), turningSpeed * Time.deltaTime);
    }
}
