using System;


/// <summary>Used to store info about the friends' online state and in which room they are.</summary>
public class FriendInfo
{
    /// <summary>
    /// Kept as an alias that returns UserId.
    /// </summary>
    [Obsolete("Use UserId.")]
    public string Name { get { return this.UserId; } }
    public string UserId { get; protected internal set; }
    public bool IsOnline { get; protected internal set; }
    public string Room { get; protected internal set; }
    /// <summary>
    /// Needs both online and a non-empty Room; online without a room counts as "on master".
    /// </summary>
    public bool IsInRoom { get { return this.IsOnline && !String.IsNullOrEmpty(this.Room); } }

    public override string ToString()
    {
        return string.Format("{0}\t is: {1}", this.UserId, this.IsOnline ? (this.IsInRoom ? "playing" : "on master") : "offline");
    }
}
