/*
 * Enters game over: switches to Pru's game-over camera, plays the death animation and hides its
 * UI, calling GameMaster.main.OnGameOver only if the game is not already over; leaving the state
 * turns that camera off.
 */
using UnityEngine;
using FMODUnity;
using UnityEngine.UI;

public class PruDeadState : State<PlayerPru>
{
  public override void EnterState()
  {
    if (GameMaster.main.state != _GameState.gameover) GameMaster.main.OnGameOver();

    owner.cam.StartShot();
    owner.myCameraView.SetGameOverCamera(true);
    owner.anim.SetTrigger("die");
    owner.pruCanvas.healthBar.HideImmediately();
    UIPruStamina.HideTimerImmediately();
  }

  public override void ExitState(State<PlayerPru> nextState = null)
  {
    owner.myCameraView.SetGameOverCamera(false);
  }

  public override void UpdateState()
  {

  }
}
