/*
 * Achievement that requires a win, registers itself through AddMeIf at game start, and at game end
 * calls AchievedIf only if every player other than ALocalGamer finished exactly one truck short of
 * TrucksToWin.
 */
using System;
using System.Linq;

namespace Detour.Achievements
{
    public class HeadToHeadToHeadToHeadAchievement : Achievement
    {
        public HeadToHeadToHeadToHeadAchievement()
        {
            Id = "NEW_ACHIEVEMENT_2_4";
            MustWin = true;
        }

        public override bool Invariant()
        {
            return false;
        }

        public override void GameStarted()
        {
            base.GameStarted();

            AddMeIf();
        }

        public override void GameEnded()
        {
            base.GameEnded();

            for (int i = 0; i < DetourBase.Gm.Players.Count(); i++)
            {
                Player p = DetourBase.Gm.Players[i];
                // With TrucksToWin of 5, for example, every other player must have a score of
                // exactly 4, or the method returns without granting the achievement.
                if (p != DetourBase.Gm.ALocalGamer && p.Stats.Score != DetourBase.Sc.TrucksToWin - 1)
                {
                    return;
                }
            }

            AchievedIf();
        }
    }
}
