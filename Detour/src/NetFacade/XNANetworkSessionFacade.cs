using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using PalmEngine;

namespace Detour.NetFacade
{
    /// <summary>
    /// Wraps one XNA NetworkSession and passes its events on through events of its own, so
    /// listeners subscribe to the facade and never to the session object itself.
    /// </summary>
    public class XNANetworkSessionFacade : INetSessionFacade
    {
        /// <summary>
        /// Attaches the session hooks to the given facade.
        /// </summary>
        public delegate void HookAttacher(INetSessionFacade s);

        #region Network session properties

        /// <summary>
        /// The underlying network session.
        /// </summary>
        NetworkSession ses;

        /// <summary>
        /// Set up the session event handlers.
        /// </summary>
        /// <remarks>The reason a delegate is used to setup all session callbacks rather
        /// than attach them in the ctor, is because the attaching/detaching of callbacks
        /// is handled differently depending on whether a session is performed on
        /// the local machine, on XBLIVE, or on PC SysLink.</remarks>
        /// <param name="attachHooks"></param>
        public void SetupSessionCallbacks(HookAttacher attachHooks)
        {
            // The attacher runs before this class adds its own handlers, so whatever it hooks onto
            // the session is invoked ahead of the forwarding handlers below. The session must
            // already exist, since the lines below dereference it.
            attachHooks(this);

            //Now attach our callback handlers
            ses.GamerJoined += session_GamerJoined;
            // InviteAccepted is a static event of NetworkSession, so it is hooked on the type and
            // unhooked again in Dispose.
            NetworkSession.InviteAccepted += session_InviteAccepted;
            ses.GamerLeft += session_GamerLeft;
            ses.GameStarted += session_GameStarted;
            ses.GameEnded += session_GameEnded;
            ses.HostChanged += session_HostChanged;
            ses.SessionEnded += session_SessionEnded;
        }

        public bool IsAlive
        {
            // This is the only session property here that checks for null; the others assume the
            // session is still present and throw once Dispose has cleared it.
            get { return ses != null && !ses.IsDisposed; }
        }
        public bool IsHost
        {
            get { return ses.IsHost; }
        }
        public bool IsSystemLink
        {
            get { return ses.SessionType == NetworkSessionType.SystemLink; }
        }
        public bool IsEveryoneReady
        {
            get { return ses.IsEveryoneReady; }
        }
        public bool IsLocal
        {
            get { return ses.SessionType == NetworkSessionType.Local; }
        }
        public bool IsPlayerMatch
        {
            get { return ses.SessionType == NetworkSessionType.PlayerMatch; }
        }

        /// <summary>
        /// Begin the game.  Can only be performed by the host.
        /// </summary>
        public void StartGame()
        {
            ses.StartGame();
        }

        /// <summary>
        /// End the game.  Can only be performed by the host.
        /// </summary>
        public void EndGame()
        {
            ses.EndGame();
        }

        public bool IsRanked
        {
            get { return ses.SessionType == NetworkSessionType.Ranked; }
        }

        #endregion

        #region Object methods

