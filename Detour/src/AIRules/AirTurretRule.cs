/*
 * Turret-building AI rule for air turrets. Each constructor fills in the air turret's cost, model
 * id and build cooldown, which the shared turret logic in TurretRuleBase then uses. Evaluate fails
 * at once when building air turrets is an excluded action; otherwise it hands over to the base
 * evaluation.
 */
using Detour.GamePlay;
using Microsoft.Xna.Framework;

namespace Detour.AIRules
{
    using Communicators;
    
    public class AirTurretRule : TurretRuleBase
    {
        public AirTurretRule() 
        {
            Cost = new TileBuildCost(null).AirTurretCost(Owner);
            ModelId = Graphics.DetourModel.TurretAirModel.ModelId;
            DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.BuildAirTurret];
        }			// CTOR
        
        public AirTurretRule(Player owner)
            :
            base(owner)
        {
            Cost = owner.BuildCostCalc.AirTurretCost(Owner);
            ModelId = Graphics.DetourModel.TurretAirModel.ModelId;
            DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.BuildAirTurret];
        }			// CTOR

        public override float Evaluate(Player p)
        {
            if (IsExcludedAction(Player.MenuItemId.BuildAirTurret))
            {
                return EVAL_FAILED;
            }

            return base.Evaluate(p);
        }			// Evaluate()
    }			// class AirTurretRule
}			// namespace Detour.AIRules
