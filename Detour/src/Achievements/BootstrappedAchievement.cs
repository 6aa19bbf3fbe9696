using Detour.Achievements;
using Detour.GamePlay;

namespace Detour.Achievements
{
    /// <summary>
    /// Bootstrapper
    /// Complete tutorial mission 27 without acquiring any gold mines.
    /// You must be actively playing the game to activate this achievement.
    /// </summary>
    public class BootstrappedAchievement : Achievement
    {
        public BootstrappedAchievement() : base()
        {
            Id = "NEW_ACHIEVEMENT_2_6"; 
            MustWin = true;
            TruckThemeIfWin = Player.PlayerThemeType.Holy;
        }

        /// <summary>
        /// Only the tutorial with single-player index 27 qualifies, and only while achievements are
        /// enabled.
        /// </summary>
        public override bool Invariant()
        {
            return AchievementMgr.Enabled  &&
                Detour.Gm.IsTutorial && Detour.Sc.SingleplayerIdx == 27;
        }

        public override void GameStarted()
        {
            base.GameStarted();
            AddMeIf();
        }

        public override void GameEnded()
        {
            base.GameEnded();
            // Checked at game end: no gold mines taken during the whole mission.
            if ( Stats.GoldminesAcquired.Count == 0 )
            {
                AchievedIf();
            }
        }

    }

}
