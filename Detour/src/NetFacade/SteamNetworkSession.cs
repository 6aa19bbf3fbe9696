/*
 * Implements INetSessionFacade on top of the Steam link hook and the game manager rather than a
 * real session object. Host status, liveness, readiness and the gamer lists are worked out on
 * demand from Detour.Gm and its Players. The class itself keeps only the session-type flags, a
 * disposed flag and a game-state value. StartGame and EndGame publish a lobby flag through
 * SteamLinkHook, change the state and raise events. Steam join and leave callbacks are turned into
 * game-manager calls. Joining and session properties throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Detour.GamePlay;
using Microsoft.Xna.Framework.Net;

namespace Detour.NetFacade
{
    public class SteamNetworkSession : INetSessionFacade
    {
        public enum GameState
        {
            IdleState, CreatingLobby, LobbyState, PlayingState, EndedState,
        };

        public bool _isDisposed;
        public bool _isSystemLink;
        public bool _isLocal;
        public bool _isPlayerMatch;
        public bool _isRanked;
        public NetworkSessionType TheNstype;
        public GameState CurrentGameState = GameState.IdleState;

        public SteamNetworkSession(NetworkSessionType nstype)
        {
            TheNstype = nstype;
            // Each flag compares nstype with a different value, so at most one of the four is
            // true. Any other session type leaves all four false.
            _isSystemLink = nstype == NetworkSessionType.SystemLink;
            _isLocal = nstype == NetworkSessionType.Local;
            _isPlayerMatch = nstype == NetworkSessionType.PlayerMatch;
            _isRanked = nstype == NetworkSessionType.Ranked;
        }

        /// <summary>
        /// Dispose only sets a flag, so a disposed session reports not alive even while the local
        /// server is still running.
        /// </summary>
        public bool IsAlive { get { return !_isDisposed && (Detour.Gm.IsLoopback || SteamLinkHook.SteamLink_IsLocalServerStarted()); } }

        /// <summary>
        /// Loopback play always counts as host.
        /// </summary>
        public bool IsHost { get { return Detour.Gm.IsLoopback || Detour.Gm.IsLobbyHost; } }

        public bool IsSystemLink { get { return _isSystemLink; } }

        public bool IsLocal { get { return _isLocal; } }

        public bool IsPlayerMatch { get { return _isPlayerMatch; } }

        public bool IsRanked { get { return _isRanked; } }

        public void Dispose()
        {
            _isDisposed = true;
        }

        public bool IsDisposed { get { return _isDisposed; } }

        /// <summary>
        /// This always returns the local gamer, even on a client. IsHost, not this property, tells
        /// whether this machine is the host.
        /// </summary>
        public IGamer Host { get { return Detour.Gm.ALocalGamer.TheGamer; } }

        public NetworkSessionProperties GetSessionProperties()
        {
            throw new NotSupportedException();
        }

        public event EventHandler<GameEndedEventArgs> GameEnded;
        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<GameStartedEventArgs> GameStarted;
        public event EventHandler<HostChangedEventArgs> HostChanged;
        public event EventHandler<InviteAcceptedEventArgs> InviteAccepted;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

        public void Join(AvailableNetworkSession availableNetworkSession)
        {
            throw new NotSupportedException();
        }

        public void Update()
        {
            // Do nothing.
        }

        public void TakeGameStart()
        {
            // Unlike StartGame, this only changes the state. It raises no event and writes no
            // lobby data.
            CurrentGameState = GameState.PlayingState;
        }

        public void TakeGameEnded()
        {
            CurrentGameState = GameState.EndedState;
        }

        public void TakeSessionEnded()
        {
            // The handlers receive a null sender and null args.
            if (SessionEnded != null)
                SessionEnded(null, null);
        }

        #region Gm.StartGame support bits on the Back of Steam Link, for info

        public void StartGame()
        {
            // The lobby flag is set before the state changes and before GameStarted fires, so
            // handlers run after it has been published.
            SteamLinkHook.SteamLink_Matchmaking_SetLobbyData(SteamLinkHook.SteamLobbyID, "gamestarted", "true");
            CurrentGameState = GameState.PlayingState;
            if (GameStarted != null)
                GameStarted(null, null);
        }

        public void EndGame()
        {
            SteamLinkHook.SteamLink_Matchmaking_SetLobbyData(SteamLinkHook.SteamLobbyID, "gamestarted", "false");
            CurrentGameState = GameState.EndedState;
            if (GameEnded != null)
                GameEnded(null, null);
        }
        #endregion

        #region Bits from ComputerGamers or Instant Replay... "fake sessions" in essence.
        public bool IsLobbyState { get { return CurrentGameState == GameState.LobbyState; } }

        public bool IsPlayingState { get { return CurrentGameState == GameState.PlayingState; } }

        public bool IsEndedState { get { return CurrentGameState == GameState.EndedState; } }

        public bool IsEveryoneReady
        {
            get
            {
                // Players whose TheGamer is null are skipped. An empty player list counts as
                // everyone ready.
                for (int i = 0; i < Detour.Gm.Players.Count(); i++)
                {
                    if (Detour.Gm.Players[i].TheGamer != null && !Detour.Gm.Players[i].TheGamer.IsReady)
                        return false;
                }
                return true;
            }
        }

        public List<IGamer> GetLocalGamers()
        {
            List<IGamer> ret = new List<IGamer>(4);
            for (int i = 0; i < Detour.Gm.Players.Count(); i++)
            {
                Player p = Detour.Gm.Players[i];
                // .TheGamer might be null... if AI.
                if (p.IsLocal && !p.IsAI)
                    ret.Add(Detour.Gm.Players[i].TheGamer);
            }
            return ret;
        }

        public List<IGamer> GetRemoteGamers()
        {
            List<IGamer> ret = new List<IGamer>(4);
            for (int i = 0; i < Detour.Gm.Players.Count(); i++)
            {
                // Every non-local player is added, including any whose TheGamer is null.
                if (!Detour.Gm.Players[i].IsLocal)
                    ret.Add(Detour.Gm.Players[i].TheGamer);
            }
            return ret;
        }

        /// <summary>
        /// The setters discard the value, so both options always read false.
        /// </summary>
        public bool AllowHostMigration { get { return false; } set { } }

        public bool AllowJoinInProgress { get { return false; } set { } }

        #endregion

        #region Steam events

        internal void GotGamerJoined(ulong SteamIDUser)
        {
            // The Steam user id becomes a SteamGamer, with its persona name as the gamertag,
            // before the game manager sees it.
            SteamGamer steamGamer = new SteamGamer();
            steamGamer.SteamID = SteamIDUser;
            steamGamer.SetGamertag(Detour.StringFromIntPtr(SteamLinkHook.SteamLink_Friends_GetFriendPersonaName(SteamIDUser)));
            Detour.Gm.session_SteamGamerJoined(steamGamer);
        }

        internal void GotGamerLeft(ulong SteamIDUser)
        {
            // Only the Steam id is passed on, and the game manager resolves which player left.
            Detour.Gm.session_SteamGamerLeft(SteamIDUser);
        }

        #endregion
    }
}
