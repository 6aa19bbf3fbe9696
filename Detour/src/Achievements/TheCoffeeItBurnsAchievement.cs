/*
 * Defines an achievement that sets only its identifier and relies on Achievement for everything
 * else.
 */
namespace Detour.Achievements
{
    public class TheCoffeeItBurnsAchievement : Achievement
    {
        public TheCoffeeItBurnsAchievement()
        {
            Id = "NEW_ACHIEVEMENT_1_13";
        }
    }
}
