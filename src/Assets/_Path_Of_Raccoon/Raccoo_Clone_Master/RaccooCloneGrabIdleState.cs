/*
 * Standing still while holding an item: X is wired to the drop or throw action, and input past the
 * dead zone switches to grab running. The static state acts as a pause that keeps the grab.
 * Entering plays the lift and raises the grab event only when the item was not already held in
 * grab running or grab falling.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class RaccooCloneGrabIdleState : State<RaccooCloneMaster> {

    public override void EnterState() {
        // Subscribed before the static check so every entry pairs with the unsubscribe at the top
        // of ExitState.
        InputControl.current.Main.XButton.started += owner.DropThrowAction;
        if (owner.lastState == owner.staticState) {
            return;
        }

        if (owner.lastState != owner.grabRunningState && owner.lastState != owner.grabFallingState) {
            owner.anim.SetTrigger("lift");
            owner.anim.SetBool("isGrabbing", true);
            owner.isGrabbing = true;
            // The clone stays busy for actionInterval after lifting, and UpdateState ignores input
            // until that ends.
            owner.SetBusy(owner.actionInterval);
            if (RaccooCloneMaster.OnGrabCallback != null) {
                RaccooCloneMaster.OnGrabCallback(owner.transform);
            }
        }
        owner.anim.SetFloat("speed", 0f);
        owner.fxRunningTrail.Stop();
    }

    public override void ExitState(State<RaccooCloneMaster> nextState) {
        InputControl.current.Main.XButton.started -= owner.DropThrowAction;
        // Going to static keeps both the grab flags and the held object.
        if (nextState == owner.staticState) {
            return;
        }

        // isGrabbing survives only into the two other holding states, while the object itself also
        // survives into throwing or dropping, which use it.
        if (nextState != owner.grabRunningState && nextState != owner.grabFallingState) {
            owner.anim.SetBool("isGrabbing", false);
            owner.isGrabbing = false;
            owner.grabbingColliderObj.SetActive(false);
        }

        if (nextState != owner.throwingState && nextState != owner.droppingState &&
            nextState != owner.grabRunningState && nextState != owner.grabFallingState) {
            if (owner.grabbedObj != null) {
                owner.grabbedObj.Drop(Vector3.up, 5f);
                owner.grabbedObj.SetAvailable(true);
                owner.grabbedObj = null;
            }
        }
    }

    public override void UpdateState() {
        if (owner.isBusy) {
            return;
        }

        if (owner.GetInputMagnitude() > owner.deadZone) {
            owner.ChangeState(owner.grabRunningState);
            return;
        }
    }
}
