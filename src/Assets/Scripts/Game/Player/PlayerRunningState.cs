/*
 * Running on the ground: A jumps, X tries to grab, the player moves on each physics step unless
 * busy, and input below the dead zone returns to idle. A dust trail follows the animation speed
 * with the same start and stop thresholds as the grab running state, and stays off when the player
 * was in water at entry.
 */
using UnityEngine;

public class PlayerRunningState : State<PlayerMaster>
{
    bool inWater;
    bool trailIsPlaying;
    public override void EnterState()
    {
        inWater = owner.inWater;
        InputControl.current.Main.AButton.started += owner.JumpAction;
        InputControl.current.Main.XButton.started += owner.TryToGrab;
    }
    public override void ExitState (State<PlayerMaster> nextState)
    {
        owner.fxRunningTrail.Stop();
        trailIsPlaying = false;

        // Removing the same handlers added on entry stops them from firing in other states.
        InputControl.current.Main.AButton.started -= owner.JumpAction;
        InputControl.current.Main.XButton.started -= owner.TryToGrab;
    }

    public override void UpdateState ()
    {
        SmokeTrail();
        // The currentState check keeps this from overriding a state change already made elsewhere
        // in the same frame.
        if (owner.GetInputMagnitude() < owner.deadZone && owner.currentState == this)
        {
            owner.ChangeState (owner.idleState);
            return;
        }
    }

    public override void FixedUpdateState()
    {
       if (!owner.isBusy)
       {
           owner.Move();
       }
    }

    void SmokeTrail()
    {
        if (!trailIsPlaying)
        {
            if (!inWater)
            {
                if (owner.animSpeed > 0.6f)
                {
                    owner.fxRunningTrail.Play();
                    trailIsPlaying = true;
                }
            }
        }
        if (trailIsPlaying)
        {
            if (inWater || owner.animSpeed < 0.55f)
            {
                owner.fxRunningTrail.Stop();
                trailIsPlaying = false;
            }
        }
    }
}
