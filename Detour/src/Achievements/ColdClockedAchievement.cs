/*
 * Declares an achievement whose constructor only assigns its identifier.
 */
namespace Detour.Achievements
{
    public class ColdClockedAchievement : Achievement
    {
        public ColdClockedAchievement()
        {
            this.Id = "NEW_ACHIEVEMENT_1_11";
        }
    }
}
