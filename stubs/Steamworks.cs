// Stand-in for Steamworks.NET and its SteamManager script: the Steam client is not rebuilt; the
// stand-in counts as initialized and keeps achievements for the run, printing a line for each one set.
using System;
using System.Collections.Generic;

public static class SteamManager
{
    public static bool Initialized => true;
}

namespace Steamworks
{
    public static class SteamUserStats
    {
        static readonly HashSet<string> achieved = new HashSet<string>();

        public static bool GetAchievement(string name, out bool achievedAlready)
        {
            achievedAlready = achieved.Contains(name);
            return true;
        }

        public static bool SetAchievement(string name)
        {
            achieved.Add(name);
            Console.WriteLine("achievement set: " + name);
            return true;
        }
    }
}
