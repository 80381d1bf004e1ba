// Stand-in for the ExitGames Photon client types: Hashtable, the LoadBalancing error codes, the gizmo type enum.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's property table: a dictionary whose indexer answers null for a missing key.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }
        internal Hashtable(IDictionary<object, object> from) : base(from) { }

        public new object this[object key]
        {
            get { object v; return TryGetValue(key, out v) ? v : null; }
            set { base[key] = value; }
        }
    }
}

namespace ExitGames.Client.Photon.LoadBalancing
{
    /// <summary>Operation return codes the in-process server answers a failed create or join with.</summary>
    public static class ErrorCode
    {
        public const short GameDoesNotExist = 32758;
        public const short GameClosed = 32764;
        public const short GameFull = 32765;
        public const short GameIdAlreadyExists = 32766;
    }
}

namespace ExitGames.Client.GUI
{
    public enum GizmoType { WireSphere, Sphere, WireCube, Cube }
}
