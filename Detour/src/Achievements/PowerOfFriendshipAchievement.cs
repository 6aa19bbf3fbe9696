/*
 * Rules for an achievement earned by winning 2v2 Conglomerate games in a row. It registers itself
 * when a game starts, and when a game ends it checks the local gamer's win streak.
 */
using Detour.Achievements;
using Detour.GamePlay;
 
namespace Detour.Achievements
{
    /// <summary>
    /// Power of Friendship
    /// Win 5 2v2 Conglomerate games in a row. 
    /// </summary>

    public class PowerOfFriendshipAchievement : Achievement
    {

        public PowerOfFriendshipAchievement() : base()
        {
             Id = "NEW_ACHIEVEMENT_1_25";
             MustWin = true;
        }

        /// <summary>
        /// Client Invariant
        /// </summary>
        /// <returns></returns>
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
            // Runs after base.GameEnded and matches a streak of exactly 5, so a count of 6 or more
            // does not satisfy this test.
            if (
                Detour.Gm.ALocalGamer.TwoVTwoConglomerateGamesWonInARow == 5)
            {
                AchievedIf();
            }
        }

    }
}
