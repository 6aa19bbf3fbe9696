/*
 * Achievement that enrolls itself at every game start and, with MustWin set, is awarded at game
 * end when the local gamer's run of two-versus-two merger wins in a row is exactly five.
 */
namespace Detour.Achievements
{
    public class DoubleTroubleAchievement : Achievement
    {
        public DoubleTroubleAchievement()
        {
            Id = "NEW_ACHIEVEMENT_1_26";
            MustWin = true;
        }

        public override bool Invariant()
        {
            return false;
        }

        public override void GameStarted()
        {
            base.GameStarted();

            AddMeIf();
        }

        public override void GameEnded()
        {
            base.GameEnded();

            // Equality rather than at-least: a streak value of six or more does not pass this
            // test.
            if(DetourBase.Gm.ALocalGamer.TwoVTwoMergerGamesWonInARow == 5)
            {
                AchievedIf();
            }
        }
    }
}
