namespace Detour.Achievements
{
    /// <summary>
    /// Earned by winning challenge 9, the last of the easy challenges (Rigorous is 18, Unyielding
    /// 27). AI players are allowed in the match.
    /// </summary>
    public class PliableAchievement : Achievement
    {
        public PliableAchievement()
        {
            Id = "NEW_ACHIEVEMENT_2_9";
        }

        public override bool Invariant()
        {
            return InvariantAllowAI() &&
                Gm.IsTutorial &&
                Sc.SingleplayerIdx == 9;
        }

        public override void GameStarted()
        {
            base.GameStarted();
            AddMeIf();
        }

        public override void GameEnded()
        {
            base.GameEnded();
            if (Gm.HasWinner && Gm.WinnerGamertag == Gm.ALocalGamer.GamerTag) AchievedIf();
        }
    }
}
