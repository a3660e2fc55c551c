/*
 * Ground pound: entry freezes the player in the air with gravity off, and FixedUpdateState drives
 * the descent. After a 0.15 s hang it sphere-casts down on each physics step and moves straight
 * down at groundPoundSpeed until something is hit. On impact it snaps to the hit point, checks
 * pressables, and plays effects, shake and rumble. It then resets entryTime so a further 0.2 s
 * passes before leaving. An enemy hit bounces into jumping and either extends or ends the combo;
 * any other surface ends the combo and goes to idle.
 */
using UnityEngine;

public class PlayerGroundSlamState : State<PlayerMaster>
{
    public float entryTime;
    /// <summary>
    /// The cast starts 0.5 above the player's position and spans 0.5, so the probed segment ends at
    /// the position itself, widened by groundPoundRadius.
    /// </summary>
    Vector3 m_castOffset = Vector3.up * 0.5f;
    float m_castDistance = 0.5f;
    /// <summary>
    /// Kept between steps because the final-move branch reads its collider after the impact step.
    /// </summary>
    RaycastHit m_hit;
    bool finalMove, inflictsDamage;
    public override void EnterState()
    {
        owner.sc.UseGravity(false);
        owner.ResetControllerVelocities();
        owner.sc.friction = 1;
        owner.anim.SetBool("onPound", true);
        entryTime = Time.time;
        finalMove = false;
        inflictsDamage = false;
        owner.fxPoundTrail.Play();
    }
    public override void ExitState(State<PlayerMaster> nextState)
    {
        owner.sc.UseGravity(true);
        owner.anim.SetBool("onPound", false);
        owner.StartCoroutine(owner.BusyInterval(owner.actionInterval, true));
        owner.fxPoundTrail.Stop();
    }
    public override void UpdateState()
    {
        owner.sc.DampInertia(0);
    }
    public override void FixedUpdateState()
    {
        if (Time.time < entryTime + 0.15f)
        {
            return;
        }
        if (finalMove)
        {
            // entryTime was reset at impact, so this is a 0.2 s pause after landing; e.g. an
            // impact at t=5.00 leaves at t=5.20.
            if (Time.time < entryTime + 0.2f)
            {
                return;
            }
            if (m_hit.collider.CompareTag("Enemy"))
            {
                // Set from CastForPressables at impact: when true the combo grows, otherwise it
                // ends, and either way the player bounces into jumping.
                if (inflictsDamage)
                {
                    owner.AddCombo();
                }
                else
                {
                    owner.FinishCombo();
                }
                owner.ChangeState(owner.jumpingState);
            }
            else
            {
                owner.FinishCombo();
                owner.ChangeState(owner.idleState);
            }
            return;
        }

        if (Physics.SphereCast
        (
            owner.transform.position + m_castOffset,
            owner.groundPoundRadius,
            Vector3.down,
            out m_hit,
            m_castDistance,
            owner.groundPoundLayer,
            QueryTriggerInteraction.Ignore
        ))
        {
            // snap to position
            owner.transform.position = m_hit.point + Vector3.up * 0.03f;
            // check pressable above
            inflictsDamage = owner.CastForPressables(m_hit.point);
            // manage FX
            owner.fxGroundPound.transform.position = m_hit.point + Vector3.up * 0.135f;
            owner.fxGroundPound.Play();
            Singleton<CameraShake>.main.SmallShake(owner.transform);
            owner.PlayGroundPoundSfx();
            finalMove = true;
            entryTime = Time.time;
            Singleton<RumbleManager>.main.StartRumble(RumbleManager.groundpound);
        }
        else
        {
            // Distance per step is speed times fixedDeltaTime, e.g. a speed of 20 at 0.02 s moves
            // 0.4 down per step.
            owner.sc.RawMove(Vector3.down * owner.groundPoundSpeed * Time.fixedDeltaTime);
            return;
        }
    }
}
