using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SteamLink;

namespace Detour.NetFacade
{
    /// <summary>
    /// P2P send modes, with the values of Steam's EP2PSend.
    /// </summary>
    public enum SendType
    {
        Unreliable = 0,
        Reliable = 2,
    }

    /// <summary>
    /// The game's link to the Steam client: the SteamLink_* entry points, the lobby and P2P state,
    /// and the Steam callbacks, handed on to the game when Update pumps them.
    /// </summary>
    public class SteamLinkHook
    {
        public static SteamLinkHook SH;

        public static ulong SteamLobbyID;
        // 0 until the host of the lobby is known; then the lobby owner (the local user on the host).
        public static ulong SteamGameHostID;
        public static bool IsConnectedP2P;
        public static bool P2PFailedFlag;
        public static uint AppID { get { return SteamClient.Local.AppID; } }

        // Steam debug log, newest first.
        public LinkedList<string> SteamMessageQueue = new LinkedList<string>();
        // P2P packets received and not yet read, oldest first.
        public LinkedList<byte[]> IncomingClientData = new LinkedList<byte[]>();

        // Each string entry point keeps its last answer alive until its next call.
        static IntPtr personaNameText, lobbyDataText, lobbyMemberDataText;

        public void Update()
        {
            SteamLink_Update();
        }

        /// <summary>
        /// The Steam user is signed in: it becomes a gamer, and so the game's local player.
        /// </summary>
        public void UserArrived(ulong steamId)
        {
            SteamGamer g = new SteamGamer();
            g.SteamID = steamId;
            Detour.Gm.GamerSignedinCallback(g);
        }

        public List<IGamer> SignedInGamers()
        {
            List<IGamer> all = new List<IGamer>(4);
            for (int p = 0; p < Detour.Gm.Players.Count; p++)
            {
                SteamGamer g = Detour.Gm.Players[p].TheGamer as SteamGamer;
                if (g != null && g.IsLocal)
                    all.Add(g);
            }
            return all;
        }

        public string GetLocalUserGamertag()
        {
            return SteamClient.Local.PersonaName;
        }

        /// <summary>
        /// Asks for a lobby for up to 4 players; SteamLobbyID stays 0 until it is created.
        /// </summary>
        public void StartCreateLobby()
        {
            SteamLobbyID = 0;
            SteamClient.Local.CreateLobby(4);
        }

        /// <summary>
        /// Starts this machine's side of a network game and opens the P2P session with the host (the
        /// host with itself); IsConnectedP2P or P2PFailedFlag tells how that went.
        /// </summary>
        public void SetupGameServer()
        {
            IsConnectedP2P = false;
            P2PFailedFlag = false;
            SteamClient.Local.StartLocalServer();
            SteamClient.Local.ConnectP2P(SteamGameHostID);
        }

        public void DestroyGameServer()
        {
            SteamClient.Local.StopLocalServer();
            IsConnectedP2P = false;
        }

        public void LeaveLobby()
        {
            SteamLink_Matchmaking_LeaveLobby(SteamLobbyID);
            SteamLobbyID = 0;
            IsConnectedP2P = false;
        }

        private void Callback(SteamEvent e)
        {
            switch (e.Type)
            {
                case SteamEventType.LobbyCreated:
                    SteamMessageQueue.AddFirst("Lobby created " + e.Lobby);
                    SteamLobbyID = e.Lobby;
                    SteamLink_Matchmaking_SetLobbyData(e.Lobby, "name", GetLocalUserGamertag());
                    break;
                case SteamEventType.LobbyEntered:
                    SteamMessageQueue.AddFirst("Lobby entered " + e.Lobby + " response " + e.Result);
                    if (e.Result == 1)
                        SteamLobbyID = e.Lobby;
                    Detour.Gm.SteamLobbyEntered(e.Lobby, 0, false, e.Result);
                    break;
                case SteamEventType.LobbyChatUpdate:
                    SteamMessageQueue.AddFirst("Lobby member " + e.User + " change " + e.Result);
                    Detour.Gm.UserStateChange(e.Lobby, e.User, e.User, e.Result);
                    break;
                case SteamEventType.LobbyDataUpdate:
                    // The host marks the lobby when its game starts (SteamNetworkSession.StartGame);
                    // the other members take the start and follow it into the game.
                    if (!Detour.Gm.IsLobbyHost && !Detour.Gm.IsPlaying &&
                        Detour.StringFromIntPtr(SteamLink_Matchmaking_GetLobbyData(e.Lobby, "gamestarted")) == "true")
                    {
                        SteamMessageQueue.AddFirst("Game started in lobby " + e.Lobby);
                        ((SteamNetworkSession)Detour.Gm.TheNetworkSession).TakeGameStart();
                        Detour.Gm.GameStarted();
                    }
                    break;
                case SteamEventType.P2PSessionConnected:
                    SteamMessageQueue.AddFirst("P2P connected " + e.User);
                    IsConnectedP2P = true;
                    break;
                case SteamEventType.P2PSessionConnectFail:
                    SteamMessageQueue.AddFirst("P2P connect failed " + e.User);
                    P2PFailedFlag = true;
                    break;
                case SteamEventType.P2PPacket:
                    SteamLinkCallback_NetPacketReceived(e.Data.Length, e.Data);
                    break;
            }
        }

