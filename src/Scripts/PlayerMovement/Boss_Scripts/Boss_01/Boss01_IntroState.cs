/*
 * Intro state: plays the talking sound and turns the default collider off for the intro, then on
 * exit plays the yell and turns the collider back on.
 */
using UnityEngine;

public class Boss01_IntroState : State<Boss_01>
{
    public override void EnterState()
    {
        FMODUnity.RuntimeManager.PlayOneShot(owner.sfx_Talking, owner.transform.position);
        owner.defaultCollider.enabled = false;
    }

    public override void ExitState(State<Boss_01> nextState = null)
    {
        FMODUnity.RuntimeManager.PlayOneShot(owner.sfx_Yelling, owner.transform.position);
        owner.defaultCollider.enabled = true;
    }

    public override void FixedUpdateState()
    {
    }
}
