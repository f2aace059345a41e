// Stand-in for UnityEngine.Time: game time advanced by the Engine frame loop (no wall clock).
namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }

        public static float time { get; internal set; }

        /// <summary>
        /// Internal here; Unity exposes public read-only properties.
        /// </summary>
        internal static float realtimeSinceStartup;

        internal static int frameCount;
    }
}
