/*
 * Holds the enemy in place after an entry delay and turns it toward a new random horizontal
 * heading every timeBetweenRandom seconds. The agent stays stopped for the whole state. On exit it
 * resumes, with its destination set to where it stands.
 */
using UnityEngine;

public class AlertPatternRandomTurn : AlertPattern
{
    [SerializeField] private float turningSpeed = 3f;
    [SerializeField]
    private float delay = 1f, timeBetweenRandom = 3;

    float entryTime;
    float randomTime;
    Vector3 randomDir;

    public override void OnEnter(State<EnemyMachine> lastState = null)
    {
        agent.isStopped = true;
        entryTime = Time.time + delay;
        randomDir = transform.forward;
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

        // randomTime starts at zero, so the first update past the delay picks a heading at once.
        if(randomTime < Time.time)
        {
            randomDir = Random.onUnitSphere;
            randomDir.y = 0;
            randomTime = Time.time + timeBetweenRandom;
        }
        transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(randomDir), turningSpeed * Time.deltaTime);
    }
}
