/*
 * Parks the clone: physics becomes kinematic, the controller, colliders and mesh are turned off,
 * and the camera stops following it. Leaving restores the default colliders, the mesh and
 * non-kinematic physics.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class RaccooCloneInactiveState : State<RaccooCloneMaster> {

    public override void EnterState() {
        owner.sc.isKinematic = true;
        owner.anim.SetFloat("speed", 0f);
        owner.cc.enabled = false;
        owner.standingColliderObj.SetActive(false);
        owner.grabbingColliderObj.SetActive(false);
        owner.divingColliderObj.SetActive(false);
        owner.baseMesh.SetActive(false);
        CameraView.main.RemoveCameraTarget(owner.transform);
    }

    /// <summary>
    /// nextState defaults to null so the state can be left without naming a successor.
    /// </summary>
    public override void ExitState(State<RaccooCloneMaster> nextState = null) {
        owner.SetDefaultColliders();
        owner.baseMesh.SetActive(true);
        owner.sc.isKinematic = false;
    }


}