        /// <summary>
        /// A packet for this machine, from the network or sent to itself: queued for the gamers to read.
        /// </summary>
        public static void SteamLinkCallback_NetPacketReceived(int length, byte[] data)
        {
            byte[] packet = new byte[length];
            Array.Copy(data, packet, length);
            SH.IncomingClientData.AddLast(packet);
        }

        private static IntPtr Utf8(ref IntPtr text, string s)
        {
            if (text != IntPtr.Zero)
                Marshal.FreeHGlobal(text);
            byte[] b = System.Text.Encoding.UTF8.GetBytes(s);
            text = Marshal.AllocHGlobal(b.Length + 1);
            Marshal.Copy(b, 0, text, b.Length);
            Marshal.WriteByte(text, b.Length, 0);
            return text;
        }

        #region SteamLink entry points

        public static void SteamLink_Update()
        {
            foreach (SteamEvent e in SteamClient.Local.RunCallbacks())
                SH.Callback(e);
        }

        public static ulong SteamLink_User_GetLocalUserSteamID()
        {
            return SteamClient.Local.SteamID;
        }

        public static void SteamLink_User_InitiateGameConnection(int serverIP, int serverPort, int secure)
        {
            SteamClient.Local.InitiateGameConnection((uint)serverIP, (ushort)serverPort, secure != 0);
        }

        public static IntPtr SteamLink_Friends_GetFriendPersonaName(ulong steamId)
        {
            return Utf8(ref personaNameText, SteamClient.Local.GetFriendPersonaName(steamId));
        }

        public static int SteamLink_Friends_GetMediumFriendAvatar(ulong steamId)
        {
            return SteamClient.Local.GetMediumFriendAvatar(steamId);
        }

        // Width in the low 32 bits, height in the high 32 bits.
        public static ulong SteamLink_Utils_GetImageSize(int image)
        {
            uint width, height;
            SteamClient.Local.GetImageSize(image, out width, out height);
            return ((ulong)height << 32) | width;
        }

        public static bool SteamLink_Utils_GetImageRGBA(int image, byte[] dest, int destSize)
        {
            return SteamClient.Local.GetImageRGBA(image, dest, destSize);
        }

        public static bool SteamLink_IsValidID(ulong id)
        {
            return SteamClient.IsValidID(id);
        }

        public static bool SteamLink_IsLocalServerStarted()
        {
            return SteamClient.Local.IsLocalServerStarted;
        }

        public static void SteamLink_Matchmaking_RequestLobbyList(int distanceFilter)
        {
            SteamClient.Local.RequestLobbyList(distanceFilter);
        }

        public static int SteamLink_Matchmaking_GetLobbyListCount()
        {
            return SteamClient.Local.GetLobbyListCount();
        }

        public static ulong SteamLink_Matchmaking_GetLobbyIDByIndex(int index)
        {
            return SteamClient.Local.GetLobbyIDByIndex(index);
        }

        public static void SteamLink_Matchmaking_JoinLobby(ulong lobbyId)
        {
            SteamClient.Local.JoinLobby(lobbyId);
        }

        public static void SteamLink_Matchmaking_LeaveLobby(ulong lobbyId)
        {
            SteamClient.Local.LeaveLobby(lobbyId);
        }

        public static IntPtr SteamLink_Matchmaking_GetLobbyData(ulong lobbyId, string key)
        {
            return Utf8(ref lobbyDataText, SteamClient.Local.GetLobbyData(lobbyId, key));
        }

        public static void SteamLink_Matchmaking_SetLobbyData(ulong lobbyId, string key, string value)
        {
            SteamClient.Local.SetLobbyData(lobbyId, key, value);
        }

        public static IntPtr SteamLink_Matchmaking_GetLobbyMemberData(ulong lobbyId, ulong member, string key)
        {
            return Utf8(ref lobbyMemberDataText, SteamClient.Local.GetLobbyMemberData(lobbyId, member, key));
        }

        public static void SteamLink_Matchmaking_SetLobbyMemberData(ulong lobbyId, string key, string value)
        {
            SteamClient.Local.SetLobbyMemberData(lobbyId, key, value);
        }

        public static void SteamLink_Matchmaking_SetLobbyOwner(ulong lobbyId, ulong newOwner)
        {
            SteamClient.Local.SetLobbyOwner(lobbyId, newOwner);
        }

        public static ulong SteamLink_Matchmaking_GetLobbyOwner(ulong lobbyId)
        {
            return SteamClient.Local.GetLobbyOwner(lobbyId);
        }

        public static void SteamLink_SteamMatchmakingServers_RequestInternetServerList(uint appId)
        {
            SteamClient.Local.RequestInternetServerList(appId);
        }

        public static void SteamLink_Networking_SendDataToClient(ulong steamId, int length, IntPtr data, int sendType)
        {
            byte[] packet = new byte[length];
            Marshal.Copy(data, packet, 0, length);
            SteamClient.Local.SendP2PPacket(steamId, packet, length);
        }

        public static void SteamLink_UserStats_SetAchievement(string apiName)
        {
            SteamClient.Local.SetAchievement(apiName);
        }

        public static void SteamLink_UserStats_StoreStats()
        {
            SteamClient.Local.StoreStats();
        }

        #endregion
    }
}
