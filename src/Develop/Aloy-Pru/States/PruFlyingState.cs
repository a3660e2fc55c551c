/*
 * Airborne state: entry starts the flying animation, the gliding feathers, the wind loop and
 * A-button flapping, and exit undoes all four and clears isFlaping. Each physics step moves and
 * glides; on touching ground it plays landing feedback and returns to idle.
 */
using UnityEngine;
using FMOD.Studio;
using FMODUnity;

public class PruFlyingState : State<PlayerPru>
{
  public override void EnterState()
  {
    owner.anim.SetBool("flying", true);
    owner.fxFeathersGliding.Play();
    owner.eSfxWind.start();

    InputControl.current.Main.AButton.started += owner.FlyAction;
  }

  public override void ExitState(State<PlayerPru> nextState = null)
  {
    owner.anim.SetBool("flying", false);
    owner.fxFeathersGliding.Stop();
    owner.eSfxWind.stop(STOP_MODE.ALLOWFADEOUT);

    owner.isFlaping = false;

    InputControl.current.Main.AButton.started -= owner.FlyAction;
  }

  public override void UpdateState()
  {
    if (owner.sc.isGrounded) //<--- Just in case
    {
      owner.anim.SetTrigger("land");
      RuntimeManager.PlayOneShot(owner.sfxLand, owner.transform.position);
      owner.fxLanding.Play();
      owner.ChangeState(owner.idleState);
      return;
    }
  }

  public override void FixedUpdateState()
  {
    owner.Move();
    owner.Glide();
  }
}
