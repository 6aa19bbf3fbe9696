/*
 * The local-play lobby: a single shared instance with its own title and the Local session type.
 */
using Microsoft.Xna.Framework.Graphics;
using Detour.ScreenComponents;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace Detour.Screens
{
    public class LobbyLocal : LobbyBase
    {
        public static new LobbyLocal Singelton = new LobbyLocal(null);
        public LobbyLocal(ScreenComponent parent) : base(parent) 
        {
            LobbyTitleString = Properties.Resources.lobby_local_title;
            NetSessionType = NetworkSessionType.Local;
        }
        public override void OnEnter()
        {
            // When the lobby is entered as the initial popup with a player, that player becomes
            // party leader before the base lobby setup runs.
            if ((ThePlayer != null) && (TheReason == ReasonType.InitialPopup))
            {
                ThePlayer.IsPartyLeader = true;
            }
            base.OnEnter();
        }
    }
}
