/*
 * Enlists itself at game start through AddMeIf, with Invariant adding a four-human requirement to
 * the base check, and at game end calls AchievedIf when at least 14 trucks were destroyed. It sets
 * MustWin and a Skeleton TruckThemeIfWin for the base class to use.
 */
namespace Detour.Achievements
{
    public class IronwallContructionmanAchievement : Achievement
    {
        public IronwallContructionmanAchievement()
        {
            Id = "NEW_ACHIEVEMENT_1_4";
            MustWin = true;
            TruckThemeIfWin = Player.PlayerThemeType.Skeleton;
        }

        public override bool Invariant()
        {
            return (base.Invariant() && IsFourHumansPlayers);
        }

        public override void GameStarted()
        {
            base.GameStarted();

            AddMeIf();
        }

        public override void GameEnded()
        {
            base.GameEnded();
            // The threshold is inclusive: 14 destroyed trucks qualifies, 13 does not.
            if (Stats.TrucksDestroyed >= 14)
            {
                AchievedIf();
            }
        }
    }
}
