/*
 * Drives underwater diving. Entry switches the controller to force-driven movement with low
 * friction, swaps in the diving collider, starts the breath bar and subscribes sink and rise
 * handlers to the X and A buttons. Exit undoes that setup only when the next state is not damage,
 * static or dead, so those interruptions keep the dive intact for a return. Input handlers are
 * removed on every exit. The breath bar's drown callback tears the dive down itself before moving
 * to the dead state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerDiveState : State<PlayerMaster>
{
    /// <summary>
    /// These hold the standing controller size captured on entry and restored on exit or drowning;
    /// the initial values apply only if nothing was captured yet.
    /// </summary>
    private float originalRadius = 0.25f;
    private float originalHeight = 0.85f;
    private Vector3 originalCenter = new Vector3(0, 0.4f, 0);

    public override void EnterState()
    {
        // Dive setup        
        owner.sc.UseGravity(false);
        owner.sc.UseExternalForces(true);
        owner.sc.friction = 0.02f;
        owner.standingColliderObj.SetActive(false);
        owner.divingColliderObj.SetActive(true);
        owner.anim.SetBool("isDiving", true);
        owner.anim.SetTrigger("diveRoll");
        owner.fxUnderwaterBubbles.Play();
        owner.fxWaterPuddle.Stop();
        owner.stepSounds.SetSwimKind(StepSounds.swimKind.diving);

        AudioManager.main.SetUnderwaterSnapshot(true);

        // Activate breathbar
        GameMaster.main.breathBar.StartBreath((owner.lastState != owner.damageState) && (owner.lastState != owner.staticState), OnDrownAction);

        // Show button contexts
        if (owner.lastState != owner.damageState && owner.lastState != owner.staticState)
        {
            // Hints are added only on a fresh dive, since exits to damage or static skip their
            // removal and leave them showing.
            ContextControl.main.Add(ActionTag.toSink, 2, inButton.XButton);
            ContextControl.main.Add(ActionTag.toRise, 2, inButton.AButton);
        }

        // Compute character controller dimensions if not was in prize or damage state
        if (owner.lastState == owner.staticState)
        {
            // Resume the breath bar that ExitState paused when leaving for static.
            GameMaster.main.breathBar.SetBreathPause(false);
        }
        else if (owner.lastState != owner.damageState)
        {
            // Capture the standing size before shrinking to the diving shape; this is skipped
            // after damage or static because the controller is still diving-sized, and recapturing
            // would overwrite the saved standing values.
            owner.sc.GetCharController(out originalHeight, out originalRadius, out originalCenter);
            owner.sc.SetCharController(0.5f, 0.25f, Vector3.zero);
        }

        // Detects if player came from jump dive state and push him down 
        if (owner.lastState == owner.jumpDiveState)
        {
            if (owner.debug)
                Debug.Log("Last state: Jump Dive");

            // After a jump dive, push the player under the surface and boost the vertical external
            // force by 1.2, e.g. a y of 5 becomes 6.
            owner.ForceWaterSurfaceDown();
            owner.sc.externalForces.y *= 1.2f;
        }

        // Handle diving inputs
        owner.sink = InputControl.current.Main.XButton.phase == InputActionPhase.Started;
        // Sink was seeded from the X button's current phase, so a press held into the dive counts
        // even though its started event already fired; rise always starts false.
        owner.rise = false;
        InputControl.current.Main.XButton.started += owner.SinkInput;
        InputControl.current.Main.XButton.canceled += owner.SinkInput;
        InputControl.current.Main.AButton.started += owner.RiseInput;
        InputControl.current.Main.AButton.canceled += owner.RiseInput;
    }

    public override void ExitState(State<PlayerMaster> nextState)
    {
        // Leaving into a jump replaces the accumulated gravity vector with a unit upward one.
        if (nextState == owner.jumpingState)
            owner.sc.accel_gravity = Vector3.up;

        // Handle existing dive state to another different than these
        if (nextState != owner.damageState && nextState != owner.staticState && nextState != owner.deadState)
        {
            // This full teardown mirrors EnterState and runs only here; on exit to dead,
            // OnDrownAction has already done it.
            owner.sc.UseGravity(true);
            owner.sc.UseExternalForces(false);
            owner.sc.friction = owner.sc.defaultFriction;
            // Horizontal gravity acceleration is cut to 30%, e.g. an x of 2 becomes 0.6.
            owner.sc.accel_gravity.x *= 0.3f;
            owner.sc.accel_gravity.z *= 0.3f;
            owner.playerObject.transform.localRotation = Quaternion.identity;

            GameMaster.main.breathBar.StopBreath();
            ContextControl.main.Remove(ActionTag.toSink, inButton.XButton);
            ContextControl.main.Remove(ActionTag.toRise, inButton.AButton);

            owner.fxUnderwaterBubbles.Stop();
            owner.divingColliderObj.SetActive(false);
            owner.standingColliderObj.SetActive(true);
            owner.sc.SetCharController(originalHeight, originalRadius, originalCenter);

            owner.anim.SetBool("isDiving", false);

            AudioManager.main.SetUnderwaterSnapshot(false);

            GameMaster.main.sfx.PlayBreathBarRecover();
        }

        // Pause breath while static; EnterState resumes it on return.
        if (nextState == owner.staticState)
            GameMaster.main.breathBar.SetBreathPause(true);

        // Always stop movement reader
        owner.stepSounds.SetSwimKind(StepSounds.swimKind.none);

        // Remove input handlers
        InputControl.current.Main.XButton.started -= owner.SinkInput;
        InputControl.current.Main.XButton.canceled -= owner.SinkInput;
        InputControl.current.Main.AButton.started -= owner.RiseInput;
        InputControl.current.Main.AButton.canceled -= owner.RiseInput;
        // Clear both flags so a button held at exit does not keep sinking or rising once its
        // handlers are gone.
        owner.rise = owner.sink = false;
    }

    public override void UpdateState()
    {
        // Go to swim state
        if (owner.waterLevel - owner.transform.position.y < owner.floatOffset)
            if (owner.lastTransition + 0.8f < Time.time)
            {
                // Swimming takes over only within floatOffset of the water level and at least 0.8
                // s after the last transition, e.g. a dive entered at t=10 can surface from
                // t=10.8.
                owner.ChangeState(owner.swimState);
                return;
            }

        if (owner.currentState == this) owner.Dive();
    }

    public override void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Water")) return;
        // Only switch to jumping once no water trigger is still overlapped.
        if (owner.waterTriggersIn <= 0)
            owner.ChangeState(owner.jumpingState);
    }

    /// <summary>
    /// Triggered by the breathbar when player can not breath longer.
    /// </summary>
    private void OnDrownAction()
    {
        Debug.Log("Player has drown");

        // The teardown is repeated here because ExitState skips it when the next state is dead;
        // gravity, friction and rotation are restored later by the dead state's exit.
        owner.sc.SetCharController(originalHeight, originalRadius, originalCenter);

        GameMaster.main.breathBar.StopBreath();
        ContextControl.main.Remove(ActionTag.toSink, inButton.XButton);
        ContextControl.main.Remove(ActionTag.toRise, inButton.AButton);

        owner.fxUnderwaterBubbles.Stop();
        owner.divingColliderObj.SetActive(false);
        owner.standingColliderObj.SetActive(true);

        owner.anim.SetTrigger("drown");
        owner.anim.SetBool("isDiving", false);

        AudioManager.main.SetUnderwaterSnapshot(false);

        GameMaster.main.OnGameOver();
        owner.ChangeState(owner.deadState);
    }
}
