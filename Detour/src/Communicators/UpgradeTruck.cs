using System;

using Detour.NetFacade;
using Detour.Tutorial;

namespace Detour.Communicators
{
    ///The local player buys a truck upgrade.  purchase truck upgrade       25
    public class UpgradeTruck : Communicator
    {
        public override String ToString() { return "UpgradeTruck:Communicator"; }

        /// <summary>
        /// Message id 25; "new" hides the base Id, so callers use UpgradeTruck.Id.
        /// </summary>
        public static new UInt16 Id { get { return 25; } }

        public override UInt16 GetClientToServerId()
        {
            return Id;
        }

        public override bool ValidateTellHost(Player p, params Object[] args)
        {
            // Local check only; the host checks the coins again when it processes the request.
            return p.Coins >= p.BuildCostCalc.TruckUpgradeCost(p);
        }

        public override void TellHostImpl(Player p, params Object[] args)
        {
            //tell the Host that I've bought an upgrade for my truck.
            ThePacketWriter.Write(p.GamerTag);
        }

        public override void ProcessTellHostImpl()
        {
            // tell to everyone connected to host that use bought an upgrade.
            String gamerTag = ThePacketReader.ReadString();
            // An unknown gamer tag, such as a player who has left, drops the request.
            Player p = DetourBase.Gm.FindPlayerByGamerTag(gamerTag);
            if (p == null) { return; }

            // Double-check that this upgrade kosher:
            if (p.Coins >= p.BuildCostCalc.TruckUpgradeCost(p)) {
                // The host alone deducts the cost and sends the resulting balance, so clients take
                // its value instead of working it out themselves.
                p.Coins -= p.BuildCostCalc.TruckUpgradeCost(p);
                Broadcast(p);
            }
        }

        public override void BroadcastImpl(Player p, params Object[] args)
        {
            // same as TellHost..
            ThePacketWriter.Write(p.GamerTag);
            // Sent so receivers overwrite their coin count with the host's figure.
            ThePacketWriter.Write(p.Coins);
        }


        public override void ReceiveImpl(IGamer n)
        {
            // please increment the number of upgrades in the player data structure.
            String gamerTag = ThePacketReader.ReadString();
            Player p = DetourBase.Gm.FindPlayerByGamerTag(gamerTag);
            if (p == null) { return; }
            // Read after the gamer tag to match the write order in BroadcastImpl.
            p.Coins = ThePacketReader.ReadSingle();
            // The engine level rises on every receiver, the host included, only through this
            // broadcast.
            p.Stats.TruckEngineLevel++;

            // An engine upgrade by a human player fires the trigger to force tutorial continuation.
            if (!p.IsAI && DetourBase.Gm.IsTutorial)
                Script.FireTrigger(Script.TriggerId.PlayerUpgradedEngine);
        }
    }

}
