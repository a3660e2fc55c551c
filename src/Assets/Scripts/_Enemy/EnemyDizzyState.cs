/*
 * Handles the dizzy state: it shows the dizzy effect, triggers the animation and increments a
 * stat, then goes to alert after dizzyTime unless the state is left earlier.
 */
using UnityEngine;

public class EnemyDizzyState : State<EnemyMachine>
{
    private Coroutine co;

    public override void EnterState()
    {
        owner.fxDizzy.SetActive(true);

        owner.anim.SetTrigger("dizzy");

        // Stopping any earlier timer prevents two recovery coroutines from both changing state
        // after a repeated entry.
        if (co != null) owner.StopCoroutine(co);

        co = owner.StartCoroutine(Recover());

        // Achievement
        if (SteamAchievementsManager.main != null)
            SteamAchievementsManager.main.IncrementStatValue(SteamStats_APIname.stat_stunnedTatus, 1);
    }

    public override void ExitState(State<EnemyMachine> nextState)
    {
        if (co != null) owner.StopCoroutine(co);

        owner.fxDizzy.SetActive(false);
    }

    public System.Collections.IEnumerator Recover()
    {
        yield return new WaitForSeconds(owner.dizzyTime);

        owner.ChangeState(owner.alertState);
    }
}
