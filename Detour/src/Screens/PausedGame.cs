/*
 * Shows a pause popup over the client game screen with Resume, Options and Leave buttons. Resume
 * switches back with Cancel. Leave and EndCallback open a confirm popup that returns to this
 * screen; OnEnter then sends LeaveGameNow back to the game wrapper, and for KillGame it also ends
 * the game. A normal entry sets the client game as the background.
 */
using Detour;
using Detour.ScreenComponents;

namespace Detour.Screens
{
    public class PausedGame : ScreenBase
    {
        /// <summary>
        /// Shared instance of the pause screen, built with no parent component.
        /// </summary>
        public static PausedGame Singelton = new PausedGame(null);

        public PausedGame(ScreenComponent parent)
            : base(parent, "PausedGame")
        {
            IsPopupScreen = true;
            Use3DBackground = false;
        }

        public override void SetupMenuItems()
        {
            base.SetupMenuItems();

            SetupDefaultPopupMenuScreenComponents(global::Detour.Properties.Resources.pausedgame_background, "pausedgame_title");

            TextButtonComponent btn = new TextButtonComponent(MainMenuButtonsList, "pausedgame_resume", ResumeCallback);
            btn.SetToolTip("pausedgame_resume_tooltip");

            btn = new TextButtonComponent(MainMenuButtonsList, "pausedgame_options", OptionsCallback);
            btn.SetToolTip("mainmenu_helpandoptions_tooltip");

            btn = new TextButtonComponent(MainMenuButtonsList, "pausedgame_leave", LeaveCallback);
            btn.SetToolTip("pausedgame_leave_tooltip");

            // The B or Back button returns to the client game screen.
            BOrBackButtonTarget = GameWrapperClient.Singelton;

            MoveToFirstMenuItem();
        }

        public override void OnEnter()
        {
            // Player buttons are cleared before the base entry logic runs, and all seven prompt
            // slots are set to null after it.
            DetourBase.Gm.ClearAllPlayersButtons();
            
            base.OnEnter();

            SetButtonState(null, null, null, null, null, null, null);

            // The confirm popup comes back here with its reason. LeaveGameNow is passed straight
            // on to the client wrapper, and the method returns before the background screen is
            // set.
            if (TheReason == ReasonType.LeaveGameNow)
            {
                SwitchTo(GameWrapperClient.Singelton, ReasonType.LeaveGameNow, ThePlayer);
                return;
            }
            else if (TheReason == ReasonType.KillGame)
            {
                // KillGame is passed on as LeaveGameNow before EndGame is called.
                SwitchTo(GameWrapperClient.Singelton, ReasonType.LeaveGameNow, ThePlayer);

                DetourBase.Gm.EndGame();
                return;
            }

            BackgroundScreen = GameWrapperClient.Singelton;
        }

        public override bool OnLeave()
        {
            return base.OnLeave();
        }

        public override void Draw(bool idle)
        {
            base.Draw(idle);

            // VerifySignedIn is called after the base drawing, and its result is ignored.
            VerifySignedIn();
        }

        public override void Update(bool idle)
        {
            DetourBase.Gm.IfExpectedMusicPlay("bgm","splash","survival");

            base.Update(idle);
        }

        public void ResumeCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            SwitchTo(GameWrapperClient.Singelton, ReasonType.Cancel, p);
        }

        public void LeaveCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {

            // The client game is recorded as the previous screen before the confirm popup opens.
            DetourBase.Gm.PreviousScreen = GameWrapperClient.Singelton;
           
            // Abort returns LeaveGameNow and cancel returns Cancel; both come back to this
            // screen's OnEnter.
            OkCancelPopup.Singelton.Popup(p,
                "abort_game_verify",
                this,
                ReasonType.LeaveGameNow,
                global::Detour.Properties.Resources.abort_game_abort,
                ReasonType.Cancel,
                global::Detour.Properties.Resources.abort_game_cancel);
        }

        public void OptionsCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            SwitchTo(HelpAndOptions.Singelton, p);
            // After the switch, backing out of the options screen returns to this pause menu.
            HelpAndOptions.Singelton.BOrBackButtonTarget = this;
        }

        /// <summary>
        /// Works like LeaveCallback but asks with the kill text and answers KillGame, which makes
        /// OnEnter also end the game.
        /// </summary>
        public void EndCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {

            DetourBase.Gm.PreviousScreen = GameWrapperClient.Singelton;
          
            OkCancelPopup.Singelton.Popup(p,
                "kill_game_verify",
                this,
                ReasonType.KillGame,
                global::Detour.Properties.Resources.abort_game_abort,
                ReasonType.Cancel,
                global::Detour.Properties.Resources.abort_game_cancel);
        }
    }
}
