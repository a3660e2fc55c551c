/*
 * Asset holding one sprite per input hint for gamepad and one for keyboard, created from the
 * Create menu as "Input Icons Pack". Each field is set in the Inspector and drawn with the
 * LargeSprite attribute.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "InputIconsPack", menuName = "Input Icons Pack")]
public class ControllerIconsPack : ScriptableObject
{
    [Header("Gamepad Icons")]
    [LargeSprite]
    public Sprite gamepad_actionButton;
    [LargeSprite]
    public Sprite gamepad_jumpButton;
    [LargeSprite]
    public Sprite gamepad_backButton;
    [LargeSprite]
    public Sprite gamepad_hudButton;
    [LargeSprite]
    public Sprite gamepad_escapeButton;
    [LargeSprite]
    public Sprite gamepad_startButton;
    [LargeSprite]
    public Sprite gamepad_move;


    [Header("Keyboard Icons")]
    [LargeSprite]
    public Sprite keyboard_actionButton;
    [LargeSprite]
    public Sprite keyboard_jumpButton;
    [LargeSprite]
    public Sprite keyboard_backButton;
    [LargeSprite]
    public Sprite keyboard_hudButton;
    [LargeSprite]
    public Sprite keyboard_escapeButton;
    [LargeSprite]
    public Sprite keyboard_startButton;
    [LargeSprite]
    public Sprite keyboard_move;


}
