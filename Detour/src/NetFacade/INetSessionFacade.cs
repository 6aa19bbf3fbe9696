using System;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework;
using System.Collections.Generic;


namespace Detour.NetFacade
{
    /// <summary>
    /// Session wrapper the game talks to instead of the network session itself.
    /// </summary>
    public interface INetSessionFacade
    {
        //
        // Summary:
        //     Indicates whether this session has ended.
        bool IsAlive { get; }
        //
        // Summary:
        //     Indicates whether the local gamer is hosting this session.
        bool IsHost { get; }
        //
        // Summary:
        //     Indicates whether this machine is connected to other players via system link.
        bool IsSystemLink { get; }
        //
        // Summary:
        //     Indicates whether the local gamer is in the session.
        bool IsLocal { get; }
        //
        // Summary:
        //     Indicates whether this session was created through Player Match.
        bool IsPlayerMatch { get; }
        //
        // Summary:
        //     Indicates whether this session was created as a Ranked match.
        bool IsRanked { get; }
        //
        // Summary:
        //     Disposes all the resources used by the NetworkSession.
        void Dispose();
        //
        // Summary:
        //     Gets a value that indicates whether the object has been disposed.
        bool IsDisposed { get; }
        //
        // Summary:
        //     Gets the host of this network session.
        //
        // Returns:
        //     The NetworkGamer who created this network session and owns it. This is
        //     always a local gamer.
        IGamer Host { get; }

        /// <summary>
        /// Properties set on the session when it was created.
        /// </summary>
        NetworkSessionProperties GetSessionProperties();

        //
        // Summary:
        //     Gets the local gamers participating in the session.
        //
        // Returns:
        //     A read only collection of local gamers.

        List<IGamer> GetLocalGamers();

        /// <summary>
        /// Gamers in the session that are not on this machine.
        /// </summary>
        List<IGamer> GetRemoteGamers();
        
        //
        // Summary:
        //     Gets a value indicating whether the session is in the LobbyState phase
        //     of gameplay.
        bool IsLobbyState { get; }
        //
        // Summary:
        //     Gets a value indicating whether the session is in the PlayingState phase
        //     of gameplay.
        bool IsPlayingState { get; }
        //
        // Summary:
        //     Gets a value indicating whether the session is in the EndedState phase
        //     of gameplay.
        bool IsEndedState { get; }

        /// <summary>
        /// True once every gamer in the session has set IsReady.
        /// </summary>
        bool IsEveryoneReady { get; }
        //
        // Summary:
        //     Gets or sets whether or not host migration will be set migrate to another
        //     player if the host exits.
        bool AllowHostMigration { get; set; }
        //
        // Summary:
        //     Indicates whether players are allowed to join this session after the game
        //     has started playing.
        bool AllowJoinInProgress { get; set; }
        //
        // Summary:
        //     Occurs when the game ends.
        event EventHandler<GameEndedEventArgs> GameEnded;
        //
        // Summary:
        //     Occurs when a gamer joins the session.
        event EventHandler<GamerJoinedEventArgs> GamerJoined;
        //
        // Summary:
        //     Occurs when a gamer leaves the session.
        event EventHandler<GamerLeftEventArgs> GamerLeft;
        //
        // Summary:
        //     Occurs when the session leaves the lobby and moves into the playing state.
        event EventHandler<GameStartedEventArgs> GameStarted;
        //
        // Summary:
        //     Occurs when host migration assigns a new host for the session.
        event EventHandler<HostChangedEventArgs> HostChanged;
        //
        // Summary:
        //     Occurs when a local gamer accepts an invitation to join a game. Use the
        //     EventArgs to determine which gamer the invite was accepted for.
        event EventHandler<InviteAcceptedEventArgs> InviteAccepted;
        //
        // Summary:
        //     Occurs when the session has ended.
        event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;
        //
        // Summary:
        //     Joins a network session.
        void Join(AvailableNetworkSession availableNetworkSession);

        /// <summary>
        /// Pumps the session; events and incoming packets are processed during this call.
        /// </summary>
        void Update();

        /// <summary>
        /// Moves the session from the lobby into play.
        /// </summary>
        void StartGame();

        /// <summary>
        /// Moves the session from play to the ended state.
        /// </summary>
        void EndGame();
    }
}
