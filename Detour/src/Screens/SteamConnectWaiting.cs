/*
 * Screen shown while the game joins a lobby named on the command line. On entry it reads
 * Program.GlobalArgs once and clears them. A +connect_lobby argument joins that lobby through the
 * Steam hook and installs a system-link SteamNetworkSession, while +connect shows a message and
 * exits the game. Update animates the title and raises a failure popup after 10 seconds. Once
 * SteamGameHostID becomes non-zero, it switches to the lobby screen that matches the session type.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Detour.ScreenComponents;

namespace Detour.Screens
{
    public class SteamConnectWaiting : ScreenBase
    {
        /// <summary>
        /// Adds a space after every argument; for args { "+connect_lobby", "123" } the result is
        /// "+connect_lobby 123 ", so the space-terminated search strings still match an argument at
        /// the end.
        /// </summary>
        public string CombineArgs()
        {
            String[] strings = Program.GlobalArgs;
            StringBuilder build = new StringBuilder();
            for (int i = 0; i < strings.Length; i++)
            {
                build.Append(strings[i]);
                build.Append(" ");
            }
            return build.ToString();
        }

        public SteamConnectWaiting(ScreenComponent parent)
            : base(parent, "SteamConnect")
        {
            SetBackground();
        }

        /// <summary>
        /// The title cycles through three labels with suffixes 0 to 2, advancing each time
        /// ElapsedTime passes NextAnimationTick.
        /// </summary>
        int TitleAnimationIdx = 0;
        float NextAnimationTick;
        public override void SetupMenuItems()
        {
            base.SetupMenuItems();

            BOrBackButtonTarget = HelpAndOptions.Singelton;

            MainMenuBackground = new TextureComponent(this, "GUI\\FactorySelect", 490, 440);
            MainMenuBackground.LocationMethod = LocationMethodEnum.Centered;
            MainMenuTitle = new LabelComponent(MainMenuBackground, "steam_connect_menutitle0");
            MainMenuTitle.LocationMethod = LocationMethodEnum.CenterLeft;
            MainMenuTitle.X = 150;

            MoveToFirstMenuItem();
        }

        public override void OnEnter()
        {
            // Restarts the animation schedule at the first 0.33 second step each time the screen
            // is entered.
            NextAnimationTick = 0.33f;
            base.OnEnter();
            // Entering with ReasonType.Ok ends the game.
            if (TheReason == ReasonType.Ok)
            {
                DetourBase.Gm.Exit();
            }

            string mainargs = CombineArgs();
            // Arguments are cleared so that entering this screen again does not repeat the join.
            Program.GlobalArgs = new String[] { };

            int conLobby = mainargs.IndexOf("+connect_lobby ");
            int refIndex = mainargs.IndexOf("+connect ");

            if (conLobby >= 0)
            {
                // 15 is the length of "+connect_lobby "; parsing takes the text up to the next
                // space, so any arguments after the lobby id are ignored here.
                ulong lid = ulong.Parse(mainargs.Substring(conLobby + 15).Split(' ')[0]);

                // An id the Steam hook rejects is reported in a message box, and no session is
                // created.
                if (NetFacade.SteamLinkHook.SteamLink_IsValidID(lid))
                {
                    NetFacade.SteamLinkHook.SteamLink_Matchmaking_JoinLobby(lid);
                    DetourBase.Gm.TheNetworkSession = new NetFacade.SteamNetworkSession(Microsoft.Xna.Framework.Net.NetworkSessionType.SystemLink);
                }
                else
                {
                    MessageBox.Show("+connect_lobby " + lid + " failed. (Invalid Lobby ID)");
                }
            }
            if (refIndex >= 0)
            {
                MessageBox.Show("Server IP not implemented: " + mainargs);
                DetourBase.Gm.Exit();
            }
        }

        public override void Draw(bool idle)
        {
            base.Draw(idle);
            VerifySignedIn();
        }

        public override void Update(bool idle)
        {
            // NextAnimationTick advances by a fixed 0.33 instead of being reset from ElapsedTime,
            // so after a stall the title catches up by one step per update.
            if (NextAnimationTick < ElapsedTime)
            {
                TitleAnimationIdx++;
                if (TitleAnimationIdx > 2)
                    TitleAnimationIdx = 0;
                NextAnimationTick += 0.33f;
                MainMenuTitle.SetLabel("steam_connect_menutitle" + TitleAnimationIdx);
            }
            DetourBase.Gm.IfExpectedMusicPlay("menu", "splash");

            if (!idle)
            {
                // Once more than 10 seconds have passed, each non-idle update raises the failure
                // popup.
                if (ElapsedTime > 10)
                {
                    OkPopup.Singelton.Popup("steam_connect_failed", this, DetourBase.Gm.ALocalGamer);
                }

                // A non-zero SteamGameHostID is the signal to leave; the session type then picks
                // the system-link, player-match or ranked lobby.
                if (NetFacade.SteamLinkHook.SteamGameHostID != 0)
                {
                    if (DetourBase.Gm.TheNetworkSession.IsSystemLink)
                        SwitchTo(LobbySystemLink.Singelton, ReasonType.Join, DetourBase.Gm.ALocalGamer);
                    else if (DetourBase.Gm.TheNetworkSession.IsPlayerMatch)
                        SwitchTo(LobbyXboxLive.Singelton, ReasonType.Join, DetourBase.Gm.ALocalGamer);
                    else
                        SwitchTo(LobbyRanked.Singelton, ReasonType.Join, DetourBase.Gm.ALocalGamer);
                }
            }

            base.Update(idle);
        }

        /// <summary>
        /// Single shared instance, created with no parent when the class is first used.
        /// </summary>
        public static SteamConnectWaiting Singelton = new SteamConnectWaiting(null);
    }
}
