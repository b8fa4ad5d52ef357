// Stand-in for UnityEngine's Time: advanced by PlayerLoop.RunFrame.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; private set; }

        /// <summary>The unscaled time of the frames played: the player's clock, whatever the time scale.</summary>
        public static float realtimeSinceStartup { get; private set; }

        internal static void Advance(float unscaledDelta)
        {
            frameCount++;
            unscaledDeltaTime = unscaledDelta;
            realtimeSinceStartup += unscaledDelta;
            deltaTime = unscaledDelta * timeScale;
            time += deltaTime;
        }
    }
}
