/// <summary>
/// Input device kinds: keyboard is 0 and gamepad is 1.
/// </summary>
public enum InputType { keyboard, gamepad }
