using System;
using PalmEngine;

using Detour.Graphics;
using Detour.GamePlay;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Detour.ScreenComponents;

using Detour.Achievements;
using Detour.Tutorial;

//=========================================================================//
// + Police : Represent a player's police car vehicle
//   Extends WaypointVehicle
//=========================================================================//

namespace Detour.GamePlay
{
    /// <summary>
    /// A police car bribed by one player. It pulls over trucks of whichever player is its Owner,
    /// and credits stats, achievements and fog reveal to Briber.
    /// </summary>
    public class Police : WaypointVehicle
    {
        /// <summary>
        /// Must be assigned before Update runs, because Update uses it without a null check. Owner
        /// can change in Repath, but Briber never does here.
        /// </summary>
        public Player Briber;
        //=====================================================================//
        // Police Constructor
        //=====================================================================//
        public Police(Player owner, Vector3 location,
                      int modelId, Color teamColor)
            : base(owner, location, modelId, owner.PositionColorColor)
        {
            EngineSoundCueName = "object_police";
            OwnerTint = Owner.PositionColorColor;
            TheScale = 0.5f; 
        }
        //=====================================================================//
        // Police Constructor - A boardX and BoardY version
        //=====================================================================//
        public Police(Player owner, Point boardLocation)
            : base(owner, DetourBase.BoardToWorld(boardLocation.X,
                                                  boardLocation.Y),
                   DetourModel.PoliceModel.ModelId, owner.PositionColorColor)
        {
            EngineSoundCueName = "object_police";
            OwnerTint = Owner.PositionColorColor;
            TheScale = 0.66f; 
        }
        
        //=====================================================================//
        // Police::update - Update our cop car position and other gameplay
        //                  involved with teh police car
        //=====================================================================//
        public override void Update()
        {
            // We are at a win screen!
            if (DetourBase.Gm.HasWinner)
                return;

            base.Update();

            // With no target side, or once flagged for removal, the car still moves through
            // base.Update but does no pulling over or rendering setup.
            if (Owner.PlayerTarget == Player.BoardSideType.None || NeedsRemoval)
            {
                return;
            }

            // Reveal the exit tile for the briber before leaving, since the reveal at the end of
            // Update is only for local human briber.
            if (DetourBase.Sc.IsOnBoardEdge(Owner.PlayerTarget, BoardX, BoardY) &&
                !IsDrivingOffBoard)
            {
                Briber.SetFogOfWar(DetourBase.Sc.Board[BoardY][BoardX]);
                MakeDriveOffBoard();
            }

            // See if our truck's left and right and try to stop and detain trucks
            for (int i = 0; i < Owner.Vehicles.Count; i++)
            {
                // Only trucks of the current Owner are checked. Repath switches Owner to the
                // player whose tile the car reaches.
                Vehicle vb = Owner.Vehicles[i];
                if (vb is Truck)
                {
                    Truck t = vb as Truck;
                    // Y must be within 40 units, and the squared distance under 40000 means within
                    // 200 units overall.
                    if (
                        // Check 1. The victim can't be the bribing player!
                        t.Owner.VirtualPosition != Briber.VirtualPosition &&

                        // Check 2. The victim can't be while are pulling someone over already (error!)
                        t.PulloverTime <= 0.0f &&
                        // Check 3. The victim must be to a sider!

                        // Your Y is close to my Y
                        Math.Abs(LocationWorld.Y - t.LocationWorld.Y) < 40 &&
                        // My X is close to your X
                        (LocationWorld - t.LocationWorld).LengthSquared() < 40000)
                                              
                    {
                        if (DetourBase.Gm.IsSurvival)
                        {
                           // A truck already pulled over has PulloverTime above zero, so it is not
                           // caught again until this runs out.
                           t.PulloverTime = 1.0f; // <- Tunned down time!
                        }
                        else
                        {
                          t.PulloverTime = 16.0f; // <- our stop time
                        }

                        // Stats are credited to the briber, not to Owner, who is the victim side
                        // here.
                        DetourBase.Gm.PlayGlobalSfxForOwner(t.Owner.PlayerPosition, "police_pullover");

                        // Tutorial trigger
                        if (Owner.IsAI)
                        {
                            Script.FireTrigger(Script.TriggerId.AITruckStoppedByPolice);
                        }

                        // Stat
                        Briber.Stats.TrucksStopped++;

                        // Achievement for Traffic Cop
                        if (AchievementMgr.Enabled &&
                            Briber.IsLocal &&
                            DetourBase.AMgr.IsMultiplayer &&
                            DetourBase.AMgr.IsNoAIPlayers)
                        {
                            // The lifetime count only grows in multiplayer games with no AI
                            // players, and only for a local briber. It is persisted at once.
                            Briber.TotalTrucksPulledoverForever++;
                            Briber.StoreGamerPrefs();
                        }
                    }
                }

            }

            // Check if there is a donut shop near you
            TimeFactor = 1.0f;

            // Scan a 5x5 block of tiles centred on the car, two tiles each way. Tiles off the
            // board are skipped.
            for (int dy = -2; dy <= 2; dy++)
            {
                for (int dx = -2; dx <= 2; dx++)
                {
                    Point p = new Point(BoardX + dx, BoardY + dy);
                    if (DetourBase.Sc.IsOnBoard(ref p))
                    {
                        Tile t = DetourBase.Sc.Board[p.Y][p.X];
                        if (t.IsDonutShop
                            && t.IsOwnedByVirtualOther(Owner.VirtualPosition))
                        {
                            // Any rival donut shop in range slows the car to 30% speed. The first
                            // one found ends the scan.
                            TimeFactor = 0.3f;
                            break;
                        }
                    }
                }
                // The inner break leaves only the dx loop, so this exits the dy loop as well.
                if (TimeFactor != 1.0f)
                    break;
            }

            CabDragState.Update(Interps.XYZ);
            Rotation = CabDragState.Angles;

            // XNA multiplies row vectors, so the steps apply left to right: scale, offset, cab
            // drag transform, then scroll translation.
            Matrix finalWorldRotation = Matrix.CreateScale(TheScale) *
                        Matrix.CreateTranslation(-50, 0, 0) *
                                CabDragState.Mat *
                                Matrix.CreateTranslation(0, 0, DetourBase.Sc.ScrollOffset);
            foreach (DetourAnimatedModel tempModel in TheModel)
            {
                tempModel.World = Matrix.Identity;

                tempModel.SetPartMatrix((int)PoliceModel.PoliceModelPart.Cab,
                                         ref finalWorldRotation);
                tempModel.SetPartMatrix((int)PoliceModel.PoliceModelPart.LightBar,
                                         ref finalWorldRotation);

                // The siren spins about its own Y axis at 6 radians per second. It is placed at
                // its mount point before the body transform, so it turns with the car.
                Matrix siren = Matrix.CreateRotationY((float)Detour.Gt.TotalGameTime.TotalSeconds * 6.00f) *
                              Matrix.CreateTranslation(+5.08f, 40.0f, 10.70f) *
                                finalWorldRotation;
                tempModel.SetPartMatrix((int)TruckModel.TruckModelPart.Siren, ref siren);
                tempModel.SetPartMatrix((int)TruckModel.TruckModelPart.Body,
                                         ref finalWorldRotation);
            }

            // Fog of war reveal!
            if (Briber.IsLocal && !Briber.IsAI)
            {
                Briber.SetFogOfWar(DetourBase.Sc.Board[BoardY][BoardX]);
            }
        }//end update


