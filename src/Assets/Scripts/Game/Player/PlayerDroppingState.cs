/*
 * Drop state: on entry it either does a plain drop of the held object or, when an interactable is
 * found in front, plays the place animation and starts that interaction; both paths lock the
 * player as busy and then fire OnThrowCallback.
 */
using UnityEngine;

public class PlayerDroppingState : State<PlayerMaster>
{
    public override void EnterState()
    {
        owner.anim.SetFloat("speed", 0);
        IInteractable inter = owner.CastForInteractables();
        if (inter == null)
        {
            // NORMAL DROP
            owner.anim.SetTrigger("drop");
            // The busy intervals (0.8 s for a drop, 1.2 s for placing) keep other actions out
            // while the animation plays.
            owner.StartCoroutine(owner.BusyInterval(0.8f, true));
            owner.StartCoroutine(owner.GetDropDistance());
        }
        else
        {
            // IS INTERCTABLE
            owner.anim.SetTrigger("placeItem");
            owner.StartCoroutine(owner.BusyInterval(1.2f, true));
            inter.StartInteraction();
            if (owner.debug)
            {
                Debug.Log("Mechanims detected");
            }
        }

        if (PlayerMaster.OnThrowCallback != null)
        {
            PlayerMaster.OnThrowCallback(owner.transform);
        }
    }
    public override void ExitState(State<PlayerMaster> nextState)
    {
        // Only an interruption by damage releases the held object here, popping it upward and
        // marking it available again; other exits leave grabbedObj untouched.
        if (nextState == owner.damageState)
        {
            if (owner.grabbedObj == null)
            {
                return;
            }
            owner.grabbedObj.Drop(Vector3.up, 5);
            owner.grabbedObj.SetAvailable(true);
            owner.grabbedObj = null;
        }
    }
}
