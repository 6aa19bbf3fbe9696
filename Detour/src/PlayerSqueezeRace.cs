/*
 * Builds and tears down this player's in-world markers, places HUD odometers and score lines, sets
 * the camera, maps the mouse onto the board, and draws both the 3D board view and the 2D HUD.
 * Mouse picking intersects a ray from the near to the far plane with the board plane at world
 * height 500, and MouseToBoard turns that point into clamped tile indices.
 * DrawGameBoardPerspectiveView renders the scene, then clears depth and draws the bobbing pointer
 * cone on top. DrawHUD draws inside one BeginDrawDefault/EndDrawDefault pair. BrakeSustainSeconds
 * is advanced by UpdateBrakeIconState and read by DrawBrakeIconIf to choose the brake icon stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using PalmEngine;
using PalmEngine.Rendering;
using Detour.Sfx;
using Detour.GamePlay;
using Detour.Screens;
using Detour.ScreenComponents;
using Detour.Graphics;
using static Detour.Graphics.DetourModel;

namespace Detour
{
    /// <summary>
    /// Wrapper for everything a player needs. Basic information such as its position in the game, team, color, etc...
    /// plus its vehicles and everything else. Each player gets 8 vehicles now.
    /// </summary>
    public partial class Player : DetourBase, LoadStoreI, SfxListener
    {
        /// <summary>
        /// Rebuilds PlanerTrackers from scratch, so it can be called again whenever factories
        /// change. Turret defense ends with an empty list. Every other player with a factory gets
        /// six markers tracing a U-shaped outline around their factory tile, and the shape is
        /// mirrored according to that player's target side.
        /// </summary>
        private void SetupNoBuildPlanarTextureTrackers()
        {
            // Old trackers are disposed before the list is cleared, so a rebuild does not leave
            // the previous markers alive.
            foreach (PlanarTextureTracker planer in PlanerTrackers)
                planer.Dispose();
            PlanerTrackers.Clear();

            if (Gm.IsTurretDefense)
                return;

            // One list is reused for every player and emptied before each player's outline is
            // built.
            List<Point> points = new List<Point>();
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player play = Gm.Players[i];
                // Players without a factory tile are skipped, as is any player whose
                // VirtualPosition equals this player's, including this player.
                if (play.FactoryTile != null && play.VirtualPosition != VirtualPosition)
                {
                    Tile tile = play.FactoryTile;
                    points.Clear();
                    // Example for North with the factory tile at (10,5): (9,5), (9,4), (10,4),
                    // (11,4), (12,4), (12,5). This is a U over columns 9 to 12 that opens onto row
                    // 5. South is the same shape turned half a turn about the tile: (11,5),
                    // (11,6), (10,6), (9,6), (8,6), (8,5).
                    if (play.PlayerTarget == BoardSideType.North)
                    {
                        points.Add(new Point(tile.BoardX - 1, tile.BoardY));
                        points.Add(new Point(tile.BoardX - 1, tile.BoardY - 1));
                        points.Add(new Point(tile.BoardX, tile.BoardY - 1));
                        points.Add(new Point(tile.BoardX + 1, tile.BoardY - 1));
                        points.Add(new Point(tile.BoardX + 2, tile.BoardY - 1));
                        points.Add(new Point(tile.BoardX + 2, tile.BoardY));
                    }
                    else if (play.PlayerTarget == BoardSideType.South)
                    {
                        points.Add(new Point(tile.BoardX + 1, tile.BoardY));
                        points.Add(new Point(tile.BoardX + 1, tile.BoardY + 1));
                        points.Add(new Point(tile.BoardX, tile.BoardY + 1));
                        points.Add(new Point(tile.BoardX - 1, tile.BoardY + 1));
                        points.Add(new Point(tile.BoardX - 2, tile.BoardY + 1));
                        points.Add(new Point(tile.BoardX - 2, tile.BoardY));
                    }
                    else if (play.PlayerTarget == BoardSideType.West)
                    {
                        points.Add(new Point(tile.BoardX, tile.BoardY - 2));
                        points.Add(new Point(tile.BoardX - 1, tile.BoardY - 2));
                        points.Add(new Point(tile.BoardX - 1, tile.BoardY - 1));
                        points.Add(new Point(tile.BoardX - 1, tile.BoardY));
                        points.Add(new Point(tile.BoardX - 1, tile.BoardY + 1));
                        points.Add(new Point(tile.BoardX, tile.BoardY + 1));
                    }
                    else if (play.PlayerTarget == BoardSideType.East)
                    {
                        points.Add(new Point(tile.BoardX, tile.BoardY + 2));
                        points.Add(new Point(tile.BoardX + 1, tile.BoardY + 2));
                        points.Add(new Point(tile.BoardX + 1, tile.BoardY + 1));
                        points.Add(new Point(tile.BoardX + 1, tile.BoardY));
                        points.Add(new Point(tile.BoardX + 1, tile.BoardY - 1));
                        points.Add(new Point(tile.BoardX, tile.BoardY - 1));
                    }
                    // Outline points that fall off the board near an edge are dropped, so a
                    // factory near a border gets fewer than six markers. Both positions are lifted
                    // 500 units, the board plane height that MouseToWorld also uses. The factory
                    // tile's position is passed as the second point.
                    foreach (Point point in points)
                        if (Sc.IsOnBoard(point.X, point.Y))
                            PlanerTrackers.Add(new PlanarTextureTracker(this, NoBuildZoneModel.ModelId, Sc.Board[point.Y][point.X].LocationWorld + new Vector3(0f, 500f, 0f),
                                tile.LocationWorld + new Vector3(0f, 500f, 0f), 256f));
                }

            }

        }


        /// <summary>
        /// Creates the arrow only when none exists, so repeated calls leave one arrow.
        /// FactoryInFrontTile must be set, because its LocationWorld is read directly. The arrow
        /// sits 600 units above that tile and 120 units further along the forward vector. It moves
        /// along that same forward vector, is turned by the rotation toward the target side plus
        /// Tile.TWOSEVENTY, and is tinted with the player's color.
        /// </summary>
        public void GoArrowOn()
        {
            if (GoArrowTracker == null)
            {
                Tile tile = null;
                tile = FactoryInFrontTile;
                GoArrowTracker = new PlanarTextureTracker(this, GoArrowModel.ModelId, tile.LocationWorld + new Vector3(0f, 600f, 0f) + PlayerTargetProcessor.ForewardVector()*120f,256f);
                GoArrowTracker.FarDist = 100001f;
                GoArrowTracker.NearDist = 100000f;
                GoArrowTracker.MovementScale = 80f;
                GoArrowTracker.MovementVector = PlayerTargetProcessor.ForewardVector();
                GoArrowTracker.Rotation = PlayerTargetProcessor.RotationTowardTargetSide() + Tile.TWOSEVENTY;
                GoArrowTracker.MovementRate = 1.6f;
                GoArrowTracker.AlphaMax = 0.6f;
                GoArrowTracker.Tint = this.PositionColorColor;
            }
        }

        /// <summary>
        /// Disposes the arrow and clears the reference so a later GoArrowOn builds a fresh one.
        /// When no arrow exists the call does nothing.
        /// </summary>
        public void GoArrowOff()
        {
            if (GoArrowTracker != null)
            {
                GoArrowTracker.Dispose();
                GoArrowTracker = null;
            }
        }


        /// <summary>
        /// Odos is indexed by player index, so it must hold at least Gm.Players.Count slots. Every
        /// slot is nulled first so entries left from an earlier, larger player list do not survive.
        /// In team games only team representatives get an odometer. Gm.Players[0] must exist,
        /// because the scenario and turret defense odometers are placed from its line.
        /// </summary>
        private void SetupOdos()
        {
            // Tracks the lowest score line Y placed so far. The scenario timer goes 80 pixels
            // below it.
            int ypos = 0;
            for (int i = 0; i < Odos.Length; i++)
                Odos[i] = null;

            for (int i = 0; i < Gm.Players.Count; i++)
            {
                if (Gm.Players[i] != null)
                {
                    if (!Gm.IsTeam || Gm.Players[i].IsTeamRep)
                    {
                        Odos[i] = new OdometerDiplay(new Point(this.PlayerScoreLineX(Gm.Players[i]), this.PlayerScoreLineY(Gm.Players[i])), 3, 9, this.PlayerScoreLineScale(Gm.Players[i]), false);
                        Odos[i].PlayerHandle = Gm.Players[i];
                        if (this.PlayerScoreLineY(Gm.Players[i]) > ypos)
                            ypos = this.PlayerScoreLineY(Gm.Players[i]);
                    }
                    else
                        Odos[i] = null;
                }
                else
                    Odos[i] = null;
            }

            ScenarioTimerOdo = new OdometerDiplay(new Point(PlayerScoreLineX(Gm.Players[0]), ypos + 80), 4, 5999, 0.33f, true);
            ScenarioTimerOdo.IsClockFormat = true;
            // The turret defense readouts stack below the first player's line. Round is at +90,
            // wave at +152 and enemies at +214, and the timer is at +75+62+62+124 = +323.
            TurretDefenseRoundOdo = new OdometerDiplay(new Point(PlayerScoreLineX(Gm.Players[0]), PlayerScoreLineY(Gm.Players[0]) + 90), 3, 0, 0.33f, false);
            TurretDefenseWaveOdo = new OdometerDiplay(new Point(PlayerScoreLineX(Gm.Players[0]), PlayerScoreLineY(Gm.Players[0]) + 90 + 62), 3, 0, 0.33f, false);
            TurretDefenseEnemiesOdo = new OdometerDiplay(new Point(PlayerScoreLineX(Gm.Players[0]), PlayerScoreLineY(Gm.Players[0]) + 90 + 62 + 62), 3, 0, 0.33f, false);
            TurretDefenseTimerOdo = new OdometerDiplay(new Point(PlayerScoreLineX(Gm.Players[0]), PlayerScoreLineY(Gm.Players[0]) + 75 + 62 + 62 + 124), 2, 0, 0.33f, false);
        }

        /// <summary>
        /// The local player's line is drawn at 0.55 scale and every other line at 0.44. These are
        /// the same factors PlayerScoreLineY uses to space the lines.
        /// </summary>
        private float PlayerScoreLineScale(Player p)
        {
            if (p == this)
                return 0.55f;
            else
                return 0.44f;
        }
        /// <summary>
        /// X does not depend on p. Every line shares one column, 90 pixels in from the current
        /// screen's right edge, passed through Adjust80PercentRight.
        /// </summary>
        private int PlayerScoreLineX(Player p)
        {
            return Gm.Adjust80PercentRight(Gm.CurrentScreen.AbsoluteRect.Right - 90);
        }


        /// <summary>
        /// The local player's line sits at the viewport top plus 150. Any other player's line sits
        /// below one full-scale slot of 0.55*170 = 93.5 pixels, plus 0.44*170 = 74.8 pixels for
        /// each earlier listed player other than this one that gets its own line. In free-for-all
        /// every such player counts; otherwise only primary-color players count.
        /// </summary>
        private int PlayerScoreLineY(Player p)
        {
            float FirstScale = 0.55f;
            float AnotherScale = 0.44f;

            int usepxls = 170;
            int start = Gm.GraphicsDevice.Viewport.Y + 150;
  
            if (p == this)
                return start;

            int plus = 0;
            // Example with viewport Y = 0 and two counted players ahead of p: 150 + (int)(93.5 +
            // 149.6) = 150 + 243 = 393. If p is not in the list, the loop runs to the end and
            // counts every qualifying player.
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                if (Gm.Players[i] == p)
                    break;
                if (Gm.Players[i] != this)
                    if (Gm.GameType == Detour.GameTypeType.FreeForAll || Gm.Players[i].IsPrimaryColor)
                        plus++;
            }

            return start + (int)(FirstScale * usepxls + (plus * usepxls * AnotherScale));

 
        }

        /// <summary>
        /// Scans every board tile on each call, so the cost grows with width times height. It
        /// counts tiles holding any turret whose Owner is this PlayerPosition.
        /// </summary>
        private int ScanForOwnerTurrets()
        {
            int count = 0;

            for (int y = 0; y < Sc.HeightInTiles; y++)
                for (int x = 0; x < Sc.WidthInTiles; x++)
                    if (Sc.Board[y][x].IsAnyTurret && Sc.Board[y][x].Owner == PlayerPosition)
                        count++;

            return count;
        }

        /// <summary>
        /// Orientation must be set before SetViewPoint, because the camera offset uses
        /// PlayerTargetProcessor's backwards vector.
        /// </summary>
        public void SetupGameStartViewPosition(bool doStartZoom)
        {
            SetupOrientation(PlayerTarget);
            // ViewDistance is interpolated from DefaultHeight out of 10. For example,
            // DefaultHeight 5 puts it halfway between MinViewDistance and MaxViewDistance.
            ViewDistance = MinViewDistance + (MaxViewDistance - MinViewDistance) * Gm.DefaultHeight / 10f;
            SetViewPoint();


            Vector3 toReachPosition = PlayerTargetProcessor.TargetSideCenter();



            // The start zoom flies from the target side's center. In survival it heads to the
            // first Truck among the vehicles and is skipped when there is none; otherwise it heads
            // to LookAtPoint.
            if (doStartZoom)
            {
                if (Gm.IsSurvival)
                {
                    Truck truck = null;
                    foreach (Vehicle v in Vehicles)
                    {
                        if (v is Truck)
                        {
                            truck = v as Truck;
                            break;
                        }
                    }
                    if (truck != null)
                        StartViewPointZoom(toReachPosition, truck.LocationWorld, 1000f, ViewDistance, 3f);
                }
                else
                    StartViewPointZoom(toReachPosition, LookAtPoint, 1000f, ViewDistance, 3f);
            }
            
        }

        public void SetViewPoint()
        {
            SetViewPoint(false);
        }

        /// <summary>
        /// Clipping limits are recalculated before ClipPosition so the look point is clamped
        /// against current bounds. The tilt angle is interpolated by how far ViewDistance lies
        /// between its min and max. The camera is then placed behind LookAtPoint by
        /// ViewDistance*sqrt(cos angle) and raised by ViewDistance*sin angle. For angles between 0
        /// and 90 degrees, sqrt(cos) is at least cos, so the horizontal offset exceeds a plain
        /// polar placement.
        /// </summary>
        public void SetViewPoint(bool allowHigher)
        {
            RecalcViewMovementClippingValues();
            ClipPosition(allowHigher);
            float zero_one = (this.ViewDistance - MinViewDistance) / (MaxViewDistance - MinViewDistance);
            float angle = ViewTiltAngleMin + (ViewTiltAngleMax - ViewTiltAngleMin) * zero_one;
            ViewPoint = LookAtPoint + (PlayerTargetProcessor.BackwardsVector() * ViewDistance * (float)Math.Sqrt(Math.Cos(angle)))
                        + (Vector3.Up * ViewDistance * (float)Math.Sin(angle));
            UpdateCameraPosition();

            // Without live mouse steering (AI, gamepad, or an ignored mouse), the pointer cone
            // follows the look point instead.
            if (IsAI || UseMouse == false || IgnoreMouse)
                SynchConeToLookAtPoint();

        }

   
        /// <summary>
        /// Resets per-game state so the player can enter another game. It clears particles, hides
        /// the scan wave, returns the wrapper substate to Playing, zeroes engine level, coins and
        /// scan timer, and removes every vehicle.
        /// </summary>
        public void GameEnded()
        {
            PalmEngine.Particles.ParticleEffect.ClearParticles();
            ScanWave.Instance.Visible = false;
            GameWrapperClient.Singelton.SubState = GameWrapper.GamesSubStateType.Playing;

            Stats.TruckEngineLevel = 0;
            Coins = 0;
            ScanTimer = 0f;

            RemoveAllVehicles();
            this.isLostChallenge = false;


            // Tinker with our vibration for good feelings
            RumbleOff();
            GoArrowOff();
            // Vibration is zeroed directly only when a gamepad is in use.
            if (!NoGamePad)
                GamePad.SetVibration(PlayerControllerIndex, 0f, 0f);
        }


    

        /// <summary>
        /// Vehicles are removed from the front one at a time, and each gets PreRemoval while it is
        /// still in the list. TheGamer is disposed afterwards when present.
        /// </summary>
        public void Dispose()
        {
            while (Vehicles.Count > 0)
            {
                Vehicles[0].PreRemoval();
                this.Vehicles.RemoveAt(0);
            }

            if (TheGamer != null)
                TheGamer.Dispose();
        }



        /// <summary>
        /// This takes the players mouse and makes it a 3D world position. 
        /// </summary>
        /// <returns></returns>
        public Vector3 MouseToWorld()
        {
            // Adjust the mouse if its too big for the virtual world
            int pixelX = DrawContext.PixelsToVirtualX(Gm.CurrentMouseState.X);
            int pixelY = DrawContext.PixelsToVirtualY(Gm.CurrentMouseState.Y);
            if (pixelX < 0)
                pixelX = 0;
            else if (pixelX >= Gm.ScreenRect.Width)
                pixelX = Gm.ScreenRect.Width - 1;
            if (pixelY < 0) pixelY = 0;
            else if (pixelY >= Gm.ScreenRect.Height)
                pixelY = Gm.ScreenRect.Height - 1;

            // Unprojecting the mouse at depth 0 and depth 1 gives the near and far plane points
            // under the cursor, which define the pick ray.
            Viewport vp = Gm.GraphicsDevice.Viewport;

            Vector3 nearPoint = vp.Unproject(new Vector3(Gm.CurrentMouseState.X, Gm.CurrentMouseState.Y, 0),
                camera.Projection, camera.View, Matrix.Identity);

            Vector3 farPoint = Gm.GraphicsDevice.Viewport.Unproject(new Vector3(Gm.CurrentMouseState.X,
                   Gm.CurrentMouseState.Y, 1.0f), camera.Projection, camera.View, Matrix.Identity);

            float ydiff = farPoint.Y - nearPoint.Y;
            float ynear = 500f - nearPoint.Y; // position of the board is world position 500
            // This is the fraction along the near-to-far segment where Y reaches 500. For example,
            // near Y = 3000 and far Y = -7000 give ydiff = -10000, ynear = -2500 and multiplier
            // 0.25.
            float multiplier = ynear / ydiff;

            // nearPoint plus the difference between the far and near weighted to where we want to go.
            Vector3 point = nearPoint + ((farPoint - nearPoint) * multiplier);

            return point;
        }


        /// <summary>
        /// Repeats MouseToWorld's ray and plane intersection from the current mouse position
        /// without the clamping step. It returns the board-plane point under the cursor.
        /// </summary>
        public Vector3 CenterConeOnScreen()
        {
            Vector3 nearPoint = Gm.GraphicsDevice.Viewport.Unproject(new Vector3(Gm.CurrentMouseState.X, Gm.CurrentMouseState.Y, 0),
                camera.Projection, camera.View, Matrix.Identity);

            Vector3 farPoint = Gm.GraphicsDevice.Viewport.Unproject(new Vector3(Gm.CurrentMouseState.X,
                   Gm.CurrentMouseState.Y, 1.0f), camera.Projection, camera.View, Matrix.Identity);

            float ydiff = farPoint.Y - nearPoint.Y;
            float ynear = 500f - nearPoint.Y; // position of the board is world position 500
            float multiplier = ynear / ydiff;

            // nearPoint plus the difference between the far and near weighted to where we want to go.
            Vector3 point = nearPoint + ((farPoint - nearPoint) * multiplier);

            return point;
        }


        public Point MouseToBoard()
        {
            Vector3 world = MouseToWorld();
            // Adding 128 before dividing by TileSpacing shifts the tile boundaries by 128 world
            // units. The int cast truncates toward zero, and the clamps below force any result
            // into a valid board index.
            int boardx = (int)((world.X + 128f) / Scenario.TileSpacing);
            int boardy = (int)((world.Z + 128f) / Scenario.TileSpacing);

            if (boardx < 0) boardx = 0;
            else if (boardx >= Sc.WidthInTiles)
                boardx = Sc.WidthInTiles - 1;

            if (boardy < 0) boardy = 0;
            else if (boardy >= Sc.HeightInTiles)
                boardy = Sc.HeightInTiles - 1;

            return new Point(boardx, boardy);
        }



        public void DrawGameBoardPerspectiveView()
        {
            // Remote and AI players have no local screen, so nothing is rendered for them.
            if (IsRemote || IsAI == true)
                return;

            if (lightingShader == null)
                lightingShader = Shader.GetShader<LightingShader>();

            Point focus = new Point(-1, -1);

            // When there are no tile trackers or the focused tile is foggy, (-1,-1) is passed to
            // the fog drawer instead of the focus coordinates.
            bool fog = TileTrackers == null || TileTrackers[FocusCoords.Y][FocusCoords.X].IsFoggy ? true : false;
            if (fog == false)
                focus = FocusCoords;

            global::Detour.Graphics.FogOfWar.DrawFogOfWar(Gm.GraphicsDevice, TileTrackers, focus, PositionColorColor);

            Vector3 vec = new Vector3(FocusCoords.X * 255f, 800f, FocusCoords.Y * 255f);
            // The shadow camera looks at a point 800 units up over the focus tile from 4000 units
            // back along the light direction. It uses an orthographic box 5500 wide and tall,
            // covering depths 1500 to 7000.
            renderer.ShadowCamera.View = Matrix.CreateLookAt(vec + Weather.LightDirection * 4000f, vec, Vector3.Up);
            renderer.ShadowCamera.Projection = Matrix.CreateOrthographic(5500f, 5500f, 1500f, 7000f);
            lightingShader.LookupShadows = true;
            renderer.Draw(ref camera);

            if (Gm.IsTurretDefense)
                DrawTruckTeltales();

            // Depth is cleared after the scene, so the editor overlays and pointer cone below
            // always draw over the board.
            Gm.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Renderer.GrClearColor, 1, 0);

            if (Gm.IsEditing)
            {
                Point pt = new Point(360, 150);
                if (SymmetryLevel == 2)
                {
                    Gm.BeginDrawDefault("symmetry 2");
                    Sd.Draw(this.DrawContext, SymmteryTwoFlipped, new Vector2((float)pt.X, (float)pt.Y), new Color(1f, 1f, 1f, 0.75f));
                    Gm.EndDrawDefault();
                }

                if (SymmetryLevel == 3)
                {
                    Gm.BeginDrawDefault("symmetry 3");
                    Sd.Draw(this.DrawContext, SymmteryTwoMirrored, new Vector2((float)pt.X, (float)pt.Y), new Color(1f, 1f, 1f, 0.75f));
                    Gm.EndDrawDefault();
                }
                else if (SymmetryLevel == 4)
                {
                    Gm.BeginDrawDefault("symmetry 4");
                    Sd.Draw(this.DrawContext, SymmteryFourMirrored, new Vector2((float)pt.X, (float)pt.Y), new Color(1f, 1f, 1f, 0.75f));
                    Gm.EndDrawDefault();
                }
                else if (SymmetryLevel == 5)
                {
                    Gm.BeginDrawDefault("symmetry 5");
                    Sd.Draw(this.DrawContext, SymmteryFourTriangle, new Vector2((float)pt.X, (float)pt.Y), new Color(1f, 1f, 1f, 0.75f));
                    Gm.EndDrawDefault();
                }
                
            }

            // The cone is hidden once the challenge is lost. With the mouse enabled but off
            // screen, ConePoint keeps its previous value.
            if (isLostChallenge == false)
            {
                PalmEngine.Rendering.Model pointerCone = Gm.IsEditing ? PointerJackhammerModel : PointerConeModel;
                if (UseMouse)
                {
                    if (IgnoreMouse)
                    {
                        ConePoint = LookAtPoint;
                        KeepConePointOnBoard();
                    }
                    else if (Gm.IsMouseOnScreen)
                    {
                        ConePoint = MouseToWorld();
                        KeepConePointOnBoard();
                    }
                }
                else
                {
                    ConePoint = this.LookAtPoint;
                    KeepConePointOnBoard();
                }

                // The cone bobs 20 units about height 550 at 5 radians per second and spins about
                // Y at one radian per second of game time.
                Vector3 conePos = new Vector3(ConePoint.X, 550f + (float)(Math.Sin(Detour.Gt.TotalGameTime.TotalSeconds * 5) * 20), ConePoint.Z);
                Matrix rotated = (Matrix.CreateRotationY((float)Detour.Gt.TotalGameTime.TotalSeconds) * Matrix.CreateTranslation(conePos));
                Shader.CurrentTechnique = TechniqueIndex.Color;
                lightingShader.DrawBlueprint = false;
                lightingShader.LookupShadows = false;
                Shader.Begin();
                pointerCone.Draw(camera, ref rotated, Color.White);
                Shader.End();
            }

            // Passes whether F11 is currently held.
            ScreenshotUtility.SaveScreenshot(Gm.GraphicsDevice, Gm.CurrentKeyboardState.IsKeyDown(Keys.F11));
        }


        /// <summary>
        /// The whole pass sits between one Begin and End pair, and scene.Draw runs in every pass.
        /// </summary>
        private void drawSceneHandler(Pass pass, ref Camera camera)
        {
            Shader.Begin();
            // The border is drawn only in the colour pass; the scan wave and lasers also draw
            // in the depth pass.
            if (pass == Pass.Color)
                Border.Instance.Draw(camera, this.PlayerTarget);
            scene.Draw(ref camera);
            if (pass == Pass.Depth || pass == Pass.Color)
                ScanWave.Instance.Draw(camera);
            if (pass == Pass.Depth || pass == Pass.Color)
                DrawLaserShots();
            Shader.End();
        }


        /// <summary>
        /// Counts qualifying shots first so the arrays can be sized exactly, then fills them. Both
        /// loops must test the same conditions, or the fill would overrun or leave gaps. In turret
        /// defense, shots draw whatever the cannon state is.
        /// </summary>
        private void DrawLaserShots()
        {
            int count = 0;
            for (int i = 0; i < Tile.AirShotList.Count; i++)
            {
                Tile t = Tile.AirShotList[i];
                if (t.TheCannonState == Tile.CannonState.Fire || Gm.IsTurretDefense)
                    if (t.TargetVehicle != null && t.EmpCooldown <= 0f)
                        count++;
            }

            if (count <= 0)
                return;

            Vector3[] lineStarts = new Vector3[count];
            Vector3[] lineEnds = new Vector3[count];

            int cnt = 0;
            foreach (Tile t in Tile.AirShotList)
                if (t.TheCannonState == Tile.CannonState.Fire || Gm.IsTurretDefense)
                    if (t.TargetVehicle != null && t.EmpCooldown <= 0f)
                    {
                        // The beam starts 564 units above the tile's world position and ends at
                        // the target vehicle.
                        lineStarts[cnt] = t.LocationWorld + new Vector3(0f, 564f, 0f);
                        lineEnds[cnt++] = t.TargetVehicle.LocationWorld;
                    }

            Laser.DrawLaserBeams(camera, lineStarts, lineEnds);
        }

        /// <summary>
        /// This is at the end
        /// and done with SpriteBatch.
        /// </summary>
        public void DrawHUD()
        {
            // Nothing is drawn for remote or AI players, or during the scenario's first 3.5
            // seconds.
            if (IsRemote || IsAI || Sc.TotalScenarioSeconds < 3.5)
                return;


            Gm.BeginDrawDefault("Player HUD");

            DrawWinLosePopupIf();


            if (Detour.IsPostGame)
            {
                DrawPostGameHUD();
            }
            else
            {

                if (ShowWinLosePopup)
                {
                    // This early return ends the batch itself, so Begin and End stay paired.
                    Gm.EndDrawDefault();
                    return;
                }



                DrawTurretTeltaleIf();



                if (FocusTile.IsTunnel && IsNotFoggy(FocusTile))
                    DrawTunnelTelltale(FocusTile);
                if (FocusTile.IsAddonGarage && Gm.IsTurretDefense == false && FocusTile.IsVirtualOwnedBy(this))
                    DrawGarageTelltale(FocusTile);
                if (Gm.IsSurvival == false && Gm.IsTurretDefense == false && FocusTile.IsAddonMine && FocusTile.IsVirtualOwnedBy(this))
                    DrawGoldmineTelltale(FocusTile);

                DrawTruckStatusIconsIf();

                if (Gm.HasWinner == false || Gm.IsEditing)
                {
                    // Depth is cleared so the icon menus are not hidden by anything drawn earlier.
                    Gm.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Renderer.GrClearColor, 1, 0);

                    if (Gm.IsEditing)
                        DrawIconMenuDecorationsInEditor();
                    else
                        DrawIconMenuDecorations();
                }

                if (Gm.IsPlaying && (Gm.ShowPortraits || Gm.IsTutorial) && !Gm.IsTurretDefense)
                    Sd.Draw(DrawContext, PortraitBackground, new Vector2((float)200, (float)110), this.PositionColorColor);

                // Direction arrows and win counts are suppressed while either the right actor or
                // the crease has speech text showing.
                if (Gm.IsPlaying && (Sc.TheRightActor == null || Sc.TheRightActor.SpeechText == null)
                    && (Sc.TheCrease == null || Sc.TheCrease.SpeechText == null))
                    DrawPlayerDirectionArrowsAndWinCounts();

                InGameIconButtonComponent iib = VerticalCategoryIcons.GetFocusItem() as InGameIconButtonComponent;
                DrawHelpTextPopupIf(iib);

                DrawCommonHudIf();

                DrawScoreboardIf();

                DrawBrakeIconIf();

                DrawConeHintsIf();

                DrawTutorialPromptIf();
            }
            Gm.EndDrawDefault();
        }


        /// <summary>
        /// While braking, the value jumps to at least 0.21, then rises 2.5 per second up to 0.8.
        /// Once released it falls 1.5 per second until it is at or below zero. For example,
        /// climbing from 0.21 to 0.8 takes about 0.24 seconds, and falling from 0.8 to zero takes
        /// about 0.53 seconds.
        /// </summary>
        private void UpdateBrakeIconState()
        {

            if (TruckBreaksFlag)
            {
                if (BrakeSustainSeconds < 0.2f)
                    BrakeSustainSeconds = 0.21f;
                BrakeSustainSeconds += DetourBase.DeltaT * 2.5f;
                if (BrakeSustainSeconds > 0.8f)
                    BrakeSustainSeconds = 0.8f;
            }
            else
            {
                if (BrakeSustainSeconds <= 0f)
                    return;
                BrakeSustainSeconds -= DetourBase.DeltaT * 1.5f;
            }
        }


        /// <summary>
        /// No brake icon shows without trucks or in survival. The drawing sits at a fixed point.
        /// </summary>
        private void DrawBrakeIconIf()
        {
            if (TruckCount() == 0 || Gm.IsSurvival)
                return;

            Point pt = new Point(1570, 630);
            // At or below zero, brakeIcon1 is drawn at alpha 0.4. Between 0 and 0.2 its alpha
            // rises as 0.5 + 2.5*value, reaching 1 at 0.2.
            if (BrakeSustainSeconds <= 0f)
                Sd.Draw(DrawContext, brakeIcon1, new Rectangle(pt.X, pt.Y, brakeIcon1.Width, brakeIcon1.Height), new Color(1f, 1f, 1f, 0.4f));
            else if (BrakeSustainSeconds < 0.2f)
                Sd.Draw(DrawContext, brakeIcon1, new Rectangle(pt.X, pt.Y, brakeIcon1.Width, brakeIcon1.Height), new Color(1f, 1f, 1f, 0.5f + BrakeSustainSeconds * 2.5f));

            // The stage comes from the current value: brakeIcon1 below 0.4, brakeIcon2 below 0.6,
            // and brakeIcon3 from 0.6 up to the 0.8 cap.
            if (BrakeSustainSeconds < 0.4f)
                Sd.Draw(DrawContext, brakeIcon1, new Rectangle(pt.X, pt.Y, brakeIcon1.Width, brakeIcon1.Height), Color.White);
            else if (BrakeSustainSeconds < 0.6f)
                Sd.Draw(DrawContext, brakeIcon2, new Rectangle(pt.X, pt.Y, brakeIcon2.Width, brakeIcon2.Height), Color.White);
            else
                Sd.Draw(DrawContext, brakeIcon3, new Rectangle(pt.X, pt.Y, brakeIcon3.Width, brakeIcon3.Height), Color.White);

        }

        private void DrawScoreboardIf()
        {
            if (!ScoreBoardFlag)
                return;

            // Rows start 100 pixels left of and above the screen center, and each player's row is
            // 83 pixels below the last.
            Point point = DetourBase.ScreenCenter;
            point.Y -= 100;
            point.X -= 100;

            int count = 0;
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player pland = Gm.Players[i];
                Rectangle textureRect = new Rectangle(point.X, point.Y, LobbyBase.PlayerSignTexture.Width, LobbyBase.PlayerSignTexture.Height);
                // Hovering the mouse over a row's sign rectangle selects that player and its
                // index. If rectangles overlap, the later row wins.
                if (textureRect.Contains(DrawContext.PixelsToVirtualX(Gm.CurrentMouseState.X), DrawContext.PixelsToVirtualY(Gm.CurrentMouseState.Y)))
                {
                    SelectedPlayerScoreLine = pland;
                    SelectedPlayerIdx = i;
                }

                // AI and human players use separate lobby drawers. Both get the running row count
                // and whether the row is the selected one.
                if (pland.IsAI)
                    LobbyBase.DrawAILobbyPlayer(pland, point, pland == SelectedPlayerScoreLine, count, true);
                else
                    LobbyBase.DrawSingleLobbyPlayer(pland, point, pland == SelectedPlayerScoreLine, count, true);
                point.Y = point.Y + 83;
                count++;
            }


        }

        private void DrawPlayerDebug()
        {
            // Debug rows are 100 pixels apart by PlayerPosition. Each shows the sanitized gamer
            // tag and the scene's instance count.
            Gm.DrawStringInCurrentBatch(DrawContext, Gm.Font18, 300, 300 + ((int)this.PlayerPosition) * 100, PositionColorColor,
                 string.Format("Player: {0} {1}", Detour.SanitizeGamerTag(GamerTag), scene.AllInstancesCount()));

        }
    }

}
