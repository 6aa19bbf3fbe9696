/*
 * Broadcasts every vehicle position of one player. The message holds the gamer tag and a 16-bit
 * count, then for each vehicle its id (32 bits) and X, Y, Z as doubles. Receivers apply the
 * positions only to that player's Truck vehicles whose id matches.
 */
using System;
using Detour.NetFacade;
using Detour.GamePlay;
using PalmEngine;

namespace Detour.Communicators
{
	/// <summary>
	///send message to notify players of the vehicle locations
	/// </summary>
	public class UpdatePolice: Communicator{
		public override string ToString(){
			return "UpdatePolice:Communicator";	
		}
		public static ushort Id {
			get { return 31; }
		}	

		public override ushort GetClientToServerId(){
			return Id;
		}

		public override void BroadcastImpl(Player p, params Object[] args){
			ThePacketWriter.Write(p.GamerTag);
            ThePacketWriter.Write((UInt16)p.Vehicles.Count);
            foreach (Vehicle v in p.Vehicles)
            {
                ThePacketWriter.Write((UInt32)v.Id);
                ThePacketWriter.Write((double)v.LocationWorld.X);
                ThePacketWriter.Write((double)v.LocationWorld.Y);
                ThePacketWriter.Write((double)v.LocationWorld.Z);
            }
        }

		public override void ReceiveImpl(IGamer ng){
			String gamerTag = ThePacketReader.ReadString();
			Player p = Gm.FindPlayerByGamerTag(gamerTag);
			if(p==null)
				return;
            int numVehicles = ThePacketReader.ReadUInt16();
            // All four fields are read for every record, even when no vehicle matches, so each
            // next record starts in the right place.
            for (int i = 0; i < numVehicles; ++i)
            {
                int id = (int)ThePacketReader.ReadUInt32();
                // Each coordinate is cast to int, which drops the fraction: 3.7 is stored as 3.
                int boardX = (int)ThePacketReader.ReadDouble();
                int boardY = (int)ThePacketReader.ReadDouble();
                int localY = (int)ThePacketReader.ReadDouble();
                // The loop stops at the first truck with a matching id.
                foreach (Vehicle v in p.Vehicles)
                {
                    if (v.Id == id && v is Truck)
                    {
                        v.LocationWorld.X = boardX;
                        v.LocationWorld.Y = boardY;
                        v.LocationWorld.Z = localY;
                        break;
                    }
                }
            }
		}
	}
}
