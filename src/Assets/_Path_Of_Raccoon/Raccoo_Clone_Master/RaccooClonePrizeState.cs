/*
 * Places the clone at receivePrizePosition and turns it to face the camera, with kinematic physics
 * and the prizing animation; leaving undoes both.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
public class RaccooClonePrizeState : State<RaccooCloneMaster> {

    public override void EnterState() {
        owner.anim.SetFloat("speed", 0f);
        owner.anim.SetBool("prizing", true);
        owner.sc.isKinematic = true;

        owner.transform.position = owner.receivePrizePosition;
        // Example: camera forward (0, -0.6, 0.8) flattens to (0, 0, 1), so the clone looks along
        // (0, 0, -1), back toward the camera.
        Vector3 direction = CameraView.main.transform.forward;
        direction.y = 0;
        direction.Normalize();
        owner.transform.rotation = Quaternion.LookRotation(-direction);
    }

    public override void ExitState(State<RaccooCloneMaster> nextState) {
        owner.anim.SetBool("prizing", false);
        owner.sc.isKinematic = false;
    }
}
