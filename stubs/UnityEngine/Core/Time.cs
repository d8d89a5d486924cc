// Part of the engine stand-in (UnityEngine): the frame clock, advanced by the engine loop.
namespace UnityEngine
{
    public static class Time
    {
        static float m_TimeScale = 1f;

        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        /// <summary>
        /// Here fixedTime is simply time, whereas in Unity it advances only in steps of
        /// fixedDeltaTime.
        /// </summary>
        public static float fixedTime => time;
        public static float timeSinceLevelLoad => time - levelLoadTime;
        public static int frameCount { get; internal set; }

        internal static float levelLoadTime;

        public static float timeScale
        {
            get => m_TimeScale;
            set => m_TimeScale = value < 0f ? 0f : value;
        }

        internal static void Reset()
        {
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            time = 0f;
            unscaledTime = 0f;
            frameCount = 0;
            levelLoadTime = 0f;
            m_TimeScale = 1f;
        }
    }
}
