// Stand-in for Steamworks.NET (SteamUserStats): not the real Steam API. It keeps the achievements
// it was told to set.
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public static class SteamUserStats
    {
        static readonly HashSet<string> _achievements = new HashSet<string>();
        static SteamUserStats() { EngineLoop.Resetting += () => _achievements.Clear(); }

        public static bool SetAchievement(string name) { _achievements.Add(name); return true; }

        public static bool GetAchievement(string name, out bool achieved)
        {
            achieved = _achievements.Contains(name);
            return true;
        }
    }
}
