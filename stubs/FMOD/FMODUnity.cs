// Stand-in for FMODUnity (RuntimeManager, RuntimeUtils) plus AudioHost, a stand-in-only record of what was played (cleared by EngineHost.Reset).
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public static partial class RuntimeManager
    {
        internal static readonly Dictionary<string, EventDescription> descriptions = new Dictionary<string, EventDescription>();
        internal static readonly Dictionary<string, Bus> buses = new Dictionary<string, Bus>();

        static RuntimeManager() { EngineHost.onReset += AudioHost.Clear; }

        internal static EventDescription Description(string path)
        {
            if (!descriptions.TryGetValue(path, out EventDescription d))
            {
                d = new EventDescription(path);
                descriptions[path] = d;
            }
            return d;
        }

        /// <summary>Fires and forgets an event; recorded in AudioHost.OneShots.</summary>
        public static void PlayOneShot(string path, Vector3 position = default(Vector3))
        {
            AudioHost.oneShots.Add((path, position));
        }

        /// <summary>A new, stopped instance of the event; recorded in AudioHost.Instances.</summary>
        public static EventInstance CreateInstance(string path)
        {
            EventInstance instance = new EventInstance(Description(path));
            AudioHost.instances.Add((path, instance));
            return instance;
        }

        /// <summary>The bus of that path (the same object each time).</summary>
        public static Bus GetBus(string path)
        {
            if (!buses.TryGetValue(path, out Bus bus))
            {
                bus = new Bus();
                buses[path] = bus;
            }
            return bus;
        }
    }

    public static partial class RuntimeUtils
    {
        public static ATTRIBUTES_3D To3DAttributes(Vector3 position)
        {
            ATTRIBUTES_3D a = new ATTRIBUTES_3D();
            a.position = new VECTOR { x = position.x, y = position.y, z = position.z };
            a.forward = new VECTOR { z = 1f };
            a.up = new VECTOR { y = 1f };
            return a;
        }
    }

    /// <summary>Stand-in only: what the game played, for the host and tests to read. Clear() forgets it and the buses.</summary>
    public static class AudioHost
    {
        internal static readonly List<(string path, Vector3 position)> oneShots = new List<(string path, Vector3 position)>();
        internal static readonly List<(string path, EventInstance instance)> instances = new List<(string path, EventInstance instance)>();

        public static IReadOnlyList<(string path, Vector3 position)> OneShots { get { return oneShots; } }
        public static IReadOnlyList<(string path, EventInstance instance)> Instances { get { return instances; } }

        public static void Clear()
        {
            oneShots.Clear();
            instances.Clear();
            RuntimeManager.buses.Clear();
        }
    }
}
