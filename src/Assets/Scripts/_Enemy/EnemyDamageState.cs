/*
 * Handles a hit: entering plays the hit particle, sets the onDamage animator flag and starts a
 * timer. After recoverFromDamageTime the enemy goes to alert.
 */
using UnityEngine;

public class EnemyDamageState : State<EnemyMachine>
{
    public Coroutine co;
    public override void EnterState()
    {
        co = owner.StartCoroutine(Recover());

        owner.fxHitParticle.Play();

        if (owner.anim != null) owner.anim.SetBool("onDamage", true);
    }

    public override void ExitState(State<EnemyMachine> nextState)
    {
        if (co != null) owner.StopCoroutine(co);

        if (owner.anim != null) owner.anim.SetBool("onDamage", false);
    }

    public override void UpdateState()
    {

    }

    public System.Collections.IEnumerator Recover()
    {
        yield return new WaitForSeconds(owner.recoverFromDamageTime);

        // When the hit interrupted a vulnerable state, the vulnerable exit event is raised here
        // before switching to alert.
        if (owner.lastState == owner.vulnerableState)
            owner.onVulnerableExit.Invoke();

        owner.ChangeState(owner.alertState);
    }
}
