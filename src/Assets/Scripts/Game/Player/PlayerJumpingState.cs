/*
 * Jump state. Entry applies the jump impulse according to the previous state and sets the
 * animation and jump flags. It binds X to ground pound, A to the double jump, and the release of A
 * to cutting the jump short. Landing after a 0.2 s grace returns to idle, which also ends the
 * combo and plays landing dust. The doubleJump flag means the extra jump is already spent, so
 * entering from swimming, diving or falling allows no double jump.
 */
using UnityEngine;

public class PlayerJumpingState : State<PlayerMaster>
{
    bool keepApplyingJumpForce;
    bool doubleJump;
    public override void EnterState()
    {
        keepApplyingJumpForce = true;
        // Entering from damage applies no impulse, so the player just falls; a ground-pound bounce
        // gets a plain impulse without the jump effect.
        if (owner.lastState != owner.damageState && owner.lastState != owner.grounPoundState)
        {
            if (owner.lastState != owner.swimState)
            {
                owner.sc.Jump();
            }
            else
            {
                // Jumping out of the water applies the impulse and cuts it at once, giving a
                // shorter hop.
                owner.sc.Jump();
                owner.sc.CutJump();
            }
            if(owner.fxJump != null)
            {
                if ( owner.lastState != owner.fallingState && owner.lastState != owner.swimState && owner.lastState != owner.diveState)
                {
                    owner.fxJump.Play();
                }
            }
        }
        else if (owner.lastState == owner.grounPoundState)
        {
            owner.sc.Jump();
        }
        owner.anim.SetBool("isJumping", true);
        owner.anim.SetTrigger("jump");
        owner.isJumping = true;
        owner.sc.isJumping = true;
        owner.PlayJump();

        doubleJump = (owner.lastState == owner.swimState || owner.lastState == owner.diveState || owner.lastState == owner.fallingState);

        InputControl.current.Main.XButton.started += owner.GroundPoundAction;
        InputControl.current.Main.AButton.started += DoubleJump;
        InputControl.current.Main.AButton.canceled += CutJump;

        // If A is not held on entry, no canceled event will come to cut the jump, so it is cut
        // here; entering from a ground pound without holding A therefore gives the short bounce.
        if (InputControl.current.Main.AButton.phase == UnityEngine.InputSystem.InputActionPhase.Waiting)
        {
            owner.sc.CutJump();
        }
    }
    public override void ExitState(State<PlayerMaster> nextState)
    {
        owner.anim.SetBool("isJumping", false);
        owner.StartCoroutine(owner.BusyInterval(0.05f, false));
        owner.isJumping = false;
        owner.sc.isJumping = false;
        if (nextState == owner.idleState)
        {
            owner.FinishCombo();
            owner.fxLand.Play();
        }

        InputControl.current.Main.XButton.started -= owner.GroundPoundAction;
        InputControl.current.Main.AButton.started -= DoubleJump;
        InputControl.current.Main.AButton.canceled -= CutJump;
    }
    public override void UpdateState()
    {
        if (owner.isGrounded && owner.lastTransition + 0.2f < Time.time)
        {
            owner.ChangeState (owner.idleState);
            return;
        }
    }
    public override void FixedUpdateState()
    {
        if (!owner.sc.isGrounded)
        {
            // Air friction is switched in only after 0.1 s, so ground friction still acts while
            // the player leaves the ground.
            if(owner.lastTransition + 0.1f < Time.time)
            {
                owner.sc.friction = owner.sc.airFriction;
            }
        }
        owner.Move();
    }
    void CutJump(UnityEngine.InputSystem.InputAction.CallbackContext callback)
    {
        keepApplyingJumpForce = false;
        owner.sc.CutJump();
        // The handler unsubscribes itself, so only the first release cuts the jump; the later
        // removal in ExitState then changes nothing.
        InputControl.current.Main.AButton.canceled -= CutJump;
    }
    void DoubleJump(UnityEngine.InputSystem.InputAction.CallbackContext callback)
    {
        // Allows one mid-air jump: doubleJump turns true after use, and canDoubleJump being off
        // blocks it entirely.
        if (!owner.canDoubleJump || doubleJump)
        {
            return;
        }
        owner.sc.Jump();
        owner.anim.SetBool("isJumping", true);
        doubleJump = true;
        owner.anim.SetTrigger("jump");
    }
}
