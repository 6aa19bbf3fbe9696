/*
 * Achievement that enrolls itself at every game start and is awarded once the Stats flag
 * ScoredWithTurretThreatenedTruck is set, checked on every update and once more when the game
 * ends.
 */
namespace Detour.Achievements
{
    public class StealthySemiAchievement : Achievement
    {
        public StealthySemiAchievement()
        {
            Id = "NEW_ACHIEVEMENT_1_7";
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

        public override void Update(bool idle)
        {
            base.Update(idle);

            if (Stats.ScoredWithTurretThreatenedTruck)
            {
                AchievedIf();
            }
        }

        public override void GameEnded()
        {
            base.GameEnded();

            // Repeats the per-update check, so a flag set after the last Update call still leads
            // to the award.
            if (Stats.ScoredWithTurretThreatenedTruck)
            {
                AchievedIf();
            }
        }
    }
}
