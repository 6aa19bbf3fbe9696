/*
 * Awards NEW_ACHIEVEMENT_1_0 to a winning local gamer in a two-team merger or free-for-all game
 * who lost no immovable ground targets and destroyed at least ten.
 */
namespace Detour.Achievements
{
    public class BuiltToLastAchievement : Achievement
    {
        public BuiltToLastAchievement()
            : base()
        {
            Id = "NEW_ACHIEVEMENT_1_0";
            MustWin = true;
        }

        public override bool Invariant()
        {
            if (base.Invariant())
            {
                // Any other mode returns false even when the base checks pass.
                if ((Gm.IsMerger) || (Gm.IsFreeForAll))
                    return (Gm.TeamCount == 2);
            }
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
            if ((Stats.ImmovableGroundTargetsLost == 0) &&
                (Stats.ImmovableGroundTargetsDestroyed >= 10))
                AchievedIf();
        }
    } // end class BuiltToLastAchievement : Achievement
} // end namespace Detour.Achievements
