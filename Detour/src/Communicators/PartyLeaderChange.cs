/*
 * Moves party leadership in three network hops: a player asks the host with TellHostImpl, the
 * host's ProcessTellHostImpl hands the lobby to the named player and broadcasts the tag, and every
 * machine's ReceiveImpl updates its leader flags, host target and lobby menus. Players are matched
 * by gamertag alone, read from the shared packet reader.
 */
namespace Detour.Communicators
{
    public class PartyLeaderChange : Communicator
    {
        public override string ToString()
        {
            return "PartyLeaderChange:Communicator";
        }

        /// <summary>
        /// Message id 5 tags this communicator's packets, and GetClientToServerId hands out the
        /// same value.
        /// </summary>
        public static ushort Id
        {
            get
            {
                return 5;
            }
        }

        public override ushort GetClientToServerId()
        {
            return Id;
        }


        public override void TellHostImpl(Player p, params object[] args)
        {
            // args[0] must be the Player who is to lead. Only the gamertag travels, so the host
            // must find that same tag in its own player list.
            var player = args[0] as Player;
            ThePacketWriter.Write(player.GamerTag);
        }

        public override void ProcessTellHostImpl()
        {
            var gamertag = ThePacketReader.ReadString();

            var NewPartyLeadersPlayer = Gm.FindPlayerByGamerTag(gamertag);
            // An unknown tag ends processing here, so nothing is handed over and nothing is
            // broadcast.
            if (NewPartyLeadersPlayer == null)
            {
                return;
            }

            // The Steam lobby goes with the leadership, handed over by its owner (this box) before the
            // others hear of it, so the new leader may set the lobby data: the name, and gamestarted
            // that starts the others.
            NetFacade.SteamLinkHook.SteamLink_Matchmaking_SetLobbyOwner(NetFacade.SteamLinkHook.SteamLobbyID, (NewPartyLeadersPlayer.TheGamer as NetFacade.SteamGamer).SteamID);
            Broadcast(NewPartyLeadersPlayer);
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            ThePacketWriter.Write(p.GamerTag);
        }



        public override void ReceiveImpl(NetFacade.IGamer n)
        {
            var gamertag = ThePacketReader.ReadString();
            // Every flag is cleared before the lookup, so an unknown tag leaves no player marked
            // as leader.
            foreach (var p in Gm.Players)
                p.IsPartyLeader = false;

            var NewPartyLeader = Gm.FindPlayerByGamerTag(gamertag);
            if (NewPartyLeader == null)
                 return;

            NewPartyLeader.IsPartyLeader = true;
            // Messages for the host go to the new leader from now on.
            NetFacade.SteamLinkHook.SteamGameHostID = (NewPartyLeader.TheGamer as NetFacade.SteamGamer).SteamID;


            // Only the machine whose local player became leader acts as lobby host; every other
            // machine drops the role.
            if (NewPartyLeader.IsLocal)
                Gm.IsLobbyHost = true;
            else
                Gm.IsLobbyHost = false;

            // The four lobby screens rebuild their menu items after the host flag changes, so each
            // one sees the new IsLobbyHost value.
            global::Detour.Screens.LobbyLocal.Singelton.SetupMenuItems();
            global::Detour.Screens.LobbyRanked.Singelton.SetupMenuItems();
            global::Detour.Screens.LobbySystemLink.Singelton.SetupMenuItems();
            global::Detour.Screens.LobbyXboxLive.Singelton.SetupMenuItems();

            // updates our display of the party leader's name
            NetFacade.SteamLinkHook.SteamLink_Matchmaking_SetLobbyData(NetFacade.SteamLinkHook.SteamLobbyID, "name", NetFacade.SteamLinkHook.SH.GetLocalUserGamertag());

        }

    }
}
