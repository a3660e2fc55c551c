using UnityEngine;

// Main state of player when is doing miniature or prize action
public class PlayerStaticState : State<PlayerMaster>
{
    public override void EnterState()
    {
        owner.anim.SetFloat("speed", 0);

        owner.ResetControllerVelocities();
    }

    public override void ExitState(State<PlayerMaster> nextState)
    {
        // Stop grabbing animation and notify condition
        if (nextState == owner.damageState)
            if (owner.isGrabbing)
            {
                // Leaving for the damage state while grabbing releases the grab: animation,
                // collider, drop prompt and the held object.
                owner.anim.SetBool("isGrabbing", false);
                owner.isGrabbing = false;
                owner.grabbingColliderObj.SetActive(false);

                ContextControl.main.Remove(ActionTag.toDrop, inButton.XButton);
                // Un-Grab existing object
                if (owner.grabbedObj != null)
                {
                    // The object is tossed upward with force 5 and made available again before the
                    // reference is cleared.
                    owner.grabbedObj.Drop(Vector3.up, 5.0f);
                    owner.grabbedObj.SetAvailable(true);
                    owner.grabbedObj = null;
                }
            }
    }
}
