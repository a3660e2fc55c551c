// Stand-in for UnityEngine.Time: the clock that Host advances each frame and each fixed step.
namespace UnityEngine
{
    public static class Time
    {
        internal static double m_time;
        internal static double m_unscaledTime;
        internal static double m_fixedTime;
        internal static double m_levelLoadTime;
        internal static float m_deltaTime;
        internal static float m_unscaledDeltaTime;
        internal static int m_frameCount;
        // True while Host runs a fixed step: time and deltaTime then answer the fixed clock, as in Unity.
        internal static bool inFixedStep;

        public static float time { get { return (float)(inFixedStep ? m_fixedTime : m_time); } }

        public static float deltaTime { get { return inFixedStep ? fixedDeltaTime : m_deltaTime; } }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        /// <summary>
        /// Any value is kept here, unlike Unity, which rejects a time scale outside 0 to 100 with
        /// an error.
        /// </summary>
        public static float timeScale { get; set; } = 1f;

        public static float unscaledTime { get { return (float)m_unscaledTime; } }

        public static float unscaledDeltaTime { get { return m_unscaledDeltaTime; } }

        public static float timeSinceLevelLoad { get { return (float)((inFixedStep ? m_fixedTime : m_time) - m_levelLoadTime); } }

        public static int frameCount { get { return m_frameCount; } }

        // SceneManager calls this when a scene is loaded.
        internal static void ResetLevelLoadTime() { m_levelLoadTime = m_time; }

        internal static void Reset()
        {
            m_time = m_unscaledTime = m_fixedTime = m_levelLoadTime = 0;
            m_deltaTime = m_unscaledDeltaTime = 0f;
            m_frameCount = 0;
            inFixedStep = false;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
        }
    }
}
