/*
 * Per-surface friction that SeventhController adopts when a character becomes grounded on it.
 */
using UnityEngine;

public class SurfaceFriction : MonoBehaviour
{
    public float friction = 1f;
}
