/*
 * Idle state for the first boss. On entry it zeroes the run animation and starts a timer that
 * switches to the run state after wanderTime. Each frame it checks for a claw-attack opening, and
 * it hands bombs tagged "Fruits" that touch it to DeflectMushroom.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Boss01_IdleState : State<Boss_01>
{
    public Coroutine co;
    public override void EnterState()
    {       
        // Stops any timer left from an earlier entry, so re-entering restarts the full wait
        // instead of running two timers.
        if(co != null) { owner.StopCoroutine(co); }
        co = owner.StartCoroutine ( Wander() );
        owner.anim.SetFloat("speed", 0f);
    }

    public override void ExitState(State<Boss_01> nextState = null)
    {
        if(co != null) { owner.StopCoroutine (co); }
        
    }
    
    public override void UpdateState()
    {
        if(owner.ReachPlayer(owner.attack01Distance))
        {
            owner.ChangeState(owner.attack01State);
        }
    }

    public override void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag("Fruits"))
        {
            return;
        }
        GrabbableTimeBomb obj = other.GetComponent<GrabbableTimeBomb>();
        if (obj == null)
        {
            return;
        }
        owner.DeflectMushroom(obj);
    }

    IEnumerator Wander()
    {
        yield return new WaitForSeconds(owner.wanderTime);
        owner.ChangeState(owner.runState);
    }
}
