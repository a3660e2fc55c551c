// Stand-in for UnityEngine's AudioSource and AudioClip: AudioSource keeps what was played; no sound is made.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        // Stand-in only: every PlayOneShot call, in order (clip, volume scale).
        [NonSerialized] public readonly List<(AudioClip clip, float volumeScale)> oneShots = new List<(AudioClip, float)>();

        public void PlayOneShot(AudioClip clip, float volumeScale) { oneShots.Add((clip, volumeScale)); }
    }
}
