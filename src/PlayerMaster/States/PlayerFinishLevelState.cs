/*
 * Celebration on finishing a level: it stops the movement animation and collision detection, and
 * disables the PlayerBlink component for four seconds through a coroutine run on the owner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerFinishLevelState : State<PlayerMaster>
{
    private MonoBehaviour script;

    public override void EnterState()
    {
        owner.anim.SetFloat("speed", 0);
        owner.sc.DetectCollisions(false);
        owner.anim.SetTrigger("celebrate");

        script = owner.GetComponent<PlayerBlink>();
        script.enabled = false;
        owner.StartCoroutine(EnableBlink());
    }

    IEnumerator EnableBlink()
    {
        yield return new WaitForSeconds(4.0f);
        script.enabled = true;
    }
}
