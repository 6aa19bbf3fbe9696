/*
 * Large-bomb launch travels in three steps. The client sends its tag, factory tile, clicked tile
 * and scroll count to the host. The host checks and deducts the coins, assigns a vehicle id, and
 * broadcasts. Every receiver then sets the player's coins and aims its factory missile at the
 * clicked tile, shifted to its own scroll position. The field order written in TellHostImpl and
 * BroadcastImpl must match the reads in ProcessTellHostImpl and ReceiveImpl exactly.
 */
using System;
using Detour.GamePlay;
using Microsoft.Xna.Framework;
using Detour.NetFacade;


namespace Detour.Communicators
{
    public class LargeBomb : Communicator
    {
        //---------------------
        //The infrequent ToString() to facilitate debugging
        public override string ToString() { return "LargeBomb:Communicator"; }

        public static ushort Id { get { return 8; } }

        public override ushort GetClientToServerId()
        { return (ushort)Id; }
        public override bool ValidateTellHost(Player p, params object[] args)
        {
            // Client-side gate before sending; the host tests the coins again on receipt, because
            // the client's balance may be stale.
            return p.Coins >= p.BuildCostCalc.BigBombCost(p);
        }
        public override void TellHostImpl(Player p, params object[] args)
        {
            // args[0] must be the clicked board tile as a Point; every coordinate is sent as a
            // byte, so values above 255 would wrap.
            Point clickedTile = (Point)args[0];

            //Write in the gamer tag so we can find the player on the host
            ThePacketWriter.Write(p.GamerTag);

            //Write in the tile in which the factory is located
            if (p.FactoryTile != null)
            {
                ThePacketWriter.Write((byte)p.FactoryTile.LocationBoard.X);
                ThePacketWriter.Write((byte)p.FactoryTile.LocationBoard.Y);
            }
            else
            {
                // Without a factory tile, the middle column of the bottom row is sent instead; a
                // board 10 tiles wide and 20 high gives (5, 19).
                ThePacketWriter.Write((byte)(Sc.WidthInTiles / 2));
                ThePacketWriter.Write((byte)(Sc.HeightInTiles - 1));
            }

            ThePacketWriter.Write((byte)clickedTile.X);
            ThePacketWriter.Write((byte)clickedTile.Y);
            // The sender's scroll count goes with the tile, so receivers can map the clicked row
            // onto a board that has scrolled a different amount.
            ThePacketWriter.Write((int)Sc.TotalRowsScrolled);
        }
        public override void ProcessTellHostImpl()
        {
            string tag = ThePacketReader.ReadString();

            //Read the tile coords from the packet
            int ux = (int)ThePacketReader.ReadByte();
            int uy = (int)ThePacketReader.ReadByte();
            int tx = (int)ThePacketReader.ReadByte();
            int ty = (int)ThePacketReader.ReadByte();
            // Reads mirror TellHostImpl: tag, factory X and Y, clicked X and Y, then the Int32
            // scroll count.
            int totalRowsScrolled = ThePacketReader.ReadInt32();


            Player p = Gm.FindPlayerByGamerTag(tag);

            if (p == null)
                return;

            // Host-side recheck against the same BigBombCost before the coins are touched.
            if (p.Coins <= p.BuildCostCalc.BigBombCost(p))
                return;

            // Coins are deducted only on the host; the new balance goes out in the broadcast and
            // overwrites every peer's copy.
            p.Coins -= p.BuildCostCalc.BigBombCost(p);

            // Vehicle.NextId is advanced only on the host, so every peer receives the same missile
            // id.
            Broadcast(p, ux, uy, tx, ty, Vehicle.NextId++, totalRowsScrolled);
        }
        public override void BroadcastImpl(Player p, params object[] args)
        {
            int ux = (int)args[0];
            int uy = (int)args[1];
            int tx = (int)args[2];
            int ty = (int)args[3];
            int id = (int)args[4];
            int totalRowsScrolled = (int)args[5];

            //Write in the gamer tag so we can find the player on the clients
            ThePacketWriter.Write(p.GamerTag);

            //Write in the tile coords
            ThePacketWriter.Write((byte)ux);
            ThePacketWriter.Write((byte)uy);
            ThePacketWriter.Write((byte)tx);
            ThePacketWriter.Write((byte)ty);

            ThePacketWriter.Write((Int32)totalRowsScrolled);
            ThePacketWriter.Write((Int32)id);
            // Sent after the deduction, so this is the post-launch balance.
            ThePacketWriter.Write((float)p.Coins);
        }

        public override void ReceiveImpl(IGamer n)
        {
            string tag = ThePacketReader.ReadString();

            int ux = (int)ThePacketReader.ReadByte();
            int uy = (int)ThePacketReader.ReadByte();
            int tx = (int)ThePacketReader.ReadByte();
            int ty = (int)ThePacketReader.ReadByte();
            int totalRowsScrolled = ThePacketReader.ReadInt32();
            int vehicleId = ThePacketReader.ReadInt32();
            float coins = ThePacketReader.ReadSingle();

            Player p = Gm.FindPlayerByGamerTag(tag);

            if (p == null)
                return;

            // Coins are applied before the off-board test, so a dropped launch still updates the
            // balance.
            p.Coins = coins;

            // Example: sent at scroll count 12 and received at 14, clicked row 7 maps to 7 + (12 -
            // 14) = 5; a row that has left the board ends the handling here.
            if (Sc.IsOffBoard(tx, ty + (totalRowsScrolled - Sc.TotalRowsScrolled)))
                return;
            p.FactoryTargetWorld = Sc.Board[ty + (totalRowsScrolled - Sc.TotalRowsScrolled)][tx].LocationWorld;
            p.FactoryIsTargeted = true;
            p.FactoryIsFiringNuke = true;
            p.FactoryMissileUid = vehicleId;

            ++p.Stats.BombsLaunched;

            // The announcement and sound play only when the receiving gamer's player (n.Tag) is
            // the box leader.
            if (((Player)n.Tag).IsBoxLeader)
            {
                Gm.Announce("announce_bomb", p.GamerTagSanitized,
                    ref Player.PlayerColorValues[(int)p.PositionColor],
                    ref p.LookAtPoint);

                Gm.PlayGlobalSfx("object_factorycannon");
            }
            // Every local human player is told of the shot from the launching player's factory
            // tile.
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player player = Gm.Players[i];
                if (!player.IsAI && player.IsLocal)
                    player.CannonFired(p.FactoryTile);
            }

            p.RefreshTurretCount();
        }
    }
}
