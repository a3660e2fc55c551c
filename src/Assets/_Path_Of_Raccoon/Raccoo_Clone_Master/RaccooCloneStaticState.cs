/*
 * Freezes the clone by zeroing its speed and controller velocities. A held item survives this
 * pause; only when the next state is dead does leaving clear the grab and toss the item up with
 * force 5.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class RaccooCloneStaticState : State<RaccooCloneMaster> {

    public override void EnterState() {
        owner.anim.SetFloat("speed", 0f);
        owner.ResetControllerVelocities();
    }

    public override void ExitState(State<RaccooCloneMaster> nextState) {
        if(nextState == owner.deadState && owner.isGrabbing) {
            owner.anim.SetBool("isGrabbing", false);
            owner.isGrabbing = false;
            owner.grabbingColliderObj.SetActive(false);
            if (owner.grabbedObj != null) {
                owner.grabbedObj.Drop(Vector3.up, 5f);
                owner.grabbedObj.SetAvailable(true);
                owner.grabbedObj = null;
            }
        }
    }
}
