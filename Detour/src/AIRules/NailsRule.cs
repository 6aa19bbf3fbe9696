/*
 * Decides, for a computer player, whether and where to drop nails. The three weight methods give
 * this action's weight in the early, mid and late game, lower on Easy, and a fixed 100 in every
 * phase whenever lotsOnails is set. Evaluate first checks exclusion and coins, then samples up to
 * 100 random board tiles for an opponent roadway tile that passes the nails placement check, and
 * asks the host to drop nails there.
 */
using Detour.Communicators;
using Detour.Screens.Blueprints;
namespace Detour.AIRules
{

    public class NailsRule : AIRule
    {
        /// <summary>
        /// When true, every phase weight is 100 whatever the difficulty.
        /// </summary>
        public bool lotsOnails = false;

        public NailsRule(Player owner)
            : base(owner)
        {
            this.DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.Nails];
        }

        /// <summary>
        /// Owner-less form, as used when Tutorial4 adds this rule to an AI rule set.
        /// </summary>
        public NailsRule()
        {
            this.DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.Nails];
        }

        /// <summary>
        /// Easy gives 2 here against 5 on other levels; mid game gives 5 and 8 and late game 6 and
        /// 9, so nails gain weight as the game goes on.
        /// </summary>
        public override float WeightEarlyGame()
        {
            if (this.Owner.AISkillLevel == Player.AIDifficultyFlags.Easy)
            {
                return this.lotsOnails ? 100 : 2.0f;
            }
            return this.lotsOnails ? 100 : 5.0f;
        }

        public override float WeightMidGame()
        {
            if (this.Owner.AISkillLevel == Player.AIDifficultyFlags.Easy)
            {
                return this.lotsOnails ? 100 : 5.0f;
            }
            return this.lotsOnails ? 100 : 8.0f;
        }

        public override float WeightLateGame()
        {
            if (this.Owner.AISkillLevel == Player.AIDifficultyFlags.Easy)
            {
                return this.lotsOnails ? 100 : 6.0f;
            }
            return this.lotsOnails ? 100 : 9.0f;
        }

        public override float Evaluate(Player p)
        {
            if (this.IsExcludedAction(Player.MenuItemId.Nails))
            {
                return EVAL_FAILED;
            }
            // When short of coins the player saves toward the nails cost with this rule as its
            // target, and the cooldown is returned instead of failing.
            if (p.Coins < p.BuildCostCalc.DropNailsCost(p))
            {
                p.AICoinsTarget = p.BuildCostCalc.DropNailsCost(p);
                p.AICoinTargetRule = this;
                return this.DefaultCoolDownTime;
            }

            // Up to 100 random samples; ConePoint and FocusCoords are set for each one, so after a
            // failed search they hold the last tile tried.
            for (int c = 0; c < 100; c++)
            {
                int sx = Detour.Rand.Next(0, DetourBase.Sc.WidthInTiles);
                int sy = Detour.Rand.Next(0, DetourBase.Sc.HeightInTiles);

                p.ConePoint = DetourBase.Sc.Board[sy][sx].LocationWorld + new Microsoft.Xna.Framework.Vector3(Scenario.TileSpacing / 2, 0, Scenario.TileSpacing / 2);
                p.FocusCoords = new Microsoft.Xna.Framework.Point(sx, sy);

                var t = DetourBase.Sc.Board[sy][sx];
                // Skips tiles that are not roadway, tiles whose VirtualOwner is the owner's own
                // VirtualPosition, and tiles that fail the nails placement check.
                if (!t.IsRoadway || t.VirtualOwner == this.Owner.VirtualPosition || !NailsBlueprint.NailsPlacabilityCheck(this.Owner, t.BoardX, t.BoardY))
                {
                    continue;
                }

                p.FocusCoords = t.LocationBoard;
                // Succeeds only when the DropNails request reaches the host; a false return moves
                // on to another sample.
                if (Communicator.Communicators[(int)global::Detour.Communicators.DropNails.Id].TellHost(p, p.FocusCoords))
                {
                    return this.DefaultCoolDownTime;
                }
            }

            // All 100 samples missed or were refused.
            return EVAL_FAILED;
        }
    }
}
