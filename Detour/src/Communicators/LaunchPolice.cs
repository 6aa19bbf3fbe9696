/*
 * Buys a police launch: the client asks the host, and the host checks and deducts the cost and
 * then broadcasts the result. The broadcast carries the officer's gamer tag, a vehicle id taken
 * from the host's counter, and the officer's remaining coins. Every box then sets those coins and
 * spawns a Police vehicle with that shared id at the launch point of each other player's board.
 * After that it plays the sound and may show an announcement.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


using Xna = Microsoft.Xna.Framework;
using Detour.NetFacade;

namespace Detour.Communicators
{
    public class LaunchPolice : Communicator
    {
        public override string ToString()
        {
            return "LaunchPolice:Communicator";
        }

        /// <summary>
        /// Sent to clients as 530.
        /// </summary>
        public static ushort Id { get { return 30; } }
        public override ushort GetClientToServerId()
        {
            return LaunchPolice.Id;
        }
        public override bool ValidateTellHost(Player p, params object[] args)
        {
            // The client side requires coins at or above the cost, while the host at
            // ProcessTellHostImpl requires strictly more. For example, with 100 coins and a cost
            // of 100 the request is sent, but the host does nothing.
            return p.Coins >= p.BuildCostCalc.LaunchPoliceCost(p);
        }
        public override void TellHostImpl(Player p, params object[] args)
        {
            // The gamer tag is the only payload; the host reads it back in ProcessTellHostImpl.
            ThePacketWriter.Write(p.GamerTag);
        }
        public override void ProcessTellHostImpl()
        {
            string gamerTag = ThePacketReader.ReadString();
            // An unknown tag ends the request with no charge and no broadcast.
            Player officer = Gm.FindPlayerByGamerTag(gamerTag);
            if (officer == null)
            {
                return;
            }
            if (officer.Coins > officer.BuildCostCalc.LaunchPoliceCost(officer))
            {
                officer.Coins -= officer.BuildCostCalc.LaunchPoliceCost(officer);
                
                // This runs on the host, which passes Broadcast's leader-box check; the host also
                // receives its own broadcast, so it spawns the vehicles there.
                Broadcast(officer);
            }
        }
        public override void BroadcastImpl(Player p, params object[] args)
        {
            // The id is taken from the host's counter so that every box gives these police the
            // same Id, which later messages use to find the vehicle.
            int pId = GamePlay.Vehicle.NextId++;
            ThePacketWriter.Write(p.GamerTag);
            ThePacketWriter.Write(pId);
            // Receivers overwrite the officer's coins with this value, so every box ends up
            // agreeing with the host's deduction.
            ThePacketWriter.Write(p.Coins);
           
        }
        public override void ReceiveImpl(IGamer n)
        {
            // The read order must match BroadcastImpl: tag, id, coins.
            string gamerTag = ThePacketReader.ReadString();
            int policeId = ThePacketReader.ReadInt32();
            float coins;
            coins = ThePacketReader.ReadSingle();
            Player officer = Gm.FindPlayerByGamerTag(gamerTag);
            if (officer == null)
            {
                return;
            }
            officer.Coins = coins;
            officer.Stats.PoliceUsed += 1;
            officer.OpenOtherFactoryDoors();
            // One police vehicle per board other than the officer's own, or on every board when
            // Detour.TestPolice is set. All of them share policeId, and a player with no launch
            // tile gets none.
            for (int x = 0; x < Gm.Players.Count; ++x)
            {
                Player p = Gm.Players[x];
                if (p.VirtualPosition != officer.VirtualPosition || Detour.TestPolice)
                {
                    GamePlay.Police police = null;
                    Tile tile = Sc.FindVehicleLaunchPoint(p);
                    if (tile != null)
                    {
                        police = new GamePlay.Police(p, tile.LocationBoard);
                        police.Id = policeId;
                        police.Briber = officer;
                        police.OwnerTint = officer.PositionColorColor;
                        p.Vehicles.Add(police);
                    }
                }
            }
            
            Gm.PlayGlobalSfx("action_police");
            // The officer's own box gets no announcement.
            if (officer == Gm.ALocalGamer)
            {
                return;
            }
            // n.Tag holds the receiving gamer's Player. Only the box leader announces, and only
            // when the officer is remote or AI.
            if (((Player)n.Tag).IsBoxLeader)
            {
                if (!officer.IsLocal || officer.IsAI)
                {
                    Gm.Announce("announce_bribe", officer.GamerTagSanitized, ref Player.PlayerColorValues[(int)officer.PositionColor]);
                }
            }
        }
    }
}
