/*
 * Keeps the boss casting in place for a difficulty-scaled time while it faces the target, checks
 * trap distances and casts minions, then switches to straight balls. Leaving the state destroys
 * the shields and stops the vortex, dust and levitation sound that the flee state leaves running
 * on its way here.
 */
using UnityEngine;

public class Boss03TrapState : State<Boss_03>
{
    private float exitTime = 0;
    private Transform barrier1 = null, barrier2 = null, target1 = null, target2 = null;
    public override void EnterState ()
    {
        exitTime = Time.time + Utils.Lerp(owner.trapStateExitTime, owner.GetDifficultyFactor());
        owner.anim.SetTrigger("cast");
        owner.arms.SetActive(true);
    }

    void ThrowCallback (Transform t)
    {
    }

    public override void ExitState (State<Boss_03> nextState = null)
    {
        owner.DestroyShields();
        owner.vortexMat.SetFloat("_Opacity",0f);
        owner.fxVortexDust.Stop();
        owner.eLevitating.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);  
    }

    public override void UpdateState ()
    {
        if(exitTime < Time.time)
        {
            owner.ChangeState(owner.straightBallsState);
            return;
        }

        owner.LookToTarget();
        owner.GetDistanceFromTraps();
        owner.CastMinions();
    }

    public void AddTime ()
    {
        // Adds one more full duration to the current deadline rather than restarting it from now.
        // With 4 seconds left and a 5-second duration, 9 seconds remain.
        exitTime += Utils.Lerp(owner.trapStateExitTime, owner.GetDifficultyFactor());
    }
}
