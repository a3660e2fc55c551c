/*
 * Opens a knock-down window: the boss falls, its damage collider turns off and the vulnerable
 * event fires. The coroutine waits vulnerableRecoveryTime unless the public `hit` flag is set
 * elsewhere first. A hit costs one health point and can lead to death. Otherwise the boss gets up
 * after a short pause into the bomb attack, or into the stomp attack when useExtra is set.
 */
using System.Collections;
using UnityEngine;
using FMODUnity;

public class Boss01_VulnerableState : State<Boss_01>
{
    private Coroutine co;

    public bool hit;

    public override void EnterState()
    {
        // Reset before the coroutine starts so a hit from an earlier window is not counted again.
        hit = false;

        if (co != null) { owner.StopCoroutine(co); }
        co = owner.StartCoroutine(Recovery());
        owner.anim.SetTrigger("fall");
        owner.SetDamageCollider(false);
        owner.onEnterVulnerableEvent.Invoke();
        RuntimeManager.PlayOneShot(owner.sfx_Ouch, owner.transform.position);
    }

    public override void ExitState(State<Boss_01> nextState = null)
    {
        if (co != null) { owner.StopCoroutine(co); }
        owner.SetDamageCollider(true);
        owner.onExitVulnerableEvent.Invoke();
    }

    IEnumerator Recovery()
    {
        float t = 0;

        // With vulnerableRecoveryTime 3, t reaches 1 after about 3 seconds unless a hit ends the
        // loop first.
        while (hit == false && t < 1) 
        {
            t += Time.deltaTime / owner.vulnerableRecoveryTime;
            yield return null;
        }

        if (hit == true)
        {
            // The loop exits on the first hit, so each vulnerable window costs at most one health
            // point.
            owner.dynHealth--;
            owner.anim.SetTrigger("fall_hit");
            RuntimeManager.PlayOneShot(owner.sfx_Ouch, owner.transform.position);
            yield return new WaitForSeconds(0.5f);

            if (owner.dynHealth <= 0)
            {
                owner.ChangeState(owner.deathState);
                yield break;
            }
        }

        yield return new WaitForSeconds(0.5f);

        if (owner.useExtra == false)
        {
            owner.ChangeState(owner.attack02State);
        }
        else 
        {
            owner.ChangeState(owner.attack03State);
        }
    }
}
