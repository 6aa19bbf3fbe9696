/*
 * AI rule that drops either an EMP bomb or a large bomb, chosen by a coin flip on each evaluation.
 * The target is a predicted enemy truck position or, failing that, a random enemy infrastructure
 * tile. Evaluate checks the chosen weapon against the excluded actions and the player's coins.
 * FindGoodNukeTarget projects enemy trucks forward in time and keeps the one with the highest
 * score, and SkillLevelPerturbedTarget adds aim error based on skill level. TruckPosInfo pairs a
 * predicted board point with the truck's owner, which is used to score it.
 */
using System.Collections.Generic;
using Detour.GamePlay;
using Microsoft.Xna.Framework;

namespace Detour.AIRules
{
    using Communicators;

    public class LargeBombRule : AIRule
    {
        public LargeBombRule() 
        {
            DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.LargeBomb];
        }			// CTOR
        
        public LargeBombRule(Player owner)
            : base(owner)
        {
            DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.LargeBomb];
        }			// CTOR

        public override float WeightEarlyGame()
        {
            return 3;
        }			// WeightEarlyGame()

        public override float WeightMidGame()
        {
            return 3;
        }			// WeightMidGame()

        public override float WeightLateGame()
        {
            return 4;
        }			// WeightLateGame()

        public override float Evaluate(Player p)
        {
            // The weapon is chosen before the exclusion checks, so an excluded weapon fails this
            // call instead of falling back to the other one. Both weapons are priced at
            // BigBombCost.
            bool doEMP = Detour.Rand.NextDouble() < 0.5;

            if (IsExcludedAction(Player.MenuItemId.LargeBomb))
            {
                if (!doEMP)
                    return EVAL_FAILED;
            }

            if (IsExcludedAction(Player.MenuItemId.EmpBomb))
            {
                if (doEMP)
                    return EVAL_FAILED;
            }

            // When short of coins, records the bomb cost as the player's coin target, with this
            // rule as its owner, and fails for now.
            if (p.Coins < p.BuildCostCalc.BigBombCost(p))
            {
                p.AICoinsTarget = p.BuildCostCalc.BigBombCost(p);
                p.AICoinTargetRule = this;
                return EVAL_FAILED;
            }

            // The EMP aims 3 seconds ahead of the trucks and the large bomb 5 seconds ahead.
            Point focusAt = FindGoodNukeTarget(doEMP ? 3 : 5);
            // This check must come before Sc.Board is indexed with the point, because (-1,-1)
            // means no target was found.
            if (Sc.IsOffBoard(focusAt))
                return EVAL_FAILED;

            // The cone marker goes to the centre of the target tile: the tile's world position
            // plus half a tile spacing on X and Z.
            p.ConePoint = Sc.Board[focusAt.Y][focusAt.X].LocationWorld + new Vector3(Scenario.TileSpacing / 2, 0, Scenario.TileSpacing / 2);
            
            if (Sc.IsOnBoard(ref focusAt))
            {
                p.FocusCoords = focusAt;

                // A successful request returns the default cooldown; a rejected one falls through
                // to EVAL_FAILED.
                if (doEMP)
                {
                    if (Communicator.Communicators[(int) EmpBomb.Id].TellHost(p, focusAt))
                    {
                        return DefaultCoolDownTime;
                    }
                } else
                {
                    if (Communicator.Communicators[(int)LargeBomb.Id].TellHost(p, focusAt))
                    {
                        return DefaultCoolDownTime;
                    }
                }
            }

            
            return EVAL_FAILED;
        }			// Evaluate()

        private Point FindGoodNukeTarget(float timeSeconds)
        {
            // favorite entry is : Truck on Roadway adjacent to Mine
            // or Road or Scanner Tower
            // 1) build the list of enemy truck positions

            List<TruckPosInfo> possibleTargets = FindAllEnemyFutureTruckPositions(timeSeconds);

            // 2) choose the highest weighted one in ModalityLevel.High
            // else random selection
            TruckPosInfo favoriteTarget = null;
            // Starting at -1 lets any truck scoring above -1 win; on ties the first truck in
            // player and vehicle order is kept. With no enemy trucks, the random search below runs
            // instead.
            float bestVal = -1;
            foreach (TruckPosInfo tpi in possibleTargets)
            {
                float thisVal = tpi.TruckWeightedValue;

                if (thisVal > bestVal)
                {
                    favoriteTarget = tpi;
                    bestVal = thisVal;
                }
            }
            if (favoriteTarget != null)
            {
               return SkillLevelPerturbedTarget(favoriteTarget.boardPt);
            }
			
            // 3) chose a random interesting place to target -- road, donutstand, addongarage, addonmine
            // scannertower, anyturret, bridge
            for (int i = 0; i < 40; i++)
            {
                // Up to 40 random tiles are tried. A tile qualifies only if it is enemy-owned,
                // away from factories, and holds a road, bridge, donut shop, scanner tower,
                // turret, add-on garage or add-on mine.
                Tile randomTarget = Sc.Board[Detour.Rand.Next(Sc.HeightInTiles)][Detour.Rand.Next(Sc.WidthInTiles)];
                if (randomTarget.IsOwnedByVirtualOther(Owner.VirtualPosition) && !randomTarget.IsTooNearAnyFactory())
                {
                    if (randomTarget.IsRoadway ||
                        randomTarget.IsBridge ||
                        randomTarget.IsDonutShop ||
                        randomTarget.IsScannerTower ||
                        randomTarget.IsAnyTurret ||
                        randomTarget.IsAddonGarage ||
                        randomTarget.IsAddonMine)
                    {
                        return SkillLevelPerturbedTarget(randomTarget.LocationBoard);
                    }
                }
            }

            return new Point(-1, -1);
        }			// FindGoodNukeTarget()

        private List<TruckPosInfo> FindAllEnemyFutureTruckPositions(float timeSeconds)
        {
            List<TruckPosInfo> ret = new List<TruckPosInfo>();

            for (int pNo = 0; pNo < Gm.Players.Count; pNo++)
            {
                Player p = Gm.Players[pNo];
                // Players sharing the owner's virtual position are skipped, so only trucks of
                // other positions are predicted.
                if (p.VirtualPosition != Owner.VirtualPosition)
                {
                    for (int vNo = 0; vNo < p.Vehicles.Count; vNo++)
                    {
                        Vehicle v = p.Vehicles[vNo];
                        // The prediction is the board cell plus velocity times time divided by the
                        // tile spacing, truncated toward zero. A truck covering 2.7 tile spacings
                        // along X in that time moves 2 cells. Velocity.Z maps to the board's Y
                        // axis.
                        if (v is Truck)
                        {
                            // compute x, y coordiante given time elapsed
                            ret.Add(new TruckPosInfo(
                                v.BoardX + (int) ((timeSeconds*v.Velocity.X)/ Scenario.TileSpacing),
                                v.BoardY + (int) ((timeSeconds*v.Velocity.Z)/ Scenario.TileSpacing),
                                v.Owner));
                        }
                    }
                }
            }

            return ret;
        }			// FindAllEnemyFutureTruckPositions()

        private Point SkillLevelPerturbedTarget(Point point)
        {
            // Hard aims exactly. Otherwise up to four tries pick a random offset of
            // -spread..spread per axis, and the result is (-1,-1) if none is on the board and
            // clear of factories.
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
    }			// class LargeBombRule

    #region class TruckPosInfo
    /// <summary>
    /// A predicted truck cell plus the truck's owner, whose target processor scores that cell.
    /// </summary>
    class TruckPosInfo : DetourBase
    {
        public Point boardPt;
        public Player Owner;

        public TruckPosInfo(int boardX, int boardY, Player owner)
        {
            boardPt = new Point(boardX, boardY);
            Owner = owner;
        }
        public float TruckWeightedValue {
            get
            {
                // The score is the owning player's FractionToTarget for the predicted cell;
                // FindGoodNukeTarget bombs the highest score.
                return Owner.PlayerTargetProcessor.FractionToTarget(boardPt);
            }
        }
    }			// class TruckPosInfo
    #endregion
}			// namespace Detour.AIRules
