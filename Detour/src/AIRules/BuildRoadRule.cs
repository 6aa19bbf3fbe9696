/*
 * AI rule that chooses and carries out the next step in extending a player's road along its
 * predicted path, sending each action to the host through communicators. Evaluate checks that the
 * action is allowed and that at least one coin is on hand, then hands off to TryBuildRoad.
 * TryBuildRoad finds the first path tile that is neither a factory nor passable roadway, then
 * tries actions in a fixed order: a spur toward a nearby garage or mine, bombing a city, attacking
 * or bridging past another player's tile, bulldozing rock, finishing flagged bridges, and finally
 * plain road, tunnel or bulldozer work. When coins are short, it records a savings target on the
 * player, names itself as the rule that owns that target, and returns a cooldown instead of
 * acting. Bridge flags written on path tiles, FavorDynamite and DynamiteStartTime carry state from
 * one evaluation to the next.
 */
using Detour.Screens;
using Detour.Communicators;
using static Detour.Graphics.DetourModel;
using Microsoft.Xna.Framework;
using Detour.Screens.Blueprints;
using Microsoft.Xna.Framework.Storage;
using Detour.GamePlay;

namespace Detour.AIRules
{
    public class BuildRoadRule : AIRule
    {
        /// <summary>
        /// Set when a bridge could not be paid for; it is cleared each time the bridge branch is
        /// entered again.
        /// </summary>
        public bool FavorBridge = false;
        /// <summary>
        /// Set when a bomb request was rejected. It lets the next evaluation on another player's
        /// tile skip the coin flip and take the dynamite branch directly.
        /// </summary>
        public bool FavorDynamite = false;
        /// <summary>
        /// Game time at which this rule's last accepted bomb was placed. TryBuildRoad refuses to
        /// act until that bomb's fuse time, plus a margin that depends on difficulty, has passed.
        /// </summary>
        public float DynamiteStartTime = 0.0f;
        /// <summary>
        /// Both constructors take their cooldown from the BuildRoad entry of the shared cooldown
        /// table.
        /// </summary>
        public BuildRoadRule(Player owner) : base(owner) { DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.BuildRoad]; }
        public BuildRoadRule() { DefaultCoolDownTime = Player.CooldownTable[Player.MenuItemId.BuildRoad]; }

        public override void GameStarted()
        {
            base.GameStarted();
            // Reset so a bomb timestamp from a previous game cannot block the early seconds of
            // this one.
            DynamiteStartTime = 0.0f;
        }

        /// <summary>
        /// Weight drops to 1 once the road-only best path already reaches the target side.
        /// Otherwise Hard AIs weight road building at 500 and every other skill level at 98, so
        /// road work dominates the early game.
        /// </summary>
        public override float WeightEarlyGame()
        {
            if (PathGoesAllTheWayToTargetSide(Owner, Owner.CurrentBestPathRoadOnly))
                return 1;

            if (Owner.AISkillLevel == Player.AIDifficultyFlags.Hard)
                return 500;

            return 98;
        }

        /// <summary>
        /// Same early-out as the early game, with a flat 50 otherwise.
        /// </summary>
        public override float WeightMidGame()
        {
            if (PathGoesAllTheWayToTargetSide(Owner, Owner.CurrentBestPathRoadOnly))
                return 1;
            return 50;
        }

        /// <summary>
        /// Same early-out, with only 5 otherwise, so other rules take over late in the game.
        /// </summary>
        public override float WeightLateGame()
        {
            if (PathGoesAllTheWayToTargetSide(Owner, Owner.CurrentBestPathRoadOnly))
                return 1;
            return 5;
        }

        /// <summary>
        /// Returns the time to wait before the next evaluation, or EVAL_FAILED. With under one
        /// coin, it asks the player to save up to 1 coin under this rule and waits one cooldown
        /// rather than searching the path.
        /// </summary>
        public override float Evaluate(Player p)
        {
            if(IsExcludedAction(Player.MenuItemId.BuildRoad))
                return EVAL_FAILED;

            if (p.Coins < 1.0f)
            {
                p.AICoinsTarget = 1;
                p.AICoinTargetRule = this;

                return DefaultCoolDownTime;
            }

            return TryBuildRoad(p);
        }

