/*
 * Supplies only an Id and adds no game-event behaviour of its own.
 */
namespace Detour.Achievements
{
    public class GoingGoingGreenAchievement : Achievement
    {
        public GoingGoingGreenAchievement()
        {
            Id = "NEW_ACHIEVEMENT_1_22";
        }
    }
}