        /// <summary>
        /// Ctor that accepts the type of the session to create.
        /// </summary>
        /// <param name="sesType"></param>
        public XNANetworkSessionFacade(NetworkSessionType sesType)
        {
            // Both the local gamer limit and the total gamer limit are 4, so a session never holds
            // more than four gamers, and GetLocalGamers and GetRemoteGamers size their lists to
            // match.
            ses = NetworkSession.Create(sesType, 4, 4);
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Destroy the network session.
        /// </summary>
        public void Dispose()
        {
            NetworkSession.InviteAccepted -= session_InviteAccepted;

            // A second call, or a call after the session was disposed elsewhere, returns here
            // without touching it.
            if (!IsAlive)
                return;

            ses.Dispose();
            // Clearing the field lets IsAlive and IsDisposed report the session as gone without
            // reaching into a disposed object.
            ses = null;
        }

        public bool IsDisposed
        {
            // This is the exact negation of IsAlive, so a facade whose session was never created
            // or was already disposed counts as disposed.
            get { return ses == null || ses.IsDisposed; }
        }
        public IGamer Host
        {
            get
            {
                // Maps the session's host NetworkGamer onto the game's own IGamer by lookup, so
                // the result depends on the player list that Gm keeps.
                IGamer fg = Detour.Gm.FindIGamerByNetworkGamer(ses.Host);

                return fg;
            }
        }

        /// <summary>
        /// Obtain the game session properties.
        /// </summary>
        /// <returns>Game session properties</returns>
        public NetworkSessionProperties GetSessionProperties()
        {
            return ses.SessionProperties;            
        }

        /// <summary>
        /// Get the list of all local gamers.
        /// </summary>
        /// <returns></returns>
        public List<IGamer> GetLocalGamers()
        {
            //Collect all local gamers
            List<IGamer> gamers = new List<IGamer>(4);

            // The list is built from the game's player list, not from the session's gamer
            // collections. AI players are always skipped, so a game with only AI players gives an
            // empty list.
            for (int i = 0; i < Detour.Gm.Players.Count; i++)
            {
                Player p = Detour.Gm.Players[i];
                if (!p.IsAI)
                    if (p.IsLocal)
                        gamers.Add(p.TheGamer);
            }

            return gamers;
        }

        /// <summary>
        /// Get the list of all remote gamers.
        /// </summary>
        /// <returns></returns>
        public List<IGamer> GetRemoteGamers()
        {
            //Collect all remote gamers
            List<IGamer> gamers = new List<IGamer>(4);

            // Same walk as GetLocalGamers but keeps non-local human players, so together the two
            // lists split every human player exactly once.
            for (int i = 0; i < Detour.Gm.Players.Count; i++)
            {
                Player p = Detour.Gm.Players[i];
                if (!p.IsAI)
                    if (!p.IsLocal)
                        gamers.Add(p.TheGamer);
            }

            return gamers;

        }

        public bool IsLobbyState
        {
            get { return ses.SessionState == NetworkSessionState.Lobby; }
        }

        public bool IsPlayingState
        {
            get { return ses.SessionState == NetworkSessionState.Playing; }
        }

        public bool IsEndedState
        {
            get { return ses.SessionState == NetworkSessionState.Ended; }
        }

        /// <summary>
        /// Returns true if the session allows for host migration.
        /// </summary>
        public bool AllowHostMigration
        {
            // Reads and writes go straight through to the session, so the value holds only while
            // the session is alive.
            get { return ses.AllowHostMigration; }
            set { ses.AllowHostMigration = value; }
        }

        /// <summary>
        /// Returns true if the session allows for join in progress.
        /// </summary>
        public bool AllowJoinInProgress
        {
            get { return ses.AllowJoinInProgress; }
            set { ses.AllowJoinInProgress = value; }
        }

        #endregion

        #region Event subscriptions

        /// <summary>
        /// Raised whenever the game has ended.
        /// </summary>
        private event EventHandler<GameEndedEventArgs> gameEnded;

        /// <remarks>EventHandler types are automatically synchronized.  No need
        /// to lock before subscribing unsubscribing to event.
        /// See http://msdn2.microsoft.com/en-us/library/befwy5z0.aspx for more details.</remarks>
        public event EventHandler<GameEndedEventArgs> GameEnded
        {
            add { gameEnded += value; }
            remove { gameEnded -= value; }
        }

        /// <summary>
        /// Raised whenever a new gamer joins the session.
        /// </summary>
        private event EventHandler<GamerJoinedEventArgs> gamerJoined;

        /// <remarks>EventHandler types are automatically synchronized.  No need
        /// to lock before subscribing unsubscribing to event.
        /// See http://msdn2.microsoft.com/en-us/library/befwy5z0.aspx for more details.</remarks>
        public event EventHandler<GamerJoinedEventArgs> GamerJoined
        {
            add { gamerJoined += value; }
            remove { gamerJoined -= value; }
        }

        /// <summary>
        /// Raised whenever a gamer leaves the session.
        /// </summary>
        private event EventHandler<GamerLeftEventArgs> gamerLeft;

        /// <remarks>EventHandler types are automatically synchronized.  No need
        /// to lock before subscribing unsubscribing to event.
        /// See http://msdn2.microsoft.com/en-us/library/befwy5z0.aspx for more details.</remarks>
        public event EventHandler<GamerLeftEventArgs> GamerLeft
        {
            add { gamerLeft += value; }
            remove { gamerLeft -= value; }
        }

        /// <summary>
        /// Raised whenever the game has started.
        /// </summary>
        private event EventHandler<GameStartedEventArgs> gameStarted;

        /// <remarks>EventHandler types are automatically synchronized.  No need
        /// to lock before subscribing unsubscribing to event.
        /// See http://msdn2.microsoft.com/en-us/library/befwy5z0.aspx for more details.</remarks>
        public event EventHandler<GameStartedEventArgs> GameStarted
        {
            add { gameStarted += value; }
            remove { gameStarted -= value; }
        }

        /// <summary>
        /// Raised whenever the host of the session has left and a new host is assigned.
        /// </summary>
        private event EventHandler<HostChangedEventArgs> hostChanged;
        /// <remarks>EventHandler types are automatically synchronized.  No need
        /// to lock before subscribing unsubscribing to event.
        /// See http://msdn2.microsoft.com/en-us/library/befwy5z0.aspx for more details.</remarks>
        public event EventHandler<HostChangedEventArgs> HostChanged
        {
            add { hostChanged += value; }
            remove { hostChanged -= value; }
        }

        /// <summary>
        /// Called when a local gamer accepts an invite.
        /// </summary>
        private event EventHandler<InviteAcceptedEventArgs> inviteAccepted;

        /// <remarks>EventHandler types are automatically synchronized.  No need
        /// to lock before subscribing unsubscribing to event.
        /// See http://msdn2.microsoft.com/en-us/library/befwy5z0.aspx for more details.</remarks>
        public event EventHandler<InviteAcceptedEventArgs> InviteAccepted
        {
            add { inviteAccepted += value; }
            remove { inviteAccepted -= value; }
        }

        /// <summary>
        /// Called when the session has ended, for any reason.
        /// </summary>
        private event EventHandler<NetworkSessionEndedEventArgs> sessionEnded;

        /// <remarks>EventHandler types are automatically synchronized.  No need
        /// to lock before subscribing unsubscribing to event.
        /// See http://msdn2.microsoft.com/en-us/library/befwy5z0.aspx for more details.</remarks>
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded
        {
            add { sessionEnded += value; }
            remove { sessionEnded -= value; }
        }

        void session_GamerJoined(object sender, GamerJoinedEventArgs e)
        {
            // The null test means a session event with no listeners is dropped silently and raises
            // no exception.
            if (gamerJoined != null)
                gamerJoined(sender, e);
        }

        void session_GamerLeft(object sender, GamerLeftEventArgs e)
        {
            if (gamerLeft != null)
                gamerLeft(sender, e);
        }

        void session_GameStarted(object sender, GameStartedEventArgs e)
        {
            if (gameStarted != null)
                gameStarted(sender, e);
        }

        void session_GameEnded(object sender, GameEndedEventArgs e)
        {
            if (gameEnded != null)
                gameEnded(sender, e);
        }

        void session_HostChanged(object sender, HostChangedEventArgs e)
        {
            if (hostChanged != null)
                hostChanged(sender, e);
        }

        void session_SessionEnded(object sender, NetworkSessionEndedEventArgs e)
        {
            if (sessionEnded != null)
                sessionEnded(sender, e);
        }

        void session_InviteAccepted(object sender, InviteAcceptedEventArgs e)
        {
            if (inviteAccepted != null)
                inviteAccepted(sender, e);
        }

        #endregion

        public void Join(AvailableNetworkSession availableNetworkSession)
        {
        }

        /// <summary>
        /// Pumps the session, and session events are raised only while this is being called.
        /// Calling it after Dispose throws, because the field is null.
        /// </summary>
        public void Update() { ses.Update(); }
    }
}
