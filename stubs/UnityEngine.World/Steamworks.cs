// Stand-in for Facepunch.Steamworks (SteamClient, SteamUserStats, Steamworks.Data.Achievement): a plain
// replacement for the store's client, written from src/'s callers. No Steam client runs here, so Init
// fails as it does without one, unless a test says the client runs (StandInClientRunning).
using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks.Data;

namespace Steamworks
{
    public static class SteamClient
    {
        private static bool clientRunning;
        internal static readonly Dictionary<string, bool> unlocked = new Dictionary<string, bool>();

        static SteamClient() => UnityEngine.StandIn.OnReset += () => { clientRunning = IsValid = false; unlocked.Clear(); };

        public static bool IsValid { get; private set; }

        /// <summary>Stand-in hook: from now on a Steam client runs and offers these achievements.</summary>
        public static void StandInClientRunning(params Achievement[] achievements)
        {
            clientRunning = true;
            unlocked.Clear();
            foreach (Achievement a in achievements) unlocked[a.Identifier] = false;
        }

        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            if (IsValid) throw new Exception("Calling SteamClient.Init but is already initialized");
            if (!clientRunning) throw new Exception("SteamApi_Init failed: Steam is not running");
            IsValid = true;
        }

        public static void Shutdown() => IsValid = false;
    }

    public static class SteamUserStats
    {
        public static IEnumerable<Achievement> Achievements
            => SteamClient.IsValid ? SteamClient.unlocked.Keys.Select(id => new Achievement(id)).ToArray() : new Achievement[0];
    }
}

namespace Steamworks.Data
{
    public struct Achievement
    {
        /// <summary>An achievement of the store's list (for StandInClientRunning), locked at first.</summary>
        public Achievement(string identifier) { Identifier = identifier; }

        public string Identifier { get; }
        public bool State => SteamClient.unlocked.TryGetValue(Identifier ?? "", out bool s) && s;

        public bool Trigger(bool apply = true)
        {
            if (!SteamClient.IsValid || Identifier == null || !SteamClient.unlocked.ContainsKey(Identifier)) return false;
            SteamClient.unlocked[Identifier] = true;
            return true;
        }
    }
}
