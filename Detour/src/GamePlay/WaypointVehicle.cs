/*
 * Vehicles that move tile by tile by turning queued PathPoint waypoints into timed segments in
 * Interps. Update runs removal timers, handles EMP freezes and leader-box cleanup, and advances
 * Interps scaled by TimeFactor. Once the current segments finish and the repath throttle allows,
 * it asks for the next segment: through Repath on the leader box, otherwise by consuming a
 * waypoint truck-style. Truck-style moves first add a precomputed turn curve, rotated to the cab
 * heading, and then the straight leg into the next tile. The turn's duration also sets how long to
 * wait before the next repath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Detour.Graphics;
using Detour.Interp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Detour.GamePlay
{
    public class WaypointVehicle : Vehicle
    {
        /// <summary>
        /// Board tile of the waypoint most recently consumed by the truck-style move; the
        /// leader-box check in Update reads it to stop the vehicle when that tile is no longer
        /// passable.
        /// </summary>
        bool IsCurrentWaypointTargetBoardLocationValid = false;
        Point CurrentWaypointTargetBoardLocation;

        /// <summary>
        /// Zero means unset; otherwise Update flags removal once more than 7000 ms of game time
        /// have passed since this time.
        /// </summary>
        public double LastUpdateTimeMs;
        public bool IsDrivingOffBoard = false;

        public WaypointVehicle(Player owner, Vector3 location, int modelId, Color teamColor)
            : base(owner, location, modelId, teamColor)
        {
        }

        /// <summary>
        /// Queues one straight segment eight tiles along the owner's forward vector, taking eight
        /// tile times, and sets removal eight seconds away; IsDrivingOffBoard then stops repathing
        /// in Update and host corrections in TakeUpdate.
        /// </summary>
        public virtual void MakeDriveOffBoard()
        {
            Vector3 destination = this.LocationWorld + Owner.PlayerTargetProcessor.ForewardVector() * Scenario.TileSpacing * 8;
            Interps.Add(destination, 8 * MoveTimePerTile);
            this.TimeToRemoval = 8;
            IsDrivingOffBoard = true;
            if (this is Truck) { // Don't want force driveoffs to be broken
                Truck t = this as Truck;
                t.FlatTireTimer = 0;
                t.PulloverTime = 0;
            }
        }

        public override void Update()
        {
            // Stops all processing once the game has a winner.
            if (Gm.HasWinner)
            {
                return;
            }

            // Trucks in turret defense use the base Vehicle update instead of waypoint movement.
            if (Gm.IsTurretDefense && this is Truck)
            {
                base.Update();
                return;
            }
           
            if (LastUpdateTimeMs != 0)
            {
                if (Detour.Gt.TotalGameTime.TotalMilliseconds - LastUpdateTimeMs > 7000)
                {
                    this.NeedsRemoval = true;
                }
            }

            // The removal countdown runs before the EMP check, but removal is acted on only after
            // Interps.Update below, so a frozen vehicle is not removed until it can move again.
            TimeToRemoval -= DeltaT;

            // While the EMP timer stays positive, a vehicle without EMP immunity returns here and
            // skips sound, movement and matrix updates; 0.5 s at a DeltaT of 1/60 keeps it frozen
            // for about 30 frames, and the timer is clamped to 0 when it runs out.
            if (EMPTimer != 0)
            {
                EMPTimer -= DeltaT;
                if (EMPTimer < 0)
                {
                    EMPTimer = 0;
                }
                else if (EMPTimer > 0)
                {
                    if (!EmpImmune)
                    {
                        return;
                    }
                }
            }

            UpdateEngineSound();
            UpdateModelsList();

            // Vehicles of an abandoned owner still update sound and models but stop moving.
            if (Owner != null && Owner.isAbandoned)
            {
                return;
            }
            
            if (Gm.IsLeaderBox)
            {
                // Clean up disappearnig vehicles
                Tile tt = null;
                // If the tile being driven to is no longer passable roadway for the owner and is
                // not a factory, the waypoints and queued segments are dropped and a 0.01 s
                // stay-in-place segment is queued, so the vehicle stops where it is while Interps
                // still holds an entry.
                if (IsCurrentWaypointTargetBoardLocationValid)
                {
                    tt = Sc.Board[CurrentWaypointTargetBoardLocation.Y][CurrentWaypointTargetBoardLocation.X];
                }
                if ((tt != null) && (!tt.IsPassableRoadwayVirtual(Owner) && !tt.IsFactory))
                {
                    if (WayPoints != null)
                    {
                        WayPoints.Clear();
                    }
                    if (Interps != null)
                    {
                        Interps.Clear();
                        Interps.Add(new Interp3D(LocationWorld, LocationWorld, 0.01f));
                    }
                }

                // Outside survival mode, a truck standing on a tile that is not passable roadway,
                // a factory, or under a bridge is removed.
                Tile t = this.BoardTile;
                if (!Gm.IsSurvival && (this is Truck) && (t != null) && (!t.IsPassableRoadwayVirtual(Owner) && !t.IsFactory && !t.IsUnderABridge))
                {
                    SuggestRemoval();
                }
            }

            // TimeFactor scales how fast the queued segments play.
            Interps.Update(TimeFactor);
            if (TimeToRemoval <= 0)
            {
                SuggestRemoval();
                return;
            }

            Velocity = Interps.GetWorldVelocity();

            // Don't repath
            if (Owner.PlayerTarget == Player.BoardSideType.None || IsDrivingOffBoard)
            {
                return;
            }

            // The throttle is scaled by the same TimeFactor; AddTurnPoints sets it to the length
            // of the last turn.
            TimeToNextRepathMinimum -= DetourBase.DeltaT * TimeFactor;
            if (Interps.IsDone && TimeToNextRepathMinimum <= 0 && Sc.IsOnBoard(BoardX, BoardY))
            {
                // In survival mode a new segment also waits until the scenario reports more than
                // 0.3 s since its last segment.
                if (!Gm.IsSurvival || (Sc.secondsSinceLastSegment > 0.3f))
                {
                    if (Gm.IsLeaderBox)
                    {
                        this.Repath();
                    }
                    else
                    {
                        // Non-leader boxes consume the next waypoint directly, passing true for
                        // supressCommunication.
                        UpdatePositionAndRotationByWaypointsTruckStyle(true);
                    }
                }
            }
            // Position and model alpha follow the interpolation only while it reports a valid
            // value.
            if (Interps.IsValid)
            {
                LocationWorld = Interps.XYZ;
                foreach (DetourAnimatedModel tm in TheModel)
                {
                    tm.Alpha = Interps.Fade;
                }
            }

            // Applies the interpolation's transform to the models whenever any segment is queued.
            if (Interps != null && Interps.Count() > 0)
            {
                Matrix lclMatrix = Interps.Mat;
                SetMatricies(ref lclMatrix);
            }
        }

        public override string ToString()
        {
            return "WPV: " + ModelId;
        }

        public virtual void Repath()
        {
        }

        /// <summary>
        /// Pending board points; the truck-style move reads each point's Ticks as the time for that
        /// tile and removes the point once its segments are queued.
        /// </summary>
        public LinkedList<PathPoint> WayPoints = new LinkedList<PathPoint>();
        public InterpList Interps = new InterpList();
        /// <summary>
        /// Seconds per tile for queued segments; the truck-style move overwrites it from each
        /// waypoint's Ticks.
        /// </summary>
        public float MoveTimePerTile = 1.0f;

        /// <summary>
        /// The current drag state of the Cab.
        /// </summary>
        public DragState CabDragState = new DragState(20, Vector3.Zero);

        /// <summary>
        /// This is the minimum amount of time that must expire between repaths.
        /// It is used for put a time leash on how often things are repathed.
        /// </summary>
        public float TimeToNextRepathMinimum = 0.01f;

        /// <summary>
        /// Multiplier for both segment playback and the repath throttle; 1 is normal speed.
        /// </summary>
        public float TimeFactor = 1f;

        public void WaypointMove()
        {
            // Does nothing when no waypoints are left; trucks, sweepers and police use the
            // turn-aware move, and any other vehicle uses the simple one.
            if (WayPoints.Count == 0)
            {
                return;
            }

            if (this is Truck || this is Sweeper || this is Police)
            {
                UpdatePositionAndRotationByWaypointsTruckStyle(false);
            }
            else
            {
                UpdatePositionAndRotationByWaypoints();
            }
        }

        /// <summary>
        /// Assumes a waypoint exists and that both the current tile and the first waypoint are on
        /// the board. It targets 485 units above the tile, 20 more on a bridge. Crossing from one
        /// bridge end to the other adds points at one and two thirds of the way, raised 50, so the
        /// crossing takes three tile times. It always consumes one waypoint and returns true.
        /// </summary>
        public bool UpdatePositionAndRotationByWaypoints()
        {
            Tile curTile = Sc.Board[BoardY][BoardX];
            Tile nextTile = Sc.Board[WayPoints.First().Y][WayPoints.First().X];
            Vector3 nextTileLocation = nextTile.LocationWorld + new Vector3(0, 485, 0);
            if (nextTile.IsBridge)
            {
                nextTileLocation.Y += 20;
            }
            if (curTile.IsBridge)
            {
                Tile other = curTile.OtherEndOfBridge;
                if (other == nextTile)
                {
                    Interps.Add(new Vector3(0, 50, 0) + LocationWorld + (nextTileLocation - LocationWorld) / 3, MoveTimePerTile);
                    Interps.Add(new Vector3(0, 50, 0) + LocationWorld + (2 * (nextTileLocation - LocationWorld) / 3), MoveTimePerTile);
                }
            }
            Interps.Add(nextTileLocation, MoveTimePerTile);
            WayPoints.RemoveFirst();
            
            return true;
        }

        public bool UpdatePositionAndRotationByWaypointsTruckStyle(bool supressCommunication)
        {
            // Returns false, queueing and consuming nothing, when the vehicle or the next waypoint
            // is off the board or no waypoint is left.
            if (Sc.IsOffBoard(BoardX, BoardY) || WayPoints.Count == 0 || Sc.IsOffBoard(WayPoints.First().X, WayPoints.First().Y))
            {
                return false;
            }

            Tile curTile = Sc.Board[BoardY][BoardX];

            Tile nextTile = Sc.Board[WayPoints.First().Y][WayPoints.First().X];
            MoveTimePerTile = WayPoints.First().Ticks;

            // Also refuses a next tile that is not virtually owned by the owner, is row 0 in
            // segment mode, or is not a road, bridge, tunnel, garage addon or mine addon.
            if (!nextTile.IsVirtualOwnedBy(Owner) ||
                (Sc.IsSegmentMode && nextTile.BoardY == 0) ||
                (!nextTile.IsRoadway && !nextTile.IsBridge && !nextTile.IsTunnel && !nextTile.IsAddonGarage && !nextTile.IsAddonMine))
            {
                return false;
            }

            // Truck-style targets use the tile's surface height, plus the bridge height on
            // bridges.
            Vector3 nextTileLocation = nextTile.LocationWorld + new Vector3(0, Tile.DefaultSurfaceHeight, 0);
            if (nextTile.IsBridge)
            {
                nextTileLocation.Y += Tile.DefaultBridgeHeight;
            }

            if (curTile.IsBridge)   // Bridges are 45 degrees
            {
                Tile other = curTile.OtherEndOfBridge;
                if (other == nextTile)
                {
                    Interps.Add(new Vector3(0, 50, 0) + LocationWorld + (nextTileLocation - LocationWorld) / 3, MoveTimePerTile);
                    Interps.Add(new Vector3(0, 50, 0) + LocationWorld + (2 * (nextTileLocation - LocationWorld) / 3), MoveTimePerTile);
                }
                Interps.Add(nextTileLocation, MoveTimePerTile);
            }
            else
            { // Roadways are either 0(NORTH), 90(EAST), 180(SOUTH) or 270(WEST) degrees
                // The heading is snapped to a quadrant and matched against the dominant axis of
                // travel; for +X travel ZERO adds no turn, NINETY the right-turn table, TWOSEVENTY
                // the left and ONEEIGHTY the turn-around, and the other three directions follow
                // the same pattern.
                float a = Tile.ForceRotationToNearestQuadrant(CabDragState.Angles.Y);
                float b = 0, hop = 0;

                float dx = nextTileLocation.X - LocationWorld.X;
                float dz = nextTileLocation.Z - LocationWorld.Z;

                if (Math.Abs(dx) > Math.Abs(dz))
                {
                    if (dx > 0)
                    {
                        if (a == Tile.NINETY)
                        {
                            b = AddTurnPoints(LocationWorld, a, RightTurnRelativePathPoints, MoveTimePerTile);
                        }
                        else if (a == Tile.TWOSEVENTY)
                        {
                            b = AddTurnPoints(LocationWorld, a, LeftTurnRelativePathPoints, MoveTimePerTile);
                        }
                        else if (a == Tile.ONEEIGHTY)
                        {
                            b = AddTurnPoints(LocationWorld, a, TurnAroundRelativePathPoints, MoveTimePerTile);
                        }

                        // Only when no turn was queued and nothing else is pending, a 0.001 s
                        // point at the current location starts the straight leg.
                        if (Interps.Count() == 0)
                        {
                            Interps.Add(LocationWorld + new Vector3(-hop, 0, 000), 0.001f);
                        }                        
                        // The straight leg gets what is left of the tile time after the turn. For
                        // example, MoveTimePerTile 1 with a turn taking 0.6 leaves 0.4; a turn that
                        // takes all of it leaves a near-instant step.
                        Interps.Add(nextTileLocation + new Vector3(-hop, 0, 000), Math.Max(MoveTimePerTile - b, 0.001f));
                    }
                    else
                    {
                        if (a == Tile.TWOSEVENTY)
                        {
                            b = AddTurnPoints(LocationWorld, a, RightTurnRelativePathPoints, MoveTimePerTile);
                        }
                        else if (a == Tile.NINETY)
                        {
                            b = AddTurnPoints(LocationWorld, a, LeftTurnRelativePathPoints, MoveTimePerTile);
                        }
                        else if (a == Tile.ZERO)
                        {
                            b = AddTurnPoints(LocationWorld, a, TurnAroundRelativePathPoints, MoveTimePerTile);
                        }

                        if (Interps.Count() == 0)
                        {
                            Interps.Add(LocationWorld + new Vector3(-hop, 0, 000), 0.001f);
                        }
                        Interps.Add(nextTileLocation + new Vector3(hop, 0, 000), Math.Max(MoveTimePerTile - b, 0.001f));
                    }
                }
                else
                {
                    if (dz > 0)
                    {
                        if (a == Tile.ZERO)
                        {
                            b = AddTurnPoints(LocationWorld, a, RightTurnRelativePathPoints, MoveTimePerTile);
                        }
                        else if (a == Tile.ONEEIGHTY)
                        {
                            b = AddTurnPoints(LocationWorld, a, LeftTurnRelativePathPoints, MoveTimePerTile);
                        }
                        else if (a == Tile.NINETY)
                        {
                            b = AddTurnPoints(LocationWorld, a, TurnAroundRelativePathPoints, MoveTimePerTile);
                        }
                        
                        if (Interps.Count() == 0)
                        {
                            Interps.Add(LocationWorld + new Vector3(-hop, 0, 000), 0.001f);
                        }
                        Interps.Add(nextTileLocation + new Vector3(000, 0, -hop), Math.Max(MoveTimePerTile - b, 0.001f));
                    }
                    else
                    {
                        if (a == Tile.ONEEIGHTY)
                        {
                            b = AddTurnPoints(LocationWorld, a, RightTurnRelativePathPoints, MoveTimePerTile);
                        }
                        else if (a == Tile.ZERO)
                        {
                            b = AddTurnPoints(LocationWorld, a, LeftTurnRelativePathPoints, MoveTimePerTile);
                        }
                        else if (a == Tile.TWOSEVENTY)
                        {
                            b = AddTurnPoints(LocationWorld, a, TurnAroundRelativePathPoints, MoveTimePerTile);
                        }

                        if (Interps.Count() == 0)
                        {
                            Interps.Add(LocationWorld + new Vector3(-hop, 0, 000), 0.001f);
                        }
                        Interps.Add(nextTileLocation + new Vector3(000, 0, hop), Math.Max(MoveTimePerTile - b, 0.001f));
                    }
                }
            }

            // Records the tile being driven to before consuming its waypoint, for the passability
            // check in Update.
            if (WayPoints.Count().CompareTo(1) >= 0)
            {
                IsCurrentWaypointTargetBoardLocationValid = true;
                CurrentWaypointTargetBoardLocation = WayPoints.First().Pt;
            }
            else
            {
                IsCurrentWaypointTargetBoardLocationValid = false;
            }
            WayPoints.RemoveFirst();
            return true;
        }

        /// <summary>
        /// Turn curves stored as offsets from the turn's start: X and Y become world X and Z before
        /// rotation by the heading, and Ticks is each step's time. The right turn totals 0.7 s, the
        /// left mirrors it with Y negated, and the turn-around totals 0.54 s.
        /// </summary>
        public static List<PathPoint> RightTurnRelativePathPoints;
        public static List<PathPoint> LeftTurnRelativePathPoints;
        public static List<PathPoint> TurnAroundRelativePathPoints;

        static WaypointVehicle()
        {
            RightTurnRelativePathPoints = new List<PathPoint>(8);
            LeftTurnRelativePathPoints = new List<PathPoint>(8);

            TurnAroundRelativePathPoints = new List<PathPoint>(8);

            RightTurnRelativePathPoints.Add(new PathPoint(20, 0, 0.2f));
            RightTurnRelativePathPoints.Add(new PathPoint(24, 0, 0.1f));
            RightTurnRelativePathPoints.Add(new PathPoint(28, 30, 0.1f));
            RightTurnRelativePathPoints.Add(new PathPoint(22, 50, 0.1f));
            RightTurnRelativePathPoints.Add(new PathPoint(18, 80, 0.1f));
            RightTurnRelativePathPoints.Add(new PathPoint(10, 120, 0.1f));

            LeftTurnRelativePathPoints.Add(new PathPoint(20, 0, 0.2f));
            LeftTurnRelativePathPoints.Add(new PathPoint(24, 0, 0.1f));
            LeftTurnRelativePathPoints.Add(new PathPoint(28, -30, 0.1f));
            LeftTurnRelativePathPoints.Add(new PathPoint(22, -50, 0.1f));
            LeftTurnRelativePathPoints.Add(new PathPoint(18, -80, 0.1f));
            LeftTurnRelativePathPoints.Add(new PathPoint(10, -120, 0.1f));

            TurnAroundRelativePathPoints.Add(new PathPoint(20, 10, 0.1f));
            TurnAroundRelativePathPoints.Add(new PathPoint(40, 10, 0.1f));
            TurnAroundRelativePathPoints.Add(new PathPoint(50, 0, 0.08f));
            TurnAroundRelativePathPoints.Add(new PathPoint(40, -10, 0.08f));
            TurnAroundRelativePathPoints.Add(new PathPoint(20, -10, 0.05f));
            TurnAroundRelativePathPoints.Add(new PathPoint(-10, -10, 0.05f));
            TurnAroundRelativePathPoints.Add(new PathPoint(-40, -2, 0.05f));
            TurnAroundRelativePathPoints.Add(new PathPoint(-70, 0, 0.03f));
        }

        /// <summary>
        /// Scales all step times by one ratio so the whole turn fits in timeLimit. A 0.7 s right
        /// turn with a 0.5 s tile time gets ratio 0.5/0.7, lasts 0.5 s, and leaves the 0.001 s
        /// minimum for the straight leg. A 1 s tile time keeps the turn at 0.7 s and leaves 0.3 s.
        /// The total is also stored as TimeToNextRepathMinimum.
        /// </summary>
        private float AddTurnPoints(Vector3 location, float startHeading, List<PathPoint> pts, float timeLimit)
        {
            float sum = 0;
            int ctr;
            for (ctr = 0; ctr < pts.Count; ctr++)
            {
                sum += pts[ctr].Ticks;
            }
            float ratio = 1;
            if (sum > timeLimit)
            {
                ratio = timeLimit / sum;
            }
            float length = 0;
            for (int i = 0; i < pts.Count; i++)
            {
                length += (AddRelativeMovePoint(location, startHeading, pts[i], ratio));
            }
            TimeToNextRepathMinimum = length;
            return length;
        }

        /// <summary>
        /// Each offset is rotated about the Y axis by the start heading and added to the same start
        /// location, so the points are not chained; returns the scaled step time.
        /// </summary>
        public float AddRelativeMovePoint(Vector3 location, float startHeading, PathPoint p, float ratio)
        {
            Vector3 pt = new Vector3(p.X, 0, p.Y);
            pt = Vector3.Transform(pt, Matrix.CreateRotationY(startHeading));
            Interps.Add(location + pt, p.Ticks * ratio);
            return p.Ticks * ratio;
        }

        public bool IsOnBridge()
        {
            return LocationWorld.Y > 525;   // If midway between water and bridges we are on the bridge
        }

        /// <summary>
        /// Copies the current MoveTimePerTile into every pending waypoint, which the truck-style
        /// move then reads back as the per-tile time.
        /// </summary>
        internal void SetWaypointDuration()
        {
            foreach (PathPoint pp in WayPoints)
            {
                pp.Ticks = MoveTimePerTile;
            }
        }

        /// <summary>
        /// Replaces all queued motion with a 0.25 s glide to the host's position, unless the
        /// vehicle is already there, driving off board, exploding or marked for removal.
        /// </summary>
        internal void TakeUpdate(int rowsScrolled, Vector3 hostWorld)
        {
            if (LocationWorld != hostWorld && !IsDrivingOffBoard && !IsExploding && !NeedsRemoval)
            {
                Interps.Clear();
                Interps.Add(new Interp3D(LocationWorld, hostWorld, 0.25f));
            }
        }

        /// <summary>
        /// Shifts the vehicle, its queued segments and drag state for the board scroll, then
        /// repaths from the new position.
        /// </summary>
        public override void Scroll()
        {
            base.Scroll();
            Interps.Scroll();
            CabDragState.Scroll();
            Repath();
        }
    }
}
