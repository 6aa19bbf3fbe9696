/*
 * Achievement whose only own behaviour is setting its identifier string.
 */
namespace Detour.Achievements
{
    public class IAmTheLawAchievement : Achievement
    {
        public IAmTheLawAchievement()
        {
            Id = "NEW_ACHIEVEMENT_1_23";
        }
    }
}
