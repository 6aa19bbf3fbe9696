namespace Detour.Achievements
{
    /// <summary>
    /// Win a multiplayer game in which the enemy scanned, yet no scan ever revealed one of your
    /// trucks.
    /// </summary>
    public class UnderTheRadarAchievement : Achievement
    {
        public UnderTheRadarAchievement()
        {
            Id = "NEW_ACHIEVEMENT_1_14";
            MustWin = true;
        }

        public override bool Invariant()
        {
            return base.Invariant() && IsMultiplayer;
        }

        public override void GameStarted()
        {
            base.GameStarted();
            AddMeIf();
        }

        public override void GameEnded()
        {
            base.GameEnded();
            if (Stats.HasBeenScanned && !Stats.HasHadTruckRevealed)
            {
                AchievedIf();
            }
        }
    }
}
