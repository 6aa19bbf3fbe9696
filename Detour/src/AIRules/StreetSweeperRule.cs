/*
 * Decides whether an AI player launches a street sweeper, and how strongly it wants to. Each
 * game-phase weight method calls NailsAndAILevelAccounting, which may randomly skip Easy and
 * Medium bots and otherwise scans the board for nails on the owner's roadway tiles. Any nails give
 * a weight of 40; with none, the fallback is 0 early, 1 mid and 2 late. Evaluate then either
 * records a coin target when the bot can't yet pay, or asks the host to launch through the
 * LaunchSweeper communicator.
 */
using Detour.GamePlay;
using Microsoft.Xna.Framework;
using Detour.Screens.Blueprints;
using Detour.Communicators;

namespace Detour.AIRules
{
    public class StreetSweeperRule : AIRule
    {
        public StreetSweeperRule(Player owner)
            : base(owner)
        {
            // The cooldown comes from the shared Player.CooldownTable entry for StreetSweeper, so
            // both constructors return the same value from Evaluate.
            DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.StreetSweeper];
        }

        public StreetSweeperRule()
        {
            DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.StreetSweeper];
        }

        /// <summary>
        /// return true there are nails on any of owners roads
        /// </summary>
        public bool AreAnyNailsOnMyRoads
        {
            get
            {
                // The board is indexed [y][x], row first, so the outer loop walks rows and the
                // inner loop walks columns. The scan returns on the first match, and an empty
                // board gives false.
                for (int y = 0; y < DetourBase.Sc.HeightInTiles; y++ )
                {
                    for (int x = 0; x < DetourBase.Sc.WidthInTiles; x++ )
                    {
                        Tile t = DetourBase.Sc.Board[y][x];
                        // A tile counts only when the owner's VirtualPosition owns it, it is
                        // roadway, and IsNailedTile returns a non-null result for its coordinates.
                        if (t.VirtualOwner == this.Owner.VirtualPosition 
                            && t.IsRoadway
                            && NailsOnRoad.IsNailedTile(x, y, false) != null)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }


        }

        /// <summary>
        /// easy bots are dumb so throttle, some still do not launch
        /// </summary>
        /// <returns></returns>
        public bool NailsAndAILevelAccounting()
        {
            // A new random number is drawn on every call, so two weight queries in the same frame
            // can disagree. For example, a Medium bot that draws 0.15 (below 0.2) returns false
            // even with nails on its roads.
            if (this.Owner.AISkillLevel == Player.AIDifficultyFlags.Easy)
            {
                if (Detour.Rand.NextDouble() < 0.1)
                {
                    return false;
                }
            }

            if (this.Owner.AISkillLevel == Player.AIDifficultyFlags.Medium)
            {
                if (Detour.Rand.NextDouble() < 0.2)
                {
                    return false;
                }
            }


            // Other skill levels are never skipped, so for them the result depends only on the
            // nail scan.
            return AreAnyNailsOnMyRoads;
        }

        public override float WeightEarlyGame()
        {
            
            if (this.NailsAndAILevelAccounting())
            {
                return 40;
            }
            
            return 0;
        }

        public override float WeightMidGame()
        {
            if (this.NailsAndAILevelAccounting())
            {
                return 40;
            }
            else
            {
                // A small non-zero weight keeps the sweeper a faint option mid-game even when no
                // nails are found.
                return 1;
            }
        }

        public override float WeightLateGame()
        {
            if (NailsAndAILevelAccounting())
            {
                return 40;
            }
            else
            {
                return 2;
            }
        }

        /// <summary>
        /// evaluate to see if you have the cash and launch a street sweeper
        /// if yes, return DefaultCool downTime
        /// </summary>
        /// <param name="p">reference to the player you are calling this on</param>
        /// <returns>if you did (time to cooldown), if not (EVAL_FAILED=0f)</returns>
        public override float Evaluate(Player p)
        {
            if (IsExcludedAction(Player.MenuItemId.StreetSweeper))
            {
                return EVAL_FAILED;
            }

            // When the bot is short of coins, it stores the sweeper cost and this rule as its
            // saving target. It returns the cooldown rather than EVAL_FAILED, so the rule still
            // counts as handled.
            if (p.Coins < p.BuildCostCalc.LaunchSweeperCost(p))
            {
                p.AICoinsTarget = p.BuildCostCalc.LaunchSweeperCost(p);
                p.AICoinTargetRule = this;
                return DefaultCoolDownTime;
            }
            // The request goes through the communicator registered at LaunchSweeper.Id. A true
            // result from TellHost means the request was sent, and the cooldown starts.
            if (Communicator.Communicators[(int)LaunchSweeper.Id].TellHost(p))
            {
                return DefaultCoolDownTime;
            }
            return EVAL_FAILED;
        }

    }//EOClass
}
