/*
 * Defines an empty PropertyAttribute that marks fields for a custom inspector drawer.
 */
using UnityEngine;

public class LargeSprite : PropertyAttribute {}
