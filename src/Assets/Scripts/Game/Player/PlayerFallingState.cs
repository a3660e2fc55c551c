/*
 * Airborne state entered without a jump impulse: it sets the jump animation and flags, listens for
 * the ground-pound and jump buttons while active, moves the player on each physics step, and goes
 * to idle on landing.
 */
using UnityEngine;

public class PlayerFallingState : State<PlayerMaster>
{
    public override void EnterState() 
    {
        owner.anim.SetBool("isJumping", true);
        owner.anim.SetTrigger("jump");
        owner.isJumping = true;
        // Handlers added here are removed in ExitState; the pairing must stay symmetric, or
        // presses would keep firing in later states.
        InputControl.current.Main.XButton.started += owner.GroundPoundAction;
        InputControl.current.Main.AButton.started += owner.JumpAction;
    }
    public override void ExitState(State<PlayerMaster> nextState)
    {
        owner.anim.SetBool("isJumping", false);
        owner.StartCoroutine(owner.BusyInterval(0.02f, false));
        owner.isJumping = false;
        if (nextState == owner.idleState)
        {
            owner.fxLand.Play();
        }

        InputControl.current.Main.XButton.started -= owner.GroundPoundAction;
        InputControl.current.Main.AButton.started -= owner.JumpAction;
    }
    public override void UpdateState()
    {
        // The 0.1 s grace after lastTransition stops an immediate switch to idle while the player
        // still touches the ground at entry.
        if (owner.isGrounded && owner.lastTransition + 0.1f < Time.time)
        {
            owner.ChangeState (owner.idleState);
            return;
        }
    }
    public override void FixedUpdateState()
    {
        owner.Move();
    }
}
