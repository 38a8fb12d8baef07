// Stand-in for XNA Framework 3.x: session types, found sessions, session events and join errors.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Only SystemLink exists in this stub. The XNA enum also has Local, PlayerMatch and Ranked.
    /// </summary>
    public enum NetworkSessionType
    {
        SystemLink = 1
    }

    public enum NetworkSessionEndReason
    {
        HostEndedSession = 1
    }

    /// <summary>
    /// This class holds nothing in this stub. In XNA it is an indexed set of nullable integer
    /// values.
    /// </summary>
    public class NetworkSessionProperties
    {
    }

    public sealed class AvailableNetworkSession
    {
        internal readonly HostedSession Hosted;
        internal readonly int MaxLocalGamers;

        internal AvailableNetworkSession(HostedSession hosted, int maxLocalGamers)
        {
            Hosted = hosted;
            MaxLocalGamers = maxLocalGamers;
        }
    }

    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions)
            : base(sessions)
        {
        }

        public void Dispose()
        {
        }
    }

    public class NetworkSessionJoinException : Exception
    {
        public NetworkSessionJoinException(string message)
            : base(message)
        {
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public GamerLeftEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class GameStartedEventArgs : EventArgs
    {
    }

    public class GameEndedEventArgs : EventArgs
    {
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        public NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
        {
            EndReason = endReason;
        }

        public NetworkSessionEndReason EndReason { get; private set; }
    }

    public class HostChangedEventArgs : EventArgs
    {
        public HostChangedEventArgs(NetworkGamer oldHost, NetworkGamer newHost)
        {
            OldHost = oldHost;
            NewHost = newHost;
        }

        public NetworkGamer OldHost { get; private set; }

        public NetworkGamer NewHost { get; private set; }
    }
}
