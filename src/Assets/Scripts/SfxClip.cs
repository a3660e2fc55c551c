/*
 * A serializable audio clip with its playback volume, 1 by default.
 */
using UnityEngine;

[System.Serializable]
public class SfxClip
{
    public AudioClip clip;
    public float volume = 1f;
}
