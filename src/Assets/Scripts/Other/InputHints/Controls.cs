/*
 * Declares seven gamepad input actions, one for each stick or button, inside one "Main" group.
 * Reading Main builds a new MainActions view over the same Controls each time. So every read hands
 * back the very same InputAction objects, and a value set through one read is seen through any
 * other. Enable and Disable go through Main, which switches all seven actions together.
 */
using UnityEngine.InputSystem;

// The input actions of the game's input asset: one action map, "Main", bound to the gamepad.
public class Controls
{
    // Main
    private readonly InputAction m_Main_Move = new InputAction("Move", binding: "<Gamepad>/leftStick");
    private readonly InputAction m_Main_AButton = new InputAction("AButton", binding: "<Gamepad>/buttonSouth");
    private readonly InputAction m_Main_BButton = new InputAction("BButton", binding: "<Gamepad>/buttonEast");
    private readonly InputAction m_Main_XButton = new InputAction("XButton", binding: "<Gamepad>/buttonWest");
    private readonly InputAction m_Main_YButton = new InputAction("YButton", binding: "<Gamepad>/buttonNorth");
    private readonly InputAction m_Main_Start = new InputAction("Start", binding: "<Gamepad>/start");
    private readonly InputAction m_Main_Back = new InputAction("Back", binding: "<Gamepad>/select");

    public void Enable()
    {
        Main.Enable();
    }

    public void Disable()
    {
        Main.Disable();
    }

    public struct MainActions
    {
        private Controls m_Wrapper;
        public MainActions(Controls wrapper) { m_Wrapper = wrapper; }
        public InputAction Move => m_Wrapper.m_Main_Move;
        public InputAction AButton => m_Wrapper.m_Main_AButton;
        public InputAction BButton => m_Wrapper.m_Main_BButton;
        public InputAction XButton => m_Wrapper.m_Main_XButton;
        public InputAction YButton => m_Wrapper.m_Main_YButton;
        public InputAction Start => m_Wrapper.m_Main_Start;
        public InputAction Back => m_Wrapper.m_Main_Back;
        /// <summary>
        /// Builds a new array on every call. It lists all seven actions, so Enable and Disable
        /// cover each one.
        /// </summary>
        private InputAction[] Get() => new[] { Move, AButton, BButton, XButton, YButton, Start, Back };
        public void Enable() { foreach (var action in Get()) action.Enable(); }
        public void Disable() { foreach (var action in Get()) action.Disable(); }
    }
    /// <summary>
    /// A new struct on each read, but all of them share this object's action fields.
    /// </summary>
    public MainActions Main => new MainActions(this);
}
