using System;
using Detour.NetFacade;

namespace Detour.Communicators
{
    /// <summary>
    /// A human player pressing or letting go of the brakes. The host relays it; every machine sets
    /// the owner's TruckBreaksFlag, and a release starts TruckBreaksDelayCountdown, during which the
    /// brakes cannot be put on again.
    /// </summary>
    public class TruckBreaks : Communicator
    {
        public static float BrakeDelaySeconds = 1.0f;

        public override string ToString()
        {
            return "TruckBreaks:Communicator";
        }

        public static ushort Id { get { return 57; } }

        public override ushort GetClientToServerId()
        {
            return Id;
        }

        public override void TellHostImpl(Player p, params object[] args)
        {
            bool on = (bool)args[0];
            WriteGamerTag(p);
            ThePacketWriter.Write(on);
        }

        public override void ProcessTellHostImpl()
        {
            string gamerTag = ThePacketReader.ReadString();
            bool on = ThePacketReader.ReadBoolean();
            Player p = Gm.FindPlayerByGamerTag(gamerTag);
            if (p != null)
            {
                Broadcast(p, on);
            }
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            bool on = (bool)args[0];
            WriteGamerTag(p);
            ThePacketWriter.Write(on);
        }

        public override void ReceiveImpl(IGamer n)
        {
            string gamerTag = ThePacketReader.ReadString();
            bool on = ThePacketReader.ReadBoolean();
            Player p = Gm.FindPlayerByGamerTag(gamerTag);
            if (p == null)
            {
                return;
            }
            if (p.TruckBreaksFlag && !on)
            {
                p.TruckBreaksDelayCountdown = BrakeDelaySeconds;
            }
            p.TruckBreaksFlag = on;
        }
    }
}
