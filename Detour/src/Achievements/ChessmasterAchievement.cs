/*
 * Achievement whose only setting is its Id string.
 */
namespace Detour.Achievements
{
    public class ChessmasterAchievement : Achievement
    {
        public ChessmasterAchievement() :base()
        {
            Id = "NEW_ACHIEVEMENT_1_18";
        }
    }
}
