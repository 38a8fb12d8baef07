// Stand-in for XNA Framework 3.x: network sessions, served by a session server in this same process.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public sealed class NetworkSession : IDisposable
    {
        // The session server: every hosted session that has not ended.
        private static readonly List<HostedSession> hostedSessions = new List<HostedSession>();

        private readonly HostedSession hosted;
        private readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        private readonly Queue<Action> pendingEvents = new Queue<Action>();

        // Adds the local gamers to the hosted session; every member hears of them at its next Update.
        private NetworkSession(HostedSession hosted, IEnumerable<SignedInGamer> gamers)
        {
            this.hosted = hosted;
            foreach (SignedInGamer gamer in gamers)
                localGamers.Add(new LocalNetworkGamer(gamer.Gamertag));
            if (hosted.Gamers.Count + localGamers.Count > hosted.MaxGamers)
                throw new NetworkSessionJoinException("The session is full.");
            LocalGamers = new GamerCollection<LocalNetworkGamer>(localGamers);
            AllGamers = new GamerCollection<NetworkGamer>(hosted.Gamers);
            if (hosted.Host == null)
                hosted.Host = localGamers[0];
            foreach (NetworkGamer gamer in hosted.Gamers)
                PostGamerJoined(gamer);
            hosted.Sessions.Add(this);
            foreach (LocalNetworkGamer gamer in localGamers)
            {
                hosted.Gamers.Add(gamer);
                foreach (NetworkSession session in hosted.Sessions)
                    session.PostGamerJoined(gamer);
            }
        }

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        /// <summary>
        /// GameStarted and GameEnded are never raised in this stub, which has no StartGame or
        /// EndGame method. In XNA those calls raise them.
        /// </summary>
        public event EventHandler<GameStartedEventArgs> GameStarted;
        public event EventHandler<GameEndedEventArgs> GameEnded;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;
        public event EventHandler<HostChangedEventArgs> HostChanged;

        public GamerCollection<LocalNetworkGamer> LocalGamers { get; private set; }

        public GamerCollection<NetworkGamer> AllGamers { get; private set; }

        public bool AllowHostMigration
        {
            get { return hosted.AllowHostMigration; }
            set { hosted.AllowHostMigration = value; }
        }

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers,
            int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            return BeginCreate(sessionType, Gamer.SignedInGamers.Take(maxLocalGamers), maxGamers, privateGamerSlots,
                sessionProperties, callback, asyncState);
        }

        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback,
            object asyncState)
        {
            // The privateGamerSlots and sessionProperties arguments are ignored in this stub. In
            // XNA, private slots are kept for invited gamers and the properties are advertised to
            // searches.
            return CompletedAsyncResult.Run(() =>
            {
                HostedSession hosted = new HostedSession(sessionType, maxGamers);
                NetworkSession session = new NetworkSession(hosted, localGamers);
                lock (hostedSessions)
                    hostedSessions.Add(hosted);
                return session;
            }, callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return (NetworkSession)CompletedAsyncResult.End(result);
        }

        // Lists the hosted sessions of this type that have room for the local gamers.
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, int maxLocalGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            // searchProperties is ignored in this stub, so every session of the type with enough
            // room matches. XNA returns only sessions whose properties match the ones searched
            // for.
            return CompletedAsyncResult.Run(() =>
            {
                List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
                lock (hostedSessions)
                {
                    foreach (HostedSession hosted in hostedSessions)
                    {
                        if (hosted.SessionType == sessionType && hosted.MaxGamers - hosted.Gamers.Count >= maxLocalGamers)
                            found.Add(new AvailableNetworkSession(hosted, maxLocalGamers));
                    }
                }
                return new AvailableNetworkSessionCollection(found);
            }, callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return (AvailableNetworkSessionCollection)CompletedAsyncResult.End(result);
        }

        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            return CompletedAsyncResult.Run(() =>
            {
                lock (hostedSessions)
                {
                    if (!hostedSessions.Contains(availableSession.Hosted))
                        throw new NetworkSessionJoinException("The session has ended.");
                }
                return new NetworkSession(availableSession.Hosted,
                    Gamer.SignedInGamers.Take(availableSession.MaxLocalGamers));
            }, callback, asyncState);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return (NetworkSession)CompletedAsyncResult.End(result);
        }

        // No invitation is ever accepted here.
        public static NetworkSession JoinInvited(int maxLocalGamers)
        {
            throw new InvalidOperationException("No game invitation has been accepted.");
        }

        // Sends what the local gamers wrote to every other gamer, then raises the events that arrived.
        public void Update()
        {
            foreach (LocalNetworkGamer sender in localGamers)
            {
                foreach (byte[] packet in sender.Outgoing)
                {
                    foreach (NetworkSession session in hosted.Sessions)
                    {
                        foreach (LocalNetworkGamer receiver in session.localGamers)
                        {
                            if (receiver != sender)
                                receiver.Incoming.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(sender, packet));
                        }
                    }
                }
                sender.Outgoing.Clear();
            }
            while (pendingEvents.Count > 0)
                pendingEvents.Dequeue()();
        }

        // Leaves the session. The others see the gamers leave, and the host migrate or the session end.
        public void Dispose()
        {
            pendingEvents.Clear();
            if (!hosted.Sessions.Remove(this))
                return;
            foreach (LocalNetworkGamer gamer in localGamers)
                hosted.Gamers.Remove(gamer);
            LocalNetworkGamer oldHost = hosted.Host;
            bool hostLeft = localGamers.Contains(oldHost);
            bool ended = hosted.Sessions.Count == 0 || (hostLeft && !hosted.AllowHostMigration);
            if (ended)
            {
                lock (hostedSessions)
                    hostedSessions.Remove(hosted);
            }
            else if (hostLeft)
            {
                hosted.Host = (LocalNetworkGamer)hosted.Gamers[0];
            }
            foreach (NetworkSession session in hosted.Sessions)
            {
                foreach (LocalNetworkGamer gamer in localGamers)
                    session.pendingEvents.Enqueue(() => Raise(session.GamerLeft, session, new GamerLeftEventArgs(gamer)));
                if (ended)
                    session.pendingEvents.Enqueue(() => Raise(session.SessionEnded, session,
                        new NetworkSessionEndedEventArgs(NetworkSessionEndReason.HostEndedSession)));
                else if (hostLeft)
                    session.pendingEvents.Enqueue(() => Raise(session.HostChanged, session,
                        new HostChangedEventArgs(oldHost, hosted.Host)));
            }
            if (ended)
                hosted.Sessions.Clear();
        }

        private void PostGamerJoined(NetworkGamer gamer)
        {
            pendingEvents.Enqueue(() => Raise(GamerJoined, this, new GamerJoinedEventArgs(gamer)));
        }

        private static void Raise<T>(EventHandler<T> handler, NetworkSession sender, T e) where T : EventArgs
        {
            if (handler != null)
                handler(sender, e);
        }
    }

    // One hosted session on the server, shared by the NetworkSession of every side that joined it.
    internal sealed class HostedSession
    {
        public readonly NetworkSessionType SessionType;
        public readonly int MaxGamers;
        public readonly List<NetworkGamer> Gamers = new List<NetworkGamer>();
        public readonly List<NetworkSession> Sessions = new List<NetworkSession>();
        public LocalNetworkGamer Host;
        public bool AllowHostMigration;

        public HostedSession(NetworkSessionType sessionType, int maxGamers)
        {
            SessionType = sessionType;
            MaxGamers = maxGamers;
        }
    }
}
