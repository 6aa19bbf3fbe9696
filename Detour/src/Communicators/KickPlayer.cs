/*
 * Network message that removes a player named by gamer tag. The broadcast carries only the tag,
 * and each receiver looks the player up in its own list. AI players are simply dropped from the
 * list. Humans other than the party leader are taken out of the session by the host or by their
 * own machine, and remote copies are dropped locally. Afterwards the machine holding the lead
 * player rebroadcasts lobby positions, so every peer sees the new roster.
 */
using Detour.NetFacade;

namespace Detour.Communicators
{
    public class KickPlayer : Communicator
    {
        //---------------------
        //The infrequent ToString() to facilitate debugging
        public override string ToString() { return "KickPlayer:Communicator"; }

        public static ushort Id { get { return 22; } }

        public override ushort GetClientToServerId()
        { return (ushort)Id; }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            WriteGamerTag(p);
        }
        public override void ReceiveImpl(IGamer n)
        {
            string tag = ThePacketReader.ReadString();

            Player p = Gm.FindPlayerByGamerTag(tag);

            if (p != null)
            {
                if (p.IsAI)
                {
                    Gm.RemovePlayer(p);
                }
                // do not kick a party leader
                else if (!p.IsPartyLeader)
                {
                    // on Steam the kicked copy leaves by itself: no one else can put it out
                    if (Gm.TheNetworkSession.IsHost || p.IsLocal)
                        p.TheGamer.RemoveFromSession();

                    if (p.IsRemote)
                        Gm.RemovePlayer(p);
                }
            }

            // Runs even when the tag matched no one, so a lobby refresh goes out for every kick
            // message received.
            Player lead = Gm.LeadPlayer;

            if (lead.IsLocal)
                Communicators[LobbyPosition.Id].Broadcast(null);
        }
    }
}
