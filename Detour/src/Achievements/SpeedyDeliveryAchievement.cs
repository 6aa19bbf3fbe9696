/*
 * Achievement for a four-human free-for-all that must be won; it joins at game start and is
 * checked at game end against the truck statistics.
 */
namespace Detour.Achievements
{
    public class SpeedyDeliveryAchievement : Achievement
    {

        public SpeedyDeliveryAchievement()
        {
            Id = "NEW_ACHIEVEMENT_1_1";
            MustWin = true;
            TruckThemeIfWin = Player.PlayerThemeType.HotRod;
        }

        /// <summary>
        /// Adds the free-for-all and four-human conditions to the base checks.
        /// </summary>
        public override bool Invariant()
        {
            return base.Invariant()
                && Gm.IsFreeForAll
                && IsFourHumansPlayers;
        }

        public override void GameStarted()
        {
            base.GameStarted();
            AddMeIf();
        }

        public override void GameEnded()
        {
            base.GameEnded();
            // Needs at least three trucks launched, none stopped and at least three truck wins at
            // max speed before AchievedIf is consulted.
            if (Stats.TrucksLaunched >= 3 && Stats.TrucksStopped == 0)
            {
                if (Stats.TruckWinsAtMaxSpeed >= 3)
                {
                    AchievedIf();
                }
            }
        }
    }
}
