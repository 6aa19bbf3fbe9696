/*
 * Carries the host's match settings to all peers. Clients send no payload to the host, and the
 * host's broadcast holds three floats, the truck win count as one byte and the game type as one
 * byte. They are read back in the same order.
 */
using PalmEngine;
using Detour.NetFacade;
using System;
using GameTypeType = Detour.Detour.GameTypeType;

namespace Detour.Communicators
{
	/// <summary>
	/// broadcasts changes in game options
	/// </summary>
	public class GameOptionsChange:Communicator{
		public override string ToString(){
			return "GameOptionsChange:Communicator";	
		}
        public static ushort Id
        {
            get { return 33; }
        }
		

		public override ushort GetClientToServerId(){
            return Id;
		}

		/// <summary>
		/// Always accepts, since the request carries no data to check.
		/// </summary>
		public override bool ValidateTellHost(Player p, params Object[] args){
			return true;
		}

		public override void TellHostImpl(Player p, params Object[] args){
            //assume everyone has the same rule set
			//so only host's rule is kept
		}

		public override void ProcessTellHostImpl(){
			//nop
		}

		public override void BroadcastImpl(Player p, params Object[] args){
			
			ThePacketWriter.Write(DetourBase.Sc.CoinsPerSecond);
			ThePacketWriter.Write(DetourBase.Sc.StartCredits);
			ThePacketWriter.Write(DetourBase.Sc.TimeLimitSeconds);
			// A TrucksToWin of -1 is sent as 255 through this byte cast, and ReceiveImpl turns 255
			// back into -1. That leaves 0 to 254 as the usable counts.
			ThePacketWriter.Write((Byte)DetourBase.Sc.TrucksToWin);
			ThePacketWriter.Write((Byte)DetourBase.Gm.GameType);
		}

		public override void ReceiveImpl(IGamer n){
			DetourBase.Sc.CoinsPerSecond = ThePacketReader.ReadSingle();
			DetourBase.Sc.StartCredits = ThePacketReader.ReadSingle();
			DetourBase.Sc.TimeLimitSeconds = ThePacketReader.ReadSingle();
            DetourBase.Sc.TrucksToWin = ThePacketReader.ReadByte();
            DetourBase.Gm.GameType = (GameTypeType)ThePacketReader.ReadByte();
            if (DetourBase.Sc.TrucksToWin == 255)
            {
                DetourBase.Sc.TrucksToWin = -1; //negative means no win/lose scenario
            }
        }
	}
}
