/*
 * Achievement for the tutorial with single-player index 27 (AI allowed by InvariantAllowAI).
 * GameStarted calls AddMeIf, and GameEnded calls AchievedIf only when the game has a winner whose
 * gamertag matches the local gamer.
 */
namespace Detour.Achievements
{
    public class UnyieldingAchievement : Achievement
    {
        public UnyieldingAchievement()
        {
            this.Id = "NEW_ACHIEVEMENT_2_11";
            this.TruckThemeIfWin = Player.PlayerThemeType.DETOUR;
        }

        public override bool Invariant()
        {
            return this.InvariantAllowAI()
                && DetourBase.Gm.IsTutorial
                && DetourBase.Sc.SingleplayerIdx == 27;
        }

        public override void GameStarted()
        {
            base.GameStarted();
            this.AddMeIf();
        }

        public override void GameEnded()
        {
            base.GameEnded();
            if (DetourBase.Gm.HasWinner && (DetourBase.Gm.WinnerGamertag == DetourBase.Gm.ALocalGamer.GamerTag))
            {
                this.AchievedIf();
            }
        }
    }
}
