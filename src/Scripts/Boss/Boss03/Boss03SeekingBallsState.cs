/*
 * Sends the boss to a random corner. On arrival, ShotBalls plays attack02, waits 3 seconds, calls
 * Attack02(2), and switches to the center-arena state 2 seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Boss03SeekingBallsState : State<Boss_03>
{
    private Coroutine co = null;

    public override void EnterState ()
    {
        // The coroutine starts from the arrival callback, so its waits count from reaching the
        // corner, not from entering the state.
        owner.GoToPoint(Utils.GetRandomElement<Transform>(owner.corners), ()=>
        {
            if (co != null)
            {
                owner.StopCoroutine(co);
            }
            co = owner.StartCoroutine(ShotBalls());
        });

        owner.anim.SetTrigger("idle");
        owner.arms.SetActive(false);
        owner.LookToCenter();
        owner.lastAttack = owner.seekingBallsState;
    }

    public override void ExitState (State<Boss_03> nextState = null)
    {
        if(co != null) owner.StopCoroutine(co);
    }

    IEnumerator ShotBalls ()
    {
        owner.LookToCenter();
        owner.anim.SetTrigger("attack02");
        yield return new WaitForSeconds(3);
        owner.Attack02(2);
        yield return new WaitForSeconds(2);
        owner.ChangeState(owner.centerArenaState);
    }
}
