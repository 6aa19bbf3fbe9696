/*
 * Online matchmaking lobby. All lobby behavior comes from LobbyBase; this class supplies only its
 * title string and the PlayerMatch network session type, through one shared instance.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Detour.ScreenComponents;
using Detour.Screens;
using Detour.Screens.Blueprints;

namespace Detour.Screens
{
	public class LobbyXboxLive : LobbyBase
	{
		public static LobbyXboxLive Singelton = new LobbyXboxLive(null);

		public LobbyXboxLive(ScreenComponent parent) : base(parent)
		{
			LobbyTitleString = Properties.Resources.lobby_xboxlive_title;
			NetSessionType = NetworkSessionType.PlayerMatch;
		}
	}
}
