/*
 * Plays the boss defeat. On entry the boss is made visible, its damage trigger and collider are
 * disabled, it is marked defeated, the camera is reset, it is moved to the defeat point, and the
 * defeat dialogue starts. When the dialogue ends, its callback starts DyingAnimation. That
 * coroutine runs the dissolve effects over about four seconds, calls FinishBattle, and then
 * switches from the defeat camera to the prize camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Boss03DeadState : State<Boss_03>
{
    public override void EnterState ()
    {
        owner.SetVisible(true);
        owner.damageTrigger.enabled = false;
        owner.col.enabled = false;

        if(owner.debug) Debug.Log("[Boss03] Boss defeated!");

        Singleton<CameraView>.main.RemoveCameraTarget(owner.transform);
        Singleton<CameraView>.main.SetDefaultValues();

        owner.isDefeated = true;
        
        owner.arms.SetActive(false);

        owner.defeatCamera.StartShot();
        owner.transform.position = owner.defeatPoint.position;
        owner.transform.rotation = owner.startRotation;

        owner.fxVanish.Play();
        owner.anim.SetTrigger("dyingintro");
        // DyingAnimation starts only from the end-of-dialogue callback, so the dissolve never
        // overlaps the conversation.
        DialogueManager.main.StartDialogue(owner.defeatDialogue, () => owner.StartCoroutine(DyingAnimation()), true);
    }

    public override void ExitState (State<Boss_03> nextState = null) {}

    private IEnumerator DyingAnimation ()
    {
        Singleton<GameMaster>.main.StaticPlayer = true;
        
        if(owner.debug) Debug.Log("Boss Dying animation and effects, change camera");

        owner.anim.SetTrigger("dyingend");
        owner.vfxDissolveLights.Play();
        FMODUnity.RuntimeManager.PlayOneShot(owner.sfxCharging, owner.transform.position);
        yield return new WaitForSeconds(2f);

        owner.vfxDissolveLights.Stop();
        owner.vfxDissolveLights.Clear();
        owner.vfxDissolveExplosion.Play();
        FMODUnity.RuntimeManager.PlayOneShot(owner.sfxCenterExplosion, owner.transform.position);
        Singleton<CameraShake>.main.LargeShake(owner.targets[0]);

        owner.FinishBattle();
        yield return new WaitForSeconds(2f);

        owner.defeatCamera.EndShot(false);

        // Clears the StaticPlayer flag set at the start of this coroutine before the prize camera
        // starts.
        Singleton<GameMaster>.main.StaticPlayer = false;

        owner.prizeCamera.StartShot();
    }
}
