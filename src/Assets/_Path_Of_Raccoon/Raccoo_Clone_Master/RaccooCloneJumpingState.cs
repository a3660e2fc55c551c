/*
 * Jump state: applies the jump impulse, plays animation and sound, lets X start a ground pound and
 * cuts the jump short when A is released. Each physics step moves the clone and, once airborne,
 * uses air friction. Landing after 0.2 s returns to idle.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class RaccooCloneJumpingState : State<RaccooCloneMaster> {

    bool keepApplyingJumpForce;

    public override void EnterState() {
        keepApplyingJumpForce = true;
        // After a ground pound no new impulse or jump effect is applied; after falling the impulse
        // applies but the effect is skipped.
        if (owner.lastState != owner.grounPoundState) {
            owner.sc.Jump();
            if(owner.lastState != owner.fallingState) {
                owner.fxJump.Play();
            }
        }
        owner.anim.SetBool("isJumping", true);
        owner.anim.SetTrigger("jump");
        owner.isJumping = true;
        owner.sc.isJumping = true;
        owner.PlayJump();
        InputControl.current.Main.XButton.performed += owner.GroundPoundClone;
        // CutJump removes itself on the first release, and the matching removal in ExitState is
        // then a no-op, so the cut runs at most once per jump.
        InputControl.current.Main.AButton.canceled += CutJump;
        //Check last frame jump input
        if(InputControl.current.Main.AButton.phase == InputActionPhase.Waiting) {
            owner.sc.CutJump();
        }
    }

    public override void ExitState(State<RaccooCloneMaster> nextState) {
        owner.anim.SetBool("isJumping", false);
        owner.SetBusy(.02f);
        owner.isJumping = false;
        owner.sc.isJumping = false;
        if(nextState == owner.idleState) {
            owner.fxLand.Play();
        }
        InputControl.current.Main.XButton.performed -= owner.GroundPoundClone;
        InputControl.current.Main.AButton.canceled -= CutJump;
    }

    public override void UpdateState() {
        if (owner.isGrounded && (owner.lastTransition + .2f) < Time.time) {
            owner.ChangeState(owner.idleState);
            return;
        }
    }

    public override void FixedUpdateState() {
        // Before 0.1 s has passed, the previous friction stays in effect even if the controller
        // already reads as airborne.
        if (!owner.sc.isGrounded && (owner.lastTransition + .1f) < Time.time) {
            owner.sc.friction = owner.sc.airFriction;
        }
        owner.Move();
    }
    
    private void CutJump(InputAction.CallbackContext callback) {
        keepApplyingJumpForce = false;
        owner.sc.CutJump();
        InputControl.current.Main.AButton.canceled -= CutJump;
    }
}
