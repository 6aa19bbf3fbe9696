using System;
using System.Linq;

namespace Detour.Achievements
{
    public class NeverTellMeTheOddsAchievement : Achievement
    {

        public NeverTellMeTheOddsAchievement()
        {
            Id = "NEW_ACHIEVEMENT_2_2";
            MustWin = true;
        }
        /// <summary>
        /// Every AI must be Hard, there must be exactly three AIs, and the map must be a Melterix
        /// Crossroads map. Names containing "Crossroads Duo" are excluded even though they also
        /// contain "Crossroads".
        /// </summary>
        public override bool Invariant()
        {
            if(!AchievementMgr.Enabled)
                return false;

            for (int i = 0; i < DetourBase.Gm.Players.Count(); i++)
            {
                if (DetourBase.Gm.Players[i].IsAI)
                {
                    if(DetourBase.Gm.Players[i].AISkillLevel != Player.AIDifficultyFlags.Hard)
                        return false;
                }
            }

            return DetourBase.Gm.AICount == 3 && DetourBase.Sc.IsMelterixMap && DetourBase.Sc.Name.Contains("Crossroads")
                                              && !DetourBase.Sc.Name.Contains("Crossroads Duo");
        }

        public override void GameStarted()
        {
            base.GameStarted();

            AddMeIf();
        }

        public override void GameEnded()
        {
            base.GameEnded();

            // MustWin is set, so the win requirement is expected to be applied through AchievedIf.
            AchievedIf();
        }

    }
}
