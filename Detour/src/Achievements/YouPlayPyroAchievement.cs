/*
 * Supplies only an Id and adds no game-event behaviour of its own.
 */
namespace Detour.Achievements
{
    public class YouPlayPyroAchievement : Achievement
    {
        public YouPlayPyroAchievement()
        {
            Id = "NEW_ACHIEVEMENT_2_7";
        }
    }
}
