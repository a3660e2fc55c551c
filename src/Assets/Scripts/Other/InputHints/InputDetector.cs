/*
 * A detector that survives scene loads, picks which InputIcons set to show for the last paired
 * device, and broadcasts that choice. Awake adds a PlayerInput that uses actions and the "Main"
 * map, hooks InputUser.onChange, and sets the static initialized flag that InputDetectorCreator
 * checks. All shared state lives in statics (current, inputType, UpdateButtonIcon), so hint
 * displays can read or subscribe without holding a reference to the detector.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;

public class InputDetector : MonoBehaviour
{
    public delegate void MyDelegate(InputIcons pack);
    public static MyDelegate UpdateButtonIcon;
    public static bool initialized = false;
    public static InputIcons current = null;
    public static InputType inputType = InputType.keyboard;

    [Header("•Icon Layout")]
    [SerializeField] private InputIcons dualshock;
    [SerializeField] private InputIcons keyboard;
    [SerializeField] private InputIcons switchPro;
    [SerializeField] private InputIcons xbox;

    [Header("Input Action")]
    [SerializeField] private InputActionAsset actions;

    private PlayerInput playerInput;

    private void Awake()
    {
        // Keeps a set chosen earlier; before any device is paired, keyboard icons are the
        // fallback.
        if (current == null)
            current = keyboard;

        SetupPlayerInput();

        InputUser.onChange += OnInputChange;

        DontDestroyOnLoad(gameObject);
        initialized = true;
    }

    void SetupPlayerInput()
    {
        playerInput = gameObject.AddComponent<PlayerInput>();

        playerInput.actions = actions;
        playerInput.notificationBehavior = PlayerNotifications.InvokeUnityEvents;
        playerInput.defaultActionMap = "Main";
    }

    void OnInputChange(InputUser user, InputUserChange change, InputDevice device)
    {
        if (change == InputUserChange.DevicePaired)
        {
            // Gamepad is assumed first; only the keyboard branches switch it back.
            inputType = InputType.gamepad;
            switch (device.layout)
            {
                case "XInputControllerWindows":
                    current = xbox;
                    break;
                case "Keyboard":
                    current = keyboard;
                    inputType = InputType.keyboard;
                    break;
                case "DualShock4GamepadHID":
                    current = dualshock;
                    break;
                case "SwitchProControllerHID":
                    current = switchPro;
                    break;
                default:
                    // Unlisted gamepads reuse the Xbox icons; any other unlisted device gets
                    // keyboard icons.
                    if (device is Gamepad)
                    {
                        current = xbox;
                    }
                    else
                    {
                        current = keyboard;
                        inputType = InputType.keyboard;
                    }
                    break;
            }

            // This fires only on pairing, so subscribers get no call until a device pairs.
            if (UpdateButtonIcon != null)
                UpdateButtonIcon(current);
        }
    }

}
