/*
 * Handles enemy death. Entering fires the death event and animation, marks the enemy dead,
 * launches an optional residual object with physics, and schedules LateDie. After a random delay,
 * LateDie fires the destroy event, plays the vanish effects, disables the animator, agent,
 * collider and the machine component, then counts the kill. Exit and update do nothing.
 */
using UnityEngine;

public class EnemyDeadState : State<EnemyMachine>
{
    public override void EnterState()
    {
        // StartCoroutine cannot run on an inactive object, so the whole sequence is skipped and
        // isDead stays unset.
        if (!owner.gameObject.activeInHierarchy)
            return;

        owner.onDieEvent.Invoke();

        owner.fxHitParticle.Play();

        owner.anim.SetBool("isDead", true);
        owner.anim.SetTrigger("dead");

        owner.StartCoroutine(LateDie());

        owner.isDead = true;

        // residual
        if(owner.residualObject != null)
        {
            Vector3 startPos = owner.transform.position + Vector3.up * 0.3f;

            // The residual is reparented under residualParent before it is shown and launched, so
            // it is no longer a child of the enemy.
            owner.residualObject.transform.SetParent(owner.residualParent);
            owner.residualObject.transform.position = startPos;
            owner.residualObject.transform.rotation = owner.residualRotation;
            owner.residualObject.SetActive(true);

            Rigidbody rb = owner.residualObject.GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.isKinematic = false;
                // The impulse is one unit up plus 3.2 along the enemy's facing, so the residual
                // pops up and forward.
                rb.AddForce(Vector3.up + owner.transform.forward * 3.2f, ForceMode.Impulse);
            }
        }
    }

    public override void ExitState(State<EnemyMachine> nextState) {}

    public override void UpdateState() {}

    public System.Collections.IEnumerator LateDie()
    {
        // The delay is drawn from the range held in dieDelayTime.
        yield return new WaitForSeconds(Utils.GetRandomInXYRange(owner.dieDelayTime));

        owner.onDestroyEvent.Invoke();

        owner.fxResidualParticle.Play();

        owner.PlayVanishSfx();

        owner.anim.enabled = false;
        owner.agent.enabled = false;
        owner.GetComponent<Collider>().enabled = false;
        owner.enabled = false;

        // Once the level state is finished the stat is not incremented, but AddKill still runs.
        if (GameMaster.main.state != _GameState.finished)
            if (SteamAchievementsManager.main != null)
                SteamAchievementsManager.main.IncrementStatValue(SteamStats_APIname.stat_killedTatus, 1);

        GameMaster.main.AddKill();
    }
}
