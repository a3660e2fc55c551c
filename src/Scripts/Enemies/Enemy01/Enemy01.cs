/*
 * Damage and contact rules for the basic enemy, built on EnemyMachine's states. A ground slam
 * counters the attacker if the enemy hurts on touch, is blocked if it can defend, and otherwise
 * deals damage; a patrolling enemy without patrol damage only starts chasing. Other hits deal
 * damage only for kinds in receiveDamageFrom, and other kinds make it dizzy unless it is
 * defending. ReceiveDamage removes one health point and picks the dead, vulnerable or damage
 * state.
 */
using UnityEngine;
using FMOD.Studio;

public class Enemy01 : EnemyMachine
{
    #region Implements
        
    /// <summary>
    /// Returns false when the slam was countered or blocked, and true when the enemy took damage or
    /// started chasing.
    /// </summary>
    public override bool OnReceiveDamageFromGroundSlam (IKillable attackOwner) 
    {
        if (hurtOnTouch)
        {
            attackOwner.ApplyDamage(1, Vector3.zero, ObjectKind.counterAttack);
            return false;
        }
        else
        {
            if(canDefend)
            {
                if (debug) Debug.Log("Defended attack from Player");
                if (currentState != defendState) ChangeState(defendState);
                return false;
            }
            else
            {
                if(currentState == patrolState)
                {
                    if(canReceiveDamageWhenPatrol)
                    {
                        ReceiveDamage();
                        return true;
                    }
                    else
                    {
                        ChangeState(chaseState);
                        return true;
                    }
                }
                else
                {
                    ReceiveDamage();
                    return true;
                }
            }
        }
    }

	public override void OnReceiveDamageFromIKillable (ObjectKind kind)
    {
        // ObjectKind works as flags: any bit shared with receiveDamageFrom is enough, so a kind
        // carrying two bits is accepted if either one is listed.
        if((kind & receiveDamageFrom) != 0)
        {
            ReceiveDamage();
        }
        else
        {
            if (currentState == defendState) return;
            ChangeState(dizzyState);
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
        if (hurtOnTouch)
        {
            j_killable.ApplyDamage(1, Vector3.up, ObjectKind.counterAttack);
        }

        // An enemy that can defend and is already defending stays in that state after being jumped
        // on; any other enemy turns alert.
        if(canDefend && currentState == defendState) return;

        ChangeState(alertState);
    }
    
    #endregion

    #region Internal Methods
    
    private void ReceiveDamage ()
    {
        Health--;
        
        // At 1 health a hit kills. Above that, an enemy that can become invincible goes to
        // vulnerable, and any other goes to damage.
        if (Health <= 0)
        {
            ChangeState(deadState);
        }
        else
        {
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
    #endregion
}
