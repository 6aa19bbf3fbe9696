/*
 * Scores and carries out an AI decision to launch a truck. The three Weight methods give the
 * rule's appeal in each game phase and drop to zero once the owner has too many trucks. Evaluate
 * then records a coin target, asks the host to launch through the LaunchTruck communicator, or
 * fails.
 */
using Detour.GamePlay;

namespace Detour.AIRules
{
    public class LaunchTruckRule : AIRule
    {
        public LaunchTruckRule(Player owner)
            : base(owner)
        {
            DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.LaunchTruck];
        }

        public LaunchTruckRule()
            : base()
        {
            DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.LaunchTruck];
        }

        public override float WeightEarlyGame()
        {
            // The early-game weight is zero for the first 20 scenario seconds and above five
            // trucks; after that Easy AI scores 1 and the others score 3.
            if (DetourBase.Sc.TotalScenarioSeconds < 20)
            {
                return 0;
            }
            if (OwnerTruckCount() > 5)
            {
                return 0;
            }
            return ((Player.AIDifficultyFlags.Easy == Owner.AISkillLevel) ? 1 : 3);
        }

        public override float WeightMidGame()
        {
            if (OwnerTruckCount() > 3)
            {
                return 0;
            }
            return ((Player.AIDifficultyFlags.Easy == Owner.AISkillLevel) ? 2 : 6);
        }

        public override float WeightLateGame()
        {
            if (OwnerTruckCount() > 3)
            {
                return 0;
            }
            return ((Player.AIDifficultyFlags.Easy == Owner.AISkillLevel) ? 3 : 10);
        }

        public override float Evaluate(Player p)
        {
            // Fails while the action is excluded or while the owner already has five or more
            // trucks.
            if (IsExcludedAction(Player.MenuItemId.LaunchTruck))
            {
                return EVAL_FAILED;
            }
            if (OwnerTruckCount() > 4)
            {
                return EVAL_FAILED;
            }
            // When coins are short, the launch cost becomes the player's coin target, tagged with
            // this rule, and the cooldown is still returned instead of a failure.
            if (p.Coins < p.BuildCostCalc.LaunchTruckCost(p))
            {
                p.AICoinsTarget = p.BuildCostCalc.LaunchTruckCost(p);
                p.AICoinTargetRule = this;
                return DefaultCoolDownTime;
            }
            Communicators.Communicator.Communicators[(int)Communicators.LaunchTruck.Id].TellHost(p);        
            return DefaultCoolDownTime;
        }

    }
}
