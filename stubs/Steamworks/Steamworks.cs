// Stand-in for Steamworks.NET (Steamworks, SteamManager): a platform service that keeps the achievements it is told and owns nothing.
using System.Collections.Generic;

public static class SteamManager
{
    /// <summary>False until a caller (the start or a test) says the Steam client is up.</summary>
    public static bool Initialized { get; set; }
}

namespace Steamworks
{
    public static class SteamUserStats
    {
        private static readonly HashSet<string> achieved = new HashSet<string>();

        public static bool RequestCurrentStats() => SteamManager.Initialized;

        public static bool SetAchievement(string name)
        {
            if (SteamManager.Initialized) achieved.Add(name);
            return SteamManager.Initialized;
        }

        public static bool GetAchievement(string name, out bool achieved)
        {
            achieved = SteamManager.Initialized && SteamUserStats.achieved.Contains(name);
            return SteamManager.Initialized;
        }

        public static bool StoreStats() => SteamManager.Initialized;
    }
}
