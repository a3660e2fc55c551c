/*
 * Downward plunge into water. Entry clears controller velocities and applies a downward force of
 * 7, and landing on dry ground returns to idle. Leaving into the dive state spawns a splash just
 * above the water level and clears velocities again.
 */
using UnityEngine;

public class PlayerJumpDiveState : State<PlayerMaster>
{
    private float fxOffset = 0.01f;

    public override void EnterState()
    {
        owner.ResetControllerVelocities();
        owner.sc.AddForce(Vector3.down * 7.0f);
        owner.anim.SetBool("jumpDive", true);
    }

    public override void ExitState(State<PlayerMaster> nextState = null)
    {
        owner.anim.SetBool("jumpDive", false);

        if (nextState == owner.diveState)
        {
            Vector3 fxPosition = owner.transform.position;
            fxPosition.y = owner.waterLevel + fxOffset;
            GameMaster.main.WaterSplash(fxPosition);
            GameMaster.main.sfx.PlayWaterSplash(owner.transform.position);
            owner.ResetControllerVelocities();
        }
    }

    public override void UpdateState()
    {
        // Set new state
        if (!owner.inWater && owner.sc.isGrounded && owner.sc.isOnFeet)
            owner.ChangeState(owner.idleState);
    }
}
