/*
 * Sends and receives the announcement of an AI player joining a game, and only the broadcast
 * direction is used. BroadcastImpl writes the gamertag, then colour, team, position, skill level
 * and factory tile coordinates as single bytes. ReceiveImpl reads them back in the same order to
 * build a local AI Player and add it to the game. When the lead player is local, it then
 * revalidates the board and rebroadcasts lobby positions.
 */
using System;
using System.Linq;
using Detour;
using Detour.NetFacade;

namespace Detour.Communicators
{
    public class AddAI : Communicator
    {
        public override string ToString() { return "AddAI:Communicator"; }

        /// <summary>
        /// Returned by GetClientToServerId so that packets of this kind can be matched to this
        /// communicator.
        /// </summary>
        public static ushort Id { get { return 21; } }
        public override UInt16 GetClientToServerId() { return Id; }

        public override void TellHostImpl(Player p, params object[] args)
        {
            // Both host-directed entry points throw, so this message can travel only by Broadcast.
            throw new InvalidOperationException();
        }

        public override void ProcessTellHostImpl()
        {
            throw new InvalidOperationException();
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            WriteGamerTag(p);
            // Each enum is cast to one byte, and ReceiveImpl reads them in exactly this order, so
            // the two methods have to change together.
            ThePacketWriter.Write((byte)p.PositionColor);
            ThePacketWriter.Write((byte)p.PlayerTeam);
            ThePacketWriter.Write((byte)p.PlayerPosition);
            ThePacketWriter.Write((byte)p.AISkillLevel);
            if (p.FactoryTile == null)
            {
                // 250 in both coordinates marks a player with no factory tile; ReceiveImpl checks
                // only the x byte for it.
                ThePacketWriter.Write((byte)250);
                ThePacketWriter.Write((byte)250);
            }
            else
            {
                // Coordinates are cast to bytes, so only values 0 to 255 survive the round trip.
                ThePacketWriter.Write((byte)p.FactoryTile.BoardX);
                ThePacketWriter.Write((byte)p.FactoryTile.BoardY);
            }
        }

        public override void ReceiveImpl(IGamer n)
        {
            string gamertag = ThePacketReader.ReadString();
            Player.PlayerColor pc = (Player.PlayerColor)ThePacketReader.ReadByte();

            Player.PlayerPositionType team = (Player.PlayerPositionType)ThePacketReader.ReadByte();
            Player.PlayerPositionType pos = (Player.PlayerPositionType)ThePacketReader.ReadByte();
            Player.AIDifficultyFlags dif = (Player.AIDifficultyFlags)ThePacketReader.ReadByte();
            int boardx = ThePacketReader.ReadByte();
            int boardy = ThePacketReader.ReadByte();

            
            Player p = new Player();
                p.IsAI = true;
                p.PositionColor = pc;
                p.PlayerTeam = team;
                p.PlayerPosition = pos;
                p._gamerTag = gamertag;
                p.AISkillLevel = dif;
                // A received coordinate is used only if it falls inside the board's rows and that
                // row's columns; for example, x=3, y=40 on a 30-row board leaves FactoryTile null.
                if (boardx == 250 /* 250 = no factory tile */)
                    p.FactoryTile = null;
                else if (boardy < DetourBase.Sc.Board.Count() && boardx < DetourBase.Sc.Board[boardy].Count())
                    p.FactoryTile = DetourBase.Sc.Board[boardy][boardx];
                else
                    p.FactoryTile = null;
                p.CreateTileTrackers();
            DetourBase.Gm.Players.Add(p);
            p.AssignPositionAndTeamAndColorIf(false);
            // The tag is assigned again after AssignPositionAndTeamAndColorIf, so the received
            // gamertag is the value the player keeps.
            p._gamerTag = gamertag;

            Player leadPlay = DetourBase.Gm.LeadPlayer;
            // Only a machine whose lead player is local revalidates factories and counts, and it
            // skips rebroadcasting lobby positions once the game is starting.
            if (leadPlay.IsLocal)
            {
                DetourBase.Sc.ValidateFactoriesListAndMineAndGarageCounts();
                if (global::Detour.Screens.LobbyBase.IsStartingGame)
                    return;

                Communicator.Communicators[(int)LobbyPosition.Id].Broadcast(null);
            }
        }
    }
}
