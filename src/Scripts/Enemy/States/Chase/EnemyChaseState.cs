/*
 * Chase state: on entry the agent switches to chaseSpeed and the chase pattern starts. After each
 * decisionTime delay the update checks, in order, game over, loss of sight, a target above within
 * defend range, distance beyond chaseMaxDistance, attack range and, optionally, a steep upward
 * target, leaving for patrol, defend, alert or attack. Otherwise it drives the animator's speed
 * from the agent's velocity.
 */
using UnityEngine;

public class EnemyChaseState : State<EnemyMachine>
{
    private bool animTriggered;
    private bool hasAlert;
    /// <summary>
    /// Time before which breakChaseIfJumps is not checked, one second after entry.
    /// </summary>
    private float canBreakAfter;
    private bool canSee = true;

    public override void EnterState()
    {
        canSee = true;
        owner.agent.speed = owner.chaseSpeed;
        canBreakAfter = Time.time + 1;
        if (owner.chasePattern != null) owner.chasePattern.OnEnter(owner.lastState);
        animTriggered = false;
        hasAlert = false;
        // alertOn is raised only when lastTransition is more than 0.7 seconds in the past;
        // hasAlert records it so the matching alertOff is sent once.
        if (owner.lastTransition + .7f < Time.time)
        {
            owner.anim.SetTrigger("alertOn");
            hasAlert = true;
        }
    }
    public override void ExitState(State<EnemyMachine> nextState)
    {
        if (owner.chasePattern != null) owner.chasePattern.OnExit(nextState);

        // Stops the agent so the next state starts from rest.
        owner.agent.SetDestination(owner.transform.position);
        if (owner.anim != null) owner.anim.SetFloat("speed", 0);
    }
    public override void UpdateState()
    {
		// Game over
		if (Singleton<GameMaster>.main.state == _GameState.gameover)
		{
			owner.ChangeState(owner.patrolState);
			return;
		}

        // prevent state from rapid changing
        if (owner.lastTransition + owner.decisionTime > Time.time) return;
        // animatation, delayed on factory method
        if (!animTriggered)
        {
            animTriggered = true;
            if (hasAlert) owner.anim.SetTrigger("alertOff");
        }
        // Behaviour
        if (owner.chasePattern != null) owner.chasePattern.OnUpdate();

        // when looses, patrol
        canSee = owner.CanSeeTarget(owner.patrolMinSight);
        // CanSeeTarget keeps returning true until the forget time passes, so short losses of sight
        // do not end the chase.
        if (!canSee)
        {
            owner.ChangeState(owner.patrolState);
            return;
        }

        float sqrDist = owner.GetTargetSqrDistance();
        // When close enough and the target is above, defend
        float heightDifference = owner.activeTarget == null ? 0 : owner.activeTarget.position.y - owner.transform.position.y;
        if (owner.canDefend && sqrDist < owner.defendStartDistance * owner.defendStartDistance && heightDifference > 0.5f)
        {
            owner.ChangeState(owner.defendState);
            return;
        }
        // When far away, go to alert state
        if (sqrDist > owner.chaseMaxDistance * owner.chaseMaxDistance)
        {
			if (owner.debug) Debug.Log("Lost target");
            owner.ChangeState(owner.alertState);
            return;
        }

        // When close enough, go to attack state
        if (sqrDist < owner.attackDistance*owner.attackDistance && owner.canAttack)
        {
            owner.ChangeState(owner.attackState);
            return;
        }

        if (owner.breakChaseIfJumps)
        {
            if (Time.time > canBreakAfter)
            {
                // activeTarget is set here because sight was just confirmed. A dot above
                // breakChaseMaxDot (about 31 degrees from vertical at 0.86) means the target is
                // nearly straight above.
                Vector3 jumpDir = owner.activeTarget.position - owner.transform.position;
                if (Vector3.Dot(owner.transform.up, jumpDir.normalized) > owner.breakChaseMaxDot)
                {
                    owner.ChangeState(owner.alertState);
                    return;
                }
            }
        }

        // Velocity is halved to fit the animator's speed scale.
        if (owner.anim != null) owner.anim.SetFloat("speed", owner.agent.velocity.magnitude / 2);
    }

    public override void FixedUpdateState()
    {
        // prevent state from rapid changing
        if (owner.lastTransition + owner.decisionTime > Time.time) return;

        if (owner.chasePattern != null) owner.chasePattern.OnFixedUpdate();
    }
}
