/*
 * Handles the player being hit: entering takes one health point, starts invincibility frames,
 * holds the player still for damageRecoveryTime, and fires animation, camera shake, flicker,
 * rumble and sound feedback. A coroutine started on the owner waits out any transition. On game
 * over it goes to the dead state. Otherwise, after the recovery delay, it returns to the previous
 * water or static state, or to idle or jumping. ExitState stops that coroutine, so a change made
 * elsewhere, such as leaving water in OnTriggerExit, is not followed by a second ChangeState from
 * ReturnState.
 */
using UnityEngine;

public class PlayerDamageState : State<PlayerMaster>
{
    /// <summary>
    /// Shared by the movement freeze in FixedUpdateState and the wait in ReturnState, so the freeze
    /// and the return to another state end at the same delay after entry.
    /// </summary>
    float damageRecoveryTime = 0.4f;
    float moveDelay;
    Coroutine co;
    public override void EnterState()
    {
        // iFrames
        owner.nextDamage = Time.time + owner.damageInvicibleTime;
        // GAME
        Singleton<GameMaster>.main.AddHealth(-1);
        // MOVEMENT
        co = owner.StartCoroutine(ReturnState());
        // Zeroing velocities and turning gravity off holds the player in place during the hit;
        // ExitState turns gravity back on.
        owner.ResetControllerVelocities();
        owner.sc.UseGravity(false);
        // Marks when FixedUpdateState lets Move run again, e.g. a hit at t=10.0 allows movement
        // from t=10.4.
        moveDelay = Time.time + damageRecoveryTime;
        if (PlayerMaster.OnDamageCallback != null)
        {
            PlayerMaster.OnDamageCallback();
        }
        owner.anim.SetBool("onDamage", true);
        // CAM SHAKE
        Singleton<CameraShake>.main.MediumShake(owner.transform);
        // INVINCIBLE EFFECT
        owner.flick.StartFlick();
        // RUMBLE
        Singleton<RumbleManager>.main.StartRumble(RumbleManager.damage);
        owner.PlayOuch();
    }
    public override void ExitState(State<PlayerMaster> nextState)
    {
        owner.anim.SetBool("onDamage", false);
        owner.sc.UseGravity(true);
        // Stopping the coroutine keeps a pending ReturnState from calling ChangeState after this
        // state has already been left.
        if (co != null) owner.StopCoroutine(co);
    }
    public override void FixedUpdateState()
    {
        // Until moveDelay passes, velocities are cleared on every physics step, so neither input
        // nor leftover momentum moves the player.
        if (moveDelay > Time.time)
        {
            owner.ResetControllerVelocities();
            return;
        }
        owner.Move();
    }
    public System.Collections.IEnumerator ReturnState()
    {
        while (owner.inTransition)
        {
            yield return null;
        }
        // Checked only after transitions finish; a game over skips the recovery wait and goes
        // straight to deadState.
        if (Singleton<GameMaster>.main.state == _GameState.gameover)
        {
            // When the hit came during a dive, the diving setup (gravity, external forces,
            // friction, rotation, breath bar, prompts, bubbles, colliders, underwater audio) is
            // undone here, so the dead state starts from the standing configuration.
            if (owner.lastState == owner.diveState)
            {
                owner.sc.UseGravity(true);
                owner.sc.UseExternalForces(false);
                owner.sc.friction = owner.sc.defaultFriction;
                owner.playerObject.transform.localRotation = Quaternion.identity;
                Singleton<GameMaster>.main.breathBar.StopBreath();
                Singleton<ContextControl>.main.Remove(ActionTag.toSink, inButton.XButton);
                Singleton<ContextControl>.main.Remove(ActionTag.toRise, inButton.AButton);
                owner.fxUnderwaterBubbles.Stop();
                owner.divingColliderObj.SetActive(false);
                owner.standingColliderObj.SetActive(true);
                owner.sc.ResetCharController();
                owner.anim.SetBool("isDiving", false);
                Singleton<AudioManager>.main.SetUnderwaterSnapshot(false);
            }
            owner.ChangeState(owner.deadState);
            yield break;
        }
        yield return new WaitForSeconds(damageRecoveryTime);
        // Water and static states are resumed as they were; otherwise the grounded check picks
        // idle or jumping.
        if (owner.lastState == owner.swimState || owner.lastState == owner.diveState || owner.lastState == owner.staticState)
        {
            owner.ChangeState(owner.lastState);
            yield break;
        }
        if (owner.isGrounded)
        {
            owner.ChangeState(owner.idleState);
            yield break;
        }
        owner.ChangeState(owner.jumpingState);
    }

    public override void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Water"))
        {
            
            Debug.Log("OnTriggerExit - DamageState");
            // Leaving water during a hit that came from a dive stops the breath bar, since this
            // path goes to idle or jumping and not back to diveState.
            if(owner.lastState == owner.diveState)
            {
                Singleton<GameMaster>.main.breathBar.StopBreath();
            }
            if (owner.isGrounded)
            {
                owner.ChangeState(owner.idleState);
            } 
            else
            {
                owner.ChangeState(owner.jumpingState);
            }
        }
    }
}
