/*
 * Waiting state: sets the animator's "toIdle" trigger and keeps the default collider off until
 * another state takes over.
 */
using UnityEngine;

public class Boss01_StaticState : State<Boss_01>
{
    public override void EnterState()
    {
        owner.anim.SetTrigger("toIdle");

        owner.defaultCollider.enabled = false;
    }

    public override void ExitState(State<Boss_01> nextState = null)
    {
        owner.defaultCollider.enabled = true;
    }

    public override void FixedUpdateState()
    {

    }
}
