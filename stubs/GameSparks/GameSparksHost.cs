// Stand-in for the GameSparks backend (players, events, leaderboards, properties) and GameSparksHost, the host's handle on its configuration.
using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;
using UnityEngine;

/// <summary>
/// The host's handle on the in-process GameSparks service (stand-in only): what the real game set up in the
/// GameSparks portal — leaderboards fed by events, and properties.
/// </summary>
public static class GameSparksHost
{
    /// <summary>Sum: every number the event sends is added to the player's entry. Best: the entry is replaced when the
    /// event's sort value ranks better.</summary>
    public enum Aggregate { Sum, Best }

    /// <summary>Forgets players, events, boards, properties and subscribers; the service comes up again on the next subscription.
    /// EngineHost.Reset does it too.</summary>
    public static void Reset() => GSService.Reset();

    /// <summary>A leaderboard fed by LogEventRequests with that event key, ranked on sortAttribute. With a partition attribute,
    /// each value V of it has its own board "shortCode.partitionAttribute.V".</summary>
    public static void DefineLeaderboard(string shortCode, string eventKey, string sortAttribute, bool ascending, Aggregate aggregate, string partitionAttribute = null)
    {
        GSService.boards.RemoveAll(b => b.shortCode == shortCode);
        GSService.boards.Add(new GSService.Board { shortCode = shortCode, eventKey = eventKey, sortAttribute = sortAttribute, ascending = ascending, aggregate = aggregate, partitionAttribute = partitionAttribute });
    }

    /// <summary>A property GetPropertyRequest reads (a JSON object).</summary>
    public static void SetProperty(string shortCode, IDictionary<string, object> value) => GSService.properties[shortCode] = new Dictionary<string, object>(value);

    /// <summary>Another player (found or made by display name) logs an event, as a LogEventRequest would. Returns that player's id.</summary>
    public static string LogEventAs(string displayName, string eventKey, IDictionary<string, object> attributes)
    {
        var p = GSService.players.FirstOrDefault(x => x.displayName == displayName && x.deviceId == null && x.steamId == 0) ?? GSService.NewPlayer();
        p.displayName = displayName;
        GSService.LogEvent(p, eventKey, attributes.ToDictionary(kv => kv.Key, kv => GSService.Normalize(kv.Value)));
        return p.id;
    }
}

namespace GameSparks.Core
{
    internal static class GSService
    {
        internal class Player
        {
            internal string id, displayName, deviceId;
            internal ulong steamId;
            internal readonly Dictionary<string, Dictionary<string, object>> lastEvents = new Dictionary<string, Dictionary<string, object>>();
        }

        internal class Board
        {
            internal string shortCode, eventKey, sortAttribute, partitionAttribute;
            internal bool ascending;
            internal GameSparksHost.Aggregate aggregate;
        }

        class Entry
        {
            internal Player player;
            internal DateTime when;
            internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        }

        internal static readonly List<Player> players = new List<Player>();
        internal static readonly List<Board> boards = new List<Board>();
        internal static readonly Dictionary<string, Dictionary<string, object>> properties = new Dictionary<string, Dictionary<string, object>>();
        static readonly Dictionary<string, List<Entry>> entries = new Dictionary<string, List<Entry>>();
        static readonly List<Action> queue = new List<Action>();
        internal static Player session;
        internal static bool available, started;
        static GSInstance pump;
        static int idCounter;

        static GSService() => EngineHost.onReset += Reset;

        internal static void Reset()
        {
            players.Clear(); boards.Clear(); properties.Clear(); entries.Clear(); queue.Clear();
            session = null;
            available = started = false;
            GS.ClearHandlers();
        }

        internal static void Start()
        {
            if (started) return;
            started = true;
            Enqueue(() => { available = true; GS.RaiseAvailable(true); });
        }

        internal static void ShutDown()
        {
            available = false;
            started = false;
            session = null;
        }

        internal static void Enqueue(Action a)
        {
            if (pump == null)
            {
                var go = new GameObject("GameSparks");
                go.hideFlags = HideFlags.HideInHierarchy;
                UnityEngine.Object.DontDestroyOnLoad(go);
                pump = go.AddComponent<GSInstance>();
            }
            queue.Add(a);
        }

