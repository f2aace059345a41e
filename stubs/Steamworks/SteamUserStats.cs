// Stand-in for Facepunch.Steamworks stats, for HelperTools' achievement calls: values are kept in memory and logged, nothing is sent.
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public static class SteamUserStats
    {
        private static readonly Dictionary<string, int> stats = new Dictionary<string, int>();

        public static bool SetStat(string name, int value)
        {
            stats[name] = value;
            Debug.Log("Steam: stat " + name + " = " + value + " (not sent)");
            return true;
        }

        public static int GetStatInt(string name) => stats.TryGetValue(name, out int value) ? value : 0;

        public static bool StoreStats() => true;
    }
}
