/*
 * Grounded rest state that allows flapping; stick input switches to walking and leaving the ground
 * switches to flying, with input checked first.
 */
using UnityEngine;

public class PruIdleState : State<PlayerPru>
{
  public override void EnterState()
  {
    InputControl.current.Main.AButton.started += owner.FlyAction;
  }

  public override void ExitState(State<PlayerPru> nextState = null)
  {
    InputControl.current.Main.AButton.started -= owner.FlyAction;
  }

  public override void UpdateState()
  {
    if (owner.GetMoveVector().sqrMagnitude > 1e-5f)
    {
      //walk
      owner.ChangeState(owner.walkingState);
      return;
    }

    if (!owner.sc.isGrounded)
    {
      owner.ChangeState(owner.flyingState);
      return;
    }
  }

  public override void FixedUpdateState()
  {
    owner.Move();
  }
}
