/*
 * Starts the intro dialogue, camera shot and speech sound. The dialogue's end calls StartBattle,
 * and leaving this state ends the shot and marks the boss as introduced.
 */
using UnityEngine;

public class Boss03IntroState : State<Boss_03>
{
    public override void EnterState ()
    {
        owner.arms.SetActive(true);
        DialogueManager.main.StartDialogue(owner.introDialogue, owner.StartBattle, true);
        owner.introCamera.StartShot();
        FMODUnity.RuntimeManager.PlayOneShot(owner.sfxSpeech, owner.transform.position);
    }

    public override void ExitState (State<Boss_03> nextState = null)
    {
        owner.introCamera.EndShot(true);
        owner.wasIntroduced = true;
    }
}
