/*
 * An achievement that only sets its identifier and keeps base behaviour.
 */
namespace Detour.Achievements
{
    public class JustToysAchievement : Achievement
    {
        public JustToysAchievement()
            : base()
        {
            Id = "NEW_ACHIEVEMENT_1_19";
        }
    }
}
