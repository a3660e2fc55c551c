/*
 * Airborne state that flags jumping, lets X and A start a ground pound or jump, moves the clone
 * each physics step and returns to idle on landing.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class RaccooCloneFallingState : State<RaccooCloneMaster> {

    public override void EnterState() {
        owner.anim.SetBool("isJumping", true);
        owner.anim.SetTrigger("jump");
        owner.isJumping = true;
        // Handlers are added on every entry, so ExitState must remove the same ones or they would
        // stack and fire several times.
        InputControl.current.Main.XButton.started += owner.GroundPoundClone;
        InputControl.current.Main.AButton.started += owner.JumpClone;
    }

    public override void ExitState(State<RaccooCloneMaster> nextState) {
        owner.anim.SetBool("isJumping", false);
        owner.SetBusy(.02f);
        owner.isJumping = false;
        if (nextState == owner.idleState) {
            owner.fxLand.Play();
        }
        InputControl.current.Main.XButton.started -= owner.GroundPoundClone;
        InputControl.current.Main.AButton.started -= owner.JumpClone;
    }

    public override void UpdateState() {
        // The 0.1 s wait after the last transition keeps a grounded reading in the first frames
        // from ending the fall at once.
        if (owner.isGrounded && (owner.lastTransition + .1f) < Time.time) {
            owner.ChangeState(owner.idleState);
            return;
        }
    }

    public override void FixedUpdateState() {
        owner.Move();
    }
}
