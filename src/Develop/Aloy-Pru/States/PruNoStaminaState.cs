/*
 * Exhausted state: entry shows the stunned pose, flickers the stamina bar and plays tired
 * feedback. isGrounded starts false, so the first grounded frame plays the landing once and starts
 * the breathing loop. Pru glides every physics step but takes stick input only in the air. Exit
 * clears force and stops the breathing and the flicker.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class PruNoStaminaState : State<PlayerPru>
{
  private bool isGrounded;

  public override void EnterState()
  {
    isGrounded = false;
    owner.anim.SetBool("stunt", true);
    owner.fxFeathers.Play();
    owner.pruCanvas.staminaBar.UpdateValue();
    owner.pruCanvas.staminaBar.SetFlick(true);
    RuntimeManager.PlayOneShot(owner.sfxGetTired, Vector3.zero);
    RumbleManager.main.StartRumble(RumbleManager.lowPulse);

    // The stamina circle effect is shown on entry and on exit, except when coming from or going to
    // the inactive state.
    if (owner.lastState != owner.inactiveState)
    {
      owner.pruCanvas.fxStaminaCircle.SetActive(true);
    }
  }

  public override void ExitState(State<PlayerPru> nextState = null)
  {
    // Clearing force keeps air momentum from carrying into the next state.
    owner.force = Vector3.zero;
    owner.anim.SetBool("stunt", false);
    owner.pruCanvas.staminaBar.SetFlick(false);
    owner.eSfxTiredBreathing.stop(STOP_MODE.ALLOWFADEOUT);

    if (nextState != owner.inactiveState)
    {
      owner.pruCanvas.fxStaminaCircle.SetActive(true);
    }
  }

  public override void UpdateState()
  {
    if (!isGrounded)
    {
      if (owner.sc.isGrounded)
      {
        isGrounded = true;
        owner.anim.SetTrigger("land");
        RuntimeManager.PlayOneShot(owner.sfxLand, owner.transform.position);

        owner.eSfxTiredBreathing.start();
        owner.fxFeathers.Play();
        owner.fxLanding.Play();
      }
    }
  }

  public override void FixedUpdateState()
  {
    owner.Glide();
    if (!isGrounded) owner.Move();
  }
}
