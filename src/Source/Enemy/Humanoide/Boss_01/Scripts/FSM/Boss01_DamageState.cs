/*
 * Handles the boss being hit: it lowers pre-health by one but never below zero, plays the hit
 * animation and sound, waits damageRecoveryTime, then calls NextAttack.
 */
using System.Collections;
using UnityEngine;
using FMODUnity;

public class Boss01_DamageState : State<Boss_01>
{
    private Coroutine co;

    public override void EnterState()
    {
        if (co != null) { owner.StopCoroutine(co); }
        co = owner.StartCoroutine(Recovery());

        // Keeping dynPreHealth at zero or above keeps the pre-health ratios in the attack states
        // within 0 to 1.
        if(owner.dynPreHealth > 0)
        {
            owner.dynPreHealth--;
        }

        owner.anim.SetTrigger("hit");
        RuntimeManager.PlayOneShot(owner.sfx_Ouch, owner.transform.position);
    }

    public override void ExitState(State<Boss_01> nextState = null)
    {
        if (co != null) { owner.StopCoroutine(co); }
    }

    public override void FixedUpdateState()
    {
        
    }

    IEnumerator Recovery()
    {
        yield return new WaitForSeconds(owner.damageRecoveryTime);

        owner.NextAttack();
    }
}
