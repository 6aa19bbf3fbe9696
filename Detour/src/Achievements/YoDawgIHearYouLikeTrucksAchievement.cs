/*
 * Supplies only an Id and adds no game-event behaviour of its own.
 */
namespace Detour.Achievements
{
    public class YoDawgIHearYouLikeTrucksAchievement : Achievement
    {
        public YoDawgIHearYouLikeTrucksAchievement()
        {
            Id = "NEW_ACHIEVEMENT_1_30";
        }
    }
}
