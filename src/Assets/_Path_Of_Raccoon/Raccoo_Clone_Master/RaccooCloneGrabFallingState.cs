/*
 * Airborne while holding an item: moves the clone each physics step and, once grounded after a 0.2
 * s settle time, switches to grab idle. Leaving decides whether the grab survives.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class RaccooCloneGrabFallingState : State<RaccooCloneMaster> {

    public override void EnterState() {
        owner.anim.SetBool("isJumping", true);
        owner.isJumping = true;
    }

    public override void ExitState(State<RaccooCloneMaster> nextState) {
        owner.anim.SetBool("isJumping", false);
        owner.SetBusy(.15f);
        if (nextState == owner.grabIdleState || nextState == owner.grabRunningState) {
            owner.fxLand.Play();
        }
        // The grab is kept only when the next state is throwing, dropping, grab idle or grab
        // falling. For any other state the object is tossed up with force 5 and made available
        // again, and the grab flag, animation and collider are cleared.
        if (nextState != owner.throwingState && nextState != owner.droppingState &&
            nextState != owner.grabIdleState && nextState != owner.grabFallingState) {
            if (owner.grabbedObj != null) {
                owner.grabbedObj.Drop(Vector3.up, 5f);
                owner.grabbedObj.SetAvailable(true);
                owner.grabbedObj = null;
            }
            owner.anim.SetBool("isGrabbing", false);
            owner.isGrabbing = false;
            owner.grabbingColliderObj.SetActive(false);
        }
    }

    public override void UpdateState() {
        if(owner.lastTransition + .2f > Time.time) {
            return;
        }
        if (owner.isGrounded) {
            owner.ChangeState(owner.grabIdleState);
            return;
        }
    }

    public override void FixedUpdateState() {
        owner.Move();
    }
}
