/*
 * Places dynamite across the network. A client sends the target cell and its current scroll count.
 * The host checks coins again, deducts the cost and broadcasts the cell, the scroll count and the
 * player's remaining coins. Each receiver sets the coins and shifts the row by its own scroll
 * difference. If the cell is still on the board, it adds a Dynamite to the player's vehicles and
 * updates stats and turret counts.
 */
using System;
using Detour.NetFacade;
using Detour.GamePlay;
using Microsoft.Xna.Framework;
using PalmEngine;
namespace Detour.Communicators
{
	/// <summary>
	///places a player's dynamite on the board and tells everyone else
	/// </summary>
	public class SmallBomb : Communicator{
		public override string ToString(){
			return "SmallBomb:Communicator";	
		}
		public static ushort Id{
			get{return 1;}
		}	
		public override ushort GetClientToServerId(){
			return Id;
		}
        /// <summary>
        /// Requires at least the dynamite cost in coins and a focus tile that Dynamite accepts.
        /// </summary>
        public override bool ValidateTellHost(Player p, params Object[] args)
        {
            Tile t = p.FocusTile;
            return (p.Coins >= p.BuildCostCalc.SmallBombCost(p) && Dynamite.IsPlaceableTile(t));
        }
		public override void TellHostImpl(Player p, params Object[] args){
            //take the boardX and boardY where the dynamite will be placed
		    Point bombloc = (Point)args[0];
            WriteGamerTag(p);
            // Coordinates go out as single bytes, so only 0 to 255 survive. The scroll count lets
            // receivers map the row onto their own board.
            ThePacketWriter.Write((Byte)bombloc.X);
            ThePacketWriter.Write((Byte)bombloc.Y);
            ThePacketWriter.Write(DetourBase.Sc.TotalRowsScrolled);
        }
        
        public override void ProcessTellHostImpl()
        {
            String gamerTag = ThePacketReader.ReadString();
            int boardx = ThePacketReader.ReadByte();
            int boardy = ThePacketReader.ReadByte();
            int currentRowsScrolled = ThePacketReader.ReadInt32();
            Player p = Gm.FindPlayerByGamerTag(gamerTag);
            if (p == null)
                return;
            if (p.Coins >= p.BuildCostCalc.SmallBombCost(p))
            {
                // The deduction happens before Broadcast, so the coin value it writes is the
                // balance after the purchase.
                p.Coins -= p.BuildCostCalc.SmallBombCost(p);
                this.Broadcast(p, boardx, boardy, currentRowsScrolled);
            }
        }

		public override void BroadcastImpl(Player p, params Object[] args){
            int boardx = (int)args[0];
            int boardy = (int)args[1];
            int currentRowsScroll = (int)args[2];
            WriteGamerTag(p);
            ThePacketWriter.Write((Byte)boardx);
            ThePacketWriter.Write((Byte)boardy);
            ThePacketWriter.Write((Int32)currentRowsScroll);
            ThePacketWriter.Write(p.Coins);
		}

		public override void ReceiveImpl(IGamer n){
            String gamerTag = ThePacketReader.ReadString();
            int boardx = ThePacketReader.ReadByte();
            int boardy = ThePacketReader.ReadByte();
            int currentRowsScrolled = ThePacketReader.ReadInt32();
            float coinLeft = ThePacketReader.ReadSingle();
            Player p = Gm.FindPlayerByGamerTag(gamerTag);
            if (p == null)
                return;
            // Coins are applied before the board check, so the charge stands even when no dynamite
            // is placed.
            p.Coins =coinLeft;
            // The row is shifted by how far this board has scrolled since sending. Example: sent
            // at scroll 10 with row 4 and received at 12, the row becomes 4 + (10 - 12) = 2.
            if (DetourBase.Sc.IsOffBoard(boardx, boardy + (currentRowsScrolled - DetourBase.Sc.TotalRowsScrolled)))
                return;
            Dynamite bomb = new Dynamite(p, DetourBase.Sc.Board[(boardy + (currentRowsScrolled - DetourBase.Sc.TotalRowsScrolled))][boardx]);
            p.Vehicles.Add(bomb);
            p.Stats.DynamiteUsed+=1;
            // The announcement plays only where the receiving gamer's player is the box leader.
            if (((Player)n.Tag).IsBoxLeader)
            {
                Gm.Announce("announce_dynamite", p.GamerTagSanitized, ref Player.PlayerColorValues[(int)p.PositionColor],ref bomb.LocationWorld);
            }
            for (int i = 0; i < DetourBase.Gm.Players.Count; i++) //you should update all the players turret count
            {
                p = DetourBase.Gm.Players[i];
                p.RefreshTurretCount();
            }
        }
	}
}
