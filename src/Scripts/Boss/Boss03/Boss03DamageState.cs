/*
 * On entry the boss loses one health point, hides its arms and disables its collider. After 0.8
 * seconds it picks the next attack: center-arena if the last attack was straight or seeking balls,
 * and straight balls otherwise.
 */
using UnityEngine;

public class Boss03DamageState : State<Boss_03>
{
    private float returnTime = 0;

    public override void EnterState ()
    {
        owner.actualHealth--;
        if(owner.debug) Debug.Log("[Boss03] Boss received damage. Left " + owner.actualHealth);

        returnTime = Time.time + 0.8f;

        owner.anim.SetTrigger("damage");
        owner.arms.SetActive(false);
        owner.col.enabled = false;
    }

    public override void ExitState (State<Boss_03> nextState = null) {}

    public override void UpdateState()
    {
        if (returnTime > Time.time) return;
        if(owner.lastAttack == owner.straightBallsState || owner.lastAttack == owner.seekingBallsState)
        {
            owner.ChangeState(owner.centerArenaState);
        }
        else
        {
            owner.ChangeState(owner.straightBallsState);
        }
    }
}
