// Stand-in for Unity's Post Processing Stack v1 (UnityEngine.PostProcessing): the profile keeps its depth of field
// settings; no image effect is rendered.
namespace UnityEngine.PostProcessing
{
    public class PostProcessingProfile : ScriptableObject
    {
        public DepthOfFieldModel depthOfField = new DepthOfFieldModel();
    }

    [System.Serializable]
    public class DepthOfFieldModel
    {
        Settings m_Settings = Settings.defaultSettings;

        // A struct, as in v1: change a copy and assign it back.
        public Settings settings
        {
            get => m_Settings;
            set => m_Settings = value;
        }

        public struct Settings
        {
            public float focusDistance;

            public static Settings defaultSettings => new Settings { focusDistance = 10f };
        }
    }
}
