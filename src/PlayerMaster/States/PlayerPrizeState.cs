/*
 * Receive-prize pose. Entry freezes physics, snaps the player to the prize spot and turns them to
 * face the camera along its flattened forward. Half a second after the transition the miniature is
 * shown once, guarded by the flag. Exit clears the animation flag, hides the miniatures and
 * restores physics.
 */
using UnityEngine;

public class PlayerPrizeState : State<PlayerMaster>
{
    private bool miniatureActive;

    public override void EnterState()
    {
        miniatureActive = false;
        owner.anim.SetFloat("speed", 0);
        owner.anim.SetBool("prizing", true);
        owner.sc.isKinematic = true;
        owner.transform.position = owner.receivePrizePosition;
        Vector3 lookPlayAt = owner.mainCameraTransform.forward;
        lookPlayAt.y = 0;
        lookPlayAt.Normalize();
        owner.transform.rotation = Quaternion.LookRotation(-lookPlayAt);
    }

    public override void UpdateState()
    {
        if (miniatureActive) return;

        if (owner.lastTransition + 0.5f < Time.time)
        {
            miniatureActive = true;
            owner.ShowMiniature();
        }
    }

    public override void ExitState(State<PlayerMaster> nextState)
    {
        owner.anim.SetBool("prizing", false);
        owner.miniaturesHolder.SetActive(false);
        owner.sc.isKinematic = false;
    }
}
