/*
 * Relays a player's theme choice. The client sends its gamer tag and the theme as a UInt16. The
 * host reads both, looks up the player and rebroadcasts. Every receiver applies the theme to its
 * own copy of that player. Because the enum travels as UInt16, its values must fit in that range.
 */
using System;
using Detour.NetFacade;

namespace Detour.Communicators
{
    /// <summary>
    /// A player's truck theme, chosen in ChoosePlayerTheme; the host relays it to every machine.
    /// </summary>
    public class ThemeChange : Communicator
    {
        public override string ToString()
        {
            return "ThemeChange:Communicator";
        }

        public static ushort Id { get { return 15; } }

        public override ushort GetClientToServerId()
        {
            return Id;
        }

        public override void TellHostImpl(Player p, params object[] args)
        {
            Player.PlayerThemeType theme = (Player.PlayerThemeType)args[0];
            WriteGamerTag(p);
            ThePacketWriter.Write((UInt16)theme);
        }

        public override void ProcessTellHostImpl()
        {
            string gamerTag = ThePacketReader.ReadString();
            // The read order mirrors TellHostImpl: the tag first, then the UInt16 theme.
            Player.PlayerThemeType theme = (Player.PlayerThemeType)ThePacketReader.ReadUInt16();
            Player p = Gm.FindPlayerByGamerTag(gamerTag);
            if (p != null)
            {
                Broadcast(p, theme);
            }
        }

        public override void BroadcastImpl(Player p, params object[] args)
        {
            Player.PlayerThemeType theme = (Player.PlayerThemeType)args[0];
            WriteGamerTag(p);
            ThePacketWriter.Write((UInt16)theme);
        }

        public override void ReceiveImpl(IGamer n)
        {
            string gamerTag = ThePacketReader.ReadString();
            Player.PlayerThemeType theme = (Player.PlayerThemeType)ThePacketReader.ReadUInt16();
            Player p = Gm.FindPlayerByGamerTag(gamerTag);
            if (p != null)
            {
                p.Theme = theme;
            }
            // The relayout is requested even when the gamer tag matched no player.
            Screens.ChoosePlayerColor.Singelton.NeedsMenuRelayout = true;
        }
    }
}
