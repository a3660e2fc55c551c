/*
 * Chase state: the boss runs at the player each physics step for a random time. It switches to the
 * claw attack if the player comes within reach, and calls ChooseAttack once the time runs out. A
 * player-damage event during the chase switches it to the bomb attack.
 */
using UnityEngine;

public class Boss01_RunState : State<Boss_01>
{
    float m_chasingTime;
    public override void EnterState()
    {
        m_chasingTime = Utils.GetRandomInXYRange (owner.chasingTimeVariation);

        // The static callback is removed again in ExitState; without that pairing, a later player
        // hit would still force attack02State after this state has ended.
        PlayerMaster.OnDamageCallback += StopState;
    }

    public override void ExitState(State<Boss_01> nextState = null)
    {
        owner.anim.SetFloat("speed", 0f);
        PlayerMaster.OnDamageCallback -= StopState;
    }

    public override void UpdateState()
    {
        m_chasingTime -= Time.deltaTime;
        if(m_chasingTime < 0f)
        {
            owner.ChooseAttack();
        }
        else
        {
            if(owner.ReachPlayer(owner.attack01Distance))
            {
                owner.ChangeState(owner.attack01State);
            }
        }
    }

    public override void FixedUpdateState()
    {
        owner.ChasePlayer();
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

    void StopState()
    {
        owner.ChangeState(owner.attack02State);
    }
}
