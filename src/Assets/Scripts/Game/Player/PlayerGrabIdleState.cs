/*
 * Standing while holding an object. Entering binds X to drop/throw and shows the drop prompt. A
 * fresh grab, one not coming from grab running, grab falling or static, also plays the lift
 * animation, sets isGrabbing, locks the player busy for actionInterval and fires OnGrabCallback.
 * Once the player is no longer busy, input above the dead zone switches to grab running. ExitState
 * keeps the grab across moves to the moving grab states and keeps grabbedObj for throwing and
 * dropping.
 */
using UnityEngine;

public class PlayerGrabIdleState : State<PlayerMaster>
{    
    public override void EnterState()
    {
        InputControl.current.Main.XButton.started += owner.DropThrowAction;
        Singleton<ContextControl>.main.Add(ActionTag.toDrop, 0, inButton.XButton);
        // Returning from staticState leaves the animator and grab flags as they were, so the lift
        // is not replayed.
        if (owner.lastState == owner.staticState)
        {
            return;
        }
        if (owner.lastState != owner.grabRunningState && owner.lastState != owner.grabFallingState)
        {
            owner.anim.SetTrigger("lift");
            owner.anim.SetBool("isGrabbing", true);
            owner.isGrabbing = true;
            owner.StartCoroutine(owner.BusyInterval(owner.actionInterval, true));
            if (PlayerMaster.OnGrabCallback != null)
            {
                PlayerMaster.OnGrabCallback(owner.transform);
            }
        }
        owner.anim.SetFloat("speed", 0);
        owner.fxRunningTrail.Stop();
    }
    public override void ExitState(State<PlayerMaster> nextState)
    {
        InputControl.current.Main.XButton.started -= owner.DropThrowAction;
        Singleton<ContextControl>.main.Remove(ActionTag.toDrop, inButton.XButton);
        if (nextState == owner.staticState)
        {
            Singleton<ContextControl>.main.Remove(ActionTag.toDrop, inButton.XButton);
            return;
        }
        // Grab flags and the grabbing collider are cleared on every exit except to the moving grab
        // states; for throwing or dropping, grabbedObj itself is still kept.
        if (nextState != owner.grabRunningState && nextState != owner.grabFallingState)
        {
            owner.anim.SetBool("isGrabbing", false);
            owner.isGrabbing = false;
            owner.grabbingColliderObj.SetActive(false);
        }
        // Any other exit releases the object with an upward drop and marks it available, so it is
        // not left held.
        if (nextState != owner.throwingState && nextState != owner.droppingState && nextState != owner.grabRunningState && nextState != owner.grabFallingState && owner.grabbedObj != null)
        {
            owner.grabbedObj.Drop(Vector3.up, 5);
            owner.grabbedObj.SetAvailable(true);
            owner.grabbedObj = null;
        }
    }

    public override void UpdateState ()
    {
        // Waiting out the busy interval keeps movement from cutting the lift animation short.
        if (owner.isBusy)
        {
           return;
        }
        if (owner.GetInputMagnitude() > owner.deadZone)
        {
            owner.ChangeState (owner.grabRunningState);
            return;
        }
    }
}
