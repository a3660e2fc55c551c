// Stand-in for Unity's audio mixer assets (UnityEngine.Audio): a snapshot is an asset the game holds references to;
// no sound is mixed.
namespace UnityEngine.Audio
{
    public class AudioMixerSnapshot : Object
    {
    }
}
