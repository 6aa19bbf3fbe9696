/*
 * AI rule that pays to launch police; it has no weight early, none in mid game with two or fewer
 * players, and the most late.
 */
using System.Linq;
using Detour.Communicators;

namespace Detour.AIRules
{
    public class BribePoliceRule : AIRule
    {
        public BribePoliceRule(Player owner) : base(owner)
        {
            this.DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.Bribe];
        }

        public BribePoliceRule()
        {
            this.DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.Bribe];
        }
        public override float WeightEarlyGame()
        {
            return 0;
        }

        public override float WeightMidGame()
        {
            if (Gm.Players.Count() <= 2) return 0;

            return 1;
        }

        public override float WeightLateGame()
        {
            return 2;
        }

        public override float Evaluate(Player p)
        {
            if (IsExcludedAction(Player.MenuItemId.Bribe))
            {
                return EVAL_FAILED;
            }

            // When short of coins it sets the bribe cost as the savings goal and still returns the
            // cooldown, so EvaluateWrapper counts this as success and the rule rests.
            if (p.Coins < p.BuildCostCalc.BribeCost(p))
            {
                p.AICoinsTarget = p.BuildCostCalc.BribeCost(p);
                p.AICoinTargetRule = this;
                return DefaultCoolDownTime;
            }

            // A refused host request returns EVAL_FAILED, leaving the rule cool.
            if (Communicator.Communicators[(int)LaunchPolice.Id].TellHost(p, null))
            {
                return DefaultCoolDownTime;
            }
            return EVAL_FAILED;
        }

       
    }
}
