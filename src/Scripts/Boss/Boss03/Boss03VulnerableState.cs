/*
 * Stuns the boss for a difficulty-scaled time: arms, collider and damage trigger turn off, while
 * the pound receiver and stun effect turn on. When the time runs out it switches to straight
 * balls. Leaving clears the pressed flag and turns the pound receiver and stun effect off.
 */
using UnityEngine;

public class Boss03VulnerableState : State<Boss_03>
{
    private float returnTime = 0;

    public override void EnterState ()
    {
        if (owner.debug) Debug.Log("[Boss03] Boss is vulnerable.");

        returnTime = Time.time + Utils.Lerp(owner.vulnerableTime, owner.GetDifficultyFactor());

        owner.anim.SetTrigger("vulnerable");
        owner.arms.SetActive(false);
        owner.col.enabled = false;

        owner.damageTrigger.enabled = false;
        owner.poundReceiver.enabled = true;
        owner.vfx_stun.SetActive(true);
    }

    public override void ExitState (State<Boss_03> nextState = null)
    {
        owner.poundReceiver.enabled = false;
        owner.pressed = false;
        owner.vfx_stun.SetActive(false);
    }

    public override void UpdateState ()
    {
        if (returnTime > Time.time) return;
        
        owner.ChangeState(owner.straightBallsState);
    }
}
