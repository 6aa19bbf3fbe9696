/*
 * Defines an achievement that sets only its identifier and inherits every other behavior from
 * Achievement.
 */
namespace Detour.Achievements
{
    public class FirinMaiLazersAchievement : Achievement
    {
        public FirinMaiLazersAchievement()
        {
            Id = "NEW_ACHIEVEMENT_1_31";
        }
    }
}
