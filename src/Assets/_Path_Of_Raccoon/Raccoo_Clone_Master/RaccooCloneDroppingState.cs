/*
 * Puts down the held item. If a cast finds an interactable, the clone plays the place animation
 * and starts that interaction; otherwise it plays the drop animation and starts the drop-distance
 * coroutine. The throw event fires either way.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class RaccooCloneDroppingState : State<RaccooCloneMaster> {
    
    public override void EnterState() {
        owner.anim.SetFloat("speed", 0f);
        var interactable = owner.CastForInteractables();

        if (interactable == null) {
            owner.anim.SetTrigger("drop");
            // Busy time differs per branch: 0.8 s for a plain drop, 1.2 s for placing on an
            // interactable.
            owner.SetBusy(.8f);
            owner.StartCoroutine(owner.GetDropDistance());
        } else {
            owner.anim.SetTrigger("placeItem");
            owner.SetBusy(1.2f);
            interactable.StartInteraction();

            if (owner.debug) {
                Debug.Log("Mechanims detected");
            }
        }
        if (RaccooCloneMaster.OnThrowCallback != null) {
            RaccooCloneMaster.OnThrowCallback(owner.transform);
        }
    }

    public override void ExitState(State<RaccooCloneMaster> nextState) {
        // Only a switch to the dead state releases the held object here; every other next state
        // leaves grabbedObj as it is.
        if (nextState == owner.deadState) {
            if (owner.grabbedObj == null) {
                return;
            }
            owner.grabbedObj.Drop(Vector3.up, 5f);
            owner.grabbedObj.SetAvailable(true);
            owner.grabbedObj = null;
        }
    }
}
