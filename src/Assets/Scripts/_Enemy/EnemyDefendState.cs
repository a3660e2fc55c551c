/*
 * Handles the defend state: the agent stops and the defending pose holds. It returns to alert
 * after the target has spent a total of two seconds either beyond defendEndDistance or less than
 * 0.2 above the enemy. After defendRecoverMinTime, a missing target sends the enemy to alert at
 * once.
 */
using UnityEngine;

public class EnemyDefendState : State<EnemyMachine>
{
    private float safeTime;

    public override void EnterState()
    {
        owner.onDefenseEnter.Invoke();

        owner.anim.SetBool("isDefending", true);

        owner.agent.isStopped = true;

        // The countdown is reset on every entry. It only drops while the release condition holds
        // and is never refilled within the state.
        safeTime = 2f;
    }

    public override void ExitState(State<EnemyMachine> nextState)
    {
        owner.onDefenseExit.Invoke();

        owner.anim.SetBool("isDefending", false);

        owner.agent.isStopped = false;
    }

    public override void UpdateState()
    {
        if (owner.lastTransition + owner.defendRecoverMinTime > Time.time)
            return;

        if (owner.activeTarget == null)
        {
            owner.ChangeState(owner.alertState);

            return;
        }

        float heightDiference = owner.activeTarget.position.y - owner.transform.position.y;
        // For example, a target standing at the enemy's height meets the height condition, so the
        // timer drains even at close range.
        if (owner.GetTargetSqrDistance() > owner.defendEndDistance * owner.defendEndDistance || heightDiference < 0.2f)
        {
            safeTime -= Time.deltaTime;
        }

        if (safeTime < 0f)
            owner.ChangeState(owner.alertState);
    }

}
