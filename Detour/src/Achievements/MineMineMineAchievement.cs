/*
 * Achievement whose only own behaviour is setting its identifier string.
 */
namespace Detour.Achievements
{
    public class MineMineMineAchievement : Achievement
    {
        public MineMineMineAchievement()
        {
            Id = "NEW_ACHIEVEMENT_1_21";
        }
    }
}
