// Stand-in for Unity's Input System package (UnityEngine.InputSystem and .Users): actions with their callbacks and
// phases, the keyboard's text input, the mouse, gamepads with their motors, device pairing notices, PlayerInput. No
// devices are read: the host's part drives the controls through the stand-in-only members marked below.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled
    }

    public class InputAction
    {
        // The value each control (binding path) holds now, shared by every action bound to it.
        static readonly Dictionary<string, object> controlValues = new Dictionary<string, object>();
        static readonly List<WeakReference<InputAction>> actions = new List<WeakReference<InputAction>>();

        readonly string bindingPath;
        InputActionPhase m_Phase = InputActionPhase.Disabled;
        int performedFrame = -1;
        bool performedOutsideFrame;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        // Host.Reset: every control released, every action as newly made (disabled, no callbacks).
        static InputAction()
        {
            Host.onReset += () =>
            {
                controlValues.Clear();
                foreach (var reference in actions)
                {
                    if (!reference.TryGetTarget(out InputAction action))
                        continue;
                    action.m_Phase = InputActionPhase.Disabled;
                    action.performedFrame = -1;
                    action.started = action.performed = action.canceled = null;
                }
            };
        }

        public InputAction(string name = null, string binding = null)
        {
            this.name = name;
            // An action without a binding has a control of its own.
            bindingPath = binding ?? "<Action>/" + Guid.NewGuid();
            actions.Add(new WeakReference<InputAction>(this));
        }

        public string name { get; }

        public bool enabled => m_Phase != InputActionPhase.Disabled;

        public InputActionPhase phase => m_Phase;

        // True in the frame in which the action was performed; a control changed between two frames counts for the
        // frame that follows, as the real system processes its input at the start of a frame.
        public bool triggered
        {
            get
            {
                if (!enabled || performedFrame < 0)
                    return false;
                int frame = Time.frameCount;
                return performedFrame == frame || (performedOutsideFrame && performedFrame + 1 == frame);
            }
        }

        public void Enable()
        {
            if (m_Phase == InputActionPhase.Disabled)
                m_Phase = InputActionPhase.Waiting;
        }

        public void Disable()
        {
            if (m_Phase == InputActionPhase.Disabled)
                return;
            if (m_Phase != InputActionPhase.Waiting)
                Raise(InputActionPhase.Canceled, canceled);
            m_Phase = InputActionPhase.Disabled;
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            // A value of another type gives default here; the Input System throws
            // InvalidOperationException when TValue does not match the control.
            if (enabled && controlValues.TryGetValue(bindingPath, out object value) && value is TValue v)
                return v;
            return default;
        }

        // Stand-in only: the host's part presses the action's button (value 1).
        public void Press() => SetControl(1f);

        // Stand-in only: the host's part releases the action's button or stick (value back to its default).
        public void Release() => SetControl(null);

        // Stand-in only: the host's part moves the action's stick; Vector2.zero releases it.
        public void Set(Vector2 value) => SetControl(value == Vector2.zero ? null : value);

        void SetControl(object value)
        {
            controlValues.TryGetValue(bindingPath, out object old);
            if (Equals(old, value))
                return;
            if (value == null)
                controlValues.Remove(bindingPath);
            else
                controlValues[bindingPath] = value;

            actions.RemoveAll(r => !r.TryGetTarget(out _));
            foreach (var reference in actions.ToArray())
            {
                if (reference.TryGetTarget(out InputAction action) && action.bindingPath == bindingPath)
                    action.OnControlChanged(value != null);
            }
        }

        void OnControlChanged(bool actuated)
        {
            if (!enabled)
                return;
            if (actuated)
            {
                if (m_Phase == InputActionPhase.Waiting)
                {
                    Raise(InputActionPhase.Started, started);
                    if (!enabled)
                        return;
                }
                performedFrame = Time.frameCount;
                performedOutsideFrame = !Host.inFrame;
                Raise(InputActionPhase.Performed, performed);
                // While the control stays actuated the action stays in progress.
                if (m_Phase == InputActionPhase.Performed)
                    m_Phase = InputActionPhase.Started;
            }
            else if (m_Phase != InputActionPhase.Waiting)
            {
                Raise(InputActionPhase.Canceled, canceled);
                if (m_Phase == InputActionPhase.Canceled)
                    m_Phase = InputActionPhase.Waiting;
            }
        }

        void Raise(InputActionPhase newPhase, Action<CallbackContext> callbacks)
        {
            m_Phase = newPhase;
            callbacks?.Invoke(new CallbackContext(this, newPhase));
        }

        public struct CallbackContext
        {
            readonly InputActionPhase m_Phase;

            internal CallbackContext(InputAction action, InputActionPhase phase)
            {
                this.action = action;
                m_Phase = phase;
            }

            public InputAction action { get; }
            public bool started => m_Phase == InputActionPhase.Started;
            public bool canceled => m_Phase == InputActionPhase.Canceled;
        }
    }

    public class InputActionAsset : ScriptableObject
    {
    }

    public class InputDevice
    {
        static int lastDeviceId;

        protected InputDevice(string layout)
        {
            this.layout = layout;
            name = layout;
            deviceId = ++lastDeviceId;
        }

        public string layout { get; }
        public string name { get; }
        public int deviceId { get; }
    }

    public class Keyboard : InputDevice
    {
        Keyboard() : base("Keyboard")
        {
            Host.onReset += () => onTextInput = null;
        }

        /// <summary>
        /// Always a keyboard here; the Input System gives null while no keyboard is connected.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        public event Action<char> onTextInput;

        // Stand-in only: the host's part types text, one onTextInput per character.
        public void Type(string text)
        {
            foreach (char c in text)
                onTextInput?.Invoke(c);
        }
    }

    public class Mouse : InputDevice
    {
        Mouse() : base("Mouse") { }

        /// <summary>
        /// Never null here, unlike the Input System with no mouse connected.
        /// </summary>
        public static Mouse current { get; } = new Mouse();
    }

    public class Gamepad : InputDevice
    {
        static readonly List<Gamepad> gamepads = new List<Gamepad>();

        Gamepad(string layout) : base(layout) { }

        // Host.Reset: no gamepad plugged in.
        static Gamepad()
        {
            Host.onReset += () =>
            {
                gamepads.Clear();
                current = null;
            };
        }

        public static Gamepad current { get; private set; }
        public static IReadOnlyList<Gamepad> all => gamepads;

        // Stand-in only: what SetMotorSpeeds last asked for.
        public float lowFrequencyMotorSpeed { get; private set; }
        public float highFrequencyMotorSpeed { get; private set; }

        public void SetMotorSpeeds(float lowFrequency, float highFrequency)
        {
            lowFrequencyMotorSpeed = lowFrequency;
            highFrequencyMotorSpeed = highFrequency;
        }

        public void ResetHaptics() => SetMotorSpeeds(0f, 0f);

        // Stand-in only: the host's part plugs in a gamepad of the given layout (e.g. "DualShock4GamepadHID"),
        // which becomes Gamepad.current.
        public static Gamepad Connect(string layout = "Gamepad")
        {
            var gamepad = new Gamepad(layout);
            gamepads.Add(gamepad);
            current = gamepad;
            return gamepad;
        }
    }

    public enum PlayerNotifications
    {
        SendMessages,
        BroadcastMessages,
        InvokeUnityEvents,
        InvokeCSharpEvents
    }

    /// <summary>
    /// Only holds these settings; unlike the Input System's PlayerInput, it enables no actions and
    /// sends no notifications.
    /// </summary>
    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions { get; set; }
        public PlayerNotifications notificationBehavior { get; set; }
        public string defaultActionMap { get; set; }
    }
}

namespace UnityEngine.InputSystem.Users
{
    public enum InputUserChange
    {
        DevicePaired,
        ControlsChanged
    }

    public struct InputUser
    {
        public static event Action<InputUser, InputUserChange, InputDevice> onChange;

        static InputUser()
        {
            Host.onReset += () => onChange = null;
        }

        // Stand-in only: the host's part reports a change of the player's devices (e.g. a gamepad paired).
        public static void NotifyChange(InputUserChange change, InputDevice device)
        {
            // The user passed is always default here, not the user the devices belong to.
            onChange?.Invoke(default, change, device);
        }
    }
}
