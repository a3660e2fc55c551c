/*
 * Runs the bomb attack: a coroutine makes the boss jump to a point near the player, then throws a
 * number of bombs set by remaining pre-health before returning to idle. While active,
 * FixedUpdateState estimates the player's velocity and writes a predicted aim point to
 * owner.targetPoint each step. After landing it also sends the boss to the run state when the
 * player is too close or too far. A player-damage callback, subscribed on enter and removed on
 * exit, ends the attack early with a laugh.
 */
using System.Collections;
using UnityEngine;
using FMODUnity;

public class Boss01_Attack02 : State<Boss_01>
{
    public Coroutine co;
    Vector3 lastPos;
    bool canChange;

    public override void EnterState()
    {
        if (co != null) { owner.StopCoroutine(co); }
        co = owner.StartCoroutine(Attack());
        canChange = false;

        // lastAttackSuccessed is consumed here: after a successful claw hit the flag is cleared
        // silently, otherwise the boss yells.
        if (owner.lastAttackSuccessed == true)
        {
            owner.lastAttackSuccessed = false;
        }
        else
        {
            RuntimeManager.PlayOneShot(owner.sfx_Yelling, owner.transform.position);
        }
        
        // Must stay paired with the removal in ExitState, or FinishAttack would keep firing after
        // the boss leaves this state.
        PlayerMaster.OnDamageCallback += FinishAttack;
        owner.lastAttack = Boss_01.M_AttackState.bombs;
    }

    public override void ExitState(State<Boss_01> nextState = null)
    {
        if (co != null) { owner.StopCoroutine(co); }

        // Only leaving to idle or run resets the animator to idle; other next states drive their
        // own animation.
        if (nextState == owner.idleState || nextState == owner.runState)
        {
            owner.anim.SetTrigger("toIdle");
        }

        PlayerMaster.OnDamageCallback -= FinishAttack;
    }

    public override void FixedUpdateState()
    {
        // Velocity is estimated from how far the player moved since the previous fixed step.
        Vector3 vel = (owner.player.transform.position - lastPos) / Time.fixedDeltaTime;
        vel.y = 0;

        // GetPlayerSqrtDistance is compared against squared values, so perc is 0 next to the boss
        // and 1 at stepBackSize; Lerp clamps larger values. With prediction 10, perc 1, player
        // speed 5 and a 0.02 step, the aim point leads by 1 unit.
        float perc = owner.GetPlayerSqrtDistance() / (owner.stepBackSize * owner.stepBackSize);
        float finalSpeed = Mathf.Lerp(0, owner.attack02PositionPrediction, perc);
    
        owner.targetPoint = owner.player.transform.position + vel * (finalSpeed * Time.fixedDeltaTime);

        Debug.DrawRay(owner.targetPoint, Vector3.up, Color.magenta);
        
        lastPos = owner.player.transform.position;

        // canChange stays false until the jump has landed, so range checks never cut the jump
        // short.
        if (canChange == false) { return; }
        if (owner.GetPlayerSqrtDistance() < owner.attack02MinDistance * owner.attack02MinDistance) 
        { 
            owner.ChangeState(owner.runState);
            return;
        }

        if (owner.GetPlayerSqrtDistance() > owner.attack02MaxDistance * owner.attack02MaxDistance) 
        {
            owner.ChangeState(owner.runState);
            return;
        }

        if (owner.lastTransition < Time.time + 1)
        {
            owner.rb.MoveRotation(Quaternion.LookRotation(owner.GetPlayerFlatDirection()));
        }
        
    }

    void FinishAttack() 
    {
        RuntimeManager.PlayOneShot(owner.sfx_Laugh, owner.transform.position);
        owner.ChangeState(owner.runState);
    }

    IEnumerator Attack()
    {
        Vector3 p0 = owner.rb.position;

        // p1 sits on the line from the arena middle through the player, stepBackSize back toward
        // the middle.
        Vector3 dir = owner.player.transform.position - owner.arenaMidPoint.position;
        dir.y = 0;

        Vector3 p1 = owner.player.transform.position - dir.normalized * owner.stepBackSize;
        p1.y = owner.transform.position.y;

        Quaternion q0 = owner.rb.rotation;
        Quaternion q1 = Quaternion.LookRotation(owner.GetPlayerFlatDirection());

        float t = 0;
        float moveTime = 0.9f;

        owner.anim.SetTrigger("jump");
        // The boss's colliders stay off during the jump and return once it lands.
        owner.SetDamageCollider(false);
        owner.defaultCollider.enabled = false;

        yield return new WaitForSeconds(0.1f);

        // t rises by deltaTime/0.9 per frame, so the jump takes about 0.9 seconds; the snap after
        // the loop removes the leftover gap when t stops short of exactly 1.
        while (t < 1)
        {
            owner.rb.MovePosition(Vector3.Lerp(p0, p1, t));
            owner.rb.MoveRotation(Quaternion.Lerp(q0, q1, t));
            t += Time.deltaTime / moveTime;
            yield return null;
        }

        owner.SetDamageCollider(true);
        owner.defaultCollider.enabled = true;
        owner.rb.MovePosition(p1);
        owner.rb.MoveRotation(q1);

        canChange = true;

        float perc = (float)owner.dynPreHealth / (float)owner.startPreHealth;

        // Full pre-health gives .x bombs and an empty bar gives .y; the int cast truncates, so
        // (2,5) at perc 0.5 gives 3.5 and then 3 throws.
        int bombAmount = (int)Mathf.Lerp(owner.attack02TimesVariation.y, owner.attack02TimesVariation.x, perc);
        float bombInterval = Mathf.Lerp(owner.attack02IntervalVariation.y, owner.attack02IntervalVariation.x, perc);

        WaitForSeconds wait = new WaitForSeconds(bombInterval);

        yield return new WaitForSeconds(0.2f);

        while (bombAmount > 0) 
        {
            owner.anim.SetTrigger("throw");
            bombAmount--;
            yield return wait;
        }

        owner.ChangeState(owner.idleState);
    }
}
