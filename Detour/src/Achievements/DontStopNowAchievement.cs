/*
 * Holds only its Id, which ScrolledBoard awards directly when a player reaches ten segments.
 */
namespace Detour.Achievements
{
    public class DontStopNowAchievement : Achievement
    {
        public DontStopNowAchievement()
        {
            Id = "NEW_ACHIEVEMENT_1_27";
        }
    }
}
