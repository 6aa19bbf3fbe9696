/*
 * Tracks tutorial games at single-player index 18, as far as the AI rules allow. It is achieved
 * when the winner's gamertag matches the local gamer's, and it carries the Toxic truck theme.
 */
namespace Detour.Achievements
{
    public class RigorousAchievement : Achievement
    {
        public RigorousAchievement() : base()
        {
            Id = "NEW_ACHIEVEMENT_2_10";
            TruckThemeIfWin = Player.PlayerThemeType.Toxic;
        }

        public override bool Invariant()
        {
            return InvariantAllowAI() && 
                Gm.IsTutorial && 
                Sc.SingleplayerIdx == 18;
        }

        public override void GameStarted()
        {
            base.GameStarted();
            AddMeIf();
        }

        public override void GameEnded()
        {
            base.GameEnded();
            // HasWinner is tested first, so a game with no winner never compares gamertags.
            if (Gm.HasWinner && Gm.WinnerGamertag == Gm.ALocalGamer.GamerTag) AchievedIf();
        }
    }
}
