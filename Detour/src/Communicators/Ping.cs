using System;
using Detour.NetFacade;

namespace Detour.Communicators
{
    /// <summary>
    /// Keep-alive sent by every machine every few seconds. The host stamps the sender's
    /// LastPingTime and relays it, so the host drops silent players and clients notice a silent
    /// party leader (CheckPlayerDisconnectsAndHostDisconnect).
    /// </summary>
    public class Ping : Communicator
    {
        public override string ToString()
        {
            return "Ping:Communicator";
        }

        public static ushort Id { get { return 12; } }

        public override ushort GetClientToServerId()
        {
            return Id;
        }

        public override void TellHostImpl(Player p, params object[] args)
        {
            WriteGamerTag(p);
        }

        public override void ProcessTellHostImpl()
        {
            string gamerTag = ThePacketReader.ReadString();
            Player p = Gm.FindPlayerByGamerTag(gamerTag);
            if (p != null)
            {
                p.LastPingTime = Detour.Gt.TotalRealTime.TotalSeconds;
                Broadcast(p);
            }
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            WriteGamerTag(p);
        }

        public override void ReceiveImpl(IGamer n)
        {
            string gamerTag = ThePacketReader.ReadString();
            Player p = Gm.FindPlayerByGamerTag(gamerTag);
            if (p != null)
            {
                p.LastPingTime = Detour.Gt.TotalRealTime.TotalSeconds;
            }
        }
    }
}
