/*
 * Entering removes the boss from the camera's targets and clears isFighting; the state has no exit
 * or per-step behaviour.
 */
using UnityEngine;

public class Boss01_VictoryState : State<Boss_01>
{
    public override void EnterState()
    {
        Singleton<CameraView>.main.RemoveCameraTarget(owner.transform);
        owner.isFighting = false;
    }

    public override void ExitState(State<Boss_01> nextState = null)
    {
        
    }

    public override void FixedUpdateState()
    {
        
    }
}
