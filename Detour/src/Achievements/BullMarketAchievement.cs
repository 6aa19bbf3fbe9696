/*
 * Must-win achievement that is checked at game end. It is granted when at least one goldmine in
 * Stats.GoldminesAcquired has no capacity left and the game had another human (non-AI) player
 * besides the local gamer. The inner goldmine check does not depend on the loop's player, so the
 * first such remote human is enough to decide it.
 */
using System;
using System.Collections.Generic;
using Detour.GamePlay;
using System.Linq;

namespace Detour.Achievements
{
    public class BullMarketAchievement : Achievement
    {
        public BullMarketAchievement()
        {
            this.Id = "NEW_ACHIEVEMENT_1_16";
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
            // Having acquired no goldmines ends the check at once.
            if (this.Stats.GoldminesAcquired.Count() == 0)
            {
                return;
            }

            int playerCount = DetourBase.Gm.Players.Count();

            for (int i = 0; i < playerCount; i++)
            {
                Player p = DetourBase.Gm.Players[i];
                // The local gamer and AI players are skipped, so a game with only bots and the
                // local gamer never grants this.
                if (p.VirtualPosition == DetourBase.Gm.ALocalGamer.VirtualPosition) continue;
                if (p.IsAI) continue;
                
                List<Tile> Goldmines = this.Stats.GoldminesAcquired;
                foreach (Tile g in Goldmines)
                {
                    if (g.GoldMineCapacityLeft == 0)
                    {
                        AchievedIf();
                        return;
                    }
                }
            }
        }
    }
}
