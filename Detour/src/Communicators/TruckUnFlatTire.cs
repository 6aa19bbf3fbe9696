/*
 * Clears a flat tire on one truck. A client's TellHost sends its gamer tag and the truck id. The
 * host looks up the player and rebroadcasts the same two fields without charging anything. Each
 * receiver finds the truck in that player's trucks, marks it unflat and recalculates its route. An
 * unknown player or truck id is ignored.
 */
using System;
using Microsoft.Xna.Framework;
using Detour.NetFacade;
using Detour.GamePlay;

namespace Detour.Communicators
{
    public class TruckUnFlatTire : Communicator
    {
        public override String ToString()
        {
            return "TruckUnFlatTire:Communicator";
        }

        public static ushort Id
        {
            get
            {
                const ushort CommId = 59;
                return CommId;
            }
        }

        public override ushort GetClientToServerId()
        {
            return Id;
        }

        #region Implementations
        public override void TellHostImpl(Player p, params object[] args)
        {
            int truckId = (int)args[0];
            WriteGamerTag(p);
            ThePacketWriter.Write(truckId);
        }

        public override void ProcessTellHostImpl()
        {
            string GamerTag = ThePacketReader.ReadString();
            int truckId = ThePacketReader.ReadInt32();

            Player p = DetourBase.Gm.FindPlayerByGamerTag(GamerTag);

            if (null == p) return;

            // No cost or state check is made here, so any known player's request is always
            // rebroadcast.
            Broadcast(p, new object[] { truckId } );
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            int truckId = (int)args[0];
            WriteGamerTag(p);
            ThePacketWriter.Write(truckId);
        }

        /// <summary>
        /// client side switchboard for truck state change
        /// </summary>
        public override void ReceiveImpl(IGamer n)
        {
            string GamerTag = ThePacketReader.ReadString();
            int truckId = ThePacketReader.ReadInt32();

            Player p = DetourBase.Gm.FindPlayerByGamerTag(GamerTag);

            if (null == p)
            {
                return;
            }

            Truck t = p.FindTruckById(truckId);
            if (t != null)
            {
                t.MakeUnFlat();
                // Repath runs after MakeUnFlat so the route is recomputed for the repaired truck.
                t.Repath();
            }
        }
        #endregion
    }
}