        //=====================================================================//
        // Police::repath - Create a new path for ourselves
        //=====================================================================//
        public override void Repath()
        {
            // Speed is reset on every repath, even when the early return below skips pathing.
            MoveTimePerTile = 0.40f;

            // Outside leader-box games no path is built, so the car keeps any waypoints it already
            // has.
            if (!(DetourBase.Gm.IsLeaderBox)) return;

            int x = BoardX;
            int y = BoardY;

            Tile destTile = DetourBase.Sc.Board[y][x];

            // Outside survival mode, reaching another player's tile hands the car to that player,
            // and their trucks become the ones checked.
            Player destOwner = DetourBase.Gm.FindPlayerByPosition(destTile.Owner);
            if (destOwner != null && !DetourBase.Gm.IsSurvival)
            {
                // Preset Owner to new persons!
                // If we're an AI opponent we need to search for new targets ont he other side
                // of the board.
                // 
                // Set destination to be the owners target tile, unless we 
                // need to go stop at a different place
                Owner = destOwner;
                // Standing on that player's factory tile retargets to the tile in front of the
                // factory.
                if (destOwner.FactoryTile.LocationBoard == LocationBoard)
                {
                    destTile = destOwner.FactoryInFrontTile;
                    x = destTile.BoardX;
                    y = destTile.BoardY;
                }
            }

            DetourBase.Sc.FindBestPathActual(Owner.PlayerPosition, x, y, 3, WayPoints);

            SetWaypointDuration();

            // Allow at least one tile's move time, plus a small margin, before the next repath.
            TimeToNextRepathMinimum = MoveTimePerTile + 0.01f;

            // if we can't get path to next, go home since we're going to be deleted
            if (WayPoints.Count == 0)
            {
                if (DetourBase.Sc.IsOnBoardEdge(Owner.PlayerTarget, BoardX, BoardY))
                {
                    MakeDriveOffBoard();
                }
                // Can't get to target? remove this road user since it'll be unreachable forever
                else if (TimeToRemoval > 10.0f)
                {
                    // Caps the countdown at 10 seconds, so an unreachable car goes away soon
                    // without lengthening a shorter countdown.
                    TimeToRemoval = 10.0f;
                }
                return;
            }

            WaypointMove();

            // A hidden car becomes visible and moving once it has a path.
            if (TheState == VehicleState.InGarage)
            {
                TheState = VehicleState.Moving;
            }
        }
    }
}
