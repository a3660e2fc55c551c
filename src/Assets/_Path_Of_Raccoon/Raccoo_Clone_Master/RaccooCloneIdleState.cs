/*
 * Standing state: A jumps and X tries to grab through performed callbacks that ExitState removes,
 * and stick input past the dead zone switches to running. Entering in water shows the puddle
 * effect.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class RaccooCloneIdleState : State<RaccooCloneMaster> {

    public override void EnterState() {
        owner.anim.SetFloat("speed", 0f);
        if (owner.inWater) {
            owner.fxWaterPuddle.Play();
        }
        InputControl.current.Main.AButton.performed += owner.JumpClone;
        InputControl.current.Main.XButton.performed += owner.TryToGrab;
    }

    public override void ExitState(State<RaccooCloneMaster> nextState) {
        InputControl.current.Main.AButton.performed -= owner.JumpClone;
        InputControl.current.Main.XButton.performed -= owner.TryToGrab;
    }

    public override void UpdateState() {
        // Switches only while this is still the owner's current state.
        if (owner.GetInputMagnitude() > owner.deadZone && owner.currentState == this) {
            owner.ChangeState(owner.runningState);
            return;
        }
    }
}
