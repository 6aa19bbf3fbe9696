/*
 * Multiplayer achievement that requires a win. GameStarted registers it through AddMeIf. GameEnded
 * grants it when at least five bombs were lazered and no trucks were lost to large bombs, and the
 * win unlocks the medieval truck theme.
 */
namespace Detour.Achievements
{
    public class NoFlyZoneAchievement : Achievement
    {
        public NoFlyZoneAchievement()
            : base()
        {
            Id = "NEW_ACHIEVEMENT_1_9";
            MustWin = true;
            TruckThemeIfWin = Player.PlayerThemeType.Medieval;
        }			// CTOR

        public override bool Invariant()
        {
            return base.Invariant() && IsMultiplayer;
        }
        public override void GameStarted()
        {
            base.GameStarted();
            AddMeIf();
        }			// GameStarted()

        public override void GameEnded()
        {
            base.GameEnded();

            if (Stats.BombsLazered >= 5 && Stats.TrucksLostToLargeBombs == 0)
            {
                AchievedIf();
            }
        }			// GameEnded()
    }			// class NoFlyZoneAchievement
}			// namespace Detour.Achievements
