/*
 * A network message that ends the current game with no winner. When the host processes it, the
 * winner is set to the no-winner text and EndGame is called.
 */
using System;
using Detour.NetFacade;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Detour.ScreenComponents;
using Detour.Screens;
using Microsoft.Xna.Framework;
using Detour.AIRules;

namespace Detour.Communicators
{
    public class AbortGame : Communicator
    {
        public override string ToString()
        {
            return "AbortGamer:Communicatior";
        }

        /// <summary>
        /// The value 0x006 hides the base Id and is what GetClientToServerId reports, so it is the
        /// key this message travels under.
        /// </summary>
        public static new ushort Id { get { return 0x006; } }
        public override ushort GetClientToServerId() { return Id; }

        /// <summary>
        /// No payload is written; the message id alone is enough for the host to abort.
        /// </summary>
        public override void TellHostImpl(Player p, params object[] args)
        {
            
        }

        public override void ProcessTellHostImpl()
        {
            Gm.WinnerGamertag = Properties.Resources.no_winner;
            Gm.EndGame();
        }

        public override void BroadcastImpl(Player p, params object[] args) { throw new NotImplementedException(); }
        public override void ReceiveImpl(IGamer n) { throw new NotImplementedException(); }
    }
}
