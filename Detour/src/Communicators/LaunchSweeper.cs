/*
 * Lets a player buy a sweeper vehicle over the network. The client checks funds and sends its
 * gamer tag; the host rechecks, deducts the cost and broadcasts; every receiver then syncs the
 * coin total and spawns the sweeper, using the vehicle id the host chose so all peers agree.
 */
using System;
using Detour.GamePlay;
using Detour.NetFacade;
using Detour.Screens;
using Detour.ScreenComponents;

namespace Detour.Communicators
{
    public class LaunchSweeper : Communicator
    {
        public override string ToString()
        {
            return "LaunchSweeper:Communicator";
        }

        public static ushort Id { get { return 28; } }

        public override ushort GetClientToServerId() { return Id; }

        public override bool ValidateTellHost(Player p, params object[] args)
        {
            // This is only a client-side precheck; the host repeats the same comparison in
            // ProcessTellHostImpl before charging.
            return (p.Coins >= p.BuildCostCalc.LaunchSweeperCost(p));
        }

        public override void TellHostImpl(Player p, params object[] args)
        {
            ThePacketWriter.Write(p.GamerTag);
        }

        public override void ProcessTellHostImpl()
        {
            String name = ThePacketReader.ReadString();
            Player p = DetourBase.Gm.FindPlayerByGamerTag(name);
            if (p == null) return;
            // The host's check is the one that counts: if coins fall short, the request is dropped
            // and nothing is broadcast.
            if (p.Coins >= p.BuildCostCalc.LaunchSweeperCost(p))
            {
                p.Coins -= p.BuildCostCalc.LaunchSweeperCost(p);
                Broadcast(p);
            }
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            // The id is taken once, on the broadcasting side, and sent in the packet, so every
            // receiver assigns the same id to the new sweeper.
            int id = Vehicle.NextId++;
            ThePacketWriter.Write(p.GamerTag);
            ThePacketWriter.Write(id);
            ThePacketWriter.Write(p.Coins);
        }

        public override void ReceiveImpl(IGamer n)
        {
            // Reads must mirror the write order in BroadcastImpl: gamer tag, then id, then coins.
            String name = ThePacketReader.ReadString();
            int id = ThePacketReader.ReadInt32();
            float coins = ThePacketReader.ReadSingle();
            Player p = DetourBase.Gm.FindPlayerByGamerTag(name);
           
            if (p == null) return;

            p.Coins = coins;

            Sweeper s = null;
            Tile t = DetourBase.Sc.FindVehicleLaunchPoint(p);
            // With no launch tile, the coins are still synced but no sweeper is created.
            if (t != null)
            {
                s = new Sweeper(p, t.LocationBoard);
                s.Id = id;
                p.Vehicles.Add(s);
                p.OpenFactoryDoor();

                DetourBase.Gm.PlayGlobalSfx("action_launchsweeper");
            }
        }
    }
}
