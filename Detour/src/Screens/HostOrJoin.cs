/*
 * A menu screen where a player chooses to join a network session, host a new lobby or go back to
 * the main menu. NetworkSessionStyle decides whether hosting opens the system-link lobby or the
 * online lobby, and which session kind joining searches for. Hosting makes the chosen player and
 * the local gamer party leaders and starts a Steam lobby before switching screens. Joining clears
 * every leader flag and starts the session search first.
 */
using Microsoft.Xna.Framework.Graphics;
using Detour.ScreenComponents;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Detour.NetFacade;

namespace Detour.Screens
{
    public class HostOrJoin : ScreenBase
    {
        /// <summary>
        /// One shared instance built with no parent, which other screens switch to.
        /// </summary>
        public static HostOrJoin Singelton  = new HostOrJoin(null);
        public NetworkSessionType NetworkSessionStyle;

        public HostOrJoin(ScreenComponent parent) : base(parent, "HostOrJoin") 
        {
            SetBackground();
        }

        public override void SetupMenuItems()
        {
            base.SetupMenuItems();

            // Old children are disposed first, so running setup again does not stack duplicate
            // buttons.
            DisposeAllChildern();
            SetupDefaultMenuScreenComponents("host_or_join");

            // Order affects the FindPrevious() FindNext() functions.
            TextButtonComponent tbc = new TextButtonComponent(MainMenuButtonsList, "host_or_join_join", JoinCallback);
            tbc.SetToolTip("host_or_join_join_tooltip");

            tbc = new TextButtonComponent(MainMenuButtonsList, "host_or_join_host", HostCallback);
            tbc.SetToolTip("host_or_join_host_tooltip");

            tbc = new TextButtonComponent(MainMenuButtonsList, "back_to_previous_menu_short_caps", BackCallback);
            tbc.SetToolTip("blank_text");

            // The B/back button returns to the Multiplayer screen, while the Back menu item goes
            // to the main menu.
            BOrBackButtonTarget = Multiplayer.Singelton;

            MoveToFirstMenuItem();
        }

        public override void OnEnter()
        {
            base.OnEnter();
            SetButtonState("", "", null, null, null, null, null);
        }

        public override void Draw(bool idle)
        {
            base.Draw(idle);
            // Menu music is only requested when VerifySignedIn returns false; a true result ends
            // the draw here.
            if (VerifySignedIn()) return;
            Gm.IfExpectedMusicPlay("menu", "splash");
        }

        public override void Update(bool idle)
        {
            base.Update(idle);
        }

        public void HostCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            SetupHostLobbySession(p);
        }

        public void BackCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            SwitchTo(MainMenu.Singelton, p);
        }

        public void SetupHostLobbySession(Player p)
        {
            Gm.RemoveAIPlayers();
            // Leader flags are cleared on every player before p is set, so only p and the local
            // gamer end up flagged.
            for (int i = 0; i < Gm.Players.Count; ++i) Gm.Players[i].IsPartyLeader = false;
            p.IsPartyLeader = true;
            Gm.IsLobbyHost = true;
            Gm.ALocalGamer.IsPartyLeader = true;
            // The local user's Steam ID becomes the game host id before lobby creation starts.
            SteamLinkHook.SteamGameHostID = SteamLinkHook.SteamLink_User_GetLocalUserSteamID();
            SteamLinkHook.SH.StartCreateLobby();
            // The host already owns the map, so the lobby is marked as having received it, whereas
            // joiners get false.
            LobbyBase.SetHasRecievedMap(true);
            // Any other session type sets up the lobby but stays on this screen.
            if (NetworkSessionStyle == NetworkSessionType.SystemLink)
            {
                LobbySystemLink.Singelton.HasValidLobbyId = false;
                SwitchTo(LobbySystemLink.Singelton, p);
            }
            else if (NetworkSessionStyle == NetworkSessionType.PlayerMatch)
            {
                LobbyXboxLive.Singelton.HasValidLobbyId = false;
                SwitchTo(LobbyXboxLive.Singelton, p);
            }
        }

        public void JoinCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            for (int i = 0; i < Gm.Players.Count; ++i) Gm.Players[i].IsPartyLeader = false;
            Gm.IsLobbyHost = false;
            Gm.ALocalGamer.IsPartyLeader = false;

            // The search always passes the Beginner skill level, whatever the player is.
            Gm.StartInitAvailableNetworkSessions(NetworkSessionStyle, Detour.SkillLevel.Beginner);
            LobbyBase.SetHasRecievedMap(false);
            SwitchTo(AvailableSessions.Singelton, p);
        }
    }
}
