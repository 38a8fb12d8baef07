/*
 * Wraps an XNA NetworkSession. Hosting, finding and joining start asynchronous Begin* calls whose
 * handles sit in an array indexed by TAsyncResultType. Update, which must run every frame, polls
 * those handles and runs the matching completion callback, which finishes the End* call and sets
 * up the session. Once a session exists, each Update raises the outgoing-packet callback, updates
 * the session and drains packets for the local gamer. Each packet's leading Int32 type and the
 * shared reader go to the incoming-packet callback, and failures are logged to the message logger
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Burst.System;
 
namespace Burst.Network
{
    /// <summary>
    /// Owns the packet reader and writer, which Dispose closes; the session is released through
    /// EndSession or LeaveGame.
    /// </summary>
    public sealed class TNetworkManager : IDisposable
    {

        #region Fields

        /// <summary>
        /// These limits are read when BeginCreate or BeginFind is called, so changing them affects
        /// only operations started afterwards.
        /// </summary>
        int mMaxGamer = 4;
        int mMaxLocalGamer = 1;

        NetworkSession mNetworkSession;
        NetworkSessionType mSessionType;
        AvailableNetworkSessionCollection mAvailableSessions;
        PacketReader mPacketReader;
        PacketWriter mPacketWriter;
        LocalNetworkGamer mLocalNetworkGamer;
        TMessageLogger mMessageLogger;

        // Event notification callbacks.
        public delegate void TCallbackEvent();
        /// <summary>
        /// Runs once per received packet with the type already read and the reader positioned on
        /// the payload. The reader is refilled for the next packet, so the handler must read what
        /// it needs before returning.
        /// </summary>
        public delegate void TIncomingPacketEvent(int packetType, NetworkGamer gamer, PacketReader packetReader);
        public delegate void TOperationCompletedEvent(IAsyncResult ar);
        public delegate void TOutcomingPacketEvent();

        /// <summary>
        /// Raised after a hosted, joined or invited session has host migration enabled and its
        /// events hooked.
        /// </summary>
        TCallbackEvent mSessionCreatedEvent;
      
        // This enum represents the various operations we can perform asynchronously.
        // We store lists of IAsyncResult handles, and map these types onto entries
        // in that array.
        public enum TAsyncResultType
        {
            
            HostGame,
  
            FindGame,
            
            JoinGame,

            /// <summary>
            /// Its value is the operation count that sizes the handle and callback arrays. Entry
            /// order must match the callback initializer in Init.
            /// </summary>
            TypeCount
        }

        
        // Array of IAsyncResult handles.
        IAsyncResult[] mAsyncResults;
        // Array of completion callback methods.
        TOperationCompletedEvent[] mOperationCompleteCallbacks;
        TOutcomingPacketEvent mOutcomingPacketsEvent;
        TIncomingPacketEvent mIncomingPacketsEvent;

        /// <summary>
        /// Set once the reader and writer are closed, so a second Dispose does nothing.
        /// </summary>
        bool mIsDisposed = false;

        #endregion

        #region Dispose

        public TNetworkManager()
        {
            Init();
        }

        void Dispose(bool disposing)
        {
            if (mIsDisposed == false)
            {
                if (disposing)
                {
                    mPacketReader.Close();
                    mPacketWriter.Close();

                    mIsDisposed = true;
                }
            }   
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion


        #region Initialization

        void Init()
        {
            mPacketReader = new PacketReader();
            mPacketWriter = new PacketWriter();

            mMessageLogger = new TMessageLogger();

            mAsyncResults = new IAsyncResult[(int)TAsyncResultType.TypeCount];

            // The array length is a compile-time constant, so adding an operation to the enum
            // without adding its callback here fails to compile.
            mOperationCompleteCallbacks = new TOperationCompletedEvent[(int)TAsyncResultType.TypeCount]
            {
                OnHostGameCompleted,
                OnFindGameCompleted,
                OnJoinGameCompleted,
            };
        }

        #endregion


        #region Update

        /// <summary>
        /// Completed operations are handled first, so a session created now is updated in the same
        /// call. Outgoing packets are queued before NetworkSession.Update so that update sends
        /// them, and incoming packets are read after it.
        /// </summary>
        public void Update()
        {
            UpdateAsyncResults();

            // If we are currently in a network session, update it.
            if (mNetworkSession != null)
            {
                // send all packages to network
                if (mOutcomingPacketsEvent != null)
                {
                    mOutcomingPacketsEvent();
                }

                // Update the network session.
                mNetworkSession.Update();

                // read all packages of network
                ProcessIncomingPackets();

            }
        }

        /// <summary>
        /// Reads only for the gamer stored in LocalNetworkGamer. While that is null, no packets are
        /// read.
        /// </summary>
        void ProcessIncomingPackets()
        {
            if ((mNetworkSession != null) && (mNetworkSession.LocalGamers.Count > 0))
            {
                while ((mLocalNetworkGamer != null) && (mLocalNetworkGamer.IsDataAvailable))
                {
                    NetworkGamer sender;
                    mLocalNetworkGamer.ReceiveData(mPacketReader, out sender);

                    // Every sender must start a packet with an Int32 type; bytes the handler
                    // leaves unread are dropped when the next ReceiveData refills the reader.
                    int packetType = mPacketReader.ReadInt32();

                    if (mIncomingPacketsEvent != null)
                    {
                        mIncomingPacketsEvent(packetType, sender, mPacketReader);
                    }
                }
            }

        }

        #endregion

        #region Update Async Results

        /// <summary>
        /// Each slot is cleared after its callback returns, so every completed operation is handled
        /// exactly once.
        /// </summary>
        public void UpdateAsyncResults()
        {
            for (int i = 0; i < mAsyncResults.Length; i++)
            {
                if (mAsyncResults[i] != null && mAsyncResults[i].IsCompleted == true)
                {
                    mOperationCompleteCallbacks[i](mAsyncResults[i]);
                    mAsyncResults[i] = null;
                }
            }
        }

        #endregion

        //  Stores an IAsyncResult handle.
        public void SetAsyncResult(TAsyncResultType resultType, IAsyncResult ar)
        {
            // A new handle replaces any pending one of the same type, and the replaced operation's
            // completion is then never delivered.
            mAsyncResults[((int)resultType)] = ar;
        }

        public TOperationCompletedEvent GetOperationCompleteEvent(TAsyncResultType resultType)
        {
            return mOperationCompleteCallbacks[((int)resultType)];
        }

        #region Methods

        /// <summary>
        /// BeginCreate gets no callback; completion is found by polling in UpdateAsyncResults, which
        /// calls OnHostGameCompleted. The 0 reserves no private slots, and if BeginCreate throws,
        /// the slot keeps its earlier handle.
        /// </summary>
        public void HostGame(NetworkSessionType sessionType)
        {
            try
            {
                mSessionType = sessionType;

                // To create a network session, you need to call these two methods:
                //
                //  - BeginCreate    => start creating a network session
                //  - EndCreate  => finish creating it once the operation has completed
                IAsyncResult result = NetworkSession.BeginCreate(sessionType, mMaxLocalGamer,
                                                                 mMaxGamer, 0, null, null, null);

                SetAsyncResult(TAsyncResultType.HostGame, result);
            }
            catch(Exception ex)
            {
                mMessageLogger.AddMessage(ex.Message);
            }
        }

        public void HostGame(NetworkSessionType sessionType, NetworkSessionProperties properties)
        {
            try
            {
                mSessionType = sessionType;

                IAsyncResult result = NetworkSession.BeginCreate(sessionType, mMaxLocalGamer,
                                                                 mMaxGamer, 0, properties, null, null);

                SetAsyncResult(TAsyncResultType.HostGame, result);
            }
            catch (Exception ex)
            {
                mMessageLogger.AddMessage(ex.Message);
            }
        }

        /// <summary>
        /// The listed signed-in gamers become the session's local players instead of a local-gamer
        /// count.
        /// </summary>
        public void HostGame(NetworkSessionType sessionType, IEnumerable<SignedInGamer> gamers)
        {
            try
            {
                mSessionType = sessionType;

                IAsyncResult result = NetworkSession.BeginCreate(sessionType, gamers,
                                                                 mMaxGamer, 0, null, null, null);

                SetAsyncResult(TAsyncResultType.HostGame, result);
            }
            catch (Exception ex)
            {
                mMessageLogger.AddMessage(ex.Message);
            }
        }

        public void HostGame(NetworkSessionType sessionType, IEnumerable<SignedInGamer> gamers,
            NetworkSessionProperties properties)
        {
            try
            {
                mSessionType = sessionType;

                IAsyncResult result = NetworkSession.BeginCreate(sessionType, gamers,
                                                                 mMaxGamer, 0, properties, null, null);

                SetAsyncResult(TAsyncResultType.HostGame, result);
            }
            catch (Exception ex)
            {
                mMessageLogger.AddMessage(ex.Message);
            }
        }

        /// <summary>
        /// gamerCount replaces MaxGamer as the session's maximum number of gamers.
        /// </summary>
        public void HostGame(NetworkSessionType sessionType, IEnumerable<SignedInGamer> gamers,
            int gamerCount, NetworkSessionProperties properties)
        {
            try
            {
                mSessionType = sessionType;

                IAsyncResult result = NetworkSession.BeginCreate(sessionType, gamers,
                                                                 gamerCount, 0, properties, null, null);

                SetAsyncResult(TAsyncResultType.HostGame, result);
            }
            catch (Exception ex)
            {
                mMessageLogger.AddMessage(ex.Message);
            }
        }

        /// <summary>
        /// If EndCreate throws, Session keeps its earlier value and no session-created notification
        /// is raised.
        /// </summary>
        void OnHostGameCompleted(IAsyncResult ar)
        {
            try
            { 
                mNetworkSession = NetworkSession.EndCreate(ar); 

                OnSessionCreated();
   
            }
            catch (Exception ex)
            {
                mMessageLogger.AddMessage(ex.Message);
            }
        }


        /// <summary>
        /// Looks for sessions of this type with room for MaxLocalGamer local players; results land
        /// in AvailableSessions.
        /// </summary>
        public void FindGame(NetworkSessionType sessionType)
        {
            try
            {
                mSessionType = sessionType;

                IAsyncResult result = NetworkSession.BeginFind(sessionType, mMaxLocalGamer, null, null, null);

                SetAsyncResult(TAsyncResultType.FindGame, result);
            }
            catch (Exception ex)
            {
                mMessageLogger.AddMessage(ex.Message);
            }
        }

        void OnFindGameCompleted(IAsyncResult ar)
        {
            try
            {
                mAvailableSessions = NetworkSession.EndFind(ar);

            }
            catch (Exception ex)
            {
                mMessageLogger.AddMessage(ex.Message);
            }
        }

        public void JoinGame(AvailableNetworkSession sessionToJoin)
        {
            try
            {
                // Join the session we just found.
                IAsyncResult result = NetworkSession.BeginJoin(sessionToJoin, null, null);

                SetAsyncResult(TAsyncResultType.JoinGame, result);
            }
            catch (Exception ex)
            {
                mMessageLogger.AddMessage(ex.Message);
            }
        }

        /// <summary>
        /// Needs a completed FindGame and an index below AvailableSessionCount. The lookup runs
        /// outside any try block, so a bad index throws to the caller.
        /// </summary>
        public void JoinGame(int index)
        {
            JoinGame(mAvailableSessions[index]);
        }

        void OnJoinGameCompleted(IAsyncResult ar)
        {
            try
            {
                mNetworkSession = NetworkSession.EndJoin(ar);

                OnSessionCreated();

                // After joining, the found list is disposed, so a new FindGame is needed before
                // joining by index again.
                mAvailableSessions.Dispose();

                if (mNetworkSession == null)
                {
                    throw new Exception("Session is null");
                }
            }
            catch (Exception ex)
            {
                mMessageLogger.AddMessage(ex.Message);
            }
        }


        public void LeaveGame()
        {
            mMessageLogger.AddMessage("Leaving Game.");

            EndSession();
        }

        public void EndSession()
        {
            if (mNetworkSession != null)
            {
                mNetworkSession.Dispose();
                mNetworkSession = null;
            }
        }

        /// <summary>
        /// The invited join is synchronous and blocks until it finishes; it uses the maxLocalGamer
        /// argument, not MaxLocalGamer.
        /// </summary>
        public void JoinInvitedGame(int maxLocalGamer)
        {
            try
            {
                mNetworkSession = NetworkSession.JoinInvited(maxLocalGamer);

                OnSessionCreated();

                if (mNetworkSession == null)
                {
                    throw new Exception("Session is null");
                }
            }
            catch (Exception ex)
            {
                mMessageLogger.AddMessage(ex.Message);
            }
        }

        /// <summary>
        /// Every path that produces a session ends here. Events are hooked before the listener
        /// runs, so everything from then on is logged.
        /// </summary>
        void OnSessionCreated()
        {
            mNetworkSession.AllowHostMigration = true;

            HookSessionEvents();

            if (mSessionCreatedEvent != null)
            {
                mSessionCreatedEvent();
            }
        }

        void HookSessionEvents()
        {
            mNetworkSession.GamerJoined += OnGamerJoined;
            mNetworkSession.GameEnded += OnGameEnded;
            mNetworkSession.GamerLeft += OnGamerLeft;
            mNetworkSession.GameStarted += OnGameStarted;
            mNetworkSession.SessionEnded += OnSessionEnded;
            mNetworkSession.HostChanged += OnHostChanged;
        }

        void OnGamerJoined(object sender, GamerJoinedEventArgs e)
        {
            int gamerIndex = mNetworkSession.AllGamers.IndexOf(e.Gamer);

            StringBuilder builder = new StringBuilder();
            builder.Append(e.Gamer.Gamertag);
            builder.Append(" with index ");
            builder.Append(gamerIndex);
            builder.Append(" joined game.");

            mMessageLogger.AddMessage(builder.ToString());
        }

        void OnGameEnded(object sender, GameEndedEventArgs e)
        {
            mMessageLogger.AddMessage("Game Ended.");
        }

        void OnGamerLeft(object sender, GamerLeftEventArgs e)
        {
            // The session may already have been ended and cleared, so nothing is logged then;
            // IndexOf gives -1 for a gamer no longer listed.
            if (mNetworkSession != null)
            {
                int gamerIndex = mNetworkSession.AllGamers.IndexOf(e.Gamer);

                StringBuilder builder = new StringBuilder();
                builder.Append(e.Gamer.Gamertag);
                builder.Append(" with index ");
                builder.Append(gamerIndex);
                builder.Append(" left game.");

                mMessageLogger.AddMessage(builder.ToString());
            }
        }

        void OnGameStarted(object sender, GameStartedEventArgs e)
        {
            mMessageLogger.AddMessage("Game started.");
 
        }

        /// <summary>
        /// After logging, the session is disposed and cleared so Update stops using it.
        /// </summary>
        void OnSessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Session ended with reason:  ");
            builder.Append(e.EndReason.ToString());

            mMessageLogger.AddMessage(builder.ToString());

            // End the session, because it has ended for some reason.
            EndSession();
            
        }

        /// <summary>
        /// Host changes can happen because OnSessionCreated enables host migration.
        /// </summary>
        void OnHostChanged(object sender, HostChangedEventArgs e)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("Host changed from ");
            builder.Append(e.OldHost.Gamertag);
            builder.Append(" to ");
            builder.Append(e.NewHost.Gamertag);
            mMessageLogger.AddMessage(builder.ToString());
        }

        #endregion


        #region Properties

        public NetworkSession Session
        {
            get { return mNetworkSession; }
        }

        public AvailableNetworkSessionCollection AvailableSessions
        {
            get { return mAvailableSessions; }
        }

        public int AvailableSessionCount
        {
            get 
            {
                if (mAvailableSessions != null)
                {
                    return mAvailableSessions.Count;
                }

                return 0;
            }
        }

        /// <summary>
        /// The outgoing-packet handler writes into this shared writer; receivers expect each packet
        /// to start with an Int32 type.
        /// </summary>
        public PacketWriter PacketWriter
        {
            get { return mPacketWriter; }
        }

        public PacketReader PacketReader
        {
            get { return mPacketReader; }
        }

        /// <summary>
        /// Must be set by the caller, for example from SessionCreatedEvent, to the local gamer
        /// whose packets are read; no method here assigns it.
        /// </summary>
        public LocalNetworkGamer LocalNetworkGamer
        {
            get { return mLocalNetworkGamer; }
            set { mLocalNetworkGamer = value; }
        }

        public TMessageLogger MessageLogger
        {
            get { return mMessageLogger; }
        }


        public int MaxLocalGamer
        {
            get
            {
                return mMaxLocalGamer;
            }
            set
            {
                mMaxLocalGamer = value;
            }
        }

        public int MaxGamer
        {
            get { return mMaxGamer; }
            set { mMaxGamer = value; }
        }

        
        public TCallbackEvent SessionCreatedEvent
        {
            get { return mSessionCreatedEvent; }
            set { mSessionCreatedEvent = value; }
        }

        public TOutcomingPacketEvent OutcomingPacketEvent
        {
            get { return mOutcomingPacketsEvent; }
            set { mOutcomingPacketsEvent = value; }
        }

        public TIncomingPacketEvent IncomingPacketEvent
        {
            get { return mIncomingPacketsEvent; }
            set { mIncomingPacketsEvent = value; }
        }
 #region Operation Complete Events
        /// <summary>
        /// A handler set here replaces OnHostGameCompleted, so it receives the
        /// handle and must call NetworkSession.EndCreate itself, and OnSessionCreated's setup no
        /// longer runs.
        /// </summary>
        public TOperationCompletedEvent HostGameEndEvent
        {
            get { return mOperationCompleteCallbacks[(int)TAsyncResultType.HostGame]; }
            set { mOperationCompleteCallbacks[(int)TAsyncResultType.HostGame] = value; }
        }

        /// <summary>
        /// A replacement takes the handle instead of OnFindGameCompleted, so
        /// AvailableSessions is no longer filled.
        /// </summary>
        public TOperationCompletedEvent FindGameEndEvent
        {
            get { return mOperationCompleteCallbacks[(int)TAsyncResultType.FindGame]; }
            set { mOperationCompleteCallbacks[(int)TAsyncResultType.FindGame] = value; }
        }

        /// <summary>
        /// A replacement takes over ending the join and any session setup from
        /// OnJoinGameCompleted.
        /// </summary>
        public TOperationCompletedEvent JoinGameEndEvent
        {
            get { return mOperationCompleteCallbacks[(int)TAsyncResultType.JoinGame]; }
            set { mOperationCompleteCallbacks[(int)TAsyncResultType.JoinGame] = value; }
        }
        #endregion
        #endregion

    }
}
