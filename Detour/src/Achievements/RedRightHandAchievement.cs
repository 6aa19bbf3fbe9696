using Detour.GamePlay;

namespace Detour.Achievements
{
    /// <summary>
    /// Win after destroying more than three turrets without launching any trucks
    /// </summary>
    public class RedRightHandAchievement : Achievement
    {
        // NEW_ACHIEVEMENT_1_12 = Red Right Hand
        public RedRightHandAchievement()
            : base()
        {
            Id = "NEW_ACHIEVEMENT_1_12";
            MustWin = true;
            TruckThemeIfWin = Player.PlayerThemeType.Valentine;
        }

        public override bool Invariant()
        {
            // Returning false here makes AddMeIf never register this reward and AchievedIf never
            // award it or its Valentine truck.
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
            // Strictly more than three turrets, so 4 destroyed with 0 trucks launched qualifies
            // and 3 does not.
            if ((Stats.TurretsDestroyed > 3) && (Stats.TrucksLaunched == 0))
                AchievedIf();
        }
    } // end class RedRightHandAchievement : Achievement
} // end namespace Detour.Achievements
