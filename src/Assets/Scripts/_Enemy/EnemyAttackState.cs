/*
 * Runs the enemy's attack state. Entering turns the enemy toward its target on the horizontal
 * plane, raises the attack events and animation, and starts a recovery timer. When the timer ends,
 * the enemy either attacks again or moves to chase or alert. Update drops to patrol on game over;
 * otherwise, after the reaction delay, it only forwards to the optional attack pattern. Recover
 * can re-run EnterState without leaving the state, so co is replaced on each attack cycle.
 */
using UnityEngine;

public class EnemyAttackState : State<EnemyMachine>
{
    public Coroutine co;

    public override void EnterState()
    {
        owner.onToggleAttack.Invoke(true);
        co = owner.StartCoroutine(Recover());

        if (owner.attackPattern != null)
            owner.attackPattern.OnEnter(null);

        // set rotation
        Vector3 lookDir = owner.activeTarget.position - owner.transform.position;
        // Zeroing y keeps the rotation around the vertical axis, so the enemy does not tilt toward
        // a higher or lower target.
        lookDir.y = 0f;
        owner.transform.rotation = Quaternion.LookRotation(lookDir);

        // animation
        owner.anim.SetBool("onAttack", true);
        owner.anim.SetTrigger("attack");
    }

    public override void ExitState(State<EnemyMachine> nextState)
    {
        if (co != null)
            owner.StopCoroutine(co);

        owner.onToggleAttack.Invoke(false);
        owner.anim.SetBool("onAttack", false);

        if (owner.attackPattern != null)
            owner.attackPattern.OnExit(null);
    }

    public override void UpdateState()
    {
        if (GameMaster.main.state == _GameState.gameover)
        {
            owner.ChangeState(owner.patrolState);
            return;
        }

        // one time short period at enter state
        if (owner.lastTransition + owner.reactionTime > Time.time) return;

        // prediction
        if (owner.attackPattern != null)
            owner.attackPattern.OnUpdate();
    }

    public System.Collections.IEnumerator Recover()
    {
        yield return new WaitForSeconds(owner.attackRecoverTime);

        if (GameMaster.main.state == _GameState.gameover)
            yield break;

        #region TargetCheck

        // If the target is no longer among the shared players, the target is cleared and the enemy
        // goes to alert instead of attacking again.
        if (!SharedManager.players.Contains(owner.activeTarget))
        {
            owner.activeTarget = null;
            owner.ChangeState(owner.alertState);
            yield break;
        }

        #endregion

        // Squared values are compared to skip a square root; for example, an attackDistance of 2
        // gives a threshold of 4.
        if (owner.GetTargetSqrDistance() > owner.attackDistance * owner.attackDistance)
        {
            owner.ChangeState(owner.chaseState);
        }
        else if (owner.CanSeeTarget(owner.patrolMinSight))
        {
            // Calling EnterState directly repeats the attack without ExitState running: a new
            // recovery coroutine starts and the enter events fire again.
            EnterState();
        }
        else
        {
            owner.ChangeState(owner.chaseState);
        }
    }
}
