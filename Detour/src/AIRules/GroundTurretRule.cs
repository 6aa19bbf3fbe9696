/*
 * Ground-turret version of the turret rule: it sets cost, model and cooldown, and refuses when the
 * build action is excluded before running the shared placement logic in TurretRuleBase.
 */
using Detour.Communicators;
using Detour.Graphics;
using Microsoft.Xna.Framework;

namespace Detour.AIRules
{
    public class GroundTurretRule : TurretRuleBase
    {
        public GroundTurretRule(Player owner)
            : base(owner)
        {
            Cost = owner.BuildCostCalc.GroundTurretCost(Owner);
            ModelId = DetourModel.TurretGroundModel.ModelId;
            DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.BuildGroundTurret];
        }

        public GroundTurretRule()
        {
            // Owner has not been assigned by this constructor, so the cost is computed with a null
            // owner.
            Cost = new TileBuildCost(null).GroundTurretCost(Owner);
            ModelId = DetourModel.TurretGroundModel.ModelId;
            DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.BuildGroundTurret];
        }

        public override float Evaluate(Player p)
        {
            if (IsExcludedAction(Player.MenuItemId.BuildGroundTurret))
            {
                return EVAL_FAILED;
            }
            return base.Evaluate(p);
        }
        
    }
}
