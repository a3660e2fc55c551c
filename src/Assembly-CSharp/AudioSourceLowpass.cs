/*
 * Serializable pair of low-pass settings, defaulting to resonance 1 and cutoff frequency 22000.
 */
using UnityEngine;

[System.Serializable]
public class LowpassSet
{
    public float resonance = 1f;
    public float cutoffFreq = 22000f;
}
