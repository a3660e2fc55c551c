/*
 * Alert state: entering raises the alertOn animation and starts a timer that returns the enemy to
 * patrol after alertTime. Each update, once decisionTime has passed since the last transition, a
 * seen target within patrolMinDistance leads to chase and a target above the head within
 * defendStartDistance leads to defend.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EnemyAlertState : State<EnemyMachine>
{
    /// <summary>
    /// Kept so ExitState can stop the timer; otherwise it would later pull whatever state is
    /// current back to patrol.
    /// </summary>
    public Coroutine co;
    public override void EnterState()
    {
        if (owner.alertPattern != null) owner.alertPattern.OnEnter(owner.lastState);
        co = owner.StartCoroutine(Recover());
        // Pending alert triggers are cleared so only the fresh alertOn fires.
        owner.anim.ResetTrigger("alertOn");
        owner.anim.ResetTrigger("alertOff");
        owner.anim.SetTrigger("alertOn");
    }
	
    public override void ExitState(State<EnemyMachine> nextState)
    {
        if (owner.alertPattern != null) owner.alertPattern.OnExit(null);
        if (co != null) owner.StopCoroutine(co);
        // No alertOff is sent when the next state is chase, so the alert animation carries into
        // it.
        if (nextState != owner.chaseState) owner.anim.SetTrigger("alertOff");
    }
	
    public override void UpdateState()
    {
        if (owner.alertPattern != null) owner.alertPattern.OnUpdate();

        // prevent state from rapid changing
        if (owner.lastTransition + owner.decisionTime > Time.time) return;
        // if close enough with the target, start chase, but not attack
        float dSqr = owner.GetTargetSqrDistance();
        if (owner.CanSeeTarget(owner.patrolMinSight) && dSqr < owner.patrolMinDistance * owner.patrolMinDistance)
        {
            owner.ChangeState(owner.chaseState);
            return;
        }
        // if target is above, defend
        if (owner.canDefend && dSqr < owner.defendStartDistance * owner.defendStartDistance && owner.PlayerIsAboveHead)
        {
            owner.ChangeState(owner.defendState);
            return;
        }
    }

    public IEnumerator Recover()
    {
        yield return new WaitForSeconds(owner.alertTime);
        owner.ChangeState(owner.patrolState);
    }
}
