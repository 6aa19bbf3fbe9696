/*
 * AI rule that fires bombs at enemy tiles on or next to turrets. When the enemy has an air turret,
 * it can fire a two-step sequence: an EMP bomb, then a large bomb. Evaluate decides whether to
 * start the sequence and, when coins are short, saves up through the player's coin target. It
 * picks a tile with FindGoodTurretToHit or SuggestedTarget and sends the bomb request to the host
 * through the shared communicator table. DoDoubleShot and DoSecondShot carry the sequence from one
 * call to the next. While DoSecondShot is set, each weight method returns 100, so the follow-up
 * shot is strongly favoured.
 */
using Detour.GamePlay;
namespace Detour.AIRules
{
    using System.Collections.Generic;
    using Communicators;
    using Microsoft.Xna.Framework;

    public class DestroyTurretRule : AIRule
    {
        /// <summary>
        /// Tile to strike instead of a random turret. It is kept while a double or second shot is
        /// pending, so both shots of a sequence land on the same tile; otherwise it is used once
        /// and cleared.
        /// </summary>
        public Tile SuggestedTarget;
        public bool DoDoubleShot = false;
        /// <summary>
        /// Set after the EMP shot of a sequence, or when a waiting double shot is downgraded. It is
        /// cleared only when a large bomb request is accepted.
        /// </summary>
        public bool DoSecondShot = false;

        public DestroyTurretRule()
        {
            DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.LargeBomb];
        }			// CTOR

