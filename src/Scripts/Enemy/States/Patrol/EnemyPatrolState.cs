/*
 * Patrol state: sets patrol speed, hands movement to the patrol pattern, and on each update looks
 * for a target unless blindTime is running. A very close target, or a seen one within
 * patrolMinDistance, switches to chase.
 */
using UnityEngine;

public class EnemyPatrolState : State<EnemyMachine>
{
    public override void EnterState()
    {
        owner.agent.speed = owner.patrolSpeed;

        if (owner.patrolPattern != null) owner.patrolPattern.OnEnter(owner.lastState);
    }
    public override void ExitState(State<EnemyMachine> nextState)
    {
        if (owner.patrolPattern != null) owner.patrolPattern.OnExit(null);

        // SetDestination is skipped when the agent is disabled.
        if (owner.agent.isActiveAndEnabled)
        {
            owner.agent.SetDestination(owner.transform.position);
        }

        if (owner.anim != null) owner.anim.SetFloat("speed", 0);
    }
    public override void UpdateState()
    {
        // some npcs have a failsafe that bring them back to patrol, thus, some targetter behaviours must be paused
        if (owner.blindTime > Time.time) return;

        float dSqr = owner.GetTargetSqrDistance();
        bool canSee = owner.CanSeeTarget(owner.patrolMinSight);

        // A squared distance below 3, about 1.73 units, starts a chase in play state even without
        // sight.
        if (dSqr < 3 && Singleton<GameMaster>.main.state == _GameState.play)
        {
            owner.ChangeState(owner.chaseState);
            return;
        }

        if (dSqr < owner.patrolMinDistance * owner.patrolMinDistance && canSee)
        {
            if (Singleton<GameMaster>.main.state == _GameState.play || Singleton<GameMaster>.main.state == _GameState.secPlayer)
            {
                // With walkable areas set, chase only starts while inside at least one; either way
                // the pattern is not updated this frame.
                if (owner.mainWalkableArea != null && owner.walkableAreaList.Count > 0)
                {
                    owner.ChangeState(owner.chaseState);
                    return;
                }
                else if (owner.mainWalkableArea == null)
                {
                    owner.ChangeState(owner.chaseState);
                }
                return;
            }
        }

        // Squared speed over 4 equals (speed/2) squared: patrolling at 1.2 gives 0.36.
        if (owner.anim != null) owner.anim.SetFloat("speed", owner.agent.velocity.sqrMagnitude / 4.0f);

        if (owner.patrolPattern != null) owner.patrolPattern.OnUpdate();
    }
}
