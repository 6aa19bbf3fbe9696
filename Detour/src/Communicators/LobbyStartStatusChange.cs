/*
 * Network message that carries one boolean choosing which lobby countdown to start. The sender
 * writes the flag in BroadcastImpl. On receipt, ReceiveImpl reads it back and passes it to
 * SetCountdown, but only when the current screen is one of the four lobby singletons. Every host
 * request is accepted, and 19 identifies the message type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Detour.Screens;
using Detour.NetFacade;

namespace Detour.Communicators
{
    public class LobbyStartStatusChange : Communicator
    {
        public override string ToString()
        {
            return "LobbyStartStatusChange:Communicator";
        }
        public static ushort Id { get { return 19; } }
        public override ushort GetClientToServerId()
        {
            return Id;
        }


        public override bool ValidateTellHost(Player p, params object[] args)
        {
            return true;
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            // args[0] must be a boxed bool, or the cast throws.
            bool shortest = (bool)args[0];
            ThePacketWriter.Write(shortest);
        }
        public override void ReceiveImpl(IGamer n)
        {
            bool shortest = ThePacketReader.ReadBoolean();
            // The flag is read before this check so that the packet is consumed even when no lobby
            // is showing.
            if (Gm.CurrentScreen == LobbyLocal.Singelton
                || Gm.CurrentScreen == LobbyRanked.Singelton
                || Gm.CurrentScreen == LobbySystemLink.Singelton
                || Gm.CurrentScreen == LobbyXboxLive.Singelton)
            {
                LobbyBase l = Gm.CurrentScreen as LobbyBase;
                if (l != null)
                    l.SetCountdown(shortest);
            }
        }
    }
}
