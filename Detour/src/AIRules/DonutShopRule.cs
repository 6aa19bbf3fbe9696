/*
 * AI rule for building a donut shop, handled as a turret. Both constructors set cost, model and
 * cooldown; the parameterless one prices through a TileBuildCost built with null. Evaluate gives
 * EVAL_FAILED while the donut shop action is excluded, otherwise the base turret score.
 */
using Detour;
using static Detour.Graphics.DetourModel;

namespace Detour.AIRules
{
    public class DonutShopRule : TurretRuleBase
    {
        public DonutShopRule(Player owner)
            : base(owner)
        {
            Cost = owner.BuildCostCalc.DonutShopCost(Owner);
            ModelId = DonutShopModel.ModelId;
            DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.BuildDonutShop];
        }

        public DonutShopRule()
        {
            Cost = new TileBuildCost(null).DonutShopCost(Owner);
            ModelId = DonutShopModel.ModelId;
            DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.BuildDonutShop];
        }

        public override float Evaluate(Player p)
        {
            if (IsExcludedAction(Player.MenuItemId.BuildDonutShop)) return EVAL_FAILED;

            return base.Evaluate(p);
        }
    }
}