        internal static void Pump()
        {
            Action[] batch = queue.ToArray();
            queue.Clear();
            foreach (Action a in batch)
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        internal static GSData Error(string field, string error) => new GSData(new Dictionary<string, object> { { field ?? "error", error } });

        internal static Player NewPlayer()
        {
            // 24 hex digits, the form of the service's ids
            var p = new Player { id = (0x5a000000 + ++idCounter).ToString("x8") + Guid.NewGuid().ToString("N").Substring(0, 16) };
            players.Add(p);
            return p;
        }

        internal static Player DeviceLogin(string deviceId, out bool created)
        {
            Player p = players.FirstOrDefault(x => x.deviceId == deviceId);
            created = p == null;
            if (created) { p = NewPlayer(); p.deviceId = deviceId; }
            session = p;
            return p;
        }

        internal static Player SteamLogin(string ticket, bool switchIfPossible, bool syncDisplayName, out bool created, out string field, out string error)
        {
            created = false;
            field = error = null;
            if (!Facepunch.Steamworks.SteamBackend.Redeem(ticket, out ulong steamId, out string steamName))
            {
                field = "sessionTicket"; error = "NOTAUTHENTICATED";
                return null;
            }
            Player linked = players.FirstOrDefault(x => x.steamId == steamId);
            if (linked != null)
            {
                if (session != null && session != linked && !switchIfPossible) { field = "accessToken"; error = "ACCOUNT_ALREADY_LINKED"; return null; }
                session = linked;
            }
            else if (session != null) session.steamId = steamId;
            else { session = NewPlayer(); session.steamId = steamId; created = true; }
            if (syncDisplayName) session.displayName = steamName;
            return session;
        }

        internal static object Normalize(object v)
        {
            switch (v)
            {
                case int i: return (long)i;
                case short s: return (long)s;
                case byte b: return (long)b;
                case float f: return (double)f;
                default: return v;
            }
        }

        internal static void LogEvent(Player p, string eventKey, Dictionary<string, object> attributes)
        {
            var values = new Dictionary<string, object>(attributes);
            p.lastEvents[eventKey] = values;
            foreach (Board b in boards.Where(x => x.eventKey == eventKey))
            {
                string code = b.shortCode;
                if (b.partitionAttribute != null)
                {
                    if (!values.TryGetValue(b.partitionAttribute, out object part)) continue;
                    code += "." + b.partitionAttribute + "." + part;
                }
                if (!entries.TryGetValue(code, out var list)) entries[code] = list = new List<Entry>();
                Entry e = list.FirstOrDefault(x => x.player == p);
                bool fresh = e == null;
                if (fresh) { e = new Entry { player = p }; list.Add(e); }
                if (b.aggregate == GameSparksHost.Aggregate.Sum)
                {
                    foreach (var kv in values)
                    {
                        if (kv.Value is long add && e.values.TryGetValue(kv.Key, out object had) && had is long sum) e.values[kv.Key] = sum + add;
                        else if (kv.Value is double dadd && e.values.TryGetValue(kv.Key, out object dhad) && dhad is double dsum) e.values[kv.Key] = dsum + dadd;
                        else e.values[kv.Key] = kv.Value;
                    }
                    e.when = DateTime.UtcNow;
                }
                else if (fresh || Better(b, values, e.values))
                {
                    e.values.Clear();
                    foreach (var kv in values) e.values[kv.Key] = kv.Value;
                    e.when = DateTime.UtcNow;
                }
            }
        }

        static bool Better(Board b, Dictionary<string, object> now, Dictionary<string, object> had)
        {
            if (!now.TryGetValue(b.sortAttribute, out object n)) return false;
            if (!had.TryGetValue(b.sortAttribute, out object h)) return true;
            int c = Compare(n, h);
            return b.ascending ? c < 0 : c > 0;
        }

        static int Compare(object a, object b)
        {
            if (a is IConvertible && b is IConvertible && !(a is string) && !(b is string))
                return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
            return string.CompareOrdinal(a?.ToString(), b?.ToString());
        }

        // The board's entries, best first, each as the service's JSON: the stored values plus userId, userName, rank, when.
        internal static List<Dictionary<string, object>> Ranked(string shortCode, out string field, out string error)
        {
            field = error = null;
            Board board = boards.FirstOrDefault(b => b.partitionAttribute == null ? b.shortCode == shortCode
                : shortCode != null && shortCode.StartsWith(b.shortCode + "." + b.partitionAttribute + ".", StringComparison.Ordinal));
            if (board == null) { field = "leaderboardShortCode"; error = "INVALID"; return null; }
            entries.TryGetValue(shortCode, out var list);
            var ordered = (list ?? new List<Entry>()).Where(e => e.values.ContainsKey(board.sortAttribute)).ToList();
            ordered.Sort((x, y) =>
            {
                int c = Compare(x.values[board.sortAttribute], y.values[board.sortAttribute]);
                if (!board.ascending) c = -c;
                return c != 0 ? c : x.when.CompareTo(y.when);
            });
            var rows = new List<Dictionary<string, object>>();
            for (int i = 0; i < ordered.Count; i++)
            {
                var row = new Dictionary<string, object>(ordered[i].values)
                {
                    ["userId"] = ordered[i].player.id,
                    ["userName"] = ordered[i].player.displayName ?? "",
                    ["rank"] = (long)(i + 1),
                    ["when"] = ordered[i].when.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"),
                };
                rows.Add(row);
            }
            return rows;
        }
    }
}
