/*
 * Stops the clone, disables its collision detection and plays the celebrate animation.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class RaccooCloneFinishLevelState : State<RaccooCloneMaster> {

    public override void EnterState() {
        owner.anim.SetFloat("speed", 0f);
        owner.sc.DetectCollisions(false);
        owner.anim.SetTrigger("celebrate");
    }
}
