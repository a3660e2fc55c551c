/*
 * Handles an enemy drawn to an attraction object. It stops, plays a surprise animation for a fixed
 * time, then walks to owner.attractObj and eats once it is within one unit. EnterState raises the
 * flag and event and starts the sequence. The canSearch field keeps UpdateState idle until the
 * sequence finishes. ExitState clears the target, flags and animator, and resumes the agent.
 */
using UnityEngine;

public class EnemyAttractedState : State<EnemyMachine>
{
    /// <summary>
    /// Seconds spent on the surprise animation before the enemy starts moving toward the attraction
    /// object.
    /// </summary>
    private float surpriseInterval = 2.2f;

    public Coroutine co;
    private bool canSearch = false;

    public override void EnterState()
    {
        // Setting the destination to the current position halts any path in progress without using
        // isStopped.
        if (owner.agent.isActiveAndEnabled)
            owner.agent.SetDestination(owner.transform.position);

        owner.agent.speed = owner.chaseSpeed;

        owner.isUnderAttract = true;

        owner.onAttractedEnter.Invoke();

        co = owner.StartCoroutine(AttractedSequence());
    }

    public override void ExitState(State<EnemyMachine> nextState)
    {
        owner.isUnderAttract = false;
        owner.attractObj = null;
        owner.anim.SetBool("eat", false);

        // Reset so that a later entry waits through a new surprise interval before following.
        canSearch = false;

        owner.onAttractedExit.Invoke();

        if (owner.agent.isActiveAndEnabled)
            owner.agent.isStopped = false;

        if (co != null)
            owner.StopCoroutine(co);
    }

    public override void UpdateState()
    {
        if (owner.anim != null)
            owner.anim.SetFloat("speed", owner.agent.velocity.magnitude / 2f);

        if (canSearch)
        {
            // Beyond one unit, the destination is refreshed every frame, so an object that moves
            // is still followed.
            if (Vector3.Distance(owner.transform.position, owner.attractObj.position) > 1f)
            {
                owner.anim.SetBool("eat", false);

                if (owner.agent.isActiveAndEnabled)
                {
                    owner.agent.SetDestination(owner.attractObj.position);
                    owner.agent.isStopped = false;
                }
            }
            else
            {
                owner.anim.SetBool("eat", true);

                if (owner.agent.isActiveAndEnabled)
                    owner.agent.isStopped = true;
            }
        }
    }
    private System.Collections.IEnumerator AttractedSequence()
    {
        owner.anim.SetBool("surprise", true);

        yield return new WaitForSeconds(surpriseInterval);

        owner.anim.SetBool("surprise", false);

        if (owner.debug) Debug.Log("Set destination " + owner.attractObj.name);

        // From this point UpdateState reads attractObj.position each frame, so attractObj must
        // still be assigned.
        canSearch = true;

        // Achievement
        if (SteamAchievementsManager.main != null)
            SteamAchievementsManager.main.IncrementStatValue(SteamStats_APIname.stat_distractedTatus, 1);
    }
}
