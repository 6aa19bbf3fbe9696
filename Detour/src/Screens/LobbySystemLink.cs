using Detour.ScreenComponents;
using Microsoft.Xna.Framework.Net;

namespace Detour.Screens
{
    /// <summary>
    /// Lobby for the online game that HostOrJoin hosts or joins (the Steam lobby); it differs from
    /// LobbyBase only in its title and in hosting SystemLink sessions.
    /// </summary>
    public class LobbySystemLink : LobbyBase
    {
        public static LobbySystemLink Singelton = new LobbySystemLink(null);

        public LobbySystemLink(ScreenComponent parent) : base(parent)
        {
            LobbyTitleString = XResource("lobby_syslink_title", "pc_lobby_syslink_title");
            NetSessionType = NetworkSessionType.SystemLink;
        }
    }
}
