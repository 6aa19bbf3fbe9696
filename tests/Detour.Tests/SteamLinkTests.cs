/*
 * Puts two Steam users on one machine: a SteamClient for a second user hosts a lobby, and this
 * process, through SteamLinkHook's static functions, lists the lobby, joins it, receives packets
 * and leaves. The hook singleton SH is swapped for a fresh instance for the test and put back in
 * finally, together with the network session. Lobby events and P2P packets arrive asynchronously,
 * so Until polls the host's callbacks or the hook's incoming queue. STEAMLINK_DIR names the
 * directory handed to the client.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Detour.NetFacade;
using Microsoft.Xna.Framework.Net;
using SteamLink;
using Xunit;

namespace Detour.Tests
{
    [Collection("Game")]
    public class SteamLinkTests
    {
        // Polls until the condition holds, for at most 5 seconds.
        static bool Until(Func<bool> condition)
        {
            // 250 polls with 20 ms sleeps between them give about five seconds; on timeout it
            // returns false, so the calling Assert fails instead of waiting forever.
            for (int i = 0; i < 250; i++)
            {
                if (condition())
                    return true;
                Thread.Sleep(20);
            }
            return false;
        }

        [Fact]
        public void LobbyOfAnotherUserIsListedAndJoinedAndPacketsArrive()
        {
            string dir = Environment.GetEnvironmentVariable("STEAMLINK_DIR");

            // The other user, as another game process on this machine would be, hosts a lobby.
            SteamClient host = new SteamClient(SteamClient.IndividualID(7002), "Hostess", dir);
            host.CreateLobby(4);
            // The lobby id is taken from the LobbyCreated event that the host's callbacks return
            // right after CreateLobby.
            ulong lobby = host.RunCallbacks().Find(e => e.Type == SteamEventType.LobbyCreated).Lobby;
            host.SetLobbyData(lobby, "name", "Hostess");

            // This process joins it the way AvailableSessions does.
            SteamLinkHook game = SteamLinkHook.SH;
            // A fresh hook, so lobby and packet state from the running game's hook does not leak
            // into the test; the original is kept in game and restored in finally.
            SteamLinkHook.SH = new SteamLinkHook();
            global::Detour.Detour gm = global::Detour.Detour.Gm;
            ulong me = SteamLinkHook.SteamLink_User_GetLocalUserSteamID();
            try
            {
                SteamLinkHook.SteamLink_Matchmaking_RequestLobbyList(3);
                Assert.Equal(1, SteamLinkHook.SteamLink_Matchmaking_GetLobbyListCount());
                Assert.Equal(lobby, SteamLinkHook.SteamLink_Matchmaking_GetLobbyIDByIndex(0));
                Assert.Equal("Hostess", global::Detour.Detour.StringFromIntPtr(SteamLinkHook.SteamLink_Matchmaking_GetLobbyData(lobby, "name")));

                SteamLinkHook.SteamLink_Matchmaking_JoinLobby(lobby);
                gm.TheNetworkSession = new SteamNetworkSession(NetworkSessionType.SystemLink);
                SteamLinkHook.SH.Update();
                // Detour.SteamLobbyEntered takes the host from the lobby owner.
                Assert.Equal(host.SteamID, SteamLinkHook.SteamGameHostID);
                Assert.Equal(lobby, SteamLinkHook.SteamLobbyID);
                // The host sees this user's join as a LobbyChatUpdate for this user's ID with
                // Result 1; after leaving, the same event carries Result 2.
                Assert.True(Until(() => host.RunCallbacks().Exists(e => e.Type == SteamEventType.LobbyChatUpdate && e.User == me && e.Result == 1)));

                // A packet from the host's client, and one this machine sends itself, as a host does.
                host.SendP2PPacket(me, new byte[] { 9, 8, 7 }, 3);
                byte[] sent = { 1, 2, 3, 4, 5 };
                // The send takes an unmanaged pointer, so the bytes are copied into HGlobal memory
                // and freed once the call returns.
                IntPtr ptr = Marshal.AllocHGlobal(sent.Length);
                Marshal.Copy(sent, 0, ptr, sent.Length);
                SteamLinkHook.SteamLink_Networking_SendDataToClient(me, sent.Length, ptr, (int)SendType.Reliable);
                Marshal.FreeHGlobal(ptr);
                // Update runs inside the poll so arrivals reach IncomingClientData; the wait ends
                // when both packets, the host's and the self-sent one, are queued.
                Assert.True(Until(() => { SteamLinkHook.SH.Update(); return SteamLinkHook.SH.IncomingClientData.Count == 2; }));
                // The queue keeps arrival order: the host's three bytes first, the self-sent five
                // last.
                Assert.Equal(new byte[] { 9, 8, 7 }, SteamLinkHook.SH.IncomingClientData.First.Value);
                Assert.Equal(sent, SteamLinkHook.SH.IncomingClientData.Last.Value);

                SteamLinkHook.SH.LeaveLobby();
                Assert.True(Until(() => host.RunCallbacks().Exists(e => e.Type == SteamEventType.LobbyChatUpdate && e.User == me && e.Result == 2)));
            }
            finally
            {
                // Leaving again here means a failed assertion still takes this user out of the
                // lobby; after a passing run it is a second call.
                SteamLinkHook.SH.LeaveLobby();
                host.LeaveLobby(lobby);
                gm.TheNetworkSession = null;
                SteamLinkHook.SH = game;
            }
        }
    }
}
