// Stand-in for Facepunch.Steamworks: the store overlay request is logged, nothing is sent.
using UnityEngine;

namespace Steamworks
{
    public struct AppId
    {
        public uint Value;

        public static implicit operator AppId(uint value) => new AppId { Value = value };

        public override string ToString() => Value.ToString();
    }

    public static class SteamFriends
    {
        public static void OpenStoreOverlay(AppId id) => Debug.Log("Steam: open store overlay for app " + id + " (not sent)");
    }
}
