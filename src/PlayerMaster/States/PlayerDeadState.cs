/*
 * Death state: it zeroes the speed parameter and hides the health bar on entry, skipping the dead
 * trigger after diving, where drown was already set. Exit restores the gravity, friction and
 * rotation that diving left in place.
 */
using UnityEngine;

public class PlayerDeadState : State<PlayerMaster>
{
    public override void EnterState()
    {
        owner.anim.SetFloat("speed", 0);
        if (owner.lastState != owner.diveState) owner.anim.SetTrigger("dead");
        GameMaster.main.healthBar.HideImmediately();

        if (owner.debug)
            Debug.Log("Player Dead");
    }

    public override void ExitState(State<PlayerMaster> nextState)
    {
        owner.sc.UseGravity(true);
        owner.sc.UseExternalForces(false);
        owner.sc.friction = owner.sc.defaultFriction;
        owner.playerObject.transform.localRotation = Quaternion.identity;
    }
}
