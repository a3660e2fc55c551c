/*
 * While fleeing, the boss shows its vortex, levitation sound and arms, faces the target, flees and
 * casts minions; the first cast waits 3 seconds.
 */
using UnityEngine;

public class Boss03FleeState : State<Boss_03>
{
    public override void EnterState ()
    {
        owner.nextCast = Time.time + 3f;
        owner.vortexMat.SetFloat("_Opacity",1f);
        owner.fxVortexDust.Play();
        owner.anim.SetTrigger("levitate");

        owner.eLevitating.start();
        owner.arms.SetActive(true);
    }

    public override void ExitState (State<Boss_03> nextState = null)
    {
        // When the next state is the trap state, these effects are left running; the trap state's
        // ExitState stops them.
        if(nextState != owner.trapState)
        {
            owner.vortexMat.SetFloat("_Opacity",0f);
            owner.fxVortexDust.Stop();
            owner.eLevitating.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);  
        }
    }

    public override void UpdateState ()
    {
        owner.LookToTarget();
        owner.Flee();
        owner.CastMinions();
    }
}
