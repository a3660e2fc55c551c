/*
 * Moves the boss to the safe point and fires Attack03 on arrival. After 2 seconds it moves back to
 * the arena center and switches to the flee state once it gets there.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Boss03SkyBallsState : State<Boss_03>
{
    private Coroutine attack = null;

    public override void EnterState ()
    {
        owner.GoToPoint(owner.safePoint, () =>
        {
            if(attack != null) owner.StopCoroutine(attack);
            attack = owner.StartCoroutine(Cycle());
        }, false);

        owner.anim.SetTrigger("levitate");
        owner.lastAttack = owner.skyBallsState;
    }

    public override void ExitState (State<Boss_03> nextState = null)
    {
        if(attack != null) owner.StopCoroutine(attack);
        // Also stops the owner's coMove coroutine when it is set.
        if(owner.coMove != null) owner.StopCoroutine(owner.coMove);
    }

    IEnumerator Cycle ()
    {
        owner.Attack03();
        yield return new WaitForSeconds(2);
        // The change to flee happens in the arrival callback, so it waits for this move to finish.
        owner.GoToPoint(owner.arenaCenter, () =>
        {
            owner.ChangeState(owner.fleeState);
        }, false);
    }
}
