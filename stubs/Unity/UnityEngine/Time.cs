// Stand-in for UnityEngine's Time: advanced by PlayerLoop.RunFrame.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();

        public static float time { get; private set; }

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void Advance(float unscaledDelta)
        {
            frameCount++;
            unscaledDeltaTime = unscaledDelta;
            deltaTime = unscaledDelta * timeScale;
            time += deltaTime;
        }
    }
}
