/*
 * Handles a clone's death. Entering starts a dissolve coroutine, hides the life timer, removes the
 * clone from the shared player list and raises the black or white destroy event depending on
 * isMirrored. The dissolve takes the clone out of camera tracking, collisions and view. Leaving
 * restores gravity, friction, rotation, camera tracking, colliders, controller and mesh so the
 * clone can act again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class RaccooCloneDeadState : State<RaccooCloneMaster> {

    Coroutine co;

    public override void EnterState() {
        // Stops any dissolve still running from an earlier entry so two coroutines never toggle
        // the same components.
        if (co != null) {
            owner.StopCoroutine(co);
        }
        co = owner.StartCoroutine(IEDissolveAction());
        owner.ui_LifeTime.SetFlick(false);
        owner.ui_LifeTime.HideImmediately();
        SharedManager.players.Remove(owner.transform);

        if (owner.isMirrored) {
            if (RaccooCloneMaster.OnDestroyBlackClone != null) {
                RaccooCloneMaster.OnDestroyBlackClone(owner.transform);
            }
        } else {
            if (RaccooCloneMaster.OnDestroyWhiteClone != null) {
                RaccooCloneMaster.OnDestroyWhiteClone(owner.transform);
            }
        }
    }

    public override void ExitState(State<RaccooCloneMaster> nextState) {
        if (co != null) {
            owner.StopCoroutine(co);
        }
        owner.sc.UseGravity(true);
        owner.sc.UseExternalForces(false);
        owner.sc.friction = owner.sc.defaultFriction;
        owner.playerObject.transform.localRotation = Quaternion.identity;
        CameraView.main.AddCameraTarget(owner.transform);
        owner.SetDefaultColliders();
        owner.cc.enabled = true;
        owner.cc.detectCollisions = true;
        owner.baseMesh.SetActive(true);
    }

    public override void UpdateState() {
    }

    /// <summary>
    /// Collisions and colliders are switched off at once, but the character controller is disabled
    /// only one frame later, after the yield.
    /// </summary>
    private IEnumerator IEDissolveAction() {
        CameraView.main.RemoveCameraTarget(owner.transform);
        owner.anim.SetFloat("speed", 0f);
        owner.cc.detectCollisions = false;
        owner.standingColliderObj.SetActive(false);
        owner.grabbingColliderObj.SetActive(false);
        owner.divingColliderObj.SetActive(false);
        owner.baseMesh.SetActive(false);
        owner.fxDissolve.Play();
        owner.fxWaterPuddle.Stop();
        owner.PlayBreak();

        yield return null;
        owner.cc.enabled = false;
        if (owner.debug) {
            Debug.Log("[RaccooClone] Is Dead");
        }
    }
}
