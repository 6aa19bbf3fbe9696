namespace Detour.Achievements
{
    /// <summary>
    /// Win a multiplayer game without attacking: no bomb, dynamite or nails used, and no truck,
    /// turret or building destroyed.
    /// </summary>
    public class PacifistAchievement : Achievement
    {
        public PacifistAchievement()
        {
            Id = "NEW_ACHIEVEMENT_2_0";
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
            if (Stats.BombsLaunched == 0 && Stats.DynamiteUsed == 0 && Stats.NailsUsed == 0 &&
                Stats.TrucksDestroyed == 0 && Stats.TurretsDestroyed == 0 && Stats.BuildingsDestroyed == 0)
            {
                AchievedIf();
            }
        }
    }
}
