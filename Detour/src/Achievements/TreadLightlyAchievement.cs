/*
 * Achievement that applies only in multiplayer games: its invariant adds IsMultiplayer to the base
 * check, and the game-start hook calls AddMeIf.
 */
namespace Detour.Achievements
{
    public class TreadLightlyAchievement : Achievement
    {
        public TreadLightlyAchievement()
        {
            this.Id = "NEW_ACHIEVEMENT_1_5";
        }

        public override bool Invariant()
        {
            return (base.Invariant() && base.IsMultiplayer);
        }

        public override void GameStarted()
        {
            base.GameStarted();
            base.AddMeIf();
        }
    }
}
