/*
 * Measures real elapsed seconds from GameStarted to GameEnded and adds them to the local gamer's
 * total game time, and never calls AchievedIf itself. Invariant checks only that the manager is
 * enabled, ignoring the base invariant.
 */
namespace Detour.Achievements
{
    public class PassTheCaffienePillsAchievement : Achievement
    {
        private double startTime;
        public PassTheCaffienePillsAchievement()
        {
            Id = "NEW_ACHIEVEMENT_1_29";
        }

        public override bool Invariant()
        {
            return   AchievementMgr.Enabled;
        }

        public override void GameStarted()
        {
            startTime = Detour.Gt.TotalRealTime.TotalSeconds;
            base.GameStarted();

            AddMeIf();
        }
        public override void GameEnded()
        {
            base.GameEnded();

            // Example: a start time of 120.5 s and an end reading of 420.5 s add 300 seconds.
            double elapsedTime = Detour.Gt.TotalRealTime.TotalSeconds - startTime;

            DetourBase.Gm.ALocalGamer.AddToTotalGameTime(elapsedTime);
        }
    }
}
