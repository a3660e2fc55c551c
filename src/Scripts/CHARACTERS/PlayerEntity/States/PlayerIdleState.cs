/*
 * Resting state: zeroes the animation speed, shows the puddle in water, and binds A to jump and X
 * to grab only while active.
 */
using UnityEngine;
using UnityEngine.InputSystem;


public class PlayerIdleState : State<PlayerMaster>
{
	public override void EnterState()
	{
		owner.anim.SetFloat( "speed", 0f );

		if( owner.inWater )
			owner.fxWaterPuddle.Play();

		InputControl.current.Main.AButton.started += owner.JumpAction;
		InputControl.current.Main.XButton.started += owner.TryToGrab;
	}


	public override void ExitState(State<PlayerMaster> nextState)
	{
		InputControl.current.Main.AButton.started -= owner.JumpAction;
		InputControl.current.Main.XButton.started -= owner.TryToGrab;
	}


	public override void UpdateState()
	{
		// Checks it is still current, since a button handler may already have left this state.
		if( owner.GetInputMagnitude() > owner.deadZone && owner.currentState == this )
		{
			owner.ChangeState(owner.runningState);
			return;
		}
	}
}
