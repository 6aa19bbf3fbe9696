namespace Detour.Achievements
{
    /// <summary>
    /// The other side of Bull Market: win a multiplayer game on a map with gold mines without ever
    /// holding one.
    /// </summary>
    public class BearPawAchievement : Achievement
    {
        bool HeldAMine = false;

        public BearPawAchievement()
        {
            Id = "NEW_ACHIEVEMENT_1_17";
            MustWin = true;
        }

        public override bool Invariant()
        {
            return base.Invariant() && IsMultiplayer && Sc.MineCount > 0;
        }

        public override void GameStarted()
        {
            base.GameStarted();
            HeldAMine = false;
            AddMeIf();
        }

        public override void Update(bool idle)
        {
            base.Update(idle);
            if (Gm.ALocalGamer.MineCount() > 0)
            {
                HeldAMine = true;
            }
        }

        public override void GameEnded()
        {
            base.GameEnded();
            if (!HeldAMine && Gm.ALocalGamer.MineCount() == 0)
            {
                AchievedIf();
            }
        }
    }
}
