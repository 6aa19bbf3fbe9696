/*
 * Lets a player pay coins for a scan that clears fog. The client sends its gamer tag to the host,
 * and the host checks the cost against the player's coins and deducts it. The host then broadcasts
 * the tag with the new balance, and every receiver adopts that balance. For non-AI players the
 * receiver clears fog, and a local player also gets a five-second scan timer.
 */
using Detour.GamePlay;
using Detour.NetFacade;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Detour.Communicators
{
    public class ScanTacks : Communicator
    {
        public override string ToString() { return "ScanTacks:Communicator"; }

        public static ushort Id { get { return 24; } }
        public override ushort GetClientToServerId() { return Id; }

        public override bool ValidateTellHost(Player p, params object[] args)
        {
            // This is the sender's early check; the host checks again because the coins may have
            // changed in between.
            return p.Coins >= p.BuildCostCalc.ScanForTacksCost(p);
        }

        public override void TellHostImpl(Player p, params object[] args)
        {
            ThePacketWriter.Write(p.GamerTag);
        }

        public override void ProcessTellHostImpl()
        {
            string gamertag = ThePacketReader.ReadString();

            Player p = DetourBase.Gm.FindPlayerByGamerTag(gamertag);
            if (p == null) return;

            // In the extreme case of a whole bunch of scan for tacks being broadcast,
            // this would not work.
            if (p.Coins >= p.BuildCostCalc.ScanForTacksCost(p))
            {
                // The deduction happens only on the host. For example, 30 coins and a cost of 20
                // leave 10, which BroadcastImpl sends.
                p.Coins -= p.BuildCostCalc.ScanForTacksCost(p);
                Broadcast(p);
            }
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            ThePacketWriter.Write(p.GamerTag);
            // ReceiveImpl reads this value as a Single, so the two sides must stay in step.
            ThePacketWriter.Write(p.Coins);
        }

        public override void ReceiveImpl(IGamer n)
        {
            string gamertag = ThePacketReader.ReadString();
            float givenCoins = ThePacketReader.ReadSingle();
            Player p = DetourBase.Gm.FindPlayerByGamerTag(gamertag);
            if (p == null) return;
            // The host's balance replaces the local one, so every machine agrees.
            p.Coins = givenCoins;

            if (!p.IsAI)
            {
                if (p.IsLocal)
                    p.ScanTimer = 5.0f;

                // The flag is true when the player is local or on the local gamer's team.
                p.ClearAllFogExceptWhereBlockedByEnemyScannerTowers(p.IsLocal ||
                                            p.SameTeam(DetourBase.Gm.ALocalGamer));
            }
        }
    }
}
