/*
 * Shared turret placement for the AI. A turret rule saves up to Cost, then takes the middle point
 * of the owner's road-only best path and tries to build beside it. Subclasses set Cost and
 * ModelId. Evaluate sends its requests to the host through Communicators and reports a cooldown
 * only while saving coins or when a build request is accepted.
 */
using Detour.Communicators;
using Detour.Graphics;
using Microsoft.Xna.Framework;

namespace Detour.AIRules
{
    public class TurretRuleBase : AIRule
    {
        public float Cost;
        public int ModelId;

        public TurretRuleBase(Player owner)
            : base(owner)
        {
            this.DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.BuildGroundTurret];
        }

        public TurretRuleBase()
        {
            this.DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.BuildGroundTurret];
        }

        /// <summary>
        /// Each phase's weight drops to 0 once the owner has MAX_TURRETS turrets; otherwise weights
        /// are 4, 10 and 5, favouring mid game.
        /// </summary>
        public override float WeightEarlyGame()
        {
            if (Owner.Stats._turretCount >= Player.MAX_TURRETS) return 0;
            return 4;
        }

        public override float WeightMidGame()
        {
            if (Owner.Stats._turretCount >= Player.MAX_TURRETS) return 0;
            return 10;
        }

        public override float WeightLateGame()
        {
            if (Owner.Stats._turretCount >= Player.MAX_TURRETS) return 0;
            return 5;
        }

        public override float Evaluate(Player p)
        {
            // The path must have at least a quarter of width plus height tiles; on a 16 by 24
            // board that is (16+24)/4 = 10.
            if (p.CurrentBestPathRoadOnly.Count < (Sc.WidthInTiles + Sc.HeightInTiles) / 4)
            {
                return EVAL_FAILED;
            }
            if (p.Coins < Cost)
            {
                p.AICoinsTarget = Cost;
                p.AICoinTargetRule = this;
                return DefaultCoolDownTime;
            }

            PathPoint point = null;
            int i = 0;
            // The loop takes the path point at index Count/2, the middle one.
            foreach (PathPoint pt in p.CurrentBestPathRoadOnly)
            {
                if (i >= p.CurrentBestPathRoadOnly.Count / 2)
                {
                    point = pt;
                    break;
                }
                i++;
            }

            Tile toTile = Sc.Board[point.Y][point.X];
            // The cone marker sits at the tile centre, half a tile spacing in along both X and Z.
            p.ConePoint = toTile.LocationWorld + new Vector3(Scenario.TileSpacing / 2, 0, Scenario.TileSpacing / 2);
            p.FocusCoords = toTile.LocationBoard;

            // Only the first on-board adjacent tile that matches one of the cases below is acted
            // on, and its outcome ends the evaluation either way.
            foreach (Point d in Scenario.AdjacentDeltas)
            {
                // Test each of the adjacent tiles (excludes corners) to see if one of them is a buildable place
                int ax = toTile.BoardX + d.X;
                int ay = toTile.BoardY + d.Y;
                if (!Sc.IsOnBoard(ax, ay))
                {
                    continue;
                }

                    Tile t = Sc.Board[ay][ax];
                    // Grass or trees under a bridge are not built on and fall through to the later
                    // checks.
                    if (t.IsGrass || t.IsTrees)
                    {
                        if (!t.IsUnderABridge)
                        {
                            p.FocusCoords = t.LocationBoard;
                            if (Communicator.Communicators[(int)AddGenericTile.Id].TellHost(p, new object[] { ModelId }))
                            {
                                return DefaultCoolDownTime;
                            }
                            return EVAL_FAILED;
                        }
                    }
                    // Clearing rocks and bombing a city both return EVAL_FAILED, so no cooldown
                    // starts and the rule can run again straight away.
                    if (t.IsRocky)
                    {
                        p.FocusCoords = t.LocationBoard;
                        Communicator.Communicators[(int)RemoveRoadTile.Id].TellHost(p, null);
                        return EVAL_FAILED;
                    }
                    if (t.IsCity)
                    {
                        p.FocusCoords = t.LocationBoard;
                        Communicator.Communicators[(int)SmallBomb.Id].TellHost(p, new object[] { p.FocusCoords });
                        return EVAL_FAILED;
                    }
            }
            // No adjacent tile matched any case.
            return EVAL_FAILED;
        }
    }
}
