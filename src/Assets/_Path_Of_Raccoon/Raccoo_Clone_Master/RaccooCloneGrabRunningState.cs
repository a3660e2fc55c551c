/*
 * Running while holding an item: moves the clone each physics step, returns to grab idle when
 * input falls under the dead zone and plays a smoke trail. Leaving clears the grab or releases the
 * item unless the next state still holds it.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class RaccooCloneGrabRunningState : State<RaccooCloneMaster> {

    /// <summary>
    /// Water status captured on entry; it is not refreshed while running.
    /// </summary>
    bool inWater;

    bool trailIsPlaying;

    public override void EnterState() {
        InputControl.current.Main.XButton.started += owner.DropThrowAction;
        if (owner.lastState == owner.staticState) {
            return;
        }

        // Entry from static skips this line, so the value from the previous run is kept.
        inWater = owner.inWater;
    }

    public override void ExitState(State<RaccooCloneMaster> nextState) {
        InputControl.current.Main.XButton.started -= owner.DropThrowAction;
        owner.fxRunningTrail.Stop();
        trailIsPlaying = false;

        if (nextState == owner.staticState) {
            return;
        }

        if (nextState != owner.grabIdleState && nextState != owner.grabFallingState) {
            owner.anim.SetBool("isGrabbing", false);
            owner.isGrabbing = false;
            owner.grabbingColliderObj.SetActive(false);
        }

        if (nextState != owner.throwingState && nextState != owner.droppingState &&
            nextState != owner.grabIdleState && nextState != owner.grabFallingState) {
            if(owner.grabbedObj != null) {
                owner.grabbedObj.Drop(Vector3.up, 5f);
                owner.grabbedObj.SetAvailable(true);
                owner.grabbedObj = null;
            }
        }
    }

    public override void UpdateState() {
        if (owner.GetInputMagnitude() < owner.deadZone) {
            owner.ChangeState(owner.grabIdleState);
            return;
        }
        SmokeTrail();
    }

    public override void FixedUpdateState() {
        owner.Move();
    }

    private void SmokeTrail() {
        // The trail starts above 0.6 animSpeed and stops below 0.55, so a speed of 0.58 keeps
        // whichever state it was in.
        if (!trailIsPlaying && !inWater && owner.animSpeed > .6f) {
            owner.fxRunningTrail.Play();
            trailIsPlaying = true;
        }

        if (trailIsPlaying) {
            if (inWater || owner.animSpeed < .55f) {
                owner.fxRunningTrail.Stop();
                trailIsPlaying = false;
            }
        }
    }
}
