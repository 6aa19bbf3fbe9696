/*
 * Granted once the player's truck break saves reach two, checked on every update and again when
 * the game ends. Invariant returns false, and AddMeIf runs at game start.
 */
namespace Detour.Achievements
{
    public class NewtonsSecondAchievement : Achievement
    {
        public NewtonsSecondAchievement()
            : base()
        {
            Id = "NEW_ACHIEVEMENT_1_2";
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
            if (Stats.TruckBreakSaves >= 2) AchievedIf();
        }

        public override void GameEnded()
        {
            base.GameEnded();
            if (Stats.TruckBreakSaves >= 2) AchievedIf();
        }
    }
}