        public DestroyTurretRule(Player owner)
            : base(owner)
        {
            DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.LargeBomb];
        }			// CTOR

        public override float WeightEarlyGame()
        {
            if (DoSecondShot)
                return 100;
            return 1;
        }			// WeightEarlyGame()

        public override float WeightMidGame()
        {
            if (DoSecondShot)
                return 100;
            return 1;
        }			// WeightMidGame()

        public override float WeightLateGame()
        {
            if (DoSecondShot)
                return 100;
            return 5;
        }			// WeightLateGame()
        
        public override float Evaluate(Player p)
        {
            if (IsExcludedAction(Player.MenuItemId.LargeBomb))
            {
                return EVAL_FAILED;
            }

            // This rule fails while the player's LargeBombRule is off cooldown, so it acts only
            // while that rule is cooling down.
            LargeBombRule lbr = p.FindAIRule(typeof (LargeBombRule)) as LargeBombRule;
            if (lbr != null && lbr.IsCool)
            {
                return EVAL_FAILED;
            }

            bool canAffordDoubleShot = false;

            // two bombs vs. air turret. It's the law.
            if (!DoDoubleShot && !DoSecondShot && Owner.AISkillLevel != Player.AIDifficultyFlags.Easy && Sc.EnemyHasAirTurret(p))
            {
                // At Medium, have 30% chance of doubleshotting
                if (Owner.AISkillLevel== Player.AIDifficultyFlags.Hard ||
                    Detour.Rand.NextDouble() < 0.3)
                {
                    // A double shot needs two bomb costs at once. When short, the coin target
                    // becomes twice BigBombCost and the rule returns its cooldown with
                    // DoDoubleShot still set.
                    DoDoubleShot = true;
                    if (p.Coins < p.BuildCostCalc.BigBombCost(p)*2)
                    {
                        p.AICoinsTarget = p.BuildCostCalc.BigBombCost(p)*2;
                        p.AICoinTargetRule = this;
                        return DefaultCoolDownTime;
                    }
                    canAffordDoubleShot = true;
                }
            }

            if (!canAffordDoubleShot)
            {
                // DoDoubleShot is still set here only after a wait for coins. The pending double
                // shot turns into a second shot, so the next bomb sent is a single large bomb.
                if (DoDoubleShot)
                {
                    DoDoubleShot = false;
                    DoSecondShot = true;
                }

                if (p.Coins < p.BuildCostCalc.BigBombCost(p))
                {
                    p.AICoinsTarget = p.BuildCostCalc.BigBombCost(p);
                    p.AICoinTargetRule = this;
                    return DefaultCoolDownTime;
                }
            }

            // The random turret pick, or (-1,-1), is replaced when a suggested target exists.
            Point focusCoords = FindGoodTurretToHit(5);
			
            if (SuggestedTarget != null)
            {
                focusCoords = SuggestedTarget.LocationBoard;
                if (!DoDoubleShot && !DoSecondShot)
                    SuggestedTarget = null;
            }
            
            // A (-1,-1) result from the search fails here and leaves the sequence flags unchanged,
            // so the next call retries.
            if (Sc.IsOnBoard(ref focusCoords))
            {
                p.FocusCoords = focusCoords;

                // EMP half of the sequence. The flags move on to the second shot before sending,
                // and no cooldown starts, so the large bomb can follow on the next evaluation.
                if (DoDoubleShot)
                {
                    DoDoubleShot = false;
                    DoSecondShot = true;
                    if (Communicator.Communicators[(int)EmpBomb.Id].TellHost(p, focusCoords))
                    {
                        return DefaultCoolDownTime;
                    }
                }
                else
                {
                    if (Communicator.Communicators[(int)LargeBomb.Id].TellHost(p, focusCoords))
                    {
                        // Only the large bomb starts the cooldown and ends the sequence.
                        StartCooldown();
                        DoSecondShot = false;
                        return DefaultCoolDownTime;
                    }
                }
            }

            return EVAL_FAILED;
        }			// Evaluate()

        private Point FindGoodTurretToHit(float timeSeconds)
        {
            // Samples up to 100 random tiles and takes the first enemy-owned one that is clear of
            // factories and on or next to a turret. Returns (-1,-1) when none qualifies.
            for (int i = 0; i < 100; i++)
            {
                Tile mystTarget = Sc.Board[Detour.Rand.Next(Sc.HeightInTiles)][Detour.Rand.Next(Sc.WidthInTiles)];

                if (mystTarget.IsOwnedByVirtualOther(Owner.VirtualPosition) &&
                    !mystTarget.IsTooNearAnyFactory() &&
                    mystTarget.IsOnOrNextToAnyTurret
                    )
                {
                    return SkillLevelPerturbedTarget(mystTarget.LocationBoard);
                }
            }
            
            return new Point(-1, -1);
        }			// FindGoodTurretToHit()

        private List<TruckPosInfo> FindAllEnemyFutureTruckPositions(float timeSeconds)
        {
            List<TruckPosInfo> ret = new List<TruckPosInfo>();

            for (int pNo = 0; pNo < Gm.Players.Count; pNo++)
            {
                Player p = Gm.Players[pNo];
                if (p != Owner)
                {
                    for (int vNo = 0; vNo < p.Vehicles.Count; vNo++)
                    {
                        Vehicle v = p.Vehicles[vNo];
                        if (v is Truck)
                        {
                            // compute x, y coordiante given time elapsed
                            ret.Add(new TruckPosInfo(
                                v.BoardX + (int)((timeSeconds * v.Velocity.X) / Scenario.TileSpacing),
                                v.BoardY + (int)((timeSeconds * v.Velocity.Z) / Scenario.TileSpacing),
                                v.Owner));
                        }
                    }
                }
            }

            return ret;
        }			// FindAllEnemyFutureTruckPositions()

        private Point SkillLevelPerturbedTarget(Point point)
        {
            // Hard aims exactly. Other levels try four random offsets in -spread..spread on each
            // axis; the spread + 1 bound makes the range symmetric. For example, Medium aiming at
            // (10,10) can land anywhere in (8..12, 8..12). If all four tries are off the board or
            // near a factory, the result is (-1,-1) even when the original point was valid.
            if (Owner.AISkillLevel == Player.AIDifficultyFlags.Hard)
                return point;

            // Medium gets the 2 square perturbation, Easy 4
            int spread = 2;
            if (Owner.AISkillLevel == Player.AIDifficultyFlags.Easy)
                spread = 4;

            for (int i = 0; i < 4; i++)
            {
                Point p = new Point(
                    point.X + Detour.Rand.Next(-spread, spread + 1),
                    point.Y + Detour.Rand.Next(-spread, spread + 1));

                if (Sc.IsOnBoard(p.X, p.Y) && !Sc.Board[p.Y][p.X].IsTooNearAnyFactory())
                    return p;
            }

            return new Point(-1, -1);
        }			// SkillLevelPerutrubedTarget()
    }			// class DestroyTurretRule
}			// namespace Detour.AIRules
