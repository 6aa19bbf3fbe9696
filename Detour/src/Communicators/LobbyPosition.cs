/*
 * Keeps the lobby roster in step across the session. Clients report their joining flag to the
 * host. The host broadcasts every slot status and, for each player not abandoned, position, team,
 * target side, color, theme, factory tile, flags and coins. Non-host receivers apply each record
 * to the matching player, reuse an AI at the same position for an unknown tag, ask Steam to join
 * unknown gamers, or recreate AI players. They then reorder the list by lobby index, refresh the
 * scrolling board, and publish the player count to the Steam lobby.
 */
using System;
using System.Collections.Generic;
using Detour.Screens;
using Detour.NetFacade;

namespace Detour.Communicators
{
    public class LobbyPosition : Communicator
    {
        //---------------------
        //The infrequent ToString() to facilitate debugging
        public override string ToString() { return "LobbyPosition:Communicator"; }

        public static ushort Id { get { return 3; } }

        public override ushort GetClientToServerId()
        { return (ushort)Id; }

        public override void TellHostImpl(Player p, params object[] args)
        {
            // args[0] is read before the null check, so the args must hold the flag even when p is
            // null.
            bool joinInProgress = (bool)args[0];

            if (p == null)
                return;

            ThePacketWriter.Write(p.GamerTag);
            ThePacketWriter.Write(joinInProgress);
        }
        public override void ProcessTellHostImpl()
        {
            string tag = ThePacketReader.ReadString();
            bool isJoiningFlag = ThePacketReader.ReadBoolean();

            Player p = Gm.FindPlayerByGamerTag(tag);

            if (p != null)
                p.IsJoiningFlag &= isJoiningFlag;
        }
        public override void BroadcastImpl(Player p, params object[] args)
        {
            // The receiver loops this many times, so the count must equal the records written
            // below; it is sent as a byte and wraps above 255.
            ThePacketWriter.Write((byte)Gm.UnAbandonedPlayersCount);// Sending down all the people in the game
            ThePacketWriter.Write((byte)LobbyBase.slotStaus[0]);// Sending down all the team sizes
            ThePacketWriter.Write((byte)LobbyBase.slotStaus[1]);// Sending down all the team sizes
            ThePacketWriter.Write((byte)LobbyBase.slotStaus[2]);// Sending down all the team sizes
            ThePacketWriter.Write((byte)LobbyBase.slotStaus[3]);// Sending down all the team sizes

            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player player = Gm.Players[i];

                // Every player, abandoned or not, gets its list position as lobby index before its
                // record is written.
                player.ValidatePlayerTargetSide();
                player.PlayerLobbyIndex = i;

                if (!player.isAbandoned)
                {
                    player.AssignPositionAndTeamAndColorIf(false);

                    WriteGamerTag(player);

                    // A player without a gamer sends 0, which receivers treat as having no Steam
                    // identity; any gamer present must be a SteamGamer for the cast.
                    ThePacketWriter.Write(player.TheGamer == null ? 0UL : (player.TheGamer as SteamGamer).SteamID);
                    ThePacketWriter.Write((byte)player.PlayerPosition);
                    ThePacketWriter.Write((byte)player.PlayerTeam);
                    ThePacketWriter.Write((byte)player.PlayerTarget);
                    ThePacketWriter.Write((byte)player.PositionColor);
                    ThePacketWriter.Write((ushort)player.Theme);
                    ThePacketWriter.Write((bool)player.IsJoiningFlag);
                    // 250 in both coordinates marks "no factory tile"; the receiver tests x ==
                    // 250.
                    if (player.FactoryTile == null)
                    {//Send two bytes of 250
                        ThePacketWriter.Write((byte)250);
                        ThePacketWriter.Write((byte)250);
                    }
                    else
                    {
                        ThePacketWriter.Write((byte)player.FactoryTile.BoardX);
                        ThePacketWriter.Write((byte)player.FactoryTile.BoardY);
                    }

                    ThePacketWriter.Write((byte)(player.IsPartyLeader ? 1 : 0));
                    ThePacketWriter.Write((byte)(player.IsAI ? 1 : 0));
                    ThePacketWriter.Write((byte)player.AISkillLevel);
                    // Coins go as an unsigned integer, so the fraction is dropped: 123.7 becomes
                    // 123.
                    ThePacketWriter.Write((uint)player.Coins);
                }
            }
        }
        public override void ReceiveImpl(IGamer ng)
        {
            int len = ThePacketReader.ReadByte();

            // Get the slot status down
            LobbyBase.slotStaus[0] = (LobbyBase.SlotStatusType)ThePacketReader.ReadByte();
            LobbyBase.slotStaus[1] = (LobbyBase.SlotStatusType)ThePacketReader.ReadByte();
            LobbyBase.slotStaus[2] = (LobbyBase.SlotStatusType)ThePacketReader.ReadByte();
            LobbyBase.slotStaus[3] = (LobbyBase.SlotStatusType)ThePacketReader.ReadByte();

            // Kept so the Steam lobby data is updated only when this packet changes the roster
            // size.
            int priotPlayerCount = Gm.Players.Count;

            for (int i = 0; i < len; i++)
            {
                string gamerTag = ThePacketReader.ReadString();
                ulong steamId = ThePacketReader.ReadUInt64();
                // Field order must mirror BroadcastImpl record by record, or every later field
                // misreads.
                Player.PlayerPositionType playerPosition = (Player.PlayerPositionType)ThePacketReader.ReadByte();
                Player.PlayerPositionType playerTeam = (Player.PlayerPositionType)ThePacketReader.ReadByte();
                Player.BoardSideType playerSide = (Player.BoardSideType)ThePacketReader.ReadByte();
                Player.PlayerColor color = (Player.PlayerColor)ThePacketReader.ReadByte();
                Player.PlayerThemeType playerTheme = (Player.PlayerThemeType)ThePacketReader.ReadUInt16();
                bool isJoiningFlag = ThePacketReader.ReadBoolean();
                int x = (int)ThePacketReader.ReadByte();
                int y = (int)ThePacketReader.ReadByte();
                bool isPartyLeader = ThePacketReader.ReadByte() == 1;
                bool isAI = ThePacketReader.ReadByte() == 1;
                Player.AIDifficultyFlags skill = (Player.AIDifficultyFlags)ThePacketReader.ReadByte();
                int coins = (int)ThePacketReader.ReadUInt32();

                // The host still reads each record to keep the reader aligned, but it applies none
                // of them.
                if (!Gm.TheNetworkSession.IsHost)
                {
                    Player r = Gm.FindPlayerByGamerTag(gamerTag);

                    if (r == null)
                    {
                        // Mutate an AI to be a player
                        for (int j = 0; j < Gm.Players.Count; j++)
                        {
                            Player ai = Gm.Players[j];
                            // The first AI at the incoming position takes the tag, and the lookup
                            // after that returns that AI.
                            if (ai.PlayerPosition == playerPosition && ai.IsAI)
                            {
                                ai._gamerTag = gamerTag;
                                r = Gm.FindPlayerByGamerTag(gamerTag);
                                break;
                            }
                        }
                    }

                    // A record with no match and no Steam id creates a new player only when it is
                    // an AI; otherwise it is skipped.
                    if (r == null && steamId != 0)
                    {
                        // We got a position packet for a player not in the session yet, let's force them to join
                        (Gm.TheNetworkSession as SteamNetworkSession).GotGamerJoined(steamId);
                    }
                    else if (r == null)
                    {
                        if (isAI)
                        {
                            // He changed positions, we need to re-create him in the lobby
                            r = new Player();
                            r.IsAI = true;
                            r._gamerTag = gamerTag;

                            Gm.Players.Add(r);
                        }
                    }

                    if (r != null)
                    {
                        r.IsAI = isAI;
                        if (isAI)
                            r.AISkillLevel = skill;

                        // Same one-way rule as on the host: a false report clears the flag, a true
                        // one cannot restore it.
                        r.IsJoiningFlag &= isJoiningFlag;
                        r.PlayerLobbyIndex = i;
                        r.PositionColor = color;

                        // The local player keeps its own theme instead of taking the host's value.
                        if (!r.IsLocal)
                            r.Theme = playerTheme;

                        r.PlayerPosition = playerPosition;
                        r.PlayerTeam = playerTeam;
                        r.PlayerTarget = playerSide;
                        // Only the local player's record changes the IsLobbyHost setting.
                        r.IsPartyLeader = isPartyLeader;
                        // The local user tracks whether it leads the lobby
                        if (r.IsLocal)
                            Gm.IsLobbyHost = isPartyLeader;

                        // The marker 250 or an off-board position clears the factory tile; the
                        // board is indexed row first, as Board[y][x].
                        if (x == 250 || Sc.IsOffBoard(x, y))
                        {
                            r.FactoryTile = null;
                        }
                        else
                        {
                            r.FactoryTile = Sc.Board[y][x];
                        }

                        r.Coins = coins;
                    }
                }
            }


            // Sort players by lobby index
            List<Player> sortedPlayers = new List<Player>();

            // Each player is inserted at its lobby index, or appended when the index is at or past
            // the current length. Indexes 2, 0, 1 in that order give [P2], then [P0, P2], then
            // [P0, P1, P2].
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player p = Gm.Players[i];
                if (p.PlayerLobbyIndex >= sortedPlayers.Count)
                    sortedPlayers.Add(p);
                else
                    sortedPlayers.Insert(p.PlayerLobbyIndex, p);
            }
            Gm.Players = sortedPlayers;

            // The scrolling board is set up again after the reorder, so it sees the final player
            // order.
            if (Sc.IsSegmentMode)
                Sc.SetupForScrollingBoard();
            int currentPlayerCount = Gm.Players.Count;
            // The "players" value on the Steam lobby is rewritten only when the count differs from
            // the count before this packet.
            if (priotPlayerCount != currentPlayerCount) {
                SteamLinkHook.SteamLink_Matchmaking_SetLobbyData(SteamLinkHook.SteamLobbyID, "players", Gm.Players.Count.ToString());
            }
        }
    }
}
