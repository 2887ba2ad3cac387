// Stand-in for Unity's UnityEngine: Time (fixed 1/60 s frames scaled by timeScale).
namespace UnityEngine
{
    public sealed class Time
    {
        internal static float s_time;
        internal static float s_timeScale = 1f;
        internal static float s_deltaTime = 1f / 60f;

        public static float deltaTime { get { return s_deltaTime; } }

        public static float smoothDeltaTime { get { return s_deltaTime; } }

        public static float time { get { return s_time; } }

        public static float timeScale
        {
            get { return s_timeScale; }
            // Values below 0.0001, zero included, become 0.0001; Unity accepts zero.
            set { s_timeScale = value > 0.0001f ? value : 0.0001f; }
        }
    }
}
