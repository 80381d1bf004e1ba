// Stand-in for the GameSparks SDK core (GS, GSData, typed requests and responses): an in-process service answering on the next engine frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace GameSparks.Core
{
    public static class GS
    {
        static Action<bool> availableHandlers;

        /// <summary>Raised with true on the engine frame after the first subscription, when the service comes up.</summary>
        public static event Action<bool> GameSparksAvailable
        {
            add { availableHandlers += value; GSService.Start(); }
            remove { availableHandlers -= value; }
        }

        public static void ShutDown() => GSService.ShutDown();

        internal static void RaiseAvailable(bool available) => availableHandlers?.Invoke(available);
        internal static void ClearHandlers() => availableHandlers = null;
    }

    /// <summary>A JSON object as the SDK hands it out.</summary>
    public class GSData
    {
        internal readonly Dictionary<string, object> data;

        internal GSData(IDictionary<string, object> values)
        {
            data = values == null ? new Dictionary<string, object>() : new Dictionary<string, object>(values);
        }

        public IDictionary<string, object> JSONData => data;
        public string JSON => GSJson.Write(data);
        public string GetString(string name) => data.TryGetValue(name, out object v) ? v as string : null;
    }

    public abstract class GSTypedResponse
    {
        internal GSData errors;
        public bool HasErrors => errors != null;
        public GSData Errors => errors;
    }

    public abstract class GSTypedRequest<TRequest, TResponse> where TRequest : GSTypedRequest<TRequest, TResponse> where TResponse : GSTypedResponse, new()
    {
        /// <summary>The service answers on the next engine frame.</summary>
        public void Send(Action<TResponse> callback)
        {
            GSService.Enqueue(() =>
            {
                TResponse response;
                string field, error;
                if (!GSService.available) { response = new TResponse(); response.errors = GSService.Error("error", "timeout"); }
                else if (RequiresSession && GSService.session == null) { response = new TResponse(); response.errors = GSService.Error("authentication", "NOTAUTHORIZED"); }
                else
                {
                    response = new TResponse();
                    if (!Answer(response, out field, out error)) response.errors = GSService.Error(field, error);
                }
                callback?.Invoke(response);
            });
        }

        internal virtual bool RequiresSession => true;
        internal abstract bool Answer(TResponse response, out string errorField, out string error);
    }

    /// <summary>The pump that answers queued requests each frame.</summary>
    internal class GSInstance : UnityEngine.MonoBehaviour
    {
        void Update() => GSService.Pump();
    }

    internal static class GSJson
    {
        internal static string Write(object value)
        {
            var sb = new StringBuilder();
            Append(sb, value);
            return sb.ToString();
        }

        static void Append(StringBuilder sb, object v)
        {
            switch (v)
            {
                case null: sb.Append("null"); break;
                case string s:
                    sb.Append('"');
                    foreach (char c in s)
                    {
                        if (c == '"' || c == '\\') sb.Append('\\').Append(c);
                        else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                    }
                    sb.Append('"');
                    break;
                case bool b: sb.Append(b ? "true" : "false"); break;
                case IDictionary<string, object> d:
                    sb.Append('{');
                    bool first = true;
                    foreach (var kv in d)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        Append(sb, kv.Key);
                        sb.Append(':');
                        Append(sb, kv.Value);
                    }
                    sb.Append('}');
                    break;
                case IEnumerable e:
                    sb.Append('[');
                    bool f = true;
                    foreach (object o in e) { if (!f) sb.Append(','); f = false; Append(sb, o); }
                    sb.Append(']');
                    break;
                case IFormattable n: sb.Append(n.ToString(null, CultureInfo.InvariantCulture)); break;
                default: Append(sb, v.ToString()); break;
            }
        }
    }
}
