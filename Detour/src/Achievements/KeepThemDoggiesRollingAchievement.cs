/*
 * Multiplayer-only achievement: its invariant adds IsMultiplayer to the base invariant, and at
 * game start it calls AddMeIf after the base setup.
 */
namespace Detour.Achievements
{
    public class KeepThemDoggiesRollingAchievement : Achievement
    {
        public KeepThemDoggiesRollingAchievement()
        {
            Id = "NEW_ACHIEVEMENT_1_6";
        }

        public override bool Invariant()
        {
            return(base.Invariant() && IsMultiplayer);
        }

        public override void GameStarted()
        {
            // Only instanciate if gametype is multi-player
            base.GameStarted();
            AddMeIf();
        }
    }
}
