/*
 * Runs the boss's center-arena slam as one coroutine. The boss vanishes and is sent to the arena
 * center while an alert effect plays; 2.5 seconds later an explosion damages everything inside a
 * sphere there. The boss then fires a ring and reappears, and after 1.5 more seconds it hands
 * control to the sky-balls state at 2 or less health, or to the flee state otherwise. ExitState
 * stops the coroutine, so a state change during any wait cancels the remaining steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Boss03CenterArenaState : State<Boss_03>
{
    private Coroutine co = null;

    public override void EnterState ()
    {
        // Stopping an earlier run first keeps two sequences from interleaving if the state is
        // entered again.
        if (co != null)
        {
            owner.StopCoroutine(co);
        }
        co = owner.StartCoroutine(CenterMove());

        owner.anim.SetTrigger("idle");
        // The damage state reads this to choose the boss's next attack.
        owner.lastAttack = owner.centerArenaState;
    }

    public override void ExitState (State<Boss_03> nextState = null)
    {
        if(co != null) owner.StopCoroutine(co);
    }

    public override void UpdateState()
    {
        owner.LookToTarget();
    }

    IEnumerator CenterMove()
    {
        WaitForSeconds fxWait = new WaitForSeconds(0.2f);

        owner.fxVanish.Play();
        owner.SetVisible(false);

        yield return fxWait;

        owner.fxCenterExplosionAlert.Play();
        FMODUnity.RuntimeManager.PlayOneShot(owner.sfxCharging, owner.targets[0].position);
        owner.GoToPoint(owner.arenaCenter, null, false);

        yield return new WaitForSeconds(2.5f);
        ApplyDamageOnCenter();

        owner.ShotRing();
        owner.fxVanish.Play();
        FMODUnity.RuntimeManager.PlayOneShot(owner.sfxPuff, owner.targets[0].position);
        yield return fxWait;
        owner.SetVisible(true);
        owner.anim.SetTrigger("center");
        
        yield return new WaitForSeconds(1.5f);
        if(owner.actualHealth <= 2)
        {
            owner.ChangeState(owner.skyBallsState);
        }
        else
        {
            owner.ChangeState(owner.fleeState);
        }
    }

    private void ApplyDamageOnCenter ()
    {
        owner.fxCenterExplosionAlert.Stop();
        owner.fxCenterExplosion.Play();

        Singleton<CameraShake>.main.LargeShake(owner.targets[0]);
        FMODUnity.RuntimeManager.PlayOneShot(owner.sfxCenterExplosion, owner.transform.position);

        // OverlapSphereNonAlloc writes no more than the buffer length, so at most 20 colliders are
        // damaged per explosion.
        Collider[] cols = new Collider[20];
        int size = Physics.OverlapSphereNonAlloc(owner.arenaCenter.position, owner.explosionRadius, cols, owner.damageLayer, QueryTriggerInteraction.Collide);

        for (int i = 0; i < size; i++)
        {
            IKillable k = cols[i].GetComponent<IKillable>();
            
            if(k != null)
            {
                k.ApplyDamage(1, Vector3.up, ObjectKind.mushroom);
            }
        }
    }
}
