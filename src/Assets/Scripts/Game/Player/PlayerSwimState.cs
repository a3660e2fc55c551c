/*
 * Swimming on the water surface. Entry lowers friction, shows the surface puddle and splash,
 * switches step sounds to swimming and adds the dive prompt. Each frame Swim drives movement; A
 * snaps the player to the water level, and X pushes the surface down and switches to diving.
 * LateUpdateState keeps the puddle pinned to the surface. FloatBody adds buoyancy to the gravity
 * acceleration on each physics step, and leaving water triggers switches to jumping.
 */
using UnityEngine;

public class PlayerSwimState : State<PlayerMaster>
{
    /// <summary>
    /// Raises the puddle and splash effects slightly above waterLevel.
    /// </summary>
    float fxOffset = 0.02f;
    public override void EnterState()
    {
        owner.sc.friction = 0.01f;
        owner.sc.DampInertia(0.45f);
        owner.anim.SetBool("isSwiming", true);
        Vector3 surfacePos = owner.transform.position;
        surfacePos.y = owner.waterLevel + fxOffset;
        owner.fxWaterPuddle.transform.position = surfacePos;
        owner.fxWaterPuddle.Play();
        Singleton<GameMaster>.main.WaterSplash(surfacePos);
        Singleton<GameMaster>.main.sfx.PlayWaterSplash(owner.transform.position);
        owner.stepSounds.SetSwimKind(StepSounds.swimKind.idle);
        Singleton<ContextControl>.main.Add(ActionTag.toDive, 1, inButton.XButton);
    }
    public override void ExitState(State<PlayerMaster> nextState)
    {
        // Friction is not restored when damage interrupts, since the damage state returns to
        // swimming.
        if (nextState != owner.damageState)
        {
            owner.sc.friction = 1;
        }
        if (nextState != owner.diveState)
        {
            owner.anim.SetBool("isSwiming", false);
        }
        owner.anim.SetBool("isSwiming", false);
        owner.fxWaterPuddle.Stop();
        owner.stepSounds.SetSwimKind(StepSounds.swimKind.none);
        // A splash marks leaving the surface only when diving under or jumping out.
        if (nextState == owner.diveState || nextState == owner.jumpingState)
        {
            Vector3 surfacePos = owner.transform.position;
            surfacePos.y = owner.waterLevel + fxOffset;
            Singleton<GameMaster>.main.WaterSplash(surfacePos);
        }
        Singleton<ContextControl>.main.Remove(ActionTag.toDive, inButton.XButton);
    }
    public override void UpdateState()
    {
        owner.Swim();
        if (InputControl.current.Main.AButton.triggered)
        {
            // Moves the player by the gap to waterLevel, e.g. y 4.8 with waterLevel 5 lifts by
            // 0.2; returning here skips the dive check for this frame.
            owner.transform.position += Vector3.up * (owner.waterLevel - owner.transform.position.y);
            return;
        }
        if (InputControl.current.Main.XButton.triggered)
        {
            owner.ForceWaterSurfaceDown();
            owner.ChangeState(owner.diveState);
        }
    }
    public override void LateUpdateState()
    {
        Vector3 surfacePos = owner.transform.position;
        surfacePos.y = owner.waterLevel + fxOffset;
        owner.fxWaterPuddle.transform.position = surfacePos;
    }
    public override void FixedUpdateState()
    {
        FloatBody();
    }
    public override void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag("Water"))
        {
            return;
        }
        // Switches only when waterTriggersIn is zero or less.
        if (owner.waterTriggersIn <= 0)
        {
            owner.ChangeState(owner.jumpingState);
        }
    }
    void FloatBody()
    {
        // depth is how far the float point sits below the wave-shifted surface, divided by
        // floatMaxHeight, clamped to 0..1, then scaled by waterPushBack; e.g. waterLevel 5, wave
        // 0, float point 4.9 and floatMaxHeight 0.2 give 0.1/0.2 = 0.5 before scaling.
        float floatSurface = owner.transform.position.y + owner.floatOffset;
        Vector3 floatStance = owner.transform.position;
        floatStance.y = owner.waterLevel;
        // A sine wave with amplitude 0.04 and a period of 4/3 s bobs the target level.
        float wave = (Mathf.Sin(Time.time * Mathf.PI * 1.5f) * 0.04f);
        float depth = owner.waterLevel + wave - floatSurface;
        depth /= owner.floatMaxHeight;
        depth = Mathf.Clamp(depth, 0f, 1f);
        depth *= owner.waterPushBack;
        // Each step the gravity acceleration loses waterDamp*dt of itself and gains an upward
        // push, so it settles where the two balance instead of building up.
        owner.sc.accel_gravity += -owner.sc.accel_gravity * owner.waterDamp * Time.fixedDeltaTime + Vector3.up * depth * Time.fixedDeltaTime;
    }
}
