using Detour.ScreenComponents;
using Microsoft.Xna.Framework.Net;

namespace Detour.Screens
{
    /// <summary>
    /// Lobby that differs from LobbyBase only in its title text and in hosting Ranked sessions.
    /// </summary>
    public class LobbyRanked : LobbyBase
    {
        public static LobbyRanked Singelton = new LobbyRanked(null);

        public LobbyRanked(ScreenComponent parent) : base(parent)
        {
            LobbyTitleString = Properties.Resources.lobby_ranked_title;
            NetSessionType = NetworkSessionType.Ranked;
        }
    }
}
