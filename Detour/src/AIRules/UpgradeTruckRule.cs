/*
 * Decides whether a computer player should buy a truck engine upgrade. The three phase weight
 * methods score how attractive the upgrade is. Evaluate then checks exclusions, level limits and
 * coins before asking the host through the UpgradeTruck communicator. A successful request returns
 * the rule's cooldown; otherwise it returns EVAL_FAILED.
 */
using Detour.Communicators;

namespace Detour.AIRules
{
    public class UpgradeTruckRule : AIRule
    {
        /// <summary>
        /// Engine level at which every weight drops to zero; only an exact match stops it, so a
        /// level already above MaxLevel still scores.
        /// </summary>
        public int MaxLevel = 3;

        public UpgradeTruckRule(Player owner) : base(owner) { DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.FasterSpeed]; }
        public UpgradeTruckRule(Player owner, int maxLevel) : base(owner) { DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.FasterSpeed]; MaxLevel = maxLevel; }
        public UpgradeTruckRule(int maxLevel) { DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.FasterSpeed]; MaxLevel = maxLevel; }

        public override float WeightEarlyGame()
        {
            // The upgrade is worthless once the engine level equals the skill level's integer
            // value plus one, e.g. a skill that casts to 1 caps the AI at level 2.
            if (Owner.Stats.TruckEngineLevel == (int)Owner.AISkillLevel + 1) return 0.0f;
            if (Owner.Stats.TruckEngineLevel == MaxLevel) return 0.0f;
            // Owning two or more trucks makes the upgrade three times as attractive early on as it
            // is with fewer.
            if (OwnerTruckCount() >= 2) return 3.0f;
            return 1.0f;
        }

        public override float WeightMidGame()
        {
            if (Owner.Stats.TruckEngineLevel == (int)Owner.AISkillLevel + 1) return 0.0f;
            if (Owner.Stats.TruckEngineLevel == MaxLevel) return 0.0f;
            if (OwnerTruckCount() >= 2) return 10.0f;
            return 5.0f;
        }

        public override float WeightLateGame()
        {
            if (Owner.Stats.TruckEngineLevel == (int)Owner.AISkillLevel + 1) return 0.0f;
            if (Owner.Stats.TruckEngineLevel == MaxLevel) return 0.0f;
            if (OwnerTruckCount() >= 2) return 10.0f;
            return 3.0f;
        }

        public override float Evaluate(Player p)
        {
            // Check state variables
            if (IsExcludedAction(Player.MenuItemId.FasterSpeed)) return EVAL_FAILED;

            float cost = 1.0f;
            if (Sc.IsSegmentMode)
            {
                cost = p.BuildCostCalc.TruckUpgradeCost(p);
            }
            else
            {
                // Outside segment mode, level 3 is a hard cap whatever MaxLevel says.
                if (p.Stats.TruckEngineLevel >= 3) return EVAL_FAILED;
                cost = p.BuildCostCalc.TruckUpgradeCost(p);
            }

            // A first upgrade needs only its cost in coins, while later ones need twice the cost,
            // e.g. cost 40 needs 40 coins at level 0 but 80 at level 1.
            if ((p.Stats.TruckEngineLevel == 0) && (p.Coins < cost)) return EVAL_FAILED;
            if ((p.Stats.TruckEngineLevel > 0) && (p.Coins < (2 * cost))) return EVAL_FAILED;

            Communicator com = Communicator.Communicators[UpgradeTruck.Id];
            // The current engine level is sent as a short, and the cooldown is returned only when
            // the host call reports success.
            if (com.TellHost(p, (short)p.Stats.TruckEngineLevel)) return DefaultCoolDownTime;
            return EVAL_FAILED;
        }
    }
}