        /// <summary>
        /// Steps are tried in order, and the first one that acts or starts saving returns. Each
        /// "not enough coins" branch sets AICoinsTarget to the cost and AICoinTargetRule to this
        /// rule, then returns a cooldown without acting. Returns EVAL_FAILED when no step applies.
        /// </summary>
        private float TryBuildRoad(Player p)
        {
            // Nothing is built during the first five seconds of a game.
            if (Detour.TotalSecondsSinceGameStart < 5.0f)
                return EVAL_FAILED;

            // Margin added to the bomb fuse time before building resumes after this rule's own
            // dynamite: 0.25 s on Hard, 0.5 s on Medium, 1.0 s on Easy. On Medium, for example,
            // the rule fails until StartingBombTime + 0.5 s after DynamiteStartTime.
            float bombEvade = 0.25f;
            if (Owner.AISkillLevel == Player.AIDifficultyFlags.Medium)
                bombEvade = 0.5f;
            else if (Owner.AISkillLevel == Player.AIDifficultyFlags.Easy)
                bombEvade = 1.0f;

            if (Detour.TotalSecondsSinceGameStart - DynamiteStartTime < Dynamite.StartingBombTime + bombEvade)
                return EVAL_FAILED;

            // nt ends as the first predictive-path tile that is neither a factory nor passable
            // roadway for p, and ppt is the tile just before it. If the loop never breaks, nt is
            // the last path tile. On the first iteration ppt stays null.
            Tile nt = null, ppt = null;
            foreach (PathPoint pp in p.CurrentBestPathPredictive)
            {
                // Must be assigned before nt is overwritten so that it holds the previous tile.
                ppt = nt;

                nt = DetourBase.Sc.Board[pp.Y][pp.X];
                if (!nt.IsFactory && !nt.IsPassableRoadwayVirtual(p))
                    break;
            }

            // An empty predictive path leaves nt null. Work then starts at the tile in front of
            // the factory, with ppt still null.
            if (nt == null)
                nt = p.FactoryInFrontTile;

            // Aborts when the tile's IsCool check for this player's position fails.
            if (!nt.IsCool(p.PlayerPosition))
                return EVAL_FAILED;

            // A nearby enemy ground cannon takes priority: the decision is handed to the
            // destroy-turret rule. Its target is only replaced when that rule is not already the
            // one saving coins, so a purchase it is saving for keeps its target.
            Tile enemyCanonTile = nt.FindNearbyEnemyGroundCannon(p, nt);
            if (enemyCanonTile != null)
            {
                if(p.AICoinTargetRule != p.TheDestroyTurretRule)
                    p.TheDestroyTurretRule.SuggestedTarget = enemyCanonTile;

                return p.TheDestroyTurretRule.Evaluate(p);
            }

            // Points the cone, the board focus and the look-at point at nt; the look-at point is
            // converted from board to world coordinates at ground height 0. Later add and remove
            // requests that do not set FocusCoords act on nt.
            p.ConePoint = nt.LocationWorld;
            p.FocusCoords = nt.LocationBoard;
            p.LookAtPoint.X = DetourBase.BoardToWorld(nt.LocationBoard.X);
            p.LookAtPoint.Y = 0;
            p.LookAtPoint.Z = DetourBase.BoardToWorld(nt.LocationBoard.Y);

            // Looks for a spur from ppt: for each adjacent direction, an unowned tile beside ppt
            // with a garage or mine addon one step further. For example, ppt (4,4) with delta
            // (1,0) checks (5,4) as the spur tile and (6,4) as the addon. Both points must be on
            // the board.
            if (ppt != null)
            {
                foreach (Point delta in Scenario.AdjacentDeltas)
                {
                    Point besidePoint = new Point(ppt.BoardX + delta.X, ppt.BoardY + delta.Y);
                    Point farPoint = new Point(ppt.BoardX + delta.X * 2, ppt.BoardY + delta.Y * 2);

                    if (DetourBase.Sc.IsOnBoard(ref besidePoint) && DetourBase.Sc.IsOnBoard(ref farPoint))
                    {
                        Tile betweenTile = DetourBase.Sc.Board[besidePoint.Y][besidePoint.X];
                        if (betweenTile.IsUnOwned)
                        {
                            Tile farTile = DetourBase.Sc.Board[farPoint.Y][farPoint.X];
                            if (farTile.IsAddonGarage || farTile.IsAddonMine)
                            {
                                // The spur tile gets, in order of preference, a straight road, a
                                // tunnel, dynamite for a city without a bomb, or bulldozing for
                                // rock.
                                if (IsRoadableGround(p, betweenTile))
                                {
                                    if (p.Coins < p.BuildCostCalc.RoadBuildCost(betweenTile.BoardX, betweenTile.BoardY))
                                    {
                                        p.AICoinsTarget = p.BuildCostCalc.RoadBuildCost(betweenTile.BoardX, betweenTile.BoardY);
                                        p.AICoinTargetRule = this;

                                        return DefaultCoolDownTime;
                                    }

                                    p.FocusCoords = betweenTile.LocationBoard;
                                    Communicators.Communicator.Communicators[AddGenericTile.Id].TellHost(p, RoadStraightModel.ModelId);

                                    return DefaultCoolDownTime;
                                }
                                else if (IsTunnelable(p, betweenTile))
                                {
                                    if (p.Coins < p.BuildCostCalc.RoadBuildTunnelCost(p))
                                    {
                                        p.AICoinsTarget = p.BuildCostCalc.RoadBuildTunnelCost(p);
                                        p.AICoinTargetRule = this;

                                        return DefaultCoolDownTime;
                                    }

                                    p.FocusCoords = betweenTile.LocationBoard;
                                    // A TUNNEL_X flag keeps the tunnel unrotated; any other flag
                                    // turns it ninety degrees.
                                    if (betweenTile.PathPredictedFlag[(int)Owner.PlayerPosition] == Tile.PathFlagType.TUNNEL_X)
                                        p.ScriptRotation = 0;
                                    else
                                        p.ScriptRotation = Tile.NINETY;

                                    Communicators.Communicator.Communicators[AddGenericTile.Id].TellHost(p, TunnelModel.ModelId);

                                    return DefaultCoolDownTime;
                                }
                                else if (IsDynamiteable(p, betweenTile))
                                {
                                    p.FocusCoords = betweenTile.LocationBoard;
                                    Communicators.Communicator.Communicators[SmallBomb.Id].TellHost(p, p.FocusCoords);

                                    return DefaultCoolDownTime;
                                }
                                else if (IsBulldozeable(p, betweenTile))
                                {
                                    p.FocusCoords = betweenTile.LocationBoard;
                                    Communicators.Communicator.Communicators[RemoveRoadTile.Id].TellHost(p, p.FocusCoords);

                                    return DefaultCoolDownTime;
                                }
                            }
                        }
                    }
                }
            }

            // A city blocks the road, so it is bombed if it has no bomb yet and the small-bomb
            // button is off cooldown.
            if (nt.IsCity)
            {
                if (!nt.HasBomb)
                {
                    if (TestAndSetButtonCooldown(p, Player.MenuItemId.SmallBomb))
                    {
                        p.LookAtPoint = new Microsoft.Xna.Framework.Vector3(DetourBase.BoardToWorld(nt.BoardX), 0, DetourBase.BoardToWorld(nt.BoardY));
                        bool bombWasAccepted = p.ActionSmallBomb();

                        if (bombWasAccepted)
                        {
                            // Records the bomb time so the fuse check near the top of this method
                            // blocks building next to the blast.
                            DynamiteStartTime = Detour.TotalSecondsSinceGameStart;
                            return Player.CooldownTable[Player.MenuItemId.SmallBomb];
                        }
                        else
                        {
                            // A rejected bomb is treated as lack of funds: the rule saves for the
                            // bomb's cost and sets FavorDynamite so the next pass retries the
                            // bomb.
                            p.AICoinsTarget = p.BuildCostCalc.SmallBombCost(p);
                            p.AICoinTargetRule = this;

                            FavorDynamite = true;
                            return Player.CooldownTable[Player.MenuItemId.SmallBomb];
                        }
                    }
                }
            }
            else if (nt.IsOwnedByVirtualOther(Owner.VirtualPosition))
            {
                bool skipBridge = false;
                if (FavorDynamite || Detour.Rand.NextDouble() > 0.5)
                {
                    if (nt.IsRoadway || nt.IsDonutShop || nt.IsBridge || nt.IsAnyTurret)
                    {
                        FavorDynamite = false;
                        // Once the attack branch is taken, bridging is skipped even if the bomb
                        // could not be placed. Control then falls through to the later steps.
                        skipBridge = true;

                        if (Detour.Rand.NextDouble() < 0.5)
                        {
                            if (!nt.HasBomb)
                            {
                                if (TestAndSetButtonCooldown(p, Player.MenuItemId.SmallBomb))
                                {
                                    p.LookAtPoint = new Microsoft.Xna.Framework.Vector3(DetourBase.BoardToWorld(nt.BoardX), 0, DetourBase.BoardToWorld(nt.BoardY));
                                    bool bombWasAccepted = p.ActionSmallBomb();

                                    if (bombWasAccepted)
                                    {
                                        DynamiteStartTime = Detour.TotalSecondsSinceGameStart;
                                        return Player.CooldownTable[Player.MenuItemId.SmallBomb];
                                    }
                                    else
                                    {
                                        p.AICoinsTarget = p.BuildCostCalc.SmallBombCost(p);
                                        p.AICoinTargetRule = this;

                                        FavorDynamite = true;
                                        return Player.CooldownTable[Player.MenuItemId.SmallBomb];
                                    }
                                }
                            }
                        }
                        else if (ppt != null)
                        {
                            // Tile one step past nt along the direction of travel: nt*2 - ppt. For
                            // example, ppt (3,5) and nt (4,5) give (5,5). That tile becomes the
                            // destroy-turret rule's suggested target, under the same
                            // keep-savings-target rule as above.
                            int ntx = nt.BoardX * 2 - ppt.BoardX;
                            int nty = nt.BoardY * 2 - ppt.BoardY;

                            if (DetourBase.Sc.IsOnBoard(ntx, nty))
                            {
                                if (p.AICoinTargetRule != p.TheDestroyTurretRule)
                                    p.TheDestroyTurretRule.SuggestedTarget = DetourBase.Sc.Board[nty][ntx];

                                return p.TheDestroyTurretRule.Evaluate(p);
                            }
                        }
                    }
                }

                // Bridging over the other player's tile: dx and dy are the step from ppt into nt,
                // and the tiles read from nx/ny lie one step beyond nt in that direction.
                if (!skipBridge && !IsExcludedAction(Player.MenuItemId.BuildBridge))
                {
                    FavorBridge = false;
                    if (ppt != null)
                    {
                        int dx = nt.BoardX - ppt.BoardX;
                        int dy = nt.BoardY - ppt.BoardY;

                        int nx1 = nt.BoardX + dx;
                        int ny1 = nt.BoardY + dy;
                        int nx2 = nt.BoardX + dx;
                        int ny2 = nt.BoardY + dy;

                        if (DetourBase.Sc.IsOnBoard(nx1, ny1) && DetourBase.Sc.IsOnBoard(nx2, ny2))
                        {
                            Tile nt1 = DetourBase.Sc.Board[ny1][nx1];
                            Tile nt2 = DetourBase.Sc.Board[ny2][nx2];

                            // Grass, wetlands or trees beyond nt allow a bridge; rocky ground
                            // there is bulldozed first.
                            if (nt1.IsGrass || nt1.IsWetlands || nt1.IsTrees)
                            {
                                if (nt2.IsGrass || nt2.IsWetlands || nt2.IsTrees)
                                {
                                    if (p.Coins < p.BuildCostCalc.RoadBuildBridgeCost(p))
                                    {
                                        p.AICoinsTarget = p.BuildCostCalc.RoadBuildBridgeCost(p);
                                        p.AICoinTargetRule = this;
                                        FavorBridge = true;

                                        return Player.CooldownTable[Player.MenuItemId.BuildBridge];
                                    }

                                    // The bridge is anchored at ppt and rotated to match the
                                    // direction of travel. ppt's predicted flag for p is set to
                                    // the matching BRIDGE_* value, and the bridge-completion step
                                    // below reads that flag once the tile is reached as nt.
                                    p.TheBlueprint = new BridgeBlueprint(p);

                                    if (dx == 1)
                                    {
                                        p.TheBlueprint.Rotation = Tile.ROT_PLUSX;
                                        ppt.PathPredictedFlag[(int)p.PlayerPosition] = Tile.PathFlagType.BRIDGE_PX;
                                    }
                                    else if (dx == -1)
                                    {
                                        ppt.PathPredictedFlag[(int)p.PlayerPosition] = Tile.PathFlagType.BRIDGE_MX;
                                        p.TheBlueprint.Rotation = Tile.ROT_MINUSX;
                                    }
                                    else if (dy == 1)
                                    {
                                        ppt.PathPredictedFlag[(int)p.PlayerPosition] = Tile.PathFlagType.BRIDGE_PY;
                                        p.TheBlueprint.Rotation = Tile.ROT_PLUSY;
                                    }
                                    else
                                    {
                                        ppt.PathPredictedFlag[(int)p.PlayerPosition] = Tile.PathFlagType.BRIDGE_MY;
                                        p.TheBlueprint.Rotation = Tile.ROT_MINUSY;
                                    }

                                    p.FocusCoords = ppt.LocationBoard; // NOTE!  This has to happen before Add!

                                    Communicators.Communicator.Communicators
                                        [AddGenericTile.Id].TellHost(p, BridgeModel.ModelId);

                                    return Player.CooldownTable[Player.MenuItemId.BuildBridge];
                                }
                                else if (nt2.IsRocky)
                                {
                                    // Rock beyond nt is bulldozed at (nx2, ny2) to clear the far
                                    // end of a future bridge.
                                    if (TestAndSetButtonCooldown(p, Player.MenuItemId.Bulldoze))
                                    {
                                        if (p.Coins < p.BuildCostCalc.RoadDestroyCost(nt.BoardX, nt.BoardY))
                                        {
                                            p.AICoinsTarget = p.BuildCostCalc.RoadBuildBridgeCost(p);
                                            p.AICoinTargetRule = this;

                                            return Player.CooldownTable[Player.MenuItemId.BuildBridge];
                                        }

                                        p.FocusCoords = new Point(nx2, ny2);

                                        Communicators.Communicator.Communicators
                                            [RemoveRoadTile.Id].TellHost(p);

                                        return Player.CooldownTable[Player.MenuItemId.Bulldoze];
                                    }
                                }
                            }
                            else if (nt1.IsRocky)
                            {
                                if (TestAndSetButtonCooldown(p, Player.MenuItemId.Bulldoze))
                                {
                                    if (p.Coins < p.BuildCostCalc.RoadDestroyCost(nt1.BoardX, nt1.BoardY))
                                    {
                                        p.AICoinsTarget = p.BuildCostCalc.RoadBuildBridgeCost(p);
                                        p.AICoinTargetRule = this;

                                        return Player.CooldownTable[Player.MenuItemId.BuildBridge];
                                    }

                                    p.FocusCoords = new Point(nx1, ny1);

                                    Communicators.Communicator.Communicators
                                        [RemoveRoadTile.Id].TellHost(p);

                                    return Player.CooldownTable[Player.MenuItemId.Bulldoze];
                                }
                            }
                        }
                    }
                }
            }

            // The bulldoze cooldown test runs before the rocky check, so it is evaluated even when
            // nt is not rock. A rejected removal request sets a savings target for nt's destroy
            // cost, and either way the bulldoze cooldown is returned.
            if (TestAndSetButtonCooldown(p, Player.MenuItemId.Bulldoze) && nt.IsRocky)
            {
                p.LookAtPoint = new Microsoft.Xna.Framework.Vector3(DetourBase.BoardToWorld(nt.BoardX), 0, DetourBase.BoardToWorld(nt.BoardY));
                bool rrWasAccepted = Communicators.Communicator.Communicators[RemoveRoadTile.Id].TellHost(p);
                
                if (!rrWasAccepted)
                {
                    p.AICoinsTarget = p.BuildCostCalc.RoadDestroyCost(nt.BoardX, nt.BoardY);
                    p.AICoinTargetRule = this;
                }

                return Player.CooldownTable[Player.MenuItemId.Bulldoze];
            }

            // Finishes a bridge whose direction was flagged on nt earlier. The landing tile two
            // steps along that direction is read without an on-board check. That tile is cleared
            // first, by bulldozing rock or bombing a city, and these requests do not return, so
            // the bridge request follows in the same pass.
            if (!IsExcludedAction(Player.MenuItemId.BuildBridge))
            {
                if (nt.PathPredictedFlag[(int)p.PlayerPosition] == Tile.PathFlagType.BRIDGE_PX)
                {
                    Tile nnt = DetourBase.Sc.Board[nt.BoardY][nt.BoardX + 2];
                    if (nnt.IsRocky)
                    {
                        p.FocusCoords = nnt.LocationBoard;
                        Communicators.Communicator.Communicators[RemoveRoadTile.Id].TellHost(p); 
                    }
                    if (nnt.IsCity)
                    {
                        p.FocusCoords = nnt.LocationBoard;
                        Communicators.Communicator.Communicators[SmallBomb.Id].TellHost(p, p.FocusCoords); 
                    }

                    if (p.Coins < p.BuildCostCalc.RoadBuildBridgeCost(p))
                    {
                        p.AICoinsTarget = p.BuildCostCalc.RoadBuildBridgeCost(p);
                        p.AICoinTargetRule = this;

                        return Player.CooldownTable[Player.MenuItemId.BuildBridge];
                    }

                    p.FocusCoords = nt.LocationBoard;
                    p.TheBlueprint = new BridgeBlueprint(p);
                    // Bridge rotation by flag: BRIDGE_PX 0, BRIDGE_MX ONEEIGHTY, BRIDGE_PY
                    // TWOSEVENTY, BRIDGE_MY NINETY.
                    p.TheBlueprint.Rotation = 0;
                    Communicators.Communicator.Communicators
                        [AddGenericTile.Id].TellHost(p, BridgeModel.ModelId);

                    return Player.CooldownTable[Player.MenuItemId.Bulldoze];
                }
                else if (nt.PathPredictedFlag[(int)p.PlayerPosition] == Tile.PathFlagType.BRIDGE_MX)
                {
                    Tile nnt = DetourBase.Sc.Board[nt.BoardY][nt.BoardX - 2];
                    if (nnt.IsRocky)
                    {
                        p.FocusCoords = nnt.LocationBoard;
                        Communicators.Communicator.Communicators[RemoveRoadTile.Id].TellHost(p); 
                    }
                    if (nnt.IsCity)
                    {
                        p.FocusCoords = nnt.LocationBoard;
                        Communicators.Communicator.Communicators[SmallBomb.Id].TellHost(p, p.FocusCoords); 
                    }

                    if (p.Coins < p.BuildCostCalc.RoadBuildBridgeCost(p))
                    {
                        p.AICoinsTarget = p.BuildCostCalc.RoadBuildBridgeCost(p);
                        p.AICoinTargetRule = this;

                        return Player.CooldownTable[Player.MenuItemId.BuildBridge];
                    }

                    p.FocusCoords = nt.LocationBoard;
                    p.TheBlueprint = new BridgeBlueprint(p);
                    p.TheBlueprint.Rotation = Tile.ONEEIGHTY;
                    Communicators.Communicator.Communicators
                        [AddGenericTile.Id].TellHost(p, BridgeModel.ModelId);

                    return Player.CooldownTable[Player.MenuItemId.BuildBridge];
                }
                else if (nt.PathPredictedFlag[(int)p.PlayerPosition] == Tile.PathFlagType.BRIDGE_PY)
                {
                    Tile nnt = DetourBase.Sc.Board[nt.BoardY + 2][nt.BoardX];
                    if (nnt.IsRocky)
                    {
                        p.FocusCoords = nnt.LocationBoard;
                        Communicators.Communicator.Communicators[RemoveRoadTile.Id].TellHost(p); 
                    }
                    if (nnt.IsCity)
                    {
                        p.FocusCoords = nnt.LocationBoard;
                        Communicators.Communicator.Communicators[SmallBomb.Id].TellHost(p, p.FocusCoords); 
                    }

                    if (p.Coins < p.BuildCostCalc.RoadBuildBridgeCost(p))
                    {
                        p.AICoinsTarget = p.BuildCostCalc.RoadBuildBridgeCost(p);
                        p.AICoinTargetRule = this;

                        return Player.CooldownTable[Player.MenuItemId.BuildBridge];
                    }

                    p.FocusCoords = nt.LocationBoard;
                    p.TheBlueprint = new BridgeBlueprint(p);
                    p.TheBlueprint.Rotation = Tile.TWOSEVENTY;
                    Communicators.Communicator.Communicators
                        [AddGenericTile.Id].TellHost(p, BridgeModel.ModelId);

                    return Player.CooldownTable[Player.MenuItemId.BuildBridge];
                }
                else if (nt.PathPredictedFlag[(int)p.PlayerPosition] == Tile.PathFlagType.BRIDGE_MY)
                {
                    Tile nnt = DetourBase.Sc.Board[nt.BoardY - 2][nt.BoardX];
                    if (nnt.IsRocky)
                    {
                        p.FocusCoords = nnt.LocationBoard;
                        Communicators.Communicator.Communicators[RemoveRoadTile.Id].TellHost(p); 
                    }
                    if (nnt.IsCity)
                    {
                        p.FocusCoords = nnt.LocationBoard;
                        Communicators.Communicator.Communicators[SmallBomb.Id].TellHost(p, p.FocusCoords); 
                    }

                    if (p.Coins < p.BuildCostCalc.RoadBuildBridgeCost(p))
                    {
                        p.AICoinsTarget = p.BuildCostCalc.RoadBuildBridgeCost(p);
                        p.AICoinTargetRule = this;
                        return DefaultCoolDownTime;
                    }

                    p.FocusCoords = nt.LocationBoard;
                    p.TheBlueprint = new BridgeBlueprint(p);
                    p.TheBlueprint.Rotation = Tile.NINETY;
                    Communicators.Communicator.Communicators
                        [AddGenericTile.Id].TellHost(p, BridgeModel.ModelId);

                    return DefaultCoolDownTime;
                }
            }

            // Fallback on nt itself, tried in order: straight road on buildable ground, then a
            // tunnel through a mountain unless tunnels are excluded, then bulldozing rock.
            // FocusCoords still points at nt from the aiming step above.
            if (IsRoadableGround(p, nt))
            {
                if (p.Coins < p.BuildCostCalc.RoadBuildCost(nt.BoardX, nt.BoardY))
                {
                    p.AICoinsTarget = p.BuildCostCalc.RoadBuildCost(nt.BoardX, nt.BoardY);
                    p.AICoinTargetRule = this;

                    return DefaultCoolDownTime;
                }

                Communicators.Communicator.Communicators
                    [AddGenericTile.Id].TellHost(p, RoadStraightModel.ModelId);

                return DefaultCoolDownTime;
            }
            else if (!IsExcludedAction(Player.MenuItemId.BuildTunnel) && IsTunnelable(p, nt))
            {
                if (p.Coins < p.BuildCostCalc.RoadBuildTunnelCost(p))
                {
                    p.AICoinsTarget = p.BuildCostCalc.RoadBuildTunnelCost(p);
                    p.AICoinTargetRule = this;

                    return DefaultCoolDownTime;
                }


                // Flags TUNNEL_X, MX and PX mean travel along the x axis, so the tunnel stays
                // unrotated; every other flag rotates it ninety degrees.
                Tile.PathFlagType pf = nt.PathPredictedFlag[(int)Owner.PlayerPosition];
                if (pf == Tile.PathFlagType.TUNNEL_X || pf == Tile.PathFlagType.MX || pf == Tile.PathFlagType.PX)
                    p.ScriptRotation = 0;
                else 
                    p.ScriptRotation = Tile.NINETY;

                Communicators.Communicator.Communicators
                    [AddGenericTile.Id].TellHost(p, TunnelModel.ModelId);
                return DefaultCoolDownTime;
            }
            else if (TestAndSetButtonCooldown(p, Player.MenuItemId.Bulldoze) && nt.IsRocky)
            {
                if (p.Coins < p.BuildCostCalc.RoadDestroyCost(nt.BoardX, nt.BoardY))
                {
                    p.AICoinsTarget = p.BuildCostCalc.RoadBuildTunnelCost(p);
                    p.AICoinTargetRule = this;

                    return DefaultCoolDownTime;
                }

                Communicators.Communicator.Communicators
                        [RemoveRoadTile.Id].TellHost(p);
                return DefaultCoolDownTime;
            }
            return EVAL_FAILED;
        }

        private bool IsBulldozeable(Player p, Tile nt)
        {
            return nt.IsRocky;
        }

        private bool IsDynamiteable(Player p, Tile nt)
        {
            return nt.IsCity && !nt.HasBomb;
        }

        /// <summary>
        /// Requires the BuildTunnel button check to pass as well as a mountain tile.
        /// </summary>
        private bool IsTunnelable(Player p, Tile t)
        {
            return TestAndSetButtonCooldown(p, Player.MenuItemId.BuildTunnel) && t.IsMountain;
        }

        /// <summary>
        /// Grass, farm and trees are always roadable once the BuildRoad button check passes.
        /// Wetlands are roadable only when CharityTime is zero or less, or when p's gamer tag
        /// matches CharityGamerTag.
        /// </summary>
        private bool IsRoadableGround(Player p, Tile t)
        {
            return TestAndSetButtonCooldown(p, Player.MenuItemId.BuildRoad) &&
                (t.IsGrass || t.IsFarm || t.IsTrees ||
                    (t.IsWetlands && (DetourBase.Sc.CharityTime <= 0 || (DetourBase.Sc.CharityGamerTag == p.GamerTag))));
        }
    }
}
