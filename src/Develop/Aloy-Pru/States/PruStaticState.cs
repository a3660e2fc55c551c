/*
 * Frozen state used on freeze and game over; it only zeroes the speed animation.
 */
using UnityEngine;

public class PruStaticState : State<PlayerPru>
{
  public override void EnterState()
  {
    owner.anim.SetFloat("speed", 0f);
  }

  public override void ExitState(State<PlayerPru> nextState = null)
  {
  }

}
