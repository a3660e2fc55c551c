/*
 * Falling while holding an object: it keeps the jump animation, moves in the air, and returns to
 * grab idle on landing after a 0.2 s grace. ExitState decides whether the hold survives. Moving to
 * throwing, dropping, grab idle or grab falling keeps it. Any other state drops the object upward
 * and clears the grab flags, the grabbing collider and the drop prompt.
 */
using UnityEngine;

public class PlayerGrabFallingState : State<PlayerMaster>
{
    public override void EnterState()
    {
        owner.anim.SetBool("isJumping", true);
        owner.isJumping = true;
    }
    public override void ExitState(State<PlayerMaster> nextState)
    {
        owner.anim.SetBool("isJumping", false);
        owner.StartCoroutine(owner.BusyInterval(0.15f, true));
        // Landing dust plays only when the player lands still holding the object.
        if (nextState == owner.grabIdleState || nextState == owner.grabRunningState)
        {
            owner.fxLand.Play();
        }
        if (nextState != owner.throwingState && nextState != owner.droppingState && nextState != owner.grabIdleState && nextState != owner.grabFallingState)
        {
            if (owner.grabbedObj != null)
            {
                owner.grabbedObj.Drop(Vector3.up, 5);
                owner.grabbedObj.SetAvailable(true);
                owner.grabbedObj = null;
            }
            owner.anim.SetBool("isGrabbing", false);
            owner.isGrabbing = false;
            owner.grabbingColliderObj.SetActive(false);
            Singleton<ContextControl>.main.Remove(ActionTag.toDrop, inButton.XButton);
        }
    }
    public override void UpdateState()
    {
        // Ignoring the first 0.2 s keeps a state that was entered while grounded from switching
        // straight back to grab idle.
        if (owner.lastTransition + 0.2f > Time.time)
        {
            return;
        }
        if (owner.isGrounded)
        {
            owner.ChangeState(owner.grabIdleState);
            return;
        }
    }
    public override void FixedUpdateState()
    {
        owner.Move();
    }
}
