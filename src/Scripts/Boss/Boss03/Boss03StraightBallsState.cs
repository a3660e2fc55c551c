/*
 * Starts the Attack01Wave coroutine on entry. When the wave calls back, it switches to the next
 * state chosen at entry.
 */
using UnityEngine;

public class Boss03StraightBallsState : State<Boss_03>
{
    private Coroutine coAttack = null;

    public override void EnterState ()
    {
        Cycle();

        owner.anim.SetTrigger("idle");
        owner.arms.SetActive(false);
        owner.LookToCenter();
        owner.lastAttack = owner.straightBallsState;
    }

    public override void ExitState (State<Boss_03> nextState = null)
    {
        if(coAttack != null) owner.StopCoroutine(coAttack);
    }

    public override void UpdateState () {}

    private void Cycle ()
    {
        if(coAttack != null) owner.StopCoroutine(coAttack);
        State<Boss_03> nextState = owner.seekingBallsState;
        // Above 4 health the next state is center-arena, otherwise seeking balls: 5 goes to
        // center-arena, 4 to seeking balls.
        if (owner.actualHealth > 4)
        {
            nextState = owner.centerArenaState;
        }

        coAttack = owner.StartCoroutine(owner.Attack01Wave(() => owner.ChangeState(nextState)));
    }
}
