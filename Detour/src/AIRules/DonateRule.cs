/*
 * AI rule that has a player donate to charity. Its weights give it 1 in the early and mid game on
 * maps with swamps, and 0 otherwise and in the late game. Evaluate fails while the scenario's
 * CharityTime is positive. If coins are short it sets a savings target, and otherwise it asks the
 * host to donate through the Charity communicator. It returns the default cooldown when it saves
 * or sends, and EVAL_FAILED in every other case.
 */
using Microsoft.Xna.Framework;
using Detour.Communicators;


namespace Detour.AIRules
{
    public class DonateRule : AIRule
    {
        public DonateRule(Player owner)
            : base(owner)
        {
            DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.DonateToCharity];
        }

        public DonateRule()
        {
            DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.DonateToCharity];
        }

        public override float WeightEarlyGame()
        {
            return DetourBase.Sc.HasSwamps ? 1.0f : 0f;
        }

        public override float WeightMidGame()
        {
            return DetourBase.Sc.HasSwamps ? 1.0f : 0f;
        }

        public override float WeightLateGame()
        {
            return DetourBase.Sc.HasSwamps ? 0 : 0f;
        }

        public override float Evaluate(Player p)
        {
            if  (IsExcludedAction(Player.MenuItemId.DonateToCharity))
                return EVAL_FAILED;
            // Any positive CharityTime makes the rule fail before the cost is even looked at.
            if (DetourBase.Sc.CharityTime > 0.0f) return EVAL_FAILED;
            if (p.Coins < p.BuildCostCalc.CharityCost(p))
            {
                // When coins are short, the charity cost becomes the player's savings target with
                // this rule as its owner. The cooldown is returned instead of failure, so the rule
                // stays live while coins build up.
                p.AICoinsTarget = p.BuildCostCalc.CharityCost(p);
                p.AICoinTargetRule = this;
                return DefaultCoolDownTime;
            }

            // Succeeds only if the communicator accepts the request. A rejected send falls through
            // to EVAL_FAILED.
            if (Communicator.Communicators[Charity.Id].TellHost(p, null))
                return DefaultCoolDownTime;

            return EVAL_FAILED;
        }

    }
}
