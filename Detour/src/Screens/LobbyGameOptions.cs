/*
 * Shows the lobby game settings as four choice controls and keeps them in step with the scenario.
 * Popup records the calling screen, then builds the controls from DetourBase.Sc. Every change runs
 * OptionChanged, which writes all four values back and broadcasts them. OK or Back returns to the
 * caller with ReasonType.LobbyGameOptionsChanged.
 */
using Detour.Communicators;
using Detour.Properties;
using Detour.ScreenComponents;

namespace Detour.Screens
{
    /// <summary>
    /// Lobby popup for the game settings the leader chooses: coins per second, starting credits,
    /// time limit and trucks to win. Each change is written to the scenario and broadcast to the
    /// other players at once; other boxes see the values but cannot change them.
    /// </summary>
    public class LobbyGameOptions : ScreenBase
    {
        public static LobbyGameOptions Singelton = new LobbyGameOptions(null);

        /// <summary>
        /// Each values array is paired by index with its labels array, so both must keep the same
        /// length and order. The zero entries show a resource text instead of a number.
        /// </summary>
        public static float[] CoinsPerSecondChoices = new float[] { 0, 0.4f, 0.8f, 1.2f, 1.6f, 2.0f, 3.0f };
        public static string[] CoinsPerSecondChoiceLabels = new string[] { Resources.no_coins_per_second, "0.4", "0.8", "1.2", "1.6", "2.0", "3.0" };

        public static float[] StartCreditsChoices = new float[] { 0, 5, 10, 20, 50, 100 };
        public static string[] StartCreditsChoiceLabels = new string[] { Resources.no_coins, "5", "10", "20", "50", "100" };

        /// <summary>
        /// Minutes; 0 is no time limit.
        /// </summary>
        public static float[] TimeLimitChoices = new float[] { 0, 5, 10, 15, 20, 30, 45, 60 };
        public static string[] TimeLimitChoiceLabels = new string[] { Resources.no_time_limit, "5", "10", "15", "20", "30", "45", "60" };

        /// <summary>
        /// There is no zero entry here, so at least one truck is always needed to win.
        /// </summary>
        public static float[] TrucksToWinChoices = new float[] { 1, 3, 5, 10, 15, 20, 30 };
        public static string[] TrucksToWinChoiceLabels = new string[] { "1", "3", "5", "10", "15", "20", "30" };

        public NumberSelectionComponent CoinsPerSecondChoice;
        public NumberSelectionComponent StartCreditsChoice;
        public NumberSelectionComponent TimeLimitChoice;
        public NumberSelectionComponent TrucksToWinChoice;

        public LobbyGameOptions(ScreenComponent parent)
            : base(parent, "LobbyGameOptions")
        {
            IsPopupScreen = true;
            Use3DBackground = false;
        }

        public void Popup(ScreenBase caller, Player p)
        {
            // BackgroundScreen must be set before SetupMenuItems, which copies it into
            // BOrBackButtonTarget; otherwise Back would lead to the previous caller.
            BackgroundScreen = caller;
            SetupMenuItems();
            SwitchTo(this, ReasonType.PoppingUp, p);
        }

        public override void SetupMenuItems()
        {
            base.SetupMenuItems();

            SetupDefaultPopupMenuScreenComponents("GUI\\popupmenu", "game_settings");

            CoinsPerSecondChoice = new NumberSelectionComponent(MainMenuButtonsList, "coins_per_seond",
                CoinsPerSecondChoices, CoinsPerSecondChoiceLabels, true, OptionChanged);
            CoinsPerSecondChoice.SetToolTip("coins_per_seond_tooltip");
            CoinsPerSecondChoice.CurrentValue = DetourBase.Sc.CoinsPerSecond;

            StartCreditsChoice = new NumberSelectionComponent(MainMenuButtonsList, "coins_to_start_with",
                StartCreditsChoices, StartCreditsChoiceLabels, true, OptionChanged);
            StartCreditsChoice.SetToolTip("coins_to_start_with_tooltip");
            StartCreditsChoice.CurrentValue = DetourBase.Sc.StartCredits;

            TimeLimitChoice = new NumberSelectionComponent(MainMenuButtonsList, "time_limit",
                TimeLimitChoices, TimeLimitChoiceLabels, true, OptionChanged);
            TimeLimitChoice.SetToolTip("time_limit_tooltip");
            // The scenario keeps seconds and the control shows minutes: 900 seconds appears as 15.
            TimeLimitChoice.CurrentValue = DetourBase.Sc.TimeLimitSeconds / 60f;

            TrucksToWinChoice = new NumberSelectionComponent(MainMenuButtonsList, "trucks_to_win",
                TrucksToWinChoices, TrucksToWinChoiceLabels, true, OptionChanged);
            TrucksToWinChoice.SetToolTip("trucks_to_win_tooltip");
            TrucksToWinChoice.CurrentValue = DetourBase.Sc.TrucksToWin;

            // Only the leader's box sets the rules.
            CoinsPerSecondChoice.Active = StartCreditsChoice.Active = TimeLimitChoice.Active =
                TrucksToWinChoice.Active = DetourBase.Gm.IsLeaderBox;

            // Unlike the editor popup, the OK button is added on every platform and stays active
            // on boxes that are not the leader.
            new TextButtonComponent(MainMenuButtonsList, "okcancelpopup_ok", OkCallback);

            BOrBackButtonTarget = BackgroundScreen;
            // Back reports the same reason as OK, so the caller sees the same kind of exit either
            // way.
            BackButtonReason = ReasonType.LobbyGameOptionsChanged;

            MoveToFirstMenuItem();
        }

        public override void OnEnter()
        {
            base.OnEnter();
            SetButtonState(Resources.game_options_a, Resources.game_options_b, null, null, null, null, null);
        }

        public override void Update(bool idle)
        {
            DetourBase.Gm.IfExpectedMusicPlay("menu", "splash");
            base.Update(idle);
        }

        public void OptionChanged(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            // All four values are written whichever control changed, so the scenario matches every
            // control before the broadcast.
            DetourBase.Sc.CoinsPerSecond = CoinsPerSecondChoice.CurrentValue;
            DetourBase.Sc.StartCredits = StartCreditsChoice.CurrentValue;
            // Minutes go back to seconds: a choice of 15 stores 900.
            DetourBase.Sc.TimeLimitSeconds = TimeLimitChoice.CurrentValue * 60f;
            // The listed values are whole numbers, so the int cast loses nothing.
            DetourBase.Sc.TrucksToWin = (int)TrucksToWinChoice.CurrentValue;
            // Sends through the communicator registered at GameOptionsChange.Id, with p as the
            // sender.
            Communicator.Communicators[(int)GameOptionsChange.Id].Broadcast(p);
        }

        public void OkCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            SwitchTo(BackgroundScreen, ReasonType.LobbyGameOptionsChanged, p);
        }
    }
}
