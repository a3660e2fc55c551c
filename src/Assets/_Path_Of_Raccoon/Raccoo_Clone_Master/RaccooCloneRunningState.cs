/*
 * Running state: moves the clone each physics step, uses the same jump and grab callbacks as idle,
 * drives a smoke trail from animSpeed and returns to idle when input drops under the dead zone.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class RaccooCloneRunningState : State<RaccooCloneMaster> {

    bool inWater;

    bool trailIsPlaying;

    public override void EnterState() {
        // Sampled once per entry, so entering or leaving water mid-run does not affect the trail
        // until the next entry.
        inWater = owner.inWater;
        InputControl.current.Main.AButton.performed += owner.JumpClone;
        InputControl.current.Main.XButton.performed += owner.TryToGrab;
    }

    public override void ExitState(State<RaccooCloneMaster> nextState) {
        owner.fxRunningTrail.Stop();
        trailIsPlaying = false;
        InputControl.current.Main.AButton.performed -= owner.JumpClone;
        InputControl.current.Main.XButton.performed -= owner.TryToGrab;
    }

    public override void UpdateState() {
        SmokeTrail();

        if (owner.GetInputMagnitude() < owner.deadZone && owner.currentState == this) {
            owner.ChangeState(owner.idleState);
            return;
        }
    }

    public override void FixedUpdateState() {
        owner.Move();
    }

    private void SmokeTrail() {
        // The gap between 0.6 and 0.55 keeps the trail from toggling every frame when animSpeed
        // hovers near a single limit.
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
