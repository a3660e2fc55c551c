// Stand-in for Unity's video player (UnityEngine.Video): VideoPlayer keeps its clip and whether it plays; no video is
// decoded or shown.
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
    }

    public class VideoPlayer : Behaviour
    {
        VideoClip m_Clip;
        [System.NonSerialized] bool m_IsPlaying;

        public VideoClip clip
        {
            get => m_Clip;
            set => m_Clip = value;
        }

        public bool isPlaying => m_IsPlaying;

        public void Play() => m_IsPlaying = true;

        public void Stop() => m_IsPlaying = false;
    }
}
