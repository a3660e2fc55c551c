/*
 * Plays the boss's defeat: entering turns off the damage collider, fires the death event and
 * clears isFighting. The coroutine jumps the boss over 0.7 seconds to the same step-back point the
 * bomb attack uses. It then plays the talking sound and ends either with the finish animation and
 * OnDefeat, or the die animation and OnDie when useExtra is set. ExitState turns the damage
 * collider back on.
 */
using System.Collections;
using UnityEngine;
using FMODUnity;

public class Boss01_DeathState : State<Boss_01>
{
    private Coroutine co;

    public override void EnterState()
    {
        if (co != null) { owner.StopCoroutine(co); }
        co = owner.StartCoroutine(DeathMove());
        owner.SetDamageCollider(false);
        owner.onEnterDeathEvent.Invoke();
        owner.isFighting = false;
    }

    public override void ExitState(State<Boss_01> nextState = null) 
    {
        if (co != null) { owner.StopCoroutine(co); }
        owner.SetDamageCollider(true);
    }

    IEnumerator DeathMove()
    {
        Vector3 p0 = owner.rb.position;

        Vector3 dir = owner.player.transform.position - owner.arenaMidPoint.position;
        dir.y = 0;

        Vector3 p1 = owner.player.transform.position - dir.normalized * owner.stepBackSize;
        p1.y = owner.transform.position.y;

        Quaternion q0 = owner.rb.rotation;

        // With useExtra the boss faces a fixed world yaw of 180 degrees instead of facing the
        // player.
        Quaternion q1 = owner.useExtra == false ? Quaternion.LookRotation(owner.GetPlayerFlatDirection()) : Quaternion.Euler(0, 180, 0);

        float t = 0;
        float moveTime = 0.7f;

        owner.anim.SetTrigger("jump");

        yield return new WaitForSeconds(0.1f);

        while (t < 1)
        {
            owner.rb.MovePosition(Vector3.Lerp(p0, p1, t));
            owner.rb.MoveRotation(Quaternion.Lerp(q0, q1, t));
            t += Time.deltaTime / moveTime;
            yield return null;
        }

        // Snaps to the exact end pose, since t can stop short of or overshoot 1.
        owner.rb.MovePosition(p1);
        owner.rb.MoveRotation(q1);

        RuntimeManager.PlayOneShot(owner.sfx_Talking, owner.transform.position);

        if (owner.useExtra == false)
        {
            owner.anim.SetTrigger("finish");
            owner.OnDefeat();
        }
        else 
        {
            owner.anim.SetTrigger("die");
            owner.OnDie();
        }
    }
}
