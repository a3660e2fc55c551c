/*
 * Running while holding an object. It shares the X drop/throw binding with grab idle but shows the
 * throw prompt instead. It moves the player on each physics step unless busy and returns to grab
 * idle when input falls below the dead zone. A running dust trail is switched on and off from the
 * animation speed. ExitState follows the grab idle rules: the grab survives moves to grab idle or
 * grab falling, the object is kept for throwing or dropping, and any other state drops it.
 */
using UnityEngine;

public class PlayerGrabRunningState : State<PlayerMaster>
{
    /// <summary>
    /// Sampled on entry only, not refreshed while running.
    /// </summary>
    bool inWater;
    bool trailIsPlaying;
    public override void EnterState()
    {
        InputControl.current.Main.XButton.started += owner.DropThrowAction;
        Singleton<ContextControl>.main.Add(ActionTag.toThrow, 1, inButton.XButton);
        if (owner.lastState == owner.staticState)
        {
            return;
        }
        // When resuming from staticState, inWater keeps the value set on the earlier entry.
        inWater = owner.inWater;
    }
    public override void ExitState(State<PlayerMaster> nextState)
    {
        InputControl.current.Main.XButton.started -= owner.DropThrowAction;
        Singleton<ContextControl>.main.Remove(ActionTag.toThrow, inButton.XButton);
        owner.fxRunningTrail.Stop();
        trailIsPlaying = false;
        if (nextState == owner.staticState)
        {
            return;
        }
        if (nextState != owner.grabIdleState && nextState != owner.grabFallingState)
        {
            owner.anim.SetBool("isGrabbing", false);
            owner.isGrabbing = false;
            owner.grabbingColliderObj.SetActive(false);
            // Clears the drop prompt that grab idle added, because the grab is ending.
            Singleton<ContextControl>.main.Remove(ActionTag.toDrop, inButton.XButton);
        }
        if (nextState != owner.throwingState && nextState != owner.droppingState && nextState != owner.grabIdleState && nextState != owner.grabFallingState && owner.grabbedObj != null)
        {
            owner.grabbedObj.Drop(Vector3.up, 5);
            owner.grabbedObj.SetAvailable(true);
            owner.grabbedObj = null;
        }
    }
    public override void UpdateState()
    {
        if (owner.GetInputMagnitude() < owner.deadZone)
        {
            owner.ChangeState(owner.grabIdleState);
            return;
        }
        SmokeTrail();
    }
    public override void FixedUpdateState()
    {
        if (!owner.isBusy)
        {
            owner.Move();
        }
    }
    /// <summary>
    /// The trail starts above 0.6 and stops below 0.55, so speeds hovering near one threshold don't
    /// toggle it every frame; e.g. at 0.58 the trail keeps whatever state it already has.
    /// </summary>
    void SmokeTrail()
    {
        if (!trailIsPlaying)
        {
            if (!inWater)
            {
                if (owner.animSpeed > 0.6f)
                {
                    owner.fxRunningTrail.Play();
                    trailIsPlaying = true;
                }
            }
        }
        if (trailIsPlaying)
        {
            if (inWater || owner.animSpeed < 0.55f)
            {
                owner.fxRunningTrail.Stop();
                trailIsPlaying = false;
            }
        }
    }
}
