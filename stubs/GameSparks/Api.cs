// Stand-in for the GameSparks SDK's request and response types the game builds: each request is answered by the in-process service.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GameSparks.Core;
using UnityEngine;

namespace GameSparks.Api.Responses
{
    public class AuthenticationResponse : GSTypedResponse
    {
        public string UserId { get; internal set; }
        public string DisplayName { get; internal set; }
        public bool? NewPlayer { get; internal set; }
    }

    public class ChangeUserDetailsResponse : GSTypedResponse { }

    public class LogEventResponse : GSTypedResponse { }

    public class GetPropertyResponse : GSTypedResponse
    {
        public GSData Property { get; internal set; }
    }

    public class AccountDetailsResponse : GSTypedResponse
    {
        public class _Location
        {
            public string Country { get; internal set; }
        }
        public _Location Location { get; internal set; }
    }

    public class LeaderboardDataResponse : GSTypedResponse
    {
        public class _LeaderboardData : GSData
        {
            internal _LeaderboardData(IDictionary<string, object> values) : base(values) { }
            public string UserId => GetString("userId");
        }
        public List<_LeaderboardData> Data { get; internal set; }
    }

    public class AroundMeLeaderboardResponse : GSTypedResponse
    {
        public class _LeaderboardData : GSData
        {
            internal _LeaderboardData(IDictionary<string, object> values) : base(values) { }
            public string UserId => GetString("userId");
        }
        public List<_LeaderboardData> Data { get; internal set; }
    }
}

namespace GameSparks.Api.Requests
{
    using GameSparks.Api.Responses;

    public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
    {
        internal override bool RequiresSession => false;
        internal override bool Answer(AuthenticationResponse r, out string field, out string error)
        {
            field = error = null;
            bool created;
            var p = GSService.DeviceLogin(SystemInfo.deviceUniqueIdentifier, out created);
            r.UserId = p.id;
            r.DisplayName = p.displayName;
            r.NewPlayer = created;
            return true;
        }
    }

    public class SteamConnectRequest : GSTypedRequest<SteamConnectRequest, AuthenticationResponse>
    {
        string ticket;
        bool switchIfPossible, syncDisplayName;

        public SteamConnectRequest SetSessionTicket(string sessionTicket) { ticket = sessionTicket; return this; }
        public SteamConnectRequest SetSwitchIfPossible(bool value) { switchIfPossible = value; return this; }
        public SteamConnectRequest SetSyncDisplayName(bool value) { syncDisplayName = value; return this; }

        internal override bool RequiresSession => false;
        internal override bool Answer(AuthenticationResponse r, out string field, out string error)
        {
            bool created;
            var p = GSService.SteamLogin(ticket, switchIfPossible, syncDisplayName, out created, out field, out error);
            if (p == null) return false;
            r.UserId = p.id;
            r.DisplayName = p.displayName;
            r.NewPlayer = created;
            return true;
        }
    }

    public class ChangeUserDetailsRequest : GSTypedRequest<ChangeUserDetailsRequest, ChangeUserDetailsResponse>
    {
        string displayName;
        public ChangeUserDetailsRequest SetDisplayName(string name) { displayName = name; return this; }

        internal override bool Answer(ChangeUserDetailsResponse r, out string field, out string error)
        {
            field = error = null;
            if (displayName != null) GSService.session.displayName = displayName;
            return true;
        }
    }

    public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
    {
        string eventKey;
        readonly Dictionary<string, object> attributes = new Dictionary<string, object>();

        public LogEventRequest SetEventKey(string key) { eventKey = key; return this; }
        public LogEventRequest SetEventAttribute(string key, string value) { attributes[key] = value; return this; }
        public LogEventRequest SetEventAttribute(string key, long value) { attributes[key] = value; return this; }

        internal override bool Answer(LogEventResponse r, out string field, out string error)
        {
            field = error = null;
            if (string.IsNullOrEmpty(eventKey)) { field = "eventKey"; error = "REQUIRED"; return false; }
            GSService.LogEvent(GSService.session, eventKey, attributes);
            return true;
        }
    }

    public class GetPropertyRequest : GSTypedRequest<GetPropertyRequest, GetPropertyResponse>
    {
        string shortCode;
        public GetPropertyRequest SetPropertyShortCode(string code) { shortCode = code; return this; }

        internal override bool Answer(GetPropertyResponse r, out string field, out string error)
        {
            field = error = null;
            if (shortCode == null || !GSService.properties.TryGetValue(shortCode, out var value)) { field = "propertyShortCode"; error = "INVALID"; return false; }
            r.Property = new GSData(value);
            return true;
        }
    }

    public class AccountDetailsRequest : GSTypedRequest<AccountDetailsRequest, AccountDetailsResponse>
    {
        internal override bool Answer(AccountDetailsResponse r, out string field, out string error)
        {
            field = error = null;
            // Located as the SDK's server would, from where the request comes from: here, this machine's region.
            r.Location = new AccountDetailsResponse._Location { Country = RegionInfo.CurrentRegion.TwoLetterISORegionName };
            return true;
        }
    }

    public class LeaderboardDataRequest : GSTypedRequest<LeaderboardDataRequest, LeaderboardDataResponse>
    {
        string shortCode;
        long entryCount;
        public LeaderboardDataRequest SetLeaderboardShortCode(string code) { shortCode = code; return this; }
        public LeaderboardDataRequest SetEntryCount(long count) { entryCount = count; return this; }

        internal override bool Answer(LeaderboardDataResponse r, out string field, out string error)
        {
            field = error = null;
            if (entryCount <= 0) { field = "entryCount"; error = "REQUIRED"; return false; }
            var rows = GSService.Ranked(shortCode, out field, out error);
            if (rows == null) return false;
            r.Data = rows.Take((int)Math.Min(entryCount, int.MaxValue)).Select(d => new LeaderboardDataResponse._LeaderboardData(d)).ToList();
            return true;
        }
    }

    public class AroundMeLeaderboardRequest : GSTypedRequest<AroundMeLeaderboardRequest, AroundMeLeaderboardResponse>
    {
        string shortCode;
        long entryCount;
        public AroundMeLeaderboardRequest SetLeaderboardShortCode(string code) { shortCode = code; return this; }
        public AroundMeLeaderboardRequest SetEntryCount(long count) { entryCount = count; return this; }

        // The player's own entry with up to entryCount entries on each side of it; nothing if the player has no entry.
        internal override bool Answer(AroundMeLeaderboardResponse r, out string field, out string error)
        {
            field = error = null;
            if (entryCount <= 0) { field = "entryCount"; error = "REQUIRED"; return false; }
            var rows = GSService.Ranked(shortCode, out field, out error);
            if (rows == null) return false;
            int me = rows.FindIndex(d => (string)d["userId"] == GSService.session.id);
            int n = (int)Math.Min(entryCount, rows.Count);
            var around = me < 0 ? new List<Dictionary<string, object>>() : rows.Skip(Math.Max(0, me - n)).Take(me - Math.Max(0, me - n) + n + 1).ToList();
            r.Data = around.Select(d => new AroundMeLeaderboardResponse._LeaderboardData(d)).ToList();
            return true;
        }
    }
}
