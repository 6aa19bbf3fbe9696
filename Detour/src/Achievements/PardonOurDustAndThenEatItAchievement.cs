namespace Detour.Achievements
{
    /// <summary>
    /// Carries only its Id: TruckWinCount awards it when a truck wins within 10 seconds of its
    /// launch.
    /// </summary>
    public class PardonOurDustAndThenEatItAchievement : Achievement
    {
        public PardonOurDustAndThenEatItAchievement()
        {
            Id = "NEW_ACHIEVEMENT_2_3";
        }
    }
}
