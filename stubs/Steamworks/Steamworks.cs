// Stand-in for Facepunch.Steamworks: the Steam client (SteamClient) and achievements (Steamworks.Data.Achievement),
// kept in memory for the life of the process (a new start through Engine.Reset begins with a fresh client).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Steamworks
{
    public static class SteamClient
    {
        internal static readonly HashSet<string> unlocked = new HashSet<string>();
        public static bool IsValid { get; private set; }
        public static string Name => IsValid ? "Steam User" : null;

        static SteamClient() { Engine.OnReset += () => { IsValid = false; unlocked.Clear(); }; }

        /// <summary>Always succeeds: the stand-in client is always running.</summary>
        public static void Init(uint appid, bool asyncCallbacks = true) { IsValid = true; }
        public static void RunCallbacks() { }
        public static void Shutdown() { IsValid = false; }

        internal static void Require()
        {
            if (!IsValid) throw new InvalidOperationException("Steam is not initialized (SteamClient.Init was not called)");
        }
    }
}

namespace Steamworks.Data
{
    /// <summary>An achievement of the running app, looked up by its API name. Reading or changing it throws
    /// when the Steam client is not initialized.</summary>
    public struct Achievement
    {
        readonly string id;
        public Achievement(string name) { id = name; }
        public bool State { get { SteamClient.Require(); return SteamClient.unlocked.Contains(id); } }
        public bool Trigger(bool apply = true) { SteamClient.Require(); SteamClient.unlocked.Add(id); return true; }
        public bool Clear() { SteamClient.Require(); SteamClient.unlocked.Remove(id); return true; }
    }
}

namespace Facepunch.Steamworks
{
    /// <summary>src only imports this namespace (TreasureRoom.cs); nothing in it is used.</summary>
    public static class FacepunchSteamworksNamespace { }
}
