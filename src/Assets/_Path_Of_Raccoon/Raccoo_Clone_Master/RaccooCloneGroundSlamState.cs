/*
 * Ground pound: gravity and velocities are cleared, then after a 0.15 s hang the clone is pushed
 * straight down each physics step until a sphere cast hits ground. On impact it snaps to the
 * surface, presses pressables and plays effects and a camera shake. 0.2 s later it switches to the
 * dead state.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class RaccooCloneGroundSlamState : State<RaccooCloneMaster> {

    /// <summary>
    /// Holds the start time of the current phase; it is reset on impact so the second wait counts
    /// from the hit.
    /// </summary>
    public float entryTime;

    private Vector3 m_castOffset = Vector3.up * .5f;
    /// <summary>
    /// The cast starts 0.5 above the clone and travels 0.5 down, so it sweeps from that point to
    /// the clone's own height.
    /// </summary>
    float m_castDistance = .5f;
    RaycastHit m_hit;

    bool finalMove;
    public override void EnterState() {
        owner.sc.UseGravity(false);
        owner.ResetControllerVelocities();
        owner.sc.friction = 1f;
        owner.anim.SetBool("onPound", true);
        entryTime = Time.time;
        finalMove = false;
        owner.fxPoundTrail.Play();
    }

    public override void ExitState(State<RaccooCloneMaster> nextState) {
        owner.sc.UseGravity(true);
        owner.anim.SetBool("onPound", false);
        owner.SetBusy(owner.actionInterval);
        owner.fxPoundTrail.Stop();
    }

    public override void UpdateState() {
        owner.sc.DampInertia(0f);
    }

    public override void FixedUpdateState() {
        if (Time.time < entryTime + .15f) {
            return;
        }

        if (finalMove) {

            if(Time.time < entryTime + .2f) {
                return;
            }
            owner.ChangeState(owner.deadState);
            return;
        }
        
        if (Physics.SphereCast(owner.transform.position + m_castOffset, owner.groundPoundRadius,
            Vector3.down, out m_hit, m_castDistance, owner.groundPoundLayer, QueryTriggerInteraction.Ignore)) {
            owner.transform.position = m_hit.point + Vector3.up * .03f;
            owner.CastForPressables(m_hit.point);
            owner.fxGroundPound.transform.position = m_hit.point + Vector3.up * .135f;
            owner.fxGroundPound.Play();
            CameraShake.main.SmallShake(owner.transform);
            owner.PlayGroundPoundSfx();
            finalMove = true;
            entryTime = Time.time;
            return;
        }

        // Example: with groundPoundSpeed 20 and a 0.02 s fixed step, the clone drops 0.4 units per
        // step.
        owner.sc.RawMove(Vector3.down * owner.groundPoundSpeed * Time.fixedDeltaTime);
    }
}
