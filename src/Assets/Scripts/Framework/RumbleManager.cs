/*
 * Drives gamepad vibration from named presets. It follows the gamepad of the active input user
 * through InputUser.onChange. StartRumble runs one coroutine at a time, which sets both motor
 * speeds, waits the preset's duration in unscaled time, then stops the motors. Explosion picks a
 * preset from the distance between the tagged player and the blast.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;

public class RumbleManager : Singleton<RumbleManager>
{
    /// <summary>
    /// Global switch checked by StartRumble; when false, no rumble starts.
    /// </summary>
    public static bool isActive = true;

    /// <summary>
    /// Shows the current pad's layout in the inspector, or None.
    /// </summary>
    [SerializeField] string gamepad = "";

    /// <summary>
    /// Static, so a manager created later reads in Start the pad found by an earlier one.
    /// </summary>
    private static Gamepad currentGamepad;
    private Coroutine co;
    private Transform player;

    // PRESETS
    public static Rumble damage = new Rumble(1.0f, 0.75f, 0.13f);

    /// <summary>
    /// Presets are given as low-frequency motor speed, high-frequency motor speed and seconds.
    /// </summary>
    public static Rumble closeExplosion = new Rumble(0.5f, 0.3f, 0.4f);
    public static Rumble farExplosion = new Rumble(0.15f, 0.15f, 0.4f);

    public static Rumble groundpound = new Rumble(0.15f, 0.25f, 0.25f);
    public static Rumble highPulse = new Rumble(0.0f, 1.0f, 0.1f);
    public static Rumble lowPulse = new Rumble(0.75f, 0.2f, 0.13f);
    public static Rumble longPulse = new Rumble(1, 1, 0.3f);

    public static Rumble crossing = new Rumble(0.15f, 0.15f, 2.5f);

    public static Rumble trincaTroncoIntro = new Rumble(0.5f, 0.3f, 1.5f);

    void Awake()
    {
        main = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        InputUser.onChange += OnChangeController;

        GameObject p = GameObject.FindGameObjectWithTag("Player");

        if (p != null)
        {
            player = p.transform;
        }

        gamepad = currentGamepad != null ? currentGamepad.layout : "None"; // DEBUG ONLY
    }

    private void OnDestroy()
    {
        // Stops any vibration still running when the manager goes away.
        if (currentGamepad != null) currentGamepad.ResetHaptics();
        InputUser.onChange -= OnChangeController;
    }

    private void OnChangeController(InputUser user, InputUserChange change, InputDevice device)
    {
        if (change == InputUserChange.ControlsChanged)
        {
            if (currentGamepad != null) currentGamepad.ResetHaptics();

            // A non-matching pad clears the selection and a match sets it and returns, so the
            // result is the matching pad or null. With no pads connected the loop does not run and
            // the old pad stays selected.
            for (int i = 0; i < Gamepad.all.Count; i++)
            {
                if (Gamepad.all[i].deviceId == device.deviceId)
                {
                    currentGamepad = Gamepad.all[i];
                    gamepad = currentGamepad.layout;
                    return;
                }
                else
                {
                    currentGamepad = null;
                    gamepad = "None";
                }
            }
        }
    }

    public void StartRumble(Rumble rumble)
    {
        if (!isActive || currentGamepad == null)
            return;

        // Stopping the running coroutine lets the new rumble replace the old one, whose motor
        // speeds are overwritten.
        if (co != null)
        {
            StopCoroutine(co);
        }

        co = StartCoroutine(IERumble(rumble));
    }

    /// <summary>
    /// Calculate the rumble to be played in the rumble manager, according to the position of the player.
    /// </summary>
    public void Explosion(Transform owner)
    {
        // Needs the player found in Start. For example, distance 3 gives closeExplosion, 8 gives
        // farExplosion, and 12 or more gives nothing.
        float d = Vector3.Distance(player.position, owner.position);

        if (d < 4)
        {
            StartRumble(closeExplosion);
        }

        else if (d < 12)
        {
            StartRumble(farExplosion);
        }
    }

    // COROUTINES ------------------------

    System.Collections.IEnumerator IERumble(Rumble rumble)
    {
        // Unscaled time keeps the duration the same when the game is paused or slowed.
        float timer = Time.unscaledTime + rumble.duration;

        currentGamepad.SetMotorSpeeds(rumble.lowSpeed, rumble.highSpeed);

        while (timer > Time.unscaledTime)
        {
            yield return null;
        }

        // Checked again because a controller change during the wait may have cleared the pad.
        if (currentGamepad != null) currentGamepad.SetMotorSpeeds(0, 0);
    }
}

[System.Serializable]
public struct Rumble
{
    /// <summary>
    /// Motor speeds as passed to Gamepad.SetMotorSpeeds, followed by the length in unscaled
    /// seconds.
    /// </summary>
    public float lowSpeed;
    public float highSpeed;
    public float duration;

    public Rumble(float lowSpeed, float highSpeed, float duration)
    {
        this.lowSpeed = lowSpeed;
        this.highSpeed = highSpeed;
        this.duration = duration;
    }
}
