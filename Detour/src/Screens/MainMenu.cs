using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Detour.NetFacade;
using Detour.ScreenComponents;

namespace Detour.Screens
{
    /// <summary>
    /// The main menu: single player, multiplayer, map editor, help and options, and exit.
    /// </summary>
    public class MainMenu : ScreenBase
    {
        public static MainMenu Singelton = new MainMenu(null);

        public Texture2D SmallMelterixLogo;

        TextButtonComponent MultiplayerButton;

        /// <summary>
        /// Set while the loading popup shown for single player is up.
        /// </summary>
        bool LoadingChallenges;

        public MainMenu(ScreenComponent parent)
            : base(parent, "MainMenu")
        {
            SetBackground();
            SmallMelterixLogo = DetourBase.Content.Load<Texture2D>("GUI\\melterixlogo");
        }

        public override void SetupMenuItems()
        {
            base.SetupMenuItems();

            // Children are rebuilt on every setup, so the old buttons are disposed first.
            DisposeAllChildern();
            SetupDefaultMenuScreenComponents("mainmenutitle");

            TextButtonComponent t = new TextButtonComponent(MainMenuButtonsList, "mainmenu_singleplayer", SingleplayerCallback);
            t.SetToolTip("mainmenu_singleplayer_tooltip");

            MultiplayerButton = t = new TextButtonComponent(MainMenuButtonsList, "mainmenu_multiplayer", MultiplayerCallback);
            t.SetToolTip("mainmenu_multiplayer_tooltip", "pc_mainmenu_multiplayer_tooltip");

            t = new TextButtonComponent(MainMenuButtonsList, "mainmenu_mapeditor", SwitchScreenButtonCallback, MapEditorNewOrLoad.Singelton);
            t.SetToolTip("mainmenu_editor_tooltip");

            t = new TextButtonComponent(MainMenuButtonsList, "mainmenu_helpandoptions", HelpAndOptionsCallback);
            t.SetToolTip("mainmenu_helpandoptions_tooltip", "pc_mainmenu_helpandoptions_tooltip");

            t = new TextButtonComponent(MainMenuButtonsList, "mainmenu_returntodashboard", "pc_mainmenu_returntodashboard", ExitCallback);
            t.SetToolTip("mainmenu_returntodashboard_tooltip", "pc_mainmenu_returntodashboard_tooltip");

            BOrBackButtonTarget = null;

            MoveToFirstMenuItem();
        }

        public override void OnEnter()
        {
            base.OnEnter();
            SetButtonState("", null, null, null, null, null, null);

            if (TheReason == ReasonType.ExitGame)
            {
                DetourBase.Gm.Exit();
            }
            else if (TheReason == ReasonType.GameOver && LobbyBase.LobbyToReturnTo is LobbyBase)
            {
                // A lobby game that ended comes back here; the players go back to their lobby.
                SwitchTo(LobbyBase.LobbyToReturnTo, ReasonType.GameOver, DetourBase.Gm.ALocalGamer);
            }
        }

        public override void Update(bool idle)
        {
            DetourBase.Gm.IfExpectedMusicPlay("menu", "splash");

            // Online play needs a full copy and a signed-in gamer, as on the multiplayer screen.
            MultiplayerButton.Active = !DetourBase.Gm.TheGuide.IsTrialMode && SteamLinkHook.SH.SignedInGamers().Count > 0;

            // The challenge list is read while the loading popup shows; once it is done the
            // single player screen opens. This screen is updated under the popup.
            if (DetourBase.Gm.CurrentScreen == LoadingPopup.Singelton && LoadingChallenges &&
                LoadingPopup.Singelton.LoadIsDoneFlag == LoadingPopup.LoadingStatusType.Done)
            {
                LoadingChallenges = false;
                SwitchTo(Singleplayer.Singelton, ThePlayer);
                return;
            }

            base.Update(idle);
        }

        /// <summary>
        /// Single player first reads the challenge maps and the players' progress, on a worker
        /// thread behind the loading popup, since nothing else fills the challenge list.
        /// </summary>
        public void SingleplayerCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            ThePlayer = p;
            LoadingChallenges = true;
            LoadingPopup.Singelton.Popup(this, p);
            Thread worker = new Thread(Singleplayer.Singelton.LoadBoardDefsWorker);
            worker.IsBackground = true;
            worker.Start();
        }

        /// <summary>
        /// Multiplayer goes straight to host or join for an online game, as the multiplayer
        /// screen's online button does (that screen itself returns here on entry).
        /// </summary>
        public void MultiplayerCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            DetourBase.Gm.DisposeNetworkSession();
            Player.ClearAllGamePadLockouts();
            HostOrJoin.Singelton.NetworkSessionStyle = NetworkSessionType.SystemLink;
            SwitchTo(HostOrJoin.Singelton, p);
        }

        public void HelpAndOptionsCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            HelpAndOptions.Singelton.BOrBackButtonTarget = this;
            SwitchTo(HelpAndOptions.Singelton, p);
        }

        /// <summary>
        /// Asks first; the confirmation comes back with ExitGame and OnEnter ends the program.
        /// </summary>
        public void ExitCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            OkCancelPopup.Singelton.Popup(p, "quit_game_verify", this,
                ReasonType.ExitGame, Properties.Resources.quit_game_quit,
                ReasonType.Cancel, Properties.Resources.quit_game_cancel);
        }
    }
}
