/*
 * Declares the achievement whose Id IncWave awards at the tenth wave.
 */
namespace Detour.Achievements
{
    public class LikeABrickAchievement : Achievement
    {
        public LikeABrickAchievement()
        {
            this.Id = "NEW_ACHIEVEMENT_1_28";
        }
    }
}
