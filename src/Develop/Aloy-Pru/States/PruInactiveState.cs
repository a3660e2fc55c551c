/*
 * Pru while not controlled: no input or movement, only animation mirroring. It shows the stunned
 * pose while the stamina penalty lasts and clears it once lifted. When grounded changes, it sets
 * the flying flag and plays a landing unless the landing animation is already running.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class PruInactiveState : State<PlayerPru>
{
  private bool isGrounded;
  private bool stunt;

  public override void EnterState()
  {
    owner.anim.SetFloat("speed", 0f);
    // Seeded on entry, so only later changes set the flying flag and play a landing.
    isGrounded = owner.sc.isGrounded;

    stunt = owner.noStaminaPenalty;
    if (stunt)
    {
      owner.anim.SetBool("stunt", true);
    }
  }

  public override void ExitState(State<PlayerPru> nextState = null)
  {
  }

  public override void UpdateState()
  {
    if (stunt)
    {
      if (!owner.noStaminaPenalty)
      {
        stunt = false;
        owner.anim.SetBool("stunt", false);
      }
    }

    if (isGrounded != owner.sc.isGrounded)
    {
      isGrounded = owner.sc.isGrounded;
      owner.anim.SetBool("flying", !isGrounded);

      if (isGrounded)
      {
        if (!owner.anim.GetCurrentAnimatorStateInfo(0).IsTag("landing"))
        {
          owner.anim.SetTrigger("land");
          RuntimeManager.PlayOneShot(owner.sfxLand, owner.transform.position);
        }
      }
    }
  }
}
