/*
 * Must-win achievement granted at game end when the local gamer's GamesWonInARow is exactly 5. The
 * Winner communicator updates that streak counter.
 */
using Detour.GamePlay;

namespace Detour.Achievements
{
    public class DetourIstAchievement : Achievement
    {
        public DetourIstAchievement()
        {
            this.Id = "NEW_ACHIEVEMENT_1_24";
            MustWin = true;
        }

        public override bool Invariant()
        {
            return 
                false;
        }
        public override void GameStarted()
        {
            base.GameStarted();
            AddMeIf(); 
        }

        public override void GameEnded()
        {
            base.GameEnded();
            // An exact equality test, so a streak that has already passed 5 does not grant it
            // again.
            if (DetourBase.Gm.ALocalGamer.GamesWonInARow == 5)
            {
                AchievedIf();
            }
        }
    }
}
