/*
 * Defines the power-up data asset and applies picked-up power-ups to the player. UsePowerUp
 * dispatches on the asset's kind. Double jump sets a flag on the player and clears it with a timed
 * Invoke. Vision chains coroutines: it grows the static InvisibleSurfaceControl.radius while
 * fading in the lens, shrinks the radius over the chosen duration, then fades both back to zero.
 * The static OnVisionStart and OnVisionEnd delegates tell listeners when hidden surfaces appear
 * and vanish. CancelVision, hooked to game over while vision runs, ends the effect at once, and
 * the FMOD loop created in Start is released in OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Audio;
using UnityEngine;
using UnityEngine.UI;
using System;
using FMOD.Studio;
using FMODUnity;

[CreateAssetMenu(fileName = "PowerUp", menuName = "New Power Up")]
public class PowerUp : ScriptableObject
{
    /// <summary>
    /// Selects which branch of PowerUpManager.UsePowerUp runs.
    /// </summary>
    public PowerUpKind powerUpKind;
    public Sprite powerUpIcon;
    /// <summary>
    /// Read by PowerUpObject: when true, the pickup restores itself after restoreDelay plus its
    /// value plus its respawn delay.
    /// </summary>
    public bool restorable = false;
    public float restoreDelay = 0;
}

public class PowerUpManager : MonoBehaviour
{
    [Header("•Vision Configuration")]
    public float invisibleSurfaceMaxRadius = 2.2f;
    /// <summary>
    /// Radius the vision sphere shrinks to over invisibleDuration, after first growing to the max
    /// radius in invisibleFadeTime seconds.
    /// </summary>
    public float invisibleSurfaceMinRadius = 1.5f;
    public float invisibleFadeTime = 1.0f;
    /// <summary>
    /// Overwritten by the pickup's value each time a vision power-up is used, and read by VisionDim
    /// as the shrink time.
    /// </summary>
    public float invisibleDuration = 10;

    [Header("•DoubleJump Configuration")]
    public float doubleJumpDuration = 10;

    // PRIVATE
    // UI
    [Header("•UI Configuration")]
    [SerializeField] private PowerUpContainer powerUpContainer;
    [SerializeField] AudioMixerSnapshot snap_Normal;
    [SerializeField] AudioMixerSnapshot snap_PowerUp_On;
    public Image visionLens;

    // SFX
    [EventRef, SerializeField] string powerup_InvisibleLoopSfx;

    // State
    public bool doubleJump = false;
    
    // Coroutines
    private Coroutine co_fade;
    /// <summary>
    /// Handles kept so that a new or cancelled vision can stop the running fade and dim steps
    /// before starting over.
    /// </summary>
    private Coroutine co_dim;
    private Coroutine co_sfx;

    // Events
    public delegate void MyDelegate();
    /// <summary>
    /// Static, so listeners subscribe without a reference to the manager; raised when vision starts
    /// and, through the fade to zero or CancelVision, when it ends.
    /// </summary>
    public static MyDelegate OnVisionStart;
    public static MyDelegate OnVisionEnd;

    // FMOD Instances
    private EventInstance e_visionLoop;

    // === PROPERTIES ===
    public bool canDoubleJump { get { return doubleJump; } }
    
    // UNITY EVENTS
    void Start()
    {
        // INSTANCES:
        e_visionLoop = RuntimeManager.CreateInstance(powerup_InvisibleLoopSfx);
    }

    /// <summary>
    /// Releases the loop event created in Start and drops the game-over hook in case vision is
    /// still running.
    /// </summary>
    private void OnDestroy()
    {
        e_visionLoop.release();
        GameMaster.GameOverDelegate -= CancelVision;
    }

    // PUBLIC METHODS:
    public void UsePowerUp(PowerUp _powerUp, GameObject _owner, float value)
    {
        // Only double jump and vision change state here; ice shoes just logs, and invincibility
        // and any other kind do nothing.
        switch (_powerUp.powerUpKind)
        {
            // ===================== PowerUp - DOUBLE JUMP =====================
            case PowerUpKind.doubleJump:
                {
                    //Logs
                    Debug.Log("PowerUpManager: Double Jump PowerUp");

                    // Method
                    DoubleJumpOn();

                    // UI
                    powerUpContainer.StartPowerUpTimer(_powerUp, doubleJumpDuration);

                    break;
                }
            // ===================== PowerUp - ICE SHOES =====================
            case PowerUpKind.iceShoes:
                {
                    //Logs
                    Debug.Log("PowerUpManager: Iceshoes PowerUp");

                    break;
                }
            // ===================== PowerUp - VISION =====================
            case PowerUpKind.vision:
                {
                    // Method
                    invisibleDuration = value;
                    // The pickup value becomes the dim time, so with the default fade time a value
                    // of 10 gives 1 second of fade in, 10 seconds of shrinking, then 1 second of
                    // fade out.
                    VisionStart();

                    // UI
                    powerUpContainer.StartPowerUpTimer(_powerUp, invisibleDuration);

                    break;
                }
            // ===================== PowerUp - INVINCIBILITY =====================
            case PowerUpKind.invincibility:
                {
                    break;
                }
            default:
                break;
        }
    }

    // ========== VISION
    public void VisionStart()
    {
        // LOOP FX:
        if (co_dim != null)
        {
            // Stopping both steps lets a new pickup restart the sequence from the current radius
            // instead of running two animations at once.
            StopCoroutine(co_dim);
        }

        if (co_fade != null)
        {
            StopCoroutine(co_fade);
        }

        co_fade = StartCoroutine(VisionFade(1));

        // SFX
        Singleton<GameMaster>.main.sfx.PlayPowerUpVision();

        // Plays the looping event created in Start; VisionEnd stops it with a fade-out.
        e_visionLoop.start();

        // Removing before adding keeps exactly one CancelVision subscription even when vision is
        // restarted while it is active.
        GameMaster.GameOverDelegate -= CancelVision;
        GameMaster.GameOverDelegate += CancelVision;

        if (OnVisionStart != null)
            OnVisionStart();
    }

    /// <summary>
    /// Stops the floor effect and the loop sound and removes the game-over hook; the radius and
    /// lens are left to the fade or to CancelVision.
    /// </summary>
    private void VisionEnd()
    {
        // FX
        Singleton<GameMaster>.main.player.fxInvisibleFloor.Stop();

        // SFX
        e_visionLoop.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

        GameMaster.GameOverDelegate -= CancelVision;
    }

    public void CancelVision()
    {
        if (co_dim != null)
        {
            StopCoroutine(co_dim);
        }

        if (co_fade != null)
        {
            StopCoroutine(co_fade);
        }

        // Unlike the timed end, this skips the fade: OnVisionEnd is raised now, and the radius and
        // lens alpha are zeroed immediately.
        VisionEnd();

        if (OnVisionEnd != null)
            OnVisionEnd();

        InvisibleSurfaceControl.radius = 0;

        var col = visionLens.color;
        col.a = 0;
        visionLens.color = col;

        powerUpContainer.Hide();
    }

    // Coroutines:
    IEnumerator VisionFade(float to)
    {
        // t runs from 0 to 1 over invisibleFadeTime seconds. The radius eases with SmoothStep from
        // its current value to `to` times the max radius, and lens alpha moves linearly from 1 -
        // `to` to `to`. So `to` = 1 fades in from 0, and `to` = 0 fades out from 1.
        float t = 0;
        float r = invisibleSurfaceMaxRadius;
        float from = InvisibleSurfaceControl.radius;
        float delay = invisibleFadeTime;
        Color lensColor = visionLens.color;
        float a0 = 1 - to;

        while (t < 1)
        {
            InvisibleSurfaceControl.radius = Mathf.Lerp(from, to * r, Mathf.SmoothStep(0, 1, t));

            lensColor.a = Mathf.Lerp(a0, to, t);
            visionLens.color = lensColor;

            t += Time.deltaTime / delay;

            yield return null;
        }

        // Snaps to the exact end values, since t usually overshoots 1 on the last frame.
        InvisibleSurfaceControl.radius = to * r;
        lensColor.a = to;
        visionLens.color = lensColor;

        // A fade in hands over to VisionDim; a fade out ends the effect by raising OnVisionEnd.
        if (to > 0)
        {
            if (co_dim != null)
            {
                StopCoroutine(co_dim);
            }

            co_dim = StartCoroutine(VisionDim());
        }

        else
        {
            if (OnVisionEnd != null)
                OnVisionEnd();
        }
    }

    IEnumerator VisionDim()
    {
        // Shrinks linearly from the radius the fade in left, for example from 2.2 to 1.5 over
        // invisibleDuration seconds, while the floor effect plays.
        float from = InvisibleSurfaceControl.radius;
        float r = invisibleSurfaceMinRadius;
        float delay = invisibleDuration;

        float t = 0;

        Singleton<GameMaster>.main.player.fxInvisibleFloor.Play();

        while (t < 1)
        {
            InvisibleSurfaceControl.radius = Mathf.Lerp(from, r, t);
            t += Time.deltaTime / delay;

            yield return null;
        }

        if (co_fade != null)
        {
            StopCoroutine(co_fade);
        }

        // The fade out starts from the min radius. VisionEnd runs now, stopping sound and floor
        // effect while the fade plays, and OnVisionEnd follows when the fade finishes.
        co_fade = StartCoroutine(VisionFade(0));

        VisionEnd();
    }

    // ========== Restore

    IEnumerator RestorePowerUp(IRestorable _owner, float duration)
    {
        // Waits duration seconds in scaled time, then restores the owner.
        yield return new WaitForSeconds(duration);
        _owner.Restore();
    }

    // ========== Double Jump
    public void DoubleJumpOn()
    {
        Singleton<GameMaster>.main.player.canDoubleJump = true;
        // Cancelling the pending call first makes a second pickup restart the full duration
        // instead of ending at the first pickup's time.
        CancelInvoke("DoubleJumpOff");
        Invoke("DoubleJumpOff", doubleJumpDuration);
    }

    public void DoubleJumpOff()
    {
        Singleton<GameMaster>.main.player.canDoubleJump = false;
    }
}
