/*
 * Setup stores the NavMeshAgent that subclasses steer and gives it a random avoidance priority
 * from 1 to 99; the three hooks are empty defaults.
 */
using UnityEngine;
using UnityEngine.AI;
using System;

[Serializable]
public class EnemyPattern : MonoBehaviour
{
    protected NavMeshAgent agent;

    public void Setup(NavMeshAgent _agent)
    {
        agent = _agent;
        agent.avoidancePriority = UnityEngine.Random.Range(1, 100);
    }

    public virtual void OnEnter(State<EnemyMachine> lastState = null)
    { }

    public virtual void OnExit(State<EnemyMachine> nextState = null)
    { }

    public virtual void OnUpdate()
    { }
}
