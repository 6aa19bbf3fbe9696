/*
 * Must-win achievement that applies only to multiplayer games with four human players, on top of
 * the base invariant. It is granted at game end when Stats.TrucksDestroyed is at least 9.
 */
using Detour.GamePlay;

namespace Detour.Achievements
{
    public class TenaciouDefenderAchievement : Achievement
    {
        public TenaciouDefenderAchievement()
        {
            this.Id = "NEW_ACHIEVEMENT_1_3";
            MustWin = true;
        }

        public override bool Invariant()
        {
            return 
              (base.Invariant() && this.IsMultiplayer && this.IsFourHumansPlayers);
        }
        public override void GameStarted()
        {
            base.GameStarted();
            AddMeIf(); 
        }

        public override void GameEnded()
        {
            base.GameEnded();
            if (Stats.TrucksDestroyed >= 9)
            {
                AchievedIf();
            }
        }
    }
}
