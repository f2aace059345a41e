// Stand-in for UnityEngine.Analytics.AnalyticsSessionInfo: an id for this run of the program.
using System;

namespace UnityEngine.Analytics
{
    public static class AnalyticsSessionInfo
    {
        public static long sessionId { get; } = DateTime.UtcNow.Ticks;
    }
}
