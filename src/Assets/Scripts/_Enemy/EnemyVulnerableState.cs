/*
 * Handles the vulnerable state: entering sets isVulnerable, fires the enter event and starts a
 * timer that returns to alert after vulnerableTime. Any exit clears the flag, stops the timer and
 * fires the exit event.
 */
using UnityEngine;

public class EnemyVulnerableState : State<EnemyMachine>
{
    public Coroutine co;

    public override void EnterState()
    {
        owner.isVulnerable = true;

        owner.onVulnerableEnter.Invoke();

        owner.anim.SetTrigger("vulnerableEnter");

        // recover
        co = owner.StartCoroutine(Recover());
    }

    public override void ExitState(State<EnemyMachine> nextState)
    {
        owner.isVulnerable = false;

        if (co != null)
            owner.StopCoroutine(co);

        owner.onVulnerableExit.Invoke();
    }

    public override void UpdateState()
    {
    }

    public System.Collections.IEnumerator Recover()
    {
        yield return new WaitForSeconds(owner.vulnerableTime);

        owner.ChangeState(owner.alertState);
    }

}
