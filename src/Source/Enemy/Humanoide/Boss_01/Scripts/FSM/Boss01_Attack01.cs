/*
 * Runs the boss's claw attack as a coroutine driven from EnterState. The coroutine waits out any
 * deflect window, starts the wind-up animation and turns toward the player until the public
 * `attacked` flag is set elsewhere. It then plays the strike effects and knocks nearby grabbables
 * away. If the player stands inside the strike sphere, the player takes damage and the attack ends
 * as a success. Otherwise the boss swaps to its attack colliders for a recovery time scaled by
 * remaining pre-health, then swaps back before calling NextAttack.
 */
using System.Collections;
using UnityEngine;
using FMODUnity;

public class Boss01_Attack01 : State<Boss_01>
{
    public Coroutine co;
    public bool attacked;

    public override void EnterState()
    {
        attacked = false;
        // Stopping a still-running Attack keeps two copies from driving the same boss when the
        // state is re-entered.
        if (co != null) { owner.StopCoroutine(co); }
        co = owner.StartCoroutine(Attack());
        owner.lastAttack = Boss_01.M_AttackState.claws;
    }

    public override void ExitState(State<Boss_01> nextState = null)
    {
        if (co != null) { owner.StopCoroutine(co); }
        // Restores the defend colliders even when the attack is cut short mid-recovery.
        SetAttackColliders(false);
    }

    public override void FixedUpdateState()
    {
        
    }

    void SetAttackColliders(bool value) //true == attack | false == defend
    {
        owner.StartCoroutine(SwapAttackColliders(value));
    }

    /// <summary>
    /// The order is deliberate: enabling turns on the attack colliders one frame before the damage
    /// and default colliders go off, and disabling does the reverse, so no frame is left with
    /// neither set active.
    /// </summary>
    IEnumerator SwapAttackColliders(bool value) //true == attack | false == defend
    {
        if (value == true)
        {
            owner.attackColliders.SetActive(value);
            yield return null;
            owner.SetDamageCollider(!value);
            owner.defaultCollider.enabled = !value;
        }
        else
        {
            owner.defaultCollider.enabled = !value;
            owner.SetDamageCollider(!value);
            yield return null;
            owner.attackColliders.SetActive(value);
        }
    }
    
   

    IEnumerator Attack()
    {
        // lastDeflect holds a future time stamp; the attack stays on hold until it passes.
        while (owner.lastDeflect > Time.time) { yield return null; }

        owner.anim.SetTrigger("attack_in");
       
        // Each frame the facing moves 10% of the remaining way toward the player, so the turn
        // eases in; the loop ends only when `attacked` becomes true.
        while(attacked == false)
        {
            owner.rb.MoveRotation(Quaternion.Lerp(owner.rb.rotation, Quaternion.LookRotation(owner.GetPlayerFlatDirection()), 0.1f));
            yield return null;
        }

        // One WaitForSeconds instance is reused by both the hit and the miss branch.
        WaitForSeconds wait = new WaitForSeconds(1f); //Wait for Deflect
        owner.fxAttack.Play();
        Singleton<CameraShake>.main.LargeShake(owner.transform);
        RuntimeManager.PlayOneShot(owner.sfx_Attack, owner.transform.position);

        DeflectMushrooms();

        Vector3 atPos = owner.transform.position + owner.transform.forward * owner.attack01Range;
        // Compares squared lengths to avoid a square root; with attack01Radius 2 the player must
        // be less than 4 squared units from atPos.
        if ((owner.player.transform.position - atPos).sqrMagnitude < owner.attack01Radius * owner.attack01Radius)
        {
            owner.player.ApplyDamage(owner.attack01Damage, owner.transform.forward, ObjectKind.enemy);
            owner.anim.SetTrigger("attack_out");

            yield return wait;
            RuntimeManager.PlayOneShot(owner.sfx_Laugh, owner.transform.position);
            owner.lastAttackSuccessed = true;
            owner.NextAttack();
            yield break;
        }

        SetAttackColliders(true); //true == attack | false == defend

        // perc is 1 at full pre-health and 0 when it is used up, so rt runs from .x down to .y;
        // e.g. variation (1,3) at 2 of 4 pre-health gives perc 0.5 and rt 2 seconds.
        float perc = (float)owner.dynPreHealth / (float)owner.startPreHealth;
        float rt = Mathf.Lerp(owner.attack01RecoveryTimeVariation.y, owner.attack01RecoveryTimeVariation.x, perc);

        yield return new WaitForSeconds(rt);
        owner.anim.SetTrigger("attack_out");

        SetAttackColliders(false); //true == attack | false == defend

        yield return wait;
        owner.NextAttack();
    }

    void DeflectMushrooms()
    {
        // The 8-slot buffer caps how many overlaps are handled; any beyond that are dropped by
        // OverlapSphereNonAlloc.
        Collider[] results = new Collider[8];

        Vector3 atPos = owner.transform.position + owner.transform.forward * owner.attack01Range;

        int amount = Physics.OverlapSphereNonAlloc(atPos, owner.attack01Radius, results);

        Vector3 dir;
        for (int i = 0; i < amount; i++)
        {
            
            IGrabbable grabbable = results[i].GetComponent<IGrabbable>();
            
            if (grabbable != null)
            {
                dir = results[i].transform.position - atPos;
                // dist is the squared distance as a fraction of the squared radius: 0 at the
                // centre, 1 at the edge. Closer items get a steeper upward push and more force;
                // with radius 2 and an item 1 unit away, dist is 0.25, dir.y becomes 1.5 and the
                // force is 5.25.
                float dist = (dir.sqrMagnitude / (owner.attack01Radius * owner.attack01Radius));
                dir.y = 0;
                dir.y = (1 - dist) * owner.attack01Radius;
                grabbable.Drop(dir.normalized, 7.0f * (1 - dist));
            }
        }
    }
}
