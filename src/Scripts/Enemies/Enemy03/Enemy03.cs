/*
 * An enemy that takes health damage only while vulnerable. Accepted hits in other states switch it
 * to vulnerable, and ground slams do nothing unless it already is. Its attack callback steps it
 * 0.1 units along its forward direction.
 */
using UnityEngine;
using FMOD.Studio;

public class Enemy03 : EnemyMachine
{
    #region Imlements

    public override bool OnReceiveDamageFromGroundSlam (IKillable attackOwner) 
    {
        if(currentState != vulnerableState) return false;
        ReceiveDamage();

        return true;
    }

	public override void OnReceiveDamageFromIKillable (ObjectKind kind)
    {
        if((kind & receiveDamageFrom) != 0)
        {
            ReceiveDamage();
            return;
        }
    }

    public override void OnAttackCallback ()
    {
        transform.position = transform.position += this.transform.forward * 0.1f;
    }
    #endregion

    #region Internal Methods
    
    private void ReceiveDamage ()
    {
        // A defending enemy ignores every hit, including ones that would otherwise make it
        // vulnerable.
        if (canDefend && currentState == defendState) return;

        if(currentState != vulnerableState)
        {
            ChangeState(vulnerableState);
            return;
        }

        Health--;
        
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
