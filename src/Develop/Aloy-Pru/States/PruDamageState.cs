/*
 * Handles one hit: entry removes a health point, plays feedback and opens a 1.4-second window in
 * which ApplyDamage ignores hits, then a coroutine picks the next state. It goes to dead on game
 * over or at zero health; otherwise, after 0.2 seconds, it returns to the no-stamina, inactive or
 * idle state, depending on the state before the hit. While damaged, Pru only glides, with no stick
 * movement.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

public class PruDamageState : State<PlayerPru>
{
  Coroutine co = null;

  public override void EnterState()
  {
    owner.health--;
    owner.pruCanvas.healthBar.remoteValue = owner.health;
    
    // Bar refresh, camera shake and rumble are skipped when Pru was hit while inactive.
    if (owner.lastState != owner.inactiveState)
    {
      owner.pruCanvas.healthBar.UpdateValue();
      CameraShake.main.MediumShake(GameMaster.main.player.transform);
      RumbleManager.main.StartRumble(RumbleManager.damage);
    }

    owner.anim.SetBool("damage", true);
    owner.flick.StartFlick();
    RuntimeManager.PlayOneShot(owner.sfxDamage, Vector3.zero);

    owner.nextDamage = Time.time + 1.4f;

    // Re-entering restarts the coroutine instead of running two at once.
    if (co != null) owner.StopCoroutine(co);
    co = owner.StartCoroutine(ReturnState());
  }

  public override void ExitState(State<PlayerPru> nextState = null)
  {
    owner.anim.SetBool("damage", false);

    if (co != null) owner.StopCoroutine(co);
  }

  public override void FixedUpdateState()
  {
    owner.Glide();
  }

  /// <summary>
  /// Waits while the machine is still in transition before choosing the next state.
  /// </summary>
  public IEnumerator ReturnState()
  {
    while (owner.inTransition) yield return null;

    if (GameMaster.main.state == _GameState.gameover)
    {
      owner.ChangeState(owner.deadState);
      yield break;
    }

    if (owner.health <= 0)
    {
      owner.ChangeState(owner.deadState);
      yield break;
    }

    //else return WithOut Stamina
    yield return new WaitForSeconds(0.2f);

    if (owner.lastState == owner.noStaminaState)
    {
      owner.ChangeState(owner.noStaminaState);
      yield break;
    }

    if (owner.lastState == owner.inactiveState)
    {
      owner.ChangeState(owner.inactiveState);
      yield break;
    }

    owner.ChangeState(owner.idleState);
  }
}
