/*
 * Handles a player's purchase of shields for their trucks. The client checks funds and sends its
 * gamer tag; the host rechecks, deducts the cost and broadcasts the new coin total; each peer then
 * applies the protection and plays the bubble sounds.
 */
using System;
using Detour.GamePlay;
using Detour.NetFacade;
using Detour.Screens;
using Detour.ScreenComponents;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Detour.Communicators
{
    public class ShieldTruck : Communicator
    {
        public override string ToString()
        {
            return "ShieldTruck:Communicator";
        }

        public static ushort Id { get { return 23; } }

        public override ushort GetClientToServerId() { return Id; }

        public override bool ValidateTellHost(Player p, params object[] args)
        {
            return (p.Coins >= p.BuildCostCalc.ShieldTruckCost(p));
        }

        public override void TellHostImpl(Player p, params object[] args)
        {
            ThePacketWriter.Write(p.GamerTag);
        }

        public override void ProcessTellHostImpl()
        {
            String name = ThePacketReader.ReadString();
            Player p = DetourBase.Gm.FindPlayerByGamerTag(name);
            if(p == null) return;
            // The host's check decides: a short balance drops the request with no broadcast.
            if (p.Coins >= p.BuildCostCalc.ShieldTruckCost(p))
            {
                p.Coins -= p.BuildCostCalc.ShieldTruckCost(p);
                Broadcast(p);
            }
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            ThePacketWriter.Write(p.GamerTag);
            ThePacketWriter.Write(p.Coins);
        }

        public override void ReceiveImpl(IGamer n)
        {
            String name = ThePacketReader.ReadString();
            // Read order matches the writes in BroadcastImpl: gamer tag, then coins.
            float coins = ThePacketReader.ReadSingle();
            Player p = DetourBase.Gm.FindPlayerByGamerTag(name);
            if (p == null) return;
            p.Coins = coins;
            p.ProtectTrucks();
            // The global sound plays only on the machine where this player is the local human; AI
            // and remote players get none.
            if (!p.IsAI && p.IsLocal)
            {
                DetourBase.Gm.PlayGlobalSfx("action_bubble");
            }

            // Every peer plays a positional sound on each of the player's trucks, and other
            // vehicle types are skipped.
            for (int i = 0; i < p.Vehicles.Count; i++)
            {
                Vehicle v = p.Vehicles[i];

                if (v is Truck)
                {
                    DetourBase.Gm.PlayLocalSfx(v as Truck, "action_bubble");
                }
            }
        }
    }
}
