/*
 * Two-step damage rules: a hit from any state except vulnerable only makes the enemy vulnerable,
 * and only a hit taken while vulnerable costs health. Ground slams are ignored while defending.
 * Hit kinds outside receiveDamageFrom turn it alert unless it is defending. Jumping on it counters
 * the jumper if it hurts on touch.
 */
using UnityEngine;
using FMOD.Studio;

public class Enemy02 : EnemyMachine
{
    #region Implements
    
    public override bool OnReceiveDamageFromGroundSlam (IKillable attackOwner) 
    {
        if(canDefend && currentState == defendState) return false;
        ReceiveDamage();

        return true;
    }

	public override void OnReceiveDamageFromIKillable (ObjectKind kind)
    {
        if((kind & receiveDamageFrom) != 0)
        {
            ReceiveDamage();
        }
        else
        {
            if (currentState == defendState) return;
            ChangeState(alertState);
        }
    }

    public override void OnAttackCallback ()
    {
        Vector3 direction = activeTarget.position - transform.position;
        for (int i = 0; i < ikillables.Count; i++)
        {
            ikillables[i].ApplyDamage(1, direction.normalized, ObjectKind.enemy);
        }
    }

	public override void OnReceiveJump (Transform j_transform = null, IKillable j_killable = null)
    {
        anim.SetTrigger("receiveJump");
        if (hurtOnTouch) {
            j_killable.ApplyDamage(1, Vector3.up, ObjectKind.enemy);
        }
    }
    #endregion

    #region Internal Methods
    
    public void ReceiveDamage ()
    {
        if(currentState != vulnerableState)
        {
            ChangeState(vulnerableState);
        }
        else
        {
            Health--;
        
            if (Health <= 0)
            {
                ChangeState(deadState);
            }
            else
            {
                // Trace at 2 health: the first hit gives vulnerable, and the second hit while
                // vulnerable leaves 1 health and changes to vulnerable or damage. A later hit
                // while vulnerable at 1 health gives dead.
                if(canBecomeInvincible)
                {
                    ChangeState(vulnerableState);
                }
                else
                {
                    ChangeState(damageState);
                }
            }
        }
    }
    #endregion
}
