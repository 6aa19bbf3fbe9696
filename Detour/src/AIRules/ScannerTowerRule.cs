/*
 * Configures a turret AI rule for scanner towers. Each constructor sets the cost, model id and
 * cooldown that TurretRuleBase works with, and Evaluate rejects the rule when building scanner
 * towers is an excluded action.
 */
using Detour.GamePlay;
using Microsoft.Xna.Framework;

namespace Detour.AIRules
{
    using Communicators;

    /// <summary>
    /// Builds scanner towers through TurretRuleBase, with scanner tower cost, model and cooldown.
    /// </summary>
    public class ScannerTowerRule : TurretRuleBase
    {
        public ScannerTowerRule()
        {
            // With no owner given, a TileBuildCost made with null prices the tower for whatever
            // Owner the base default constructor leaves.
            Cost = new TileBuildCost(null).ScannerTowerCost(Owner);
            ModelId = Graphics.DetourModel.ScannerTowerModel.ModelId;
            DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.BuildScannerTower];
        }			// CTOR

        public ScannerTowerRule(Player owner)
            :
            base(owner)
        {
            Cost = owner.BuildCostCalc.ScannerTowerCost(Owner);
            ModelId = Graphics.DetourModel.ScannerTowerModel.ModelId;
            DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.BuildScannerTower];
        }			// CTOR

        public override float Evaluate(Player p)
        {
            // The exclusion check comes first, so an excluded scanner tower returns EVAL_FAILED
            // before any base scoring runs.
            if (IsExcludedAction(Player.MenuItemId.BuildScannerTower))
            {
                return EVAL_FAILED;
            }

            return base.Evaluate(p);
        }			// Evaluate()
    }			// class ScannerTowerRule
}			// namespace Detour.AIRules
