/*
 * Runs the stomp attack: the stomp count and timings grow as pre-health drops. Each stomp turns
 * the boss's colliders off, rises, follows the player while moving, and shows a shadow for an
 * escape window. It then lands, knocks grabbables away, damages the player if in range, plays the
 * landing effects and cracks, and restores the colliders before recovery. ExitState undoes
 * collider and shadow changes if the state is left mid-stomp. When all stomps are done it switches
 * to the roll attack.
 */
using System.Collections;
using UnityEngine;
using FMODUnity;

public class Boss01_Attack03 : State<Boss_01>
{
    Coroutine co;

    int stomps = 3;

    float perc;

    public override void EnterState()
    {
        owner.lastAttack = Boss_01.M_AttackState.stomp;

        // perc is inverted compared with the claw and bomb attacks: 0 at full pre-health, 1 when
        // it is gone. E.g. stompAttacks (2,4) at 1 of 4 pre-health gives perc 0.75, lerp 3.5 and
        // RoundToInt 4.
        perc = 1 - (float)owner.dynPreHealth / (float)owner.startPreHealth;
        stomps = Mathf.RoundToInt(Mathf.Lerp(owner.stompAttacks.x, owner.stompAttacks.y, perc));
       
        if (co != null) { owner.StopCoroutine(co); }
        
        co = owner.StartCoroutine(StompAttack());
    }

    public override void ExitState(State<Boss_01> nextState = null)
    {
        if (co != null) { owner.StopCoroutine(co); }

        owner.SetDamageCollider(true);
        owner.defaultCollider.enabled = true;
        owner.shadow.SetActive(false);
    }

    IEnumerator StompAttack()
    {
        // Post-decrement runs the body exactly `stomps` times; zero or less skips straight to the
        // roll attack.
        while (stomps-- > 0)
        {
            owner.SetDamageCollider(false);
            owner.defaultCollider.enabled = false;
            
            Vector3 p0 = owner.rb.position;

            Vector3 dir = owner.player.transform.position - p0;
            dir.y = 0;

            Vector3 p1 = owner.player.transform.position; ;
            p1.y = owner.transform.position.y;

            Quaternion q0 = owner.rb.rotation;
            Quaternion q1 = Quaternion.LookRotation(owner.GetPlayerFlatDirection());

            float t = 0;
            float moveTime = Mathf.Lerp(owner.stompMoveTime.x, owner.stompMoveTime.y, perc);

            owner.anim.SetTrigger("stomp_up");
            RuntimeManager.PlayOneShot(owner.sfx_Yelling, owner.transform.position);
            yield return new WaitForSeconds(0.5f);

            while (t < 1)
            {
                owner.rb.MovePosition(Vector3.Lerp(p0, p1, t));
                owner.rb.MoveRotation(Quaternion.Lerp(q0, q1, t));
                t += Time.deltaTime / moveTime;
                yield return null;
                // p1 is refreshed after each frame, so the leap keeps chasing the player, while q1
                // keeps the facing from take-off.
                p1 = owner.player.transform.position;
                p1.y = owner.transform.position.y;
            }

            owner.rb.MovePosition(p1);
            owner.rb.MoveRotation(q1);
            owner.shadow.SetActive(true);

            // The shadow stays visible for this escape window, which lerps from .x toward .y as
            // pre-health drops.
            yield return new WaitForSeconds(Mathf.Lerp(owner.stompEscapeTime.x, owner.stompEscapeTime.y, perc));
            
            owner.anim.SetTrigger("stomp_down");
            yield return new WaitForSeconds(0.3f);

            DeflectMushrooms();

            if (owner.GetPlayerSqrtDistance() < owner.stompRadius * owner.stompRadius)
            {
                // Damage is a fixed 1 and is measured around the boss's own position, unlike the
                // claw attack's point ahead.
                owner.player.ApplyDamage(1, owner.transform.forward, ObjectKind.enemy);
            }

            owner.shadow.SetActive(false);
            Singleton<CameraShake>.main.LargeShake(owner.transform);
            owner.fxStomp.Play();

            StampCracks();

            RuntimeManager.PlayOneShot(owner.sfx_Attack, owner.transform.position);

            owner.SetDamageCollider(true);
            owner.defaultCollider.enabled = true;
            yield return new WaitForSeconds(owner.stompRecoveryTime);
        }
        
        owner.ChangeState(owner.attack04State);
    }

    void StampCracks()
    {
        // All crack effects share one random angle per stomp; startRotation takes radians, hence
        // the conversion.
        float angle = Random.value * 360.0f;

        for (int i = 0; i < owner.fxStompCracks.Count; i++)
        {
            var main = owner.fxStompCracks[i].main;
            main.startRotation = angle * Mathf.Deg2Rad;
            owner.fxStompCracks[i].Play();
        }
    }

    void DeflectMushrooms()
    {
        Collider[] results = new Collider[8];

        // Same push-away rule as the claw attack, centred on the boss and sized by stompRadius.
        int amount = Physics.OverlapSphereNonAlloc(owner.transform.position, owner.stompRadius, results);

        Vector3 dir;
        for (int i = 0; i < amount; i++)
        {
            IGrabbable grabbable = results[i].GetComponent<IGrabbable>();

            if (grabbable != null)
            {
                dir = results[i].transform.position - owner.transform.position;
                float dist = (dir.sqrMagnitude / (owner.stompRadius * owner.stompRadius));
                dir.y = 0;
                dir.y = (1 - dist) * owner.stompRadius;
                grabbable.Drop(dir.normalized, 7.0f * (1 - dist));
            }
        }
    }
}
