/*
 * Asset of sprites for one controller layout, keyed by physical position: face buttons, shoulders,
 * triggers, start, select and move. InputDetector holds one such set per device family.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewInputIcons", menuName = "Input Icons")]
public class InputIcons : ScriptableObject
{
    [LargeSprite]
    public Sprite move;

    [LargeSprite]
    public Sprite northButton;

    [LargeSprite]
    public Sprite southButton;

    [LargeSprite]
    public Sprite eastButton;

    [LargeSprite]
    public Sprite westButton;

    [LargeSprite]
    public Sprite startButton;

    [LargeSprite]
    public Sprite selectButton;

    [LargeSprite]
    public Sprite leftShoulder;

    [LargeSprite]
    public Sprite rightShoulder;

    [LargeSprite]
    public Sprite leftTrigger;

    [LargeSprite]
    public Sprite rightTrigger;
}
