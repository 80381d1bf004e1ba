// Stand-in for Facepunch.Steamworks: a signed-in Steam client (user from the USER variable) whose achievements and stats are kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Facepunch.Steamworks
{
    public static class Config
    {
        internal static string platform;
        public static void ForUnity(string platformName) => platform = platformName;
    }

    public class BaseSteamworks : IDisposable
    {
        public bool IsValid { get; protected set; }

        /// <summary>Runs pending callbacks; the in-memory client has none waiting.</summary>
        public void Update() { }

        public virtual void Dispose() => IsValid = false;
    }

    public class Client : BaseSteamworks
    {
        public static Client Instance { get; private set; }

        public ulong SteamId { get; }
        public string Username { get; }
        public Friends Friends { get; } = new Friends();
        public Auth Auth { get; }
        public Achievements Achievements { get; } = new Achievements();
        public Stats Stats { get; } = new Stats();

        public Client(uint appId)
        {
            Instance?.Dispose();
            Username = SteamBackend.UserName;
            SteamId = SteamBackend.SteamIdOf(Username);
            Auth = new Auth(this);
            IsValid = true;
            Instance = this;
        }

        public override void Dispose()
        {
            base.Dispose();
            if (Instance == this) Instance = null;
        }
    }

    public class SteamFriend { }

    public class Friends
    {
        /// <summary>Nobody: the stand-in's user has no Steam friends.</summary>
        public IEnumerable<SteamFriend> AllFriends => Enumerable.Empty<SteamFriend>();
    }

    public class Auth
    {
        readonly Client client;
        internal Auth(Client c) => client = c;

        public class Ticket
        {
            public byte[] Data { get; internal set; }
        }

        /// <summary>A fresh ticket; a service redeems it for this user's SteamId.</summary>
        public Ticket GetAuthSessionTicket() => SteamBackend.Issue(client);
    }

    public class Achievement
    {
        public string Id { get; internal set; }
        public bool State { get; internal set; }
    }

    public class Achievements
    {
        /// <summary>The achievements the game has asked about so far.</summary>
        public Achievement[] All => SteamBackend.achievements.Values.ToArray();

        public Achievement Find(string identifier) => SteamBackend.GetAchievement(identifier);

        public bool Trigger(string identifier, bool apply = true)
        {
            Achievement a = SteamBackend.GetAchievement(identifier);
            a.State = true;
            return true;
        }
    }

    public class Stats
    {
        /// <summary>Fetches the stored stats; in memory they are already here.</summary>
        public void UpdateStats() { }

        public int GetInt(string name) => SteamBackend.stats.TryGetValue(name, out int v) ? v : 0;

        public bool Set(string name, int value, bool store = true)
        {
            SteamBackend.stats[name] = value;
            return true;
        }

        public bool Add(string name, int amount = 1, bool store = true) => Set(name, GetInt(name) + amount, store);

        public bool ResetAll(bool includeAchievements)
        {
            SteamBackend.stats.Clear();
            if (includeAchievements)
                foreach (Achievement a in SteamBackend.achievements.Values) a.State = false;
            return true;
        }
    }

    /// <summary>Steam's side: the user, stats, achievements and issued tickets, kept for the process.</summary>
    internal static class SteamBackend
    {
        internal static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
        internal static readonly Dictionary<string, Achievement> achievements = new Dictionary<string, Achievement>();
        static readonly Dictionary<string, Client> tickets = new Dictionary<string, Client>();
        static readonly Random random = new Random();

        // A fresh engine (EngineHost.Reset) starts from a fresh Steam account state.
        static SteamBackend() => UnityEngine.EngineHost.onReset += () => { stats.Clear(); achievements.Clear(); tickets.Clear(); };

        internal static string UserName => Environment.GetEnvironmentVariable("USER") ?? Environment.UserName;

        // SteamID64 of an individual account: the base plus a 32-bit account number (here derived from the name).
        internal static ulong SteamIdOf(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name ?? "") hash = (hash ^ c) * 16777619;
            return 76561197960265728UL + hash;
        }

        internal static Achievement GetAchievement(string id)
        {
            if (!achievements.TryGetValue(id, out Achievement a)) achievements[id] = a = new Achievement { Id = id };
            return a;
        }

        internal static Auth.Ticket Issue(Client client)
        {
            var data = new byte[20];
            lock (random) random.NextBytes(data);
            BitConverter.GetBytes(client.SteamId).CopyTo(data, 0);
            tickets[Hex(data)] = client;
            return new Auth.Ticket { Data = data };
        }

        /// <summary>Validates a ticket given as hex (as a web service would), telling whose it is.</summary>
        internal static bool Redeem(string hexTicket, out ulong steamId, out string userName)
        {
            steamId = 0;
            userName = null;
            if (string.IsNullOrEmpty(hexTicket) || !tickets.TryGetValue(hexTicket.ToLowerInvariant(), out Client c)) return false;
            steamId = c.SteamId;
            userName = c.Username;
            return true;
        }

        static string Hex(byte[] data) => string.Concat(data.Select(b => b.ToString("x2")));
    }
}
