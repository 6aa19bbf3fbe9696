/*
 * AI rule that drops a small bomb on a random enemy tile. Its weights rise from 1 early in the
 * game to 5 late. Evaluate saves up for the cost when coins are short; otherwise it picks a target
 * with FindGoodDynamiteTarget, stores it as the player's focus and sends it to the host.
 */
using Microsoft.Xna.Framework;

namespace Detour.AIRules
{
    public class SmallBombRule : AIRule
    {
        public SmallBombRule(Player owner)
            : base(owner)
        {
            DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.SmallBomb];
        }

        public SmallBombRule()
            : base()
        {
            DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.SmallBomb];
        }

        public override float WeightEarlyGame()
        {
            return 1;
        }

        public override float WeightMidGame()
        {
            return 2;
        }

        public override float WeightLateGame()
        {
            return 5;
        }

        public override float Evaluate(Player p)
        {
            if (IsExcludedAction(Player.MenuItemId.SmallBomb))
            {
                return EVAL_FAILED;
            }
            
            // When coins are short, the cost becomes the coin target and the cooldown is returned,
            // as in the other rules.
            if (p.Coins < p.BuildCostCalc.SmallBombCost(p))
            {
                p.AICoinsTarget = p.BuildCostCalc.SmallBombCost(p);
                p.AICoinTargetRule = this;
                return DefaultCoolDownTime;
            }

            Point pt = FindGoodDynamiteTarget();
            // An X of -1 means no target was found; a TellHost that returns false also ends in
            // EVAL_FAILED.
            if (-1 != pt.X)
            {
                p.FocusCoords = pt;
                if (Communicators.Communicator.Communicators[(int)Communicators.SmallBomb.Id].TellHost(p, pt))
                {
                    return DefaultCoolDownTime;
                }
            }

            return EVAL_FAILED;
        }

        /// <summary>
        /// Samples up to 40 random tiles, indexing the board by row and then by column. It takes
        /// the first tile owned by another virtual position, not too near any factory, and holding
        /// a road, bridge, donut shop or turret. After 40 misses it returns (-1, -1).
        /// </summary>
        private Point FindGoodDynamiteTarget()
        {
            int maxAttempts = 40;
            for (int attemptNumber = 0; attemptNumber < maxAttempts; attemptNumber++)
            {
                Tile tx = DetourBase.Sc.Board[Detour.Rand.Next(DetourBase.Sc.HeightInTiles)][Detour.Rand.Next(DetourBase.Sc.WidthInTiles)];
                if (tx.IsOwnedByVirtualOther(Owner.VirtualPosition) && !tx.IsTooNearAnyFactory())
                {
                    if (tx.IsRoadway || tx.IsBridge || tx.IsDonutShop || tx.IsAnyTurret)
                    {
                        return tx.LocationBoard;
                    }
                }
            }
            return new Point(-1, -1);
        }

    }
}
