// Stand-in for Facepunch.Steamworks stats and achievements, for HelperTools' achievement calls: values and unlocked names are kept in memory and logged, nothing is sent.
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
        internal static readonly HashSet<string> unlocked = new HashSet<string>();

        public static IEnumerable<string> UnlockedAchievements => unlocked;

        public static bool SetStat(string name, int value)
        {
            stats[name] = value;
            Debug.Log("Steam: stat " + name + " = " + value + " (not sent)");
            return true;
        }

        public static int GetStatInt(string name) => stats.TryGetValue(name, out int value) ? value : 0;

        public static bool StoreStats() => true;
    }

    public struct Achievement
    {
        public readonly string Identifier;

        public Achievement(string name) => Identifier = name;

        public bool State => SteamUserStats.unlocked.Contains(Identifier);

        public bool Trigger()
        {
            if (SteamUserStats.unlocked.Add(Identifier)) Debug.Log("Steam: achievement " + Identifier + " unlocked (not sent)");
            return true;
        }
    }
}
