/*
 * Flies an aerial bomb, either a nuke or an EMP, on a ballistic arc from its launch point to a
 * target tile, and then applies its blast. The constructor solves for a launch velocity that
 * brings the bomb down to the detonation height after MissileTime seconds. Update adds gravity
 * each frame, and on the leader box it broadcasts a LargeBombImpact message once the bomb drops
 * below that height. ProcessGroundStrike removes the bomb and hands off to the nuke or EMP damage
 * routine. The static helpers spawn WaypointModel effects driven by chained Interp3D stages, and
 * they share the tiles' HasBeenHitThisCycle flags so that a tile is damaged at most once per
 * blast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Detour.Achievements;
using Detour.Communicators;
using static Detour.Graphics.DetourModel;
using Detour.Interp;
using Detour.Tutorial;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Detour.GamePlay
{
    using Interp = global::Detour.Interp.Interp;

    /// <summary>
    /// Aerial bomb.
    /// </summary>
    public class Missile : Vehicle
    {
        /// <summary>
        /// Static, so every new missile overwrites it: 5 seconds for a nuke, 3 for an EMP. Any
        /// reader gets the flight time of the most recently constructed missile, which need not be
        /// this one.
        /// </summary>
        public static float MissileTime = 0;
        /// <summary>
        /// Also static and rewritten by each constructor to Up * (0.5 * 200 * MissileTime), which
        /// is 500 for a nuke and 300 for an EMP.
        /// </summary>
        public static Vector3 MissileInitialVelocityUp = Vector3.Zero;
        /// <summary>
        /// A constant downward acceleration of 200 world units per second squared, added to
        /// Velocity on every Update.
        /// </summary>
        static public Vector3 Gravity = Vector3.Down * 200;
        /// <summary>
        /// The world height the launch solution aims for and the threshold that triggers the impact
        /// broadcast. The bomb is launched 210 units above it.
        /// </summary>
        static public int DetonationHeightAboveXZPlane = 430;
        /// <summary>
        /// Set when the impact message is sent, so that Update broadcasts at most once per missile.
        /// </summary>
        public bool HasAnnouncedImpact = false;
        private bool GoingUp = true;

        /// <summary>
        /// True if nuke, false if EMP.
        /// </summary>
        public bool IsNuke = true;

        /// <summary>
        /// The ground tile that is the target the bomb is set to hit.
        /// </summary>
        public Tile Target = null;

        /// <summary>
        /// Constructor.
        /// </summary>
        public Missile(Player owner, Point boardLocation, Tile target, bool nuke) 
            : base(owner, new Vector3(boardLocation.X * Scenario.TileSpacing, DetonationHeightAboveXZPlane + 210, DetourBase.BoardToWorld(boardLocation.Y)), nuke ? MissileModel.ModelId : EmpBombModel.ModelId, owner.PositionColorColor)
        {
            // Target must be set before the velocity solve below, which reads
            // Target.LocationBoard. A null target makes that read throw.
            IsNuke = nuke;
            Target = target;

            // Bomb type picks both the flight time and the launch sound.
            if (IsNuke)
            {
                MissileTime = 5;
                DetourBase.Gm.PlayGlobalSfx("action_largebomb");
            }
            else
            {
                MissileTime = 3;
                DetourBase.Gm.PlayGlobalSfx("action_empbomb");
            }

            // The upward component is chosen so that, over MissileTime seconds, it cancels the
            // drop due to gravity exactly. For a nuke: 0.5 * 200 * 5 = 500 units per second, and
            // 500 * 5 = 2500 equals the fall 0.5 * 200 * 5 * 5.
            MissileInitialVelocityUp = Vector3.Up * (0.5f * -Gravity.Y * MissileTime);

            // The aim point lies above the target tile at detonation height, not on the ground.
            Vector3 ygroundtarget = new Vector3(DetourBase.BoardToWorld(Target.LocationBoard.X), DetonationHeightAboveXZPlane, Target.LocationBoard.Y * Scenario.TileSpacing);
            Vector3 missiletravel = ygroundtarget - LocationWorld;
            // Adding the straight-line travel divided by the flight time makes the arc end at the
            // aim point. Nuke example: start Y is 640 and aim Y is 430, so the vertical speed is
            // 500 - 210 / 5 = 458. After 5 seconds, 640 + 458 * 5 - 0.5 * 200 * 25 = 430.
            Velocity = MissileInitialVelocityUp + (missiletravel / MissileTime);

            if (IsNuke)
            {
                EngineSoundCueName = "object_bomb";
            }
            else
            {
                EngineSoundCueName = "object_empbomb";
            }

            TheScale = 0.4f;
        }

        /// <summary>
        /// Animation.
        /// </summary>
        public override void Update()
        {
            // Once the game has a winner, both base.Update and gravity are skipped. The bomb
            // freezes in place and can no longer announce an impact.
            if (DetourBase.Gm.HasWinner)
            {
                return;
            }

            base.Update();

            // Gravity is integrated after base.Update, using the frame time Detour.DeltaT.
            Velocity += Gravity * Detour.DeltaT;

            if ((Velocity.Y < 0) && GoingUp)
            {
                GoingUp = false;
            }

            // Called after gravity is applied, so it works from this frame's velocity.
            RotateToMatchVelocity();

            if (!HasAnnouncedImpact)
            {
                // Only the leader box ever sets HasAnnouncedImpact and broadcasts; the other boxes
                // still fly the bomb. The message carries the target's board X and Y, this
                // missile's Id, and the number of rows scrolled so far. Nothing in this class
                // calls ProcessGroundStrike.
                if ((LocationWorld.Y < DetonationHeightAboveXZPlane) && DetourBase.Gm.IsLeaderBox)
                {
                    HasAnnouncedImpact = true;

                    Communicator comLargeBombImpact = Communicator.Communicators[LargeBombImpact.Id];
                    comLargeBombImpact.Broadcast(Owner, new object[] { Target.LocationBoard.X, Target.LocationBoard.Y, Id, DetourBase.Sc.TotalRowsScrolled });
                }
            }
        }

        /// <summary>
        /// Scroll.
        /// </summary>
        public override void Scroll()
        {
            base.Scroll();
        }

        /// <summary>
        /// Process where the bomb hits the ground, everything that was already piloted
        /// on the way down.
        /// </summary>
        public void ProcessGroundStrike()
        {
            // The bomb is flagged for removal before its effects run. The blast is centred on
            // Target's board coordinates, not on where the bomb currently is.
            SuggestRemoval();

            int bx = Target.LocationBoard.X;
            int by = Target.LocationBoard.Y;

            if (IsNuke)
            {
                DetourBase.Gm.PlayGlobalSfx("action_bigexplode");
                DoNukeDamageAndEffects(bx, by);
            }
            else
            {
                DetourBase.Gm.PlayGlobalSfx("action_empexplode");
                DoEmpDamageAndEffects(bx, by);
            }
        }

        /// <summary>
        /// Blast radius and blast graphics.
        /// </summary>
        public void DoEmpDamageAndEffects(int bx, int by)
        {
            float scale = 2.0f;
            Vector3 detonationLocaion = new Vector3(DetourBase.BoardToWorld(bx), 500, DetourBase.BoardToWorld(by));
                // An expanding ripple over the detonation point. DoBlastRing grows it from 80 to
                // 1600 over 1.8 seconds.
                DoBlastRing(Owner, 80, detonationLocaion, 1.8f, EMPBombRippleModel.ModelId);

            // The refraction sphere flattens outward: X and Z scale grow from 0 to 350 while Y
            // holds at 175, and it fades from 0.05 to nothing in 0.8 seconds.
            scale = 175;
            float duration = 0.8f;
            {
                WaypointModel wp = new WaypointModel(Owner, new Vector3(detonationLocaion.X, 0, detonationLocaion.Z), RefractionSphereModel.ModelId, Color.White);
                wp.EmpImmune = true;
                // Effect models go into the owner's Vehicles list, so the vehicle scans further
                // down iterate over that list with them in it.
                Owner.Vehicles.Add(wp);

                Interp3D interp1 = new Interp3D(null);
                interp1.X = Interp.GetInstance(detonationLocaion.X, detonationLocaion.X, duration);
                interp1.Y = Interp.GetInstance(detonationLocaion.Y, detonationLocaion.Y, duration);
                interp1.Z = Interp.GetInstance(detonationLocaion.Z, detonationLocaion.Z, duration);
                interp1.ScaleX = Interp.GetInstance(0, scale * 2, duration);
                interp1.ScaleY = Interp.GetInstance(scale, scale * 1, duration);
                interp1.ScaleZ = Interp.GetInstance(0, scale * 2, duration);
                interp1.Fade = Interp.GetInstance(0.05f, 0, duration);

                wp.Interps.Add(interp1);
            }

            // Each on-board tile of the 5x5 square around the target gets a 10-second EMP cooldown
            // and is uncovered from the owner's fog. Tiles falling off the board edge are skipped.
            for (int yoffset = -2; yoffset <= 2; yoffset++)
            {
                for (int xoffset = -2; xoffset <= 2; xoffset++)
                {
                    int ax = Target.LocationBoard.X + xoffset;
                    int ay = Target.LocationBoard.Y + yoffset;

                    if (DetourBase.Sc.IsOnBoard(ax, ay))
                    {
                        Tile t = DetourBase.Sc.Board[ay][ax];

                        t.EmpCooldown = 10.0f;
                        Owner.ClearFog(t);
                    }
                }
            }

            // The vehicle scan is centred on this bomb's own BoardX and BoardY rather than on
            // Target. It uses a radius of 2 on each axis, which makes a 5x5 square. Only the
            // leader box deflects missiles and counts stopped trucks.
            if (DetourBase.Gm.IsLeaderBox)
            {
                for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
                {
                    Player p = DetourBase.Gm.Players[i];

                    for (int u = 0; u < p.Vehicles.Count; u++)
                    {
                        Vehicle w = p.Vehicles[u];

                        if ((Math.Abs(w.BoardX - BoardX) <= 2) &&
                            (Math.Abs(w.BoardY - BoardY) <= 2))
                        {
                            {
                                // Every vehicle in range gets 10 seconds on its EMP timer,
                                // whichever player owns it.
                                w.EMPTimer = 10.0f;
                            }

                            if ((w != this) && (w is Missile))
                            {
                                Missile ms = w as Missile;

                                int deltax = 0;
                                int deltay = 0;
                                // The deflection radius is half the remaining distance to the
                                // other missile's target, in tiles, truncated and capped at 3. A
                                // missile 8 tiles out gives 4, which is clamped to 3. One less
                                // than 2 tiles out gives 0 and is left on course.
                                int rad = (int)((ms.Target.LocationWorld - ms.LocationWorld).Length() * 0.5f / Scenario.TileSpacing);

                                if (rad > 0)
                                {
                                    if (rad > 3)
                                    {
                                        rad = 3;
                                    }

                                    // The random offsets pick a new target tile near the old one.
                                    // If that tile is off the board, the missile keeps both its
                                    // target and its velocity, but the deflection is broadcast
                                    // either way.
                                    deltax = Detour.Rand.Next(2 * rad + 1) - 1;
                                    deltay = Detour.Rand.Next(2 * rad + 1) - 1;
                                    int tx = ms.Target.BoardX + deltax;
                                    int ty = ms.Target.BoardY + deltay;

                                    if (DetourBase.Sc.IsOnBoard(tx, ty))
                                    {
                                        ms.Target = DetourBase.Sc.Board[ty][tx];
                                        // Pushes the velocity sideways by 100 per tile of offset,
                                        // in the direction the target moved.
                                        ms.Velocity += new Vector3(deltax * 100, 0, deltay * 100);
                                    }

                                    Communicator comMissileDeflection = Communicator.Communicators[MissileDeflection.Id];
                                    // Sent as the party leader, with the deflected vehicle as the
                                    // only argument.
                                    comMissileDeflection.Broadcast(DetourBase.Gm.PartyLeader, new object[] { w });
                                }
                            }
                            else if (w is Truck)
                            {
                                // Setting protection to zero means the truck is no longer treated
                                // as saved by a later nuke, because DoLargeBombDamage only counts
                                // a truck as saved while ProtectTruckSeconds > 0.
                                Owner.Stats.TrucksStopped++;
                                w.ProtectTruckSeconds = 0;
                            }
                        }
                    }
                }
            }
            else
            {
                // Non-leader boxes apply the EMP timers and drop truck protection locally. They
                // neither deflect missiles nor update stats.
                for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
                {
                    Player p = DetourBase.Gm.Players[i];

                    for (int u = 0; u < p.Vehicles.Count; u++)
                    {
                        Vehicle w = p.Vehicles[u];

                        if ((Math.Abs(w.BoardX - BoardX) <= 2) &&
                            (Math.Abs(w.BoardY - BoardY) <= 2))
                        {
                            {
                                w.EMPTimer = 10.0f;
                            }

                            if (w is Truck)
                            {
                                w.ProtectTruckSeconds = 0;
                            }
                        }
                    }
                }

                // Clients ignore trucks suspended.

            }
        }

        /// <summary>
        /// Display a model that animates in EMP blast fashion.
        /// </summary>
        public static WaypointModel DoBlastRing(Player owner, float scale, Vector3 position, float duration, int modelId)
        {
            // The ring always sits at height 500, above position's X and Z.
            int altitude = 500;
            // Tinted white at quarter alpha with Alpha 0.3. It is marked EMP-immune and added to
            // the owner's vehicle list.
            WaypointModel wp = new WaypointModel(owner, new Vector3(position.X, altitude, position.Z), modelId, new Color(1, 1, 1, 0.25f));
            wp.EmpImmune = true;
            wp.Alpha = 0.3f;
            owner.Vehicles.Add(wp);
            Interp3D interp1 = new Interp3D(null);
            // The first half of the duration grows the scale tenfold at a steady 0.3 fade.
            interp1.X = Interp.GetInstance(position.X, position.X, duration / 2);
            interp1.Y = Interp.GetInstance(altitude, altitude, duration / 2);
            interp1.Z = Interp.GetInstance(position.Z, position.Z, duration / 2);
            interp1.ScaleX = Interp.GetInstance(scale, scale * 10, duration / 2);
            interp1.ScaleY = Interp.GetInstance(scale, scale * 10, duration / 2);
            interp1.ScaleZ = Interp.GetInstance(scale, scale * 10, duration / 2);
            interp1.Fade = Interp.GetInstance(0.3f, 0.3f, duration / 2);

            wp.Interps.Add(interp1);

            // The second half starts from the first half's end values and doubles the scale again,
            // from 10x to 20x, while the fade drops from 0.3 to 0. With scale 60 and duration 4
            // this goes 60 to 600 in 2 seconds, then 600 to 1200 in 2 more.
            interp1 = new Interp3D(null);
            interp1.X = Interp.GetInstance(position.X, position.X, duration / 2);
            interp1.Y = Interp.GetInstance(altitude, altitude, duration / 2);
            interp1.Z = Interp.GetInstance(position.Z, position.Z, duration / 2);
            interp1.ScaleX = Interp.GetInstance(scale * 10, scale * 20, duration / 2);
            interp1.ScaleY = Interp.GetInstance(scale * 10, scale * 20, duration / 2);
            interp1.ScaleZ = Interp.GetInstance(scale * 10, scale * 20, duration / 2);
            interp1.Fade = Interp.GetInstance(0.3f, 0, duration / 2);

            wp.Interps.Add(interp1);
            // Returned so that callers can adjust the ring afterwards; PlaceMushroomCloud lowers
            // its Alpha to 0.2.
            return wp;
        }

        /// <summary>
        /// Display foam that settles in a single tile.
        /// </summary>
        public static WaypointModel DoTileFoam(Player owner, Point tileCoordsBoard, int y, float dz0, float dz1)
        {
            // Indexes the board with no bounds check, so tileCoordsBoard must be on the board. The
            // foam uses the tile's X and Z but the caller's height y.
            Tile t = DetourBase.Sc.Board[tileCoordsBoard.Y][tileCoordsBoard.X];
            Vector3 groundscreenlocation = t.LocationWorld;
            float duration = 1.8f;
            float scale = 255;
            WaypointModel wp = new WaypointModel(owner, new Vector3(groundscreenlocation.X, y, groundscreenlocation.Z), FoamModel1.ModelId, new Color(1, 1, 1, 0.25f));
            wp.EmpImmune = true;
            wp.Alpha = 0.3f;
            owner.Vehicles.Add(wp);

            Interp3D interp1 = new Interp3D(null);
            interp1.X = Interp.GetInstance(groundscreenlocation.X, groundscreenlocation.X, duration);
            interp1.Y = Interp.GetInstance(y, y, duration);
            // Slides along Z from the tile plus dz0 to the tile plus dz1 over 1.8 seconds. Scale
            // stays constant at 255 while the fade runs from 0.7 to 0.
            interp1.Z = Interp.GetInstance(groundscreenlocation.Z + dz0, groundscreenlocation.Z + dz1, duration);
            interp1.ScaleX = Interp.GetInstance(scale, scale, duration);
            interp1.ScaleY = Interp.GetInstance(scale, scale, duration);
            interp1.ScaleZ = Interp.GetInstance(scale, scale, duration);
            interp1.Fade = Interp.GetInstance(0.7f, 0, duration);

            // The starting yaw is random in [0, 6.1) radians, and the yaw drifts by up to 1 radian
            // either way over the 1.8 seconds.
            float yaw = 6.1f * (float)Detour.Rand.NextDouble();
            float yaw1 = yaw + 2 * ((float)Detour.Rand.NextDouble() - 0.5f);
            interp1.Yaw = Interp.GetInstance(yaw, yaw1, duration);
            wp.Interps.Add(interp1);

            return wp;
        }

        /// <summary>
        /// Deals damage of a nuke bomb.
        /// </summary>
        public void DoNukeDamageAndEffects(int bx, int by)
        {
            // Terrain and unit damage are applied before the cloud is placed.
            DoLargeBombDamage();
            PlaceMushroomCloud(Owner, bx, by);

            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
                // Every player's controller rumbles, not just the bomb owner's.
                DetourBase.Gm.Players[i].Rumble(1.0f, 1.0f, 1.5f, true);
            }
        }

        /// <summary>
        /// Destroy all units in the 5x5 area except for those indestructible enemy buildings.
        /// </summary>
        private void DoLargeBombDamage()
        {
            // Both 5x5 flag sets are reset first. This keeps BombClearTerrain's once-per-cycle
            // guard and the bubble marks reflecting only this blast. Brake saves are then counted
            // before any truck is removed.
            ClearFiveByFiveHasBeenHitFlags(Target);
            CheckTruckBrakeSaves();

            Owner.DidntCauseAnyExplosions = false;

            // The achievement check uses the tile under the bomb's own board position, not Target.
            // It requires achievements enabled, no AI players and four humans, an air turret owned
            // by another side, and a local human owner.
            if (DetourBase.Sc.IsOnBoard(BoardX, BoardY))
            {
                Tile tileUnder = DetourBase.Sc.Board[BoardY][BoardX];

                // Achievement: bomb an enemy air turret.
                {
                    if ((AchievementMgr.Enabled)
                        && (DetourBase.AMgr.IsNoAIPlayers)
                        && (DetourBase.AMgr.IsFourHumanPlayers))
                    {
                        if ((tileUnder.IsAirTurret) && (tileUnder.IsOwnedByVirtualOther(Owner.PlayerPosition)))
                        {
                            if ((Owner.IsLocal && !Owner.IsAI))
                            {
                                DetourBase.AMgr.AchievementAchieved("NEW_ACHIEVEMENT_1_11");
                            }
                        }
                    }
                }
            }

            // First pass over the 3x3 around the target. It tallies every truck and sets every
            // protection mark before the second pass changes any terrain.
            for (int yoffset = -1; yoffset <= 1; yoffset++)
            {
                for (int xoffset = -1; xoffset <= 1; xoffset++)
                {
                    int ax = Target.LocationBoard.X + xoffset;
                    int ay = Target.LocationBoard.Y + yoffset;

                    if (DetourBase.Sc.IsOnBoard(ax, ay))
                    {
                        Tile tileInRange = DetourBase.Sc.Board[ay][ax];

                        // Remove trucks
                        List<Truck> trucks = DetourBase.Sc.NearbyTrucks(ax, ay, 0);

                        // A truck with protection time left counts as saved and shields its tile.
                        // Otherwise it counts as lost and is removed.
                        foreach (Truck t in trucks)
                        {
                            if (t.ProtectTruckSeconds > 0)
                            {
                                t.Owner.Stats.TrucksSaved++;
                                tileInRange.IsProtectedByTruckBubble = true;
                            }
                            else
                            {
                                t.Owner.Stats.TrucksLostToLargeBombs++;

                                // An extra stat is set when the truck belongs to another virtual
                                // side and the owner faces at least 3 enemy air turrets.
                                if ((Owner.VirtualPosition != t.Owner.VirtualPosition) && (DetourBase.Sc.EnemyAirTurretCount(Owner) >= 3))
                                {
                                    Owner.Stats.DestroyedEnemyTruckWithMissileWhile3EnemyAirTurrestInPlay = true;
                                }

                                t.SuggestRemoval();
                            }
                        }

                        // Large-bomb turret kills are counted here, before BombClearTerrain runs.
                        // Small bombs count theirs in BuildingDestroyedStatsUpdate instead.
                        if (tileInRange.IsAnyTurret && (!tileInRange.IsVirtualOwnedBy(Owner)) && (tileInRange.OwnerPlayer.PlayerPosition != Player.PlayerPositionType.None))
                        {
                            Owner.Stats.TurretsDestroyed++;
                        }

                        // Factory tiles are marked protected, so the second pass never clears
                        // them.
                        if (tileInRange.IsFactory)
                        {
                            tileInRange.IsProtectedByTruckBubble = true;
                        }
                    }
                }
            }

            // Second pass: each on-board tile of the 3x3 that no truck bubble or factory protected
            // is hit as a large bomb and gets construction dust.
            for (int yoffset = -1; yoffset <= 1; yoffset++)
            {
                for (int xoffset = -1; xoffset <= 1; xoffset++)
                {
                    int ax = Target.LocationBoard.X + xoffset;
                    int ay = Target.LocationBoard.Y + yoffset;

                    if (DetourBase.Sc.IsOnBoard(ax, ay))
                    {
                        Tile t = DetourBase.Sc.Board[ay][ax];

                        if (!t.IsProtectedByTruckBubble)
                        {
                            BombClearTerrain(Owner, t, true);
                            Communicator.PlaceConstructionDustForAllPlayersIf(ax, ay);
                        }
                    }
                }
            }

            // Turret totals are recomputed for all players once the terrain changes are done.
            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
                Player p = DetourBase.Gm.Players[i];
                p.RefreshTurretCount();
            }
        }

        /// <summary>
        /// Count trucks around the blast that braked away from it in time.
        /// </summary>
        private void CheckTruckBrakeSaves()
        {
            // For each offset in Scenario.TruckSaveDeltas around the bomb's board position, this
            // looks for a braked truck with at least one waypoint. dx and dy point from the truck
            // to its next waypoint. A negative dot product with the offset means that waypoint
            // lies back toward the blast. Example: offset (1, 0) and a waypoint at dx = -1 give a
            // dot of -1, so the brake counts as a save.
            foreach (Point d in Scenario.TruckSaveDeltas)
            {
                Point p = new Point(LocationBoard.X + d.X, LocationBoard.Y + d.Y);

                if (DetourBase.Sc.IsOnBoard(ref p))
                {
                    Tile t = DetourBase.Sc.Board[p.Y][p.X];
                    Truck tru = t.GetBrakedTruckIf;

                    if ((tru != null) && (tru.WayPoints.Count() > 0))
                    {
                        PathPoint pp = tru.WayPoints.First.Value;
                        int dx = (int)(pp.X - tru.BoardX);
                        int dy = (int)(pp.Y - tru.BoardY);
                        float dot = d.X * dx + d.Y * dy;

                        if (dot < 0)
                        {
                            tru.Owner.Stats.TruckBreakSaves++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clear five by five has been hit flags.
        /// </summary>
        public static void ClearFiveByFiveHasBeenHitFlags(Tile target)
        {
            // Clears both flags on each on-board tile of the 5x5 square around target. Without
            // this, tiles hit earlier would ignore new damage and stale truck bubbles would
            // persist.
            for (int yoffset = -2; yoffset <= 2; yoffset++)
            {
                for (int xoffset = -2; xoffset <= 2; xoffset++)
                {
                    int ax = target.LocationBoard.X + xoffset;
                    int ay = target.LocationBoard.Y + yoffset;

                    if (DetourBase.Sc.IsOnBoard(ax, ay))
                    {
                        Tile t = DetourBase.Sc.Board[ay][ax];
                        t.HasBeenHitThisCycle = false;
                        t.IsProtectedByTruckBubble = false;
                    }
                }
            }
        }

        /// <summary>
        /// Apply bomb damage to a single tile.
        /// </summary>
        public static void BombClearTerrain(Player owner, Tile t, bool isLargeBomb)
        {
            // A tile already hit this cycle is skipped entirely, including fog clearing.
            if (t.HasBeenHitThisCycle)
            {
                return;
            }

            // The rotation is captured before any clear-to-water call, so destroyed buildings can
            // be written back with their facing.
            float rotationRads = t.RotationRads;

            // Turrets lose shield first. A small bomb takes 36 from a ground turret and 55 from
            // other turrets; a large bomb takes 67 from a ground turret and 105 from other
            // turrets. Example: at 100 shield, one large bomb leaves a ground turret at 33 and
            // returns early. A second large bomb drops it to -34 and carries on to destruction
            // below.
            if (t.IsAnyTurret)
            {
                float dmg = 36.0f;

                if (isLargeBomb)
                {
                    dmg = 67.0f;

                    if (!t.IsGroundTurret)
                    {
                        dmg = 105;
                    }
                }
                else if (!t.IsGroundTurret)
                {
                    dmg = 55;
                }

                t.ShieldValue -= dmg;

                if (t.ShieldValue > 0)
                {
                    return;
                }
            }

            // Small bombs wear a tunnel down by 75 shield. Once it reaches 0 or less, the tunnel
            // becomes an ownerless mountain. Large bombs destroy tunnels in a branch further down.
            if ((t.IsTunnel) && (!isLargeBomb))
            {
                t.ShieldValue -= 75;

                if (t.ShieldValue <= 0)
                {
                    DetourBase.Sc.ClearTileToWater(owner, t.BoardX, t.BoardY);
                    t.GroundModelId = MountainModel.ModelId;
                    t.Owner = Player.PlayerPositionType.None;
                }
            }

            // Notify the tutorial when an enemy AI truck is blown up.
            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
                Player player = DetourBase.Gm.Players[i];

                if (player != owner)
                {
                    for (int j = 0; j < player.Vehicles.Count; j++)
                    {
                        Vehicle v = player.Vehicles[j];

                        // Fires once for each matching truck. The check runs before any vehicles
                        // on the tile are removed.
                        if ((v is Truck) && (v.Owner.IsAI) && (v.LocationBoard == t.LocationBoard))
                        {
                            Script.FireTrigger(Script.TriggerId.AITruckBlownUp);
                        }
                    }
                }
            }

            // Open ground kills the vehicles parked on it, except in survival mode, and then
            // reverts to grass with the post-bomb cooldown.
            if (t.IsRoadway || t.IsRocky || t.IsTrees || t.IsWetlands)
            {
                if (!DetourBase.Gm.IsSurvival)
                {
                    DetourBase.Sc.RemoveVehiclesOnTile(t.BoardX, t.BoardY, owner);    // Kill parked vehicles.
                }

                if (t.IsRoadway)
                {
                    // Of the open types, only roadway counts as a destroyed immovable target, and
                    // as a loss for its owner if it has one.
                    owner.Stats.ImmovableGroundTargetsDestroyed++;

                    if (t.OwnerPlayer != null)
                    {
                        t.OwnerPlayer.Stats.ImmovableGroundTargetsLost += 1;
                    }
                }

                DetourBase.Sc.ClearTileToGrass(owner, t.BoardX, t.BoardY);
                t.Cooldown = Tile.COOLDOWN_AFTER_BOMB;

                // A small bomb on a tile under a bridge first damages an undamaged bridge. If the
                // bridge is already damaged or already hit this cycle, it is sunk together with
                // its other end.
                if ((!isLargeBomb) && (t.IsUnderABridge))
                {
                    Tile tbridge = t.GetBridgeAbove;

                    if ((!tbridge.HasBeenHitThisCycle) && (tbridge.IsBridgeUndamagedRaw))
                    {
                        tbridge.GroundModelId = BridgeDamagedModel.ModelId;
                        tbridge.HasBeenHitThisCycle = true;
                    }
                    else
                    {
                        Tile tt = tbridge.OtherEndOfBridge;

                        if (tt != null)
                        {
                            SinkBridge(owner, tbridge, tt);
                            tt.Cooldown = Tile.COOLDOWN_AFTER_BOMB;
                        }
                    }
                }
            }
            else if (t.IsBridgeDamagedRaw)
            {
                Tile tt = t.OtherEndOfBridge;

                if (tt != null)
                {
                    SinkBridge(owner, t, tt);
                    owner.Stats.ImmovableGroundTargetsDestroyed += 1;

                    if (tt.OwnerPlayer != null)
                    {
                        tt.OwnerPlayer.Stats.ImmovableGroundTargetsLost += 1;
                    }

                    tt.Cooldown = Tile.COOLDOWN_AFTER_BOMB;
                }
            }
            else if (t.IsBridgeDamagedFarEnd)
            {
                Tile tt = t.OtherEndOfBridge;

                if (tt != null)
                {
                    SinkBridge(owner, t, tt);
                    owner.Stats.ImmovableGroundTargetsDestroyed += 1;

                    if (tt.OwnerPlayer != null)
                    {
                        tt.OwnerPlayer.Stats.ImmovableGroundTargetsLost += 1;
                    }

                    tt.Cooldown = Tile.COOLDOWN_AFTER_BOMB;
                    t.Cooldown = Tile.COOLDOWN_AFTER_BOMB;
                }
            }
            else if (t.IsBridgeUndamagedRaw)
            {
                // While the shield still equals Tile.DEFAULT_SHIELD, a small bomb only sets it to
                // 50. A large bomb, or a small one once the shield has changed, switches to the
                // damaged model, which the next hit sinks. Both ends are marked hit so that the
                // far end is not hit again in this blast.
                if ((!isLargeBomb) && (t.ShieldValue == Tile.DEFAULT_SHIELD))
                {
                    t.ShieldValue = 50;
                }
                else
                {
                    t.GroundModelId = BridgeDamagedModel.ModelId;
                }

                t.HasBeenHitThisCycle = true;
                Tile tt = t.OtherEndOfRawBridge;
                tt.HasBeenHitThisCycle = true;
            }
            else if (t.IsBridgeUndamagedFarEnd)
            {
                // Hitting the far end applies the same shield-or-damage rule to the other end and
                // marks both ends as hit.
                Tile tt = t.OtherEndOfBridge;
                t.HasBeenHitThisCycle = true;

                if (tt != null)
                {
                    if ((!isLargeBomb) && (tt.ShieldValue == Tile.DEFAULT_SHIELD))
                    {
                        tt.ShieldValue = 50;
                    }
                    else
                    {
                        tt.GroundModelId = BridgeDamagedModel.ModelId;
                    }

                    tt.HasBeenHitThisCycle = true;
                }
            }
            else if (t.IsCity)
            {
                // Cities, turrets, scanner towers and donut shops all become rubble on water with
                // the post-bomb cooldown, and each spawns a sinking copy of its model. Only the
                // city branch skips the stats and sets the CityBlewUp flag.
                DetourBase.Sc.ClearTileToWater(owner, t.BoardX, t.BoardY);
                t.GroundModelId = RubbleModel.ModelId;
                t.Cooldown = Tile.COOLDOWN_AFTER_BOMB;
                t.HasBeenHitThisCycle = true;
                t.RotationRads = rotationRads;
                SinkBuilding(owner, t, CityModel.ModelId);
                WaitForCityToBlowUp.CityBlewUp = true;
            }
            else if (t.IsAirTurret)
            {
                // Buildings other than cities update the building stats and the immovable-target
                // stats for both sides.
                BuildingDestroyedStatsUpdate(owner, t, isLargeBomb);
                owner.Stats.ImmovableGroundTargetsDestroyed += 1;

                if (t.OwnerPlayer != null)
                {
                    t.OwnerPlayer.Stats.ImmovableGroundTargetsLost += 1;
                }

                DetourBase.Sc.ClearTileToWater(owner, t.BoardX, t.BoardY);
                t.GroundModelId = RubbleModel.ModelId;
                t.Cooldown = Tile.COOLDOWN_AFTER_BOMB;
                t.HasBeenHitThisCycle = true;
                t.RotationRads = rotationRads;
                SinkBuilding(owner, t, TurretBaseModel.ModelId);
            }
            else if (t.IsGroundTurret)
            {
                BuildingDestroyedStatsUpdate(owner, t, isLargeBomb);
                owner.Stats.ImmovableGroundTargetsDestroyed += 1;

                if (t.OwnerPlayer != null)
                {
                    t.OwnerPlayer.Stats.ImmovableGroundTargetsLost += 1;
                }

                DetourBase.Sc.ClearTileToWater(owner, t.BoardX, t.BoardY);
                t.GroundModelId = RubbleModel.ModelId;
                t.Cooldown = Tile.COOLDOWN_AFTER_BOMB;
                t.HasBeenHitThisCycle = true;
                t.RotationRads = rotationRads;
                SinkBuilding(owner, t, TurretBaseModel.ModelId);
            }
            else if (t.IsScannerTower)
            {
                BuildingDestroyedStatsUpdate(owner, t, isLargeBomb);
                owner.Stats.ImmovableGroundTargetsDestroyed++;

                if (t.OwnerPlayer != null)
                {
                    t.OwnerPlayer.Stats.ImmovableGroundTargetsLost += 1;
                }

                DetourBase.Sc.ClearTileToWater(owner, t.BoardX, t.BoardY);
                t.GroundModelId = RubbleModel.ModelId;
                t.Cooldown = Tile.COOLDOWN_AFTER_BOMB;
                t.HasBeenHitThisCycle = true;
                SinkBuilding(owner, t, ScannerTowerModel.ModelId);
            }
            else if (t.IsDonutShop)
            {
                BuildingDestroyedStatsUpdate(owner, t, isLargeBomb);
                owner.Stats.ImmovableGroundTargetsDestroyed++;

                if (t.OwnerPlayer != null)
                {
                    t.OwnerPlayer.Stats.ImmovableGroundTargetsLost += 1;
                }

                DetourBase.Sc.ClearTileToWater(owner, t.BoardX, t.BoardY);
                t.GroundModelId = RubbleModel.ModelId;
                t.Cooldown = Tile.COOLDOWN_AFTER_BOMB;
                t.HasBeenHitThisCycle = true;
                SinkBuilding(owner, t, DonutShopModel.ModelId);
            }
            else if ((t.IsTunnel) && (isLargeBomb == true))
            {
                // Large bombs destroy a tunnel outright, whatever its shield, leaving an ownerless
                // mountain.
                DetourBase.Sc.ClearTileToWater(owner, t.BoardX, t.BoardY);
                owner.Stats.ImmovableGroundTargetsDestroyed++;

                if (t.OwnerPlayer != null)
                {
                    t.OwnerPlayer.Stats.ImmovableGroundTargetsLost += 1;
                }

                t.GroundModelId = MountainModel.ModelId;
                t.Cooldown = Tile.COOLDOWN_AFTER_BOMB;
                t.HasBeenHitThisCycle = true;
                t.Owner = Player.PlayerPositionType.None;
            }
            else if ((!isLargeBomb) && (t.IsUnderABridge))
            {
                // For a tile under a bridge that matched none of the branches above, the same
                // damage-then-sink rule applies to the bridge overhead, with stats counted when it
                // sinks.
                Tile tbridge = t.GetBridgeAbove;

                if ((!tbridge.HasBeenHitThisCycle) && (tbridge.IsBridgeUndamagedRaw))
                {
                    tbridge.GroundModelId = BridgeDamagedModel.ModelId;
                    tbridge.HasBeenHitThisCycle = true;
                }
                else
                {
                    Tile tt = tbridge.OtherEndOfBridge;

                    if (tt != null)
                    {
                        SinkBridge(owner, tbridge, tt);
                        owner.Stats.ImmovableGroundTargetsDestroyed++;

                        if (tt.OwnerPlayer != null)
                        {
                            tt.OwnerPlayer.Stats.ImmovableGroundTargetsLost += 1;
                        }

                        tt.Cooldown = Tile.COOLDOWN_AFTER_BOMB;
                    }
                }
            }

            // Reached only when the tile was neither skipped by the hit flag nor spared by turret
            // shield.
            owner.ClearFog(t);
        }

        /// <summary>
        /// Update player vehicle stats to reflect destroyed building.
        /// </summary>
        private static void BuildingDestroyedStatsUpdate(Player owner, Tile t, bool isLargeBomb)
        {
            // The owning player's loss is counted only when the tile has an owning position.
            // Turret kills are counted here for small bombs only, because DoLargeBombDamage
            // already counts them for large ones.
            if (t.Owner != Player.PlayerPositionType.None)
            {
                t.OwnerPlayer.Stats.BuildingsLost++;
            }

            if ((!isLargeBomb) && (t.IsAnyTurret))
            {
                owner.Stats.TurretsDestroyed += 1;
            }

            owner.Stats.BuildingsDestroyed += 1;
        }

        /// <summary>
        /// Place the mushroom cloud and its blast rings.
        /// </summary>
        public static void PlaceMushroomCloud(Player Owner, int bx, int by)
        {
            float scale = 2.0f;
            // The cloud rises 600 units (300 times scale 2) over 5 seconds, growing from 0.2 to
            // 2.4 and fading out.
            float height = 300 * scale;
            float scrollrowspersec = 0;

            // Outside survival the cloud and stem stay put. In survival they drift along Z by
            // ScrollRatePerSecond * 5 over their lifetime.
            if (DetourBase.Gm.IsSurvival)
            {
                scrollrowspersec = DetourBase.Sc.ScrollRatePerSecond;
            }

            Vector3 detonationLocaion = new Vector3(DetourBase.BoardToWorld(bx), Tile.DefaultSurfaceHeight, DetourBase.BoardToWorld(by));

            WaypointModel w = new WaypointModel(Owner, new Vector3(detonationLocaion.X, 0, detonationLocaion.Z), MushroomcloudModel.ModelId, Color.White);
            Owner.Vehicles.Add(w);
            w.EmpImmune = true;
            w.DontRemoveOnTileChange = true;
            w.RadialBlurEffect = true;
            w.FadeOutLight = true;
            
            Interp3D interpmushroom = new Interp3D(null);
            float duration = 5;
            interpmushroom.X = Interp.GetInstance(detonationLocaion.X, detonationLocaion.X, duration);
            interpmushroom.Y = Interp.GetInstance(detonationLocaion.Y, detonationLocaion.Y + height, duration);
            interpmushroom.Z = Interp.GetInstance(detonationLocaion.Z, detonationLocaion.Z + (scrollrowspersec * duration), duration);
            interpmushroom.ScaleX = Interp.GetInstance(0.1f * scale, 1.2f * scale, duration);
            interpmushroom.ScaleY = Interp.SafeNew(interpmushroom.ScaleX);
            interpmushroom.ScaleZ = Interp.SafeNew(interpmushroom.ScaleX);
            interpmushroom.Fade = Interp.GetInstance(1f, 0f, duration);
            w.Interps.Add(interpmushroom);

            {
                // The stem stays at ground height, widening from 1 to 2 and stretching vertically
                // from 0 to 4 over the same 5 seconds.
                WaypointModel wp = new WaypointModel(Owner, new Vector3(detonationLocaion.X, 0, detonationLocaion.Z), MushroomcloudStemModel.ModelId, Color.White);
                wp.FadeOutLight = true;
                wp.DontRemoveOnTileChange = true;
                wp.EmpImmune = true;
                Owner.Vehicles.Add(wp);
                Interp3D interp1 = new Interp3D(null);
                interp1.X = Interp.GetInstance(detonationLocaion.X, detonationLocaion.X, duration);
                interp1.Y = Interp.GetInstance(detonationLocaion.Y, detonationLocaion.Y, duration);
                interp1.Z = Interp.GetInstance(detonationLocaion.Z, detonationLocaion.Z + (scrollrowspersec * duration), duration);
                interp1.ScaleX = Interp.GetInstance(scale * 0.5f, scale, duration);
                interp1.ScaleY = Interp.GetInstance(0f, scale * 2, duration);
                interp1.ScaleZ = Interp.GetInstance(scale * 0.5f, scale, duration);
                interp1.Fade = Interp.GetInstance(1, 0, duration);

                wp.Interps.Add(interp1);
            }

            {
                // Two ripples over the blast: a slow one growing from 60 to 1200 over 4 seconds
                // and a quick one doing the same in 1 second, both dimmed to alpha 0.2.
                WaypointModel wp = DoBlastRing(Owner, 60, new Vector3(detonationLocaion.X, 0, detonationLocaion.Z), 4, EMPBombRippleModel.ModelId);
                wp.Alpha = 0.2f;
            }

            {
                WaypointModel wp = DoBlastRing(Owner, 60, new Vector3(detonationLocaion.X, 20, detonationLocaion.Z), 1, EMPBombRippleModel.ModelId);
                wp.Alpha = 0.2f;
            }
        }

        /// <summary>
        /// Subplant a model that has just been blown to pieces.
        /// </summary>
        public static void SinkBuilding(Player owner, Tile t, int modelId)
        {
            // The sinking copy starts at the default surface height over the tile, turned to the
            // tile's rotation.
            Vector3 locationWorld = t.LocationWorld;
            locationWorld.Y = Tile.DefaultSurfaceHeight;

            float scrollrowspersec = 0;

            if (DetourBase.Gm.IsSurvival)
            {
                scrollrowspersec = DetourBase.Sc.ScrollRatePerSecond;
            }

            WaypointModel w = new WaypointModel(owner, locationWorld, modelId, Color.White);
            w.EmpImmune = true;
            w.Rotation.Y = t.RotationRads;
            owner.Vehicles.Add(w);

            // Duration of a second interp. 
            float duration = 0.2f;
            // Starting pitch follows the last ending pitch, damped.
            float pitch0 = 0;
            // Ending pitch.
            float pitch1 = 0;
            float jitterscale = 0.1f;       // Really shouldn't adjust.
            // 16 segments of 0.2 seconds run 3.2 seconds in all. At 50 units per segment, the
            // model ends 800 units below the surface.
            int totalJitterSegments = 16;
            float subplantSpeed = 50;

            for (int i = 0; i < totalJitterSegments; i++)
            {
                Interp3D interp1 = new Interp3D(null);

                interp1.X = Interp.GetInstance(locationWorld.X, locationWorld.X, duration);
                // Segment i runs from 50 * i to 50 * (i + 1) below the start, so consecutive
                // segments meet without a jump.
                interp1.Y = Interp.GetInstance(locationWorld.Y - (subplantSpeed * i), locationWorld.Y - (subplantSpeed * (i + 1)), duration);
                interp1.Z = Interp.GetInstance(locationWorld.Z, locationWorld.Z + (scrollrowspersec * duration), duration);
                interp1.Pitch = Interp.GetInstance(pitch0, pitch1, duration);
                interp1.Yaw = Interp.GetInstance(t.RotationRads, t.RotationRads, duration, true);

                w.Interps.Add(interp1);

                // Pitch takes a random walk. Each segment ends at the previous end plus a random
                // amount in [-0.05, 0.05), and the next segment starts from 90% of that end.
                pitch0 = pitch1 * 0.9f;
                pitch1 = pitch1 + (float)(Detour.Rand.NextDouble() * jitterscale) - (jitterscale / 2.0f);
            }

            // Dust is placed once, after all the sink segments are queued.
            Communicator.PlaceRubbleDustForAllPlayersIf(t.BoardX, t.BoardY);
        }

        /// <summary>
        /// Destroy the bridge _and_ the midsection.
        /// </summary>
        public static void SinkBridge(Player owner, Tile t, Tile tt)
        {
            // Each end becomes rubble on water only if it was not already hit this cycle. A bridge
            // reached from both ends in one blast is therefore processed once per tile.
            if (!t.HasBeenHitThisCycle)
            {
                DetourBase.Sc.ClearTileToWater(owner, t.BoardX, t.BoardY);
                DetourBase.Sc.Board[t.BoardY][t.BoardX].GroundModelId = RubbleModel.ModelId;
                t.HasBeenHitThisCycle = true;
                Communicator.PlaceRubbleDustForAllPlayersIf(t.BoardX, t.BoardY);
            }

            if (!tt.HasBeenHitThisCycle)
            {
                DetourBase.Sc.ClearTileToWater(owner, tt.BoardX, tt.BoardY);
                DetourBase.Sc.Board[tt.BoardY][tt.BoardX].GroundModelId = RubbleModel.ModelId;
                tt.HasBeenHitThisCycle = true;
                Communicator.PlaceRubbleDustForAllPlayersIf(tt.BoardX, tt.BoardY);
            }

            // The middle section is the single tile at the integer average of the two ends: ends
            // at (4, 10) and (4, 12) give (4, 11). It is cleared unless it is already water or was
            // already hit.
            Tile ttest = DetourBase.Sc.Board[(tt.BoardY + t.BoardY) / 2][(tt.BoardX + t.BoardX) / 2];

            if ((!ttest.IsWater) && (!ttest.HasBeenHitThisCycle))
            {
                DetourBase.Sc.ClearTileToWater(owner, ttest.BoardX, ttest.BoardY);
                ttest.GroundModelId = RubbleModel.ModelId;
                ttest.HasBeenHitThisCycle = true;
                Communicator.PlaceRubbleDustForAllPlayersIf(ttest.BoardX, ttest.BoardY);
            }
        }
    }
}
