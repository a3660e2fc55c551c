/*
 * An Enemy01 variant whose only addition is AttackFx, which plays an attack particle effect.
 */
using UnityEngine;

public class EnemyGuard : Enemy01
{
    #region Variables

    /* All public and serialized fields */
    [Header("•Attack FX")]
    [SerializeField]
    private ParticleSystem fx_Attack = null;
    #endregion

    #region Implements
    
    private void AttackFx ()
    {
        fx_Attack.Play();
    }
    #endregion
}
