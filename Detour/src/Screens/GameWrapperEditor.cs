/*
 * Runs the level editor on top of the game wrapper. OnEnter clears leftover win state, turns
 * editing on, resets every player's board-side target and lays out the controller prompts in two
 * slanted columns; OnLeave turns editing off unless a popup comes next. Update keeps the editor
 * music going and shows the team prompt only while the local gamer hovers a factory garage on this
 * screen. When the colour popup returns, OnEnter calls PlaceFactory, which turns the tile at
 * FactoryPoint into a factory. Draw adds the scenario name, symmetry level and weather icon over
 * the base drawing.
 */
using Detour;
using Detour.Graphics;
using Detour.ScreenComponents;
using Detour.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Detour.Screens
{
    public class GameWrapperEditor : GameWrapper
    {
        /// <summary>
        /// Shared instance of the editor screen, built with no parent component.
        /// </summary>
        public static GameWrapperEditor Singelton = new GameWrapperEditor(null);

        /// <summary>
        /// Board coordinates of the tile to turn into a factory, read as Board[Y][X]; OnEnter
        /// passes it to PlaceFactory when the colour popup returns.
        /// </summary>
        public Point FactoryPoint;

        /// <summary>
        /// Declared with new, so it hides the base class field of the same name; code that reaches
        /// this object through a GameWrapper reference sees the base field, not this one.
        /// </summary>
        public new StorageContainer TheStorageContainer;


        public GameWrapperEditor(ScreenComponent parent)
            : base(parent)
        {
            ScreenName = "GameWrapperEditor";
        }

        /// <summary>
        /// Builds the base menu items first, then sets up the player viewports, and only after that
        /// the in-game menus for each player.
        /// </summary>
        public override void SetupMenuItems()
        {
            base.SetupMenuItems();

            SetupViewportsForPlayers();

            SetupInGameMenusForPlayers();
        }

        public override void OnEnter()
        {
            // The left column of prompts sits 250 pixels in from the left screen edge, the right
            // column as far in from the right edge.
            const int XLEFT = 250;

            // The right column mirrors the left one, so on a 1280-wide screen XRIGHT is 1030.
            int XRIGHT = DetourBase.Gm.ScreenRect.Width - XLEFT;

            const int YSTEP = 42;

            // The right column starts 20 pixels higher than the left, and each placed prompt moves
            // its own column down by YSTEP.
            int yLeft = 722;
            int yRight = 702;

            // Each lower prompt steps 16 pixels further toward the centre, so the columns slant.
            // At width 1280 the left column runs A (250,722), X (266,764), Back (266,806), LB
            // (282,848), stick (298,890), and the right runs B (1030,702), Y (1014,744), Start
            // (998,786), RB (982,828), RT (966,890).
            const int X_OFF = 16;

            // Clears the winner gamertags and resets the win-transmit count and timer before
            // editing starts.
            DetourBase.Gm.WinnerGamertag = null;
            DetourBase.Gm.WinnerGamertagHost = null;
            DetourBase.Gm.WinTransmitCount = 0;
            DetourBase.Gm.TimeSinceLastWinTransmit = 10.0f;

            DetourBase.Gm.IsEditing = true;

            // No player targets a board side while editing.
            for (int i = 0; i < DetourBase.Gm.Players.Count; ++i)
            {
                DetourBase.Gm.Players[i].PlayerTarget = Player.BoardSideType.None;
            }

            HideTooltip();

            A.Label = global::Detour.Properties.Resources.editor_a_button_prompt;
            A.Visible = true;
            A.ShowBackgroundBar = true;
            A.IconToTheRightOfTheText = false;
            A.Position = new Vector2(XLEFT, yLeft);
            yLeft += YSTEP;

            B.Label = global::Detour.Properties.Resources.editor_b_button_prompt;
            B.Visible = true;
            B.ShowBackgroundBar = true;
            B.IconToTheRightOfTheText = true;
            B.Position = new Vector2(XRIGHT, yRight);
            yRight += YSTEP;

            X.Label = global::Detour.Properties.Resources.editor_x_button_prompt;
            X.Visible = true;
            X.ShowBackgroundBar = true;
            X.IconToTheRightOfTheText = false;
            X.Position = new Vector2(XLEFT + X_OFF, yLeft);
            yLeft += YSTEP;

            Y.Label = global::Detour.Properties.Resources.editor_y_button_promp;
            Y.Visible = true;
            Y.ShowBackgroundBar = true;
            Y.Position = new Vector2(XRIGHT - X_OFF, yRight);
            yRight += YSTEP;

            // Back gets no label here, so it keeps whatever label it already has.
            Back.ShowBackgroundBar = true;
            Back.Visible = true;
            Back.IconToTheRightOfTheText = false;
            Back.Position = new Vector2(XLEFT + X_OFF, yLeft);
            yLeft += YSTEP;

            LeftBumper.Label = global::Detour.Properties.Resources.controls_editor_LB;
            LeftBumper.Visible = true;
            LeftBumper.ShowBackgroundBar = true;
            LeftBumper.IconToTheRightOfTheText = false;
            LeftBumper.Position = new Vector2(XLEFT + X_OFF * 2, yLeft);
            yLeft += YSTEP;


            LeftThumbstick.ShowBackgroundBar = true;
            LeftThumbstick.IconToTheRightOfTheText = false;
            LeftThumbstick.Label = global::Detour.Properties.Resources.editor_leftthumbstick_prompt;
            LeftThumbstick.Visible = true;
            LeftThumbstick.Position = new Vector2(XLEFT + X_OFF * 3, yLeft);
            yLeft += YSTEP;


            Start.Label = global::Detour.Properties.Resources.editor_start_button_prompt;
            Start.ShowBackgroundBar = true;
            Start.IconToTheRightOfTheText = true;
            Start.Pulse = false;
            Start.Dimmed = false;
            Start.Visible = true;
            Start.Position = new Vector2(XRIGHT - X_OFF * 2, yRight);
            yRight += YSTEP;

            RightBumper.Visible = true;
            RightBumper.Label = global::Detour.Properties.Resources.rb_minimap;
            RightBumper.ShowBackgroundBar = true;
            RightBumper.IconToTheRightOfTheText = true;
            RightBumper.Position = new Vector2(XRIGHT - X_OFF * 3, yRight);
            yRight += YSTEP;
            // Adds an extra 20-pixel gap above the team prompt.
            yRight += 20;


            RightTrigger.Visible = true;
            RightTrigger.Label = global::Detour.Properties.Resources.factory_team_prompt;
            RightTrigger.IconToTheRightOfTheText = true;
            RightTrigger.ShowBackgroundBar = true;
            RightTrigger.Position = new Vector2(XRIGHT - X_OFF * 4, yRight);
            yRight += YSTEP;

            // The base entry logic runs only after every prompt is placed, and the reason checks
            // below run after it.
            base.OnEnter();

            // The factory colour popup comes back here once the team is chosen.
            if (TheReason == ReasonType.ColorChosen)
                PlaceFactory(ThePlayer, FactoryPoint);

            // A board loaded, made or resized from a popup took the tool's preview with it.
            if (ThePlayer.TheBlueprint == null)
                ThePlayer.MenuItemChanged(null, null);
        }

        /// <summary>
        /// Hides the three prompts, clears IsEditing unless a popup follows, and then returns what
        /// the base leave logic returns.
        /// </summary>
        public override bool OnLeave()
        {
            RightTrigger.Visible = false;
            LeftThumbstick.Visible = false;
            Back.Visible = false;
            // Leaving for a popup stays in the editor; leaving for any other screen ends it.
            if (!NextIsPopupScreen)
                DetourBase.Gm.IsEditing = false;
            return base.OnLeave();
        }

       

        /// <summary>
        /// Tests the edges in the order East, North, South, West and returns the angle for the
        /// first match. A corner tile on both the East and North edges gets ZERO, and a tile on no
        /// edge gets 0.
        /// </summary>
        float FactoryRotation(Tile t)
        {
            if (DetourBase.Sc.IsOnBoardEdge(Player.BoardSideType.East, t.LocationBoard))
                return Tile.ZERO;

            if (DetourBase.Sc.IsOnBoardEdge(Player.BoardSideType.North, t.LocationBoard))
                return Tile.NINETY;

            if (DetourBase.Sc.IsOnBoardEdge(Player.BoardSideType.South, t.LocationBoard))
                return Tile.TWOSEVENTY;

            if (DetourBase.Sc.IsOnBoardEdge(Player.BoardSideType.West, t.LocationBoard))
                return Tile.ONEEIGHTY;

            return 0.0f;
        }

        public override void Update(bool idle)
        {
            DetourBase.Gm.IfExpectedMusicPlay("editor");

            Tile hovering = DetourBase.Gm.ALocalGamer.FocusTile;

            // The team prompt shows only for a hovered factory garage while this screen is
            // current, so it stays hidden while a popup is on top.
            RightTrigger.Visible = (hovering != null && hovering.IsFactoryGarage && DetourBase.Gm.CurrentScreen == this);

            // Passes true to the base update whatever idle says.
            base.Update(true);
        }

        /// <summary>
        /// Rejects the point with an error sound and an OK popup if it is off every board edge or
        /// is already a factory; in either case nothing on the board changes.
        /// </summary>
        public void PlaceFactory(Player player, Point p)
        {
            if (!DetourBase.Sc.IsOnAnyEdge(p.X, p.Y)) //valid placement?
            {
                DetourBase.Gm.PlayMenuError();
                OkPopup.Singelton.Popup("factory_must_be_on_edge", this, player);
                return;
            }

            if (DetourBase.Sc.Board[p.Y][p.X].IsFactory)
            {
                DetourBase.Gm.PlayMenuError();
                OkPopup.Singelton.Popup("factory_duplicate_placement", this, player);
                return;
            }

            Tile factory = DetourBase.Sc.Board[FactoryPoint.Y][FactoryPoint.X];

            // Finds the first suggested-owner slot from 0 to 3 that has no factory yet. If all
            // four slots are taken, the loop ends with i equal to 4.
            int i = 0;

            for (i = 0; i < 4; ++i)
            {
                if (DetourBase.Sc.GetFactoryIdxBySuggestedOwner((Player.PlayerPositionType)i) == -1)
                    break;
            }

            factory.SuggestedOwner = (Player.PlayerPositionType)i;
            // Even slots go to TeamOne and odd slots to TeamTwo, so slot 2 gives TeamOne and slot
            // 3 gives TeamTwo.
            factory.SuggestedTeam = (Player.PlayerPositionType)((i % 2 == 0) ? (int)Player.PlayerPositionType.TeamOne : (int)Player.PlayerPositionType.TeamTwo);
            factory.RotationRads = FactoryRotation(factory);
            factory.GroundModelId = DetourModel.FactoryModel.ModelId;

            // The paired garage tile becomes water with no artifact and no owner, and the scenario
            // is flagged as changed in the editor.
            Tile otherGarage = factory.OtherFactoryTile;
            otherGarage.GroundModelId = DetourModel.WaterModel.ModelId;
            otherGarage.Artifact = null;
            otherGarage.Owner = Player.PlayerPositionType.None;
            DetourBase.Sc.IsDamagedInEditor = true;

            // Recounts factories, mines and garages after the board change.
            DetourBase.Sc.ValidateFactoriesListAndMineAndGarageCounts();
        }

        // ok to call more than once!
        public override void SetupInGameMenusForPlayers()
        {
            // Only local human players get in-game GUI items; AI and remote players are skipped.
            for (int i = 0; i < DetourBase.Gm.Players.Count; ++i)
            {
                Player p = DetourBase.Gm.Players[i];
                if (p.IsAI || !p.IsLocal)
                {
                    continue;
                }

                p.SetupInGameGuiItems(true);
            }
        }

        public override void Draw(bool idle)
        {
            // When VerifySignedIn returns true, the method returns before anything is drawn.
            if (VerifySignedIn())
                return;

            base.Draw(idle);

            // With the screenshot flag set, only the base drawing is kept and the overlays below
            // are left out.
            if (DetourBase.Gm.ScreenshotFlag ) return;

            string str = string.Format(global::Detour.Properties.Resources.scenario_name_banner, DetourBase.Sc.Name);
            int strLen = (int)(Detour.MeasureStringSafe(DetourBase.Gm.Font18, str).X);
            // Each text is drawn twice, black first and then white one pixel up and left, which
            // gives a drop shadow. The x position centres the banner on the screen.
            DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font18, DetourBase.ScreenCenter.X - strLen / 2, 180, Color.Black, str);
            DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font18, DetourBase.ScreenCenter.X - strLen / 2 - 1, 179, Color.White, str);

            // Symmetry text appears only above level 1, and any level outside 2 to 5 keeps the
            // "two" text.
            if (DetourBase.Gm.ALocalGamer.SymmetryLevel > 1)
            {
                str = global::Detour.Properties.Resources.editor_symmetry_two;
                if (DetourBase.Gm.ALocalGamer.SymmetryLevel == 2)
                    str = global::Detour.Properties.Resources.editor_symmetry_two;
                else if (DetourBase.Gm.ALocalGamer.SymmetryLevel == 3)
                    str = global::Detour.Properties.Resources.editor_symmetry_three;
                else if (DetourBase.Gm.ALocalGamer.SymmetryLevel == 4)
                    str = global::Detour.Properties.Resources.editor_symmetry_four;
                else if (DetourBase.Gm.ALocalGamer.SymmetryLevel == 5)
                    str = global::Detour.Properties.Resources.editor_symmetry_five;
                // Widening strLen by 800 moves the symmetry text 400 pixels left of the banner's
                // start. For a 200-pixel banner at centre 640, the banner starts at 540 and the
                // symmetry text at 140.
                strLen += 800;
                DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font24, DetourBase.ScreenCenter.X - strLen / 2, 110, Color.Black, str);
                DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font24, DetourBase.ScreenCenter.X - strLen / 2 - 1, 109, Color.White, str);
            }

            // On screens wider than 1024 the weather icon is 64 by 64 and set 200 pixels in from
            // the right edge and down from the top; otherwise it is 32 by 32 and set 64 pixels in.
            if (DetourBase.ScreenRect.Width > 1024)
                DetourBase.Gm.TheSpriteBatch.Draw(Weather.IconFromType(Weather.Current), new Rectangle(DetourBase.ScreenRect.X + DetourBase.ScreenRect.Width - 200, DetourBase.ScreenRect.Y + 200, 64, 64), Color.White);
            else
                DetourBase.Gm.TheSpriteBatch.Draw(Weather.IconFromType(Weather.Current), new Rectangle(DetourBase.ScreenRect.X + DetourBase.ScreenRect.Width - 64, DetourBase.ScreenRect.Y + 64, 32, 32), Color.White);
        }

        public override void GameEnded()
        {
            base.GameEnded();
        }

    }
}
