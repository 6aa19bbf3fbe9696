/*
 * Carries a chat line in two hops. A client's TellHostImpl writes the sender's gamer tag, the
 * all-players flag and the text. The host's ProcessTellHostImpl reads them back and rebroadcasts
 * them. Each receiver's ReceiveImpl reads the same fields and shows the line. Every writer and
 * reader must keep the same order: tag, then bool, then string.
 */
using System;
using Detour.NetFacade;

namespace Detour.Communicators
{
    /// <summary>
    /// A chat line typed in ChatInput. The host relays it to every machine, where it joins the
    /// drifting text (the lobby lists the same lines). A team line is shown only to the sender's team.
    /// </summary>
    public class Chat : Communicator
    {
        public override string ToString()
        {
            return "Chat:Communicator";
        }

        public static ushort Id { get { return 2; } }

        public override ushort GetClientToServerId()
        {
            return Id;
        }

        public override void TellHostImpl(Player p, params object[] args)
        {
            bool isAll = (bool)args[0];
            string text = (string)args[1];
            WriteGamerTag(p);
            ThePacketWriter.Write(isAll);
            ThePacketWriter.Write(text);
        }

        public override void ProcessTellHostImpl()
        {
            string gamerTag = ThePacketReader.ReadString();
            bool isAll = ThePacketReader.ReadBoolean();
            string text = ThePacketReader.ReadString();
            Player p = Gm.FindPlayerByGamerTag(gamerTag);
            // An unknown gamer tag drops the message on the host, so it is never relayed.
            if (p != null)
            {
                Broadcast(p, isAll, text);
            }
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            bool isAll = (bool)args[0];
            string text = (string)args[1];
            WriteGamerTag(p);
            ThePacketWriter.Write(isAll);
            ThePacketWriter.Write(text);
        }

        public override void ReceiveImpl(IGamer n)
        {
            string gamerTag = ThePacketReader.ReadString();
            bool isAll = ThePacketReader.ReadBoolean();
            string text = ThePacketReader.ReadString();
            Player p = Gm.FindPlayerByGamerTag(gamerTag);
            // A sender missing on this machine means the line is not shown here.
            if (p == null)
            {
                return;
            }
            // A team line (isAll false) is shown only when the sender is on the local gamer's
            // team. Lines sent to all players skip this check.
            if (!isAll && !p.SameTeam(Gm.ALocalGamer))
            {
                return;
            }
            Gm.AnnounceRaw(p.GamerTagSanitized + ": " + text, true);
        }
    }
}
