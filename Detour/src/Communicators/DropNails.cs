/*
 * Places nails on the road. The client's TellHost sends its board coordinates, its scroll count
 * and the blueprint's high flag. The host checks the cost, deducts it and rebroadcasts. Each
 * receiver rebases the row onto its own scroll count, drops placements that fall off its board,
 * and then creates a NailsOnRoad in the owner's vehicle list. The tell and broadcast packets order
 * their fields differently: the tell sends rows before the flag, while the broadcast sends the
 * flag before rows and then coins. Each read side mirrors its own writer.
 */
using System;
using Microsoft.Xna.Framework;
using Detour.NetFacade;
using Detour.Screens;
using Detour.Screens.Blueprints;
using Detour.GamePlay;

namespace Detour.Communicators
{
    /// <summary>
    /// Server --> Client
    /// Broadcast positition of nails dropped on the road
    /// </summary>
    public class DropNails : Communicator
    {
        public override String ToString()
        {
            return "DropNails:Communicator";
        }

        public static ushort Id
        {
            get
            {
                const ushort CommId = 13;
                return CommId;
            }
        }

        public override ushort GetClientToServerId()
        {
            return Id;
        }

        public override bool ValidateTellHost(Player p, params object[] args)
        {
            // With no blueprint active, only coins are checked. With a blueprint, it must also be
            // placeable.
            if (p.TheBlueprint == null)
            {
                return (p.Coins >= p.BuildCostCalc.DropNailsCost(p));
            }
            else
            {
                return ((p.Coins >= p.BuildCostCalc.DropNailsCost(p)) && p.TheBlueprint.CanBePlaced());
            }
        }

        #region Implementations
        public override void TellHostImpl(Player p, params object[] args)
        {
            Point BoardUL = (Point)args[0];
            WriteGamerTag(p);
            // The coordinates are sent as single bytes, so board positions must stay below 256.
            ThePacketWriter.Write((byte)(BoardUL.X));
            ThePacketWriter.Write((byte)(BoardUL.Y));
            ThePacketWriter.Write(DetourBase.Sc.TotalRowsScrolled);
            // Only a NailsBlueprint carries a high flag. Any other blueprint, or none, sends false
            // so the packet layout stays fixed.
            if (p.TheBlueprint != null
                    && p.TheBlueprint is NailsBlueprint)
            {
                NailsBlueprint nb = p.TheBlueprint as NailsBlueprint;
                ThePacketWriter.Write((bool)(nb.high));
            }
            else
            {
                ThePacketWriter.Write((bool)false);
            }
        }
        public override void ProcessTellHostImpl()
        {
            String GamerTag = ThePacketReader.ReadString();
            int xBoardOffset = (int)ThePacketReader.ReadByte();
            int yBoardOffset = (int)ThePacketReader.ReadByte();

            int RowsScrolled = ThePacketReader.ReadInt32();
            bool IsHigh = ThePacketReader.ReadBoolean();
            Player p = DetourBase.Gm.FindPlayerByGamerTag(GamerTag);
            if (null == p) return;

            // The host requires coins strictly above the cost. A failed check drops the request
            // silently, with no broadcast.
            if ( p.Coins > p.BuildCostCalc.DropNailsCost(p)) 
            {
                p.Coins -= p.BuildCostCalc.DropNailsCost(p);
                // The order x, y, IsHigh, RowsScrolled must match the unpacking in BroadcastImpl.
                Broadcast(p, new object[] { xBoardOffset, yBoardOffset, IsHigh, RowsScrolled });
            }
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            int xBoardOffset = (int)args[0];
            int yBoardOffset = (int)args[1];
            bool IsHigh = (bool)args[2];
            int RowsScrolled = (int)args[3];

            WriteGamerTag(p);
            ThePacketWriter.Write((byte)(xBoardOffset));
            ThePacketWriter.Write((byte)(yBoardOffset));
            ThePacketWriter.Write((bool)(IsHigh));
            ThePacketWriter.Write(RowsScrolled);
            ThePacketWriter.Write(p.Coins);
        }

        
        public override void ReceiveImpl(IGamer n)
        {
            String GamerTag = ThePacketReader.ReadString();
            
            int xBoardOffset = (int)ThePacketReader.ReadByte();
            int yBoardOffset = (int)ThePacketReader.ReadByte();
            // This mirrors BroadcastImpl: the flag comes before the row count and the coins come
            // last, which differs from the tell packet.
            bool IsHigh = ThePacketReader.ReadBoolean();
            int RowsScrolled = ThePacketReader.ReadInt32();
            float Coins = ThePacketReader.ReadSingle();

            Player p = DetourBase.Gm.FindPlayerByGamerTag(GamerTag);
            if (null == p) return;

            // The sender's row is rebased by the difference in scroll counts. For example, if the
            // sender had scrolled 12 rows and this machine 10, RowsMine is 2, so a sent y of 5
            // maps to local row 7.
            int RowsMine = (RowsScrolled - DetourBase.Sc.TotalRowsScrolled);
            // An off-board target returns before the coins or stats change, so that machine keeps
            // its old coin value.
            if ( DetourBase.Sc.IsOffBoard(xBoardOffset, yBoardOffset + RowsMine))
            {
                return;
            }

            p.Coins = Coins;
            p.Stats.NailsUsed++;
            
            Tile FrontTile = DetourBase.Sc.Board[yBoardOffset + RowsMine][xBoardOffset];


            // The nails are added to the player's Vehicles list, so they live and update alongside
            // that player's vehicles.
            NailsOnRoad Nails = new NailsOnRoad(p, FrontTile,IsHigh);
            p.Vehicles.Add(Nails);
            DetourBase.Gm.PlayGlobalSfx("action_nails");

            // The announcement plays only when the receiving gamer is the box leader, which gives
            // one announcement per machine.
            if (((Player)n.Tag).IsBoxLeader)
            {
                DetourBase.Gm.Announce("announce_nails", p.GamerTagSanitized, ref Player.PlayerColorValues[(int)p.PositionColor]);
            }

            if (!p.IsAI)
            {
                Tutorial.Script.FireTrigger(Tutorial.Script.TriggerId.PlayerPlacedNails);
            }
        }
        #endregion
    }
}
