/*
 * Builds the player's in-game 3D button submenus and finds entries in the two-level category icon
 * menu by MenuItemId, matching on each button's ClientInt. Keeps the camera look-at point and the
 * cone point inside the board. Each frame, UpdateBegin reads the controller for local players into
 * CurrentPadState and the stick direction flags, applying the D-pad and stick lockout flags that
 * ClearAllGamePadLockouts resets for every player. Update counts down the per-player timers,
 * refreshes the truck upgrade button, and then hands off to the in-game or editor update before
 * the rumble, tile tracker and fog passes.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Detour.Sfx;
using Detour.ScreenComponents;
using Detour.Graphics;
using Detour.Properties;
using Detour.Screens;
using Detour.Screens.Blueprints;
using Detour.NetFacade;


namespace Detour
{
    public partial class Player : DetourBase, LoadStoreI, SfxListener
    {
        #region Menu Setup
        private void SetupTurretModeTerrainSubmenu(bool editor, Point pt)
        {
            // bt only holds whichever button is being configured. Its ClientInt carries the
            // MenuItemId that GetSelectedItemId and the lookup methods below compare against.
            InGame3DButtonComponent bt;

            {
                bt = new InGame3DButtonComponent(TerrainButtonList, DetourModel.MountainModel.ModelId, InGameMenuHandler);
                bt.OnFocus = MenuItemChanged;
                bt.Description = Properties.Resources.btip_mountaintile;
                bt.ClientInt = (int)MenuItemId.PlaceHill;
                // XNA multiplies row vectors, so the translation is applied first and then scaled.
                // The -110 offset ends up as -220 at scale 2.
                bt.WorldMatrix = Matrix.CreateTranslation(0,-110,0)*Matrix.CreateScale(2f);
                bt.Tooltip = Properties.Resources.menu_mountaintile;
                bt.MoneyNeededDelegate = BuildCostCalc.PlaceHillCost;
            }
         
            bt = new InGame3DButtonComponent(TerrainButtonList, DetourModel.JaggedMountainModel.ModelId, InGameMenuHandler);
            bt.OnFocus = MenuItemChanged;
            bt.Description = Properties.Resources.btip_jaggedmountaintile;
            bt.ClientInt = (int)MenuItemId.PlaceJaggedMountain;
            bt.WorldMatrix = Matrix.CreateTranslation(0, -110, 0) * Matrix.CreateScale(2f);
            bt.Tooltip = Properties.Resources.menu_jaggedmountaintile;
            bt.MoneyNeededDelegate = BuildCostCalc.PlaceJaggedMountainCost;

            
            bt = new InGame3DButtonComponent(TerrainButtonList, DetourModel.WetlandsModel.ModelId, InGameMenuHandler);
            bt.OnFocus = MenuItemChanged;
            bt.Description = Properties.Resources.btip_wetlandstile;
            bt.ClientInt = (int)MenuItemId.PlaceWetlands;
            bt.WorldMatrix = Matrix.CreateTranslation(0, -110, 0) * Matrix.CreateScale(2f);
            bt.Tooltip = Properties.Resources.menu_wetlandstile;
            bt.MoneyNeededDelegate = BuildCostCalc.PlaceWetlands;


            {
                // The city model gets a larger drop (-260) and a smaller scale (1.2) than the
                // other tiles. Its offset after scaling is -312.
                bt = new InGame3DButtonComponent(TerrainButtonList, DetourModel.CityModel.ModelId, InGameMenuHandler);
                bt.OnFocus = MenuItemChanged;
                bt.Description = Properties.Resources.btip_citytile;
                bt.ClientInt = (int)MenuItemId.PlaceCity;
                bt.WorldMatrix = Matrix.CreateTranslation(0, -260, 0) * Matrix.CreateScale(1.2f);
                bt.Tooltip = Properties.Resources.menu_citytile;
                bt.MoneyNeededDelegate = BuildCostCalc.PlaceCityCost;
            }

            // The gold mine also appears in the factory submenu, but there it carries EditorMine
            // and has no cost delegate.
            bt = new InGame3DButtonComponent(TerrainButtonList, DetourModel.MineModel.ModelId, InGameMenuHandler);
            bt.OnFocus = MenuItemChanged;
            bt.Description = Properties.Resources.btip_goldmine;
            bt.ClientInt = (int)MenuItemId.PlaceGoldmine;
            bt.WorldMatrix = Matrix.CreateTranslation(0, -90, 0) * Matrix.CreateScale(2f);
            bt.Tooltip = Properties.Resources.menu_mine;
            bt.MoneyNeededDelegate = BuildCostCalc.PlaceGoldMineCost;
        }

        private void SetupRoadsSubmenu(bool editor)
        {
            InGame3DButtonComponent bt;

            // Grass, damaged bridge and suburbia buttons are only added when editor is true. The
            // road, bridge and tunnel buttons are always present.
            if (editor)
            {
                bt = new InGame3DButtonComponent(RoadsButtonList, DetourModel.GrassModel.ModelId, InGameMenuHandler);
                bt.OnFocus = MenuItemChanged;
                bt.Description = Properties.Resources.btip_blanktile;
                bt.ClientInt = (int)MenuItemId.EditorGrass;
                bt.WorldMatrix = Matrix.CreateTranslation(0, -10, 0) * Matrix.CreateScale(2.1f);
                bt.Tooltip = Properties.Resources.menu_blanktile;
                bt.MoneyNeededDelegate = BuildCostCalc.RoadBuildCost;
            }

            bt = new InGame3DButtonComponent(RoadsButtonList, DetourModel.RoadStraightModel.ModelId, InGameMenuHandler);
            bt.OnFocus = MenuItemChanged;
            // HotKeyTip only sets the shown label. The three always-present road buttons are
            // labelled 1 to 3 in menu order.
            bt.HotKeyTip = "1";
            bt.Description = Properties.Resources.btip_buildroad;
            bt.ClientInt = (int)MenuItemId.BuildRoad;
            bt.Tooltip = Properties.Resources.menu_buildroad;
                                bt.MoneyNeededDelegate = BuildCostCalc.RoadBuildCost; 

            bt = new InGame3DButtonComponent(RoadsButtonList, DetourModel.BridgeModel.ModelId, InGameMenuHandler);
            bt.HotKeyTip = "2";
            bt.OnFocus = MenuItemChanged;
            bt.Description = Properties.Resources.btip_bridge;
            bt.ClientInt = (int)MenuItemId.BuildBridge;
            bt.Tooltip = Properties.Resources.menu_bridge;
            bt.MoneyNeededDelegate = BuildCostCalc.RoadBuildBridgeCost;
            // The bridge model is shifted left by one tile spacing before it is scaled by 1.7.
            bt.WorldMatrix = Matrix.CreateTranslation(-Scenario.TileSpacing,0,0)*Matrix.CreateScale(1.7f);

            if (editor)
            {
                bt = new InGame3DButtonComponent(RoadsButtonList, DetourModel.BridgeDamagedModel.ModelId, InGameMenuHandler);
                bt.OnFocus = MenuItemChanged;
                bt.Description = Properties.Resources.btip_damaged_bridge;
                bt.ClientInt = (int)MenuItemId.EditorBuildDamagedBridge;
                bt.Tooltip = Properties.Resources.menu_damaged_bridge;
                bt.MoneyNeededDelegate = BuildCostCalc.RoadBuildBridgeCost;
                bt.WorldMatrix = Matrix.CreateTranslation(-Scenario.TileSpacing, 0, 0) * Matrix.CreateScale(1.7f);
            }
            bt = new InGame3DButtonComponent(RoadsButtonList, DetourModel.TunnelModel.ModelId, InGameMenuHandler);
            bt.HotKeyTip = "3";
            bt.OnFocus = MenuItemChanged;
            bt.Description = Properties.Resources.btip_tunnel;
            bt.ClientInt = (int)MenuItemId.BuildTunnel;
            bt.Tooltip = Properties.Resources.menu_tunnel;
            bt.MoneyNeededDelegate = BuildCostCalc.RoadBuildTunnelCost;

            if (editor)
            {
                bt = new InGame3DButtonComponent(RoadsButtonList, DetourModel.SuburbiaModel.ModelId, InGameMenuHandler);
                bt.OnFocus = MenuItemChanged;
                bt.Description = Properties.Resources.btip_suburbia;
                bt.ClientInt = (int)MenuItemId.EditorSuburbia;
                bt.Tooltip = Properties.Resources.menu_suburbia;
                bt.MoneyNeededDelegate = BuildCostCalc.RoadBuildBridgeCost;  // suburbia should cost the same as road + bridge
                bt.WorldMatrix = Matrix.CreateTranslation(0, -10, 0) * Matrix.CreateScale(2.1f);
            }
        }

        private void SetupFactorySubmenu(bool editor)
        {
            InGame3DButtonComponent bt;
            // Unlike the terrain and road buttons, none of these factory-submenu buttons sets
            // MoneyNeededDelegate.
            bt = new InGame3DButtonComponent(FactoryButtonList, DetourModel.FactoryModel.ModelId, InGameMenuHandler);
            bt.OnFocus = MenuItemChanged;
            bt.Description = Properties.Resources.btip_factory;
            bt.ClientInt = (int)MenuItemId.EditorFactory;
            bt.Tooltip = Properties.Resources.menu_factory;
            // The Z offset of half a tile spacing is applied before the 1.1 scale.
            bt.WorldMatrix = Matrix.CreateTranslation(0, -120, Scenario.TileSpacing /2) * Matrix.CreateScale(1.1f); 

            bt = new InGame3DButtonComponent(FactoryButtonList, DetourModel.GarageModel.ModelId, InGameMenuHandler);
            bt.OnFocus = MenuItemChanged;
            bt.Description = Properties.Resources.btip_garage;
            bt.ClientInt = (int)MenuItemId.EditorGarage;
            bt.Tooltip = Properties.Resources.menu_garage;
            bt.WorldMatrix = Matrix.CreateTranslation(0, -90, 0) * Matrix.CreateScale(2f);

            bt = new InGame3DButtonComponent(FactoryButtonList, DetourModel.MineModel.ModelId, InGameMenuHandler);
            bt.OnFocus = MenuItemChanged;
            bt.Description = Properties.Resources.btip_goldmine;
            bt.ClientInt = (int)MenuItemId.EditorMine;
            bt.Tooltip = Properties.Resources.menu_mine;
            bt.WorldMatrix = Matrix.CreateTranslation(0, -90, 0) * Matrix.CreateScale(2f);

            bt = new InGame3DButtonComponent(FactoryButtonList, DetourModel.CityModel.ModelId, InGameMenuHandler);
            bt.OnFocus = MenuItemChanged;
            bt.Description = Properties.Resources.btip_citytile;
            bt.ClientInt = (int)MenuItemId.EditorCity;
            bt.Tooltip = Properties.Resources.menu_citytile;
            bt.WorldMatrix = Matrix.CreateTranslation(0, -260, 0) * Matrix.CreateScale(1.2f);

            bt = new InGame3DButtonComponent(FactoryButtonList, DetourModel.FarmModel.ModelId, InGameMenuHandler);
            bt.OnFocus = MenuItemChanged;
            bt.Description = Properties.Resources.btip_farm;
            bt.ClientInt = (int)MenuItemId.EditorFarm;
            bt.Tooltip = Properties.Resources.menu_farm;
            bt.WorldMatrix = Matrix.CreateTranslation(0, -10, 0) * Matrix.CreateScale(2.1f);
        }
        #endregion

        /// <summary>
        /// Returns 0 both when the category menu does not exist and when nothing has focus.
        /// </summary>
        public int GetSelectedItemId()
        {
            if (VerticalCategoryIcons == null)
                return 0;
            ScreenComponent item = VerticalCategoryIcons.GetFocusItem();
            if (item == null)
                return 0;
            return item.ClientInt;
        }
        public ScreenComponent GetSelectedItem()
        {
            if (VerticalCategoryIcons == null)
                return null;
            return VerticalCategoryIcons.GetFocusItem();
        }

        /// <summary>
        /// Returns screencomponent for item at any level.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ScreenComponent GetIconButtonItemById(MenuItemId id)
        {
            if (VerticalCategoryIcons == null)
                return null;
            foreach (ScreenComponent item in VerticalCategoryIcons.Children)
            {
                if (item.Children != null)
                {
                    if ((item.ClientInt == (int)id))
                        return item;
                    foreach (ScreenComponent child in item.Children)
                    {
                        if (child.ClientInt == (int)id)
                            return child;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Set the focus of the icon button item to the menuitemid
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ScreenComponent SetSelectedIconButtonItemById(MenuItemId id)
        {
            foreach (ScreenComponent item in VerticalCategoryIcons.Children)
            {
                if (item.Children != null)
                {
                    if ((item.ClientInt == (int)id))
                        return item;
                    foreach (ScreenComponent child in item.Children)
                    {
                        if (child.ClientInt == (int)id)
                        {
                            VerticalCategoryIcons.SetFocusSelfAndChildItems(item, child);
                            return child;
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Returns the parent item of the menuitem
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ScreenComponent GetUpperIconButtonItemById(MenuItemId id)
        {
            foreach (ScreenComponent item in VerticalCategoryIcons.Children)
            {
                if ((item.ClientInt == (int)id))
                    return item;
                foreach (ScreenComponent child in item.Children)
                {
                    if (child.ClientInt == (int)id)
                        return item;
                }
            }
            return null;
        }

        public void SetupOrientation(BoardSideType playerTargetSide)
        { 
            // The clipping values are recomputed before the look-at point is chosen.
            RecalcViewMovementClippingValues();

            if (FactoryTile != null)
            {
                // With a factory, the camera looks one tile spacing ahead of the factory along the
                // player's forward vector.
                LookAtPoint = FactoryTile.LocationWorld + (PlayerTargetProcessor.ForewardVector() * Scenario.TileSpacing);
            }
            else
            {
                // Integer halves of the board size in tiles: a 21-tile-wide board centres on tile
                // 10.
                LookAtPoint.X = BoardToWorld(Sc.WidthInTiles / 2);
                LookAtPoint.Y = 0;
                LookAtPoint.Z = BoardToWorld(Sc.HeightInTiles / 2);
            }
            // Turret defense overrides both branches above and always centres on tile (5, 5).
            if (Gm.IsTurretDefense)
            {
                LookAtPoint.X = BoardToWorld(5);
                LookAtPoint.Y = 0;
                LookAtPoint.Z = LookAtPoint.X;
            }
        }

        /**
         * Set the camera and travel stops by board size
         */
        public void RecalcViewMovementClippingValues()
        {
            // Camera height bounds in world units. The look-at Y is allowed between 800 and 3000.
            int MaxHeightUnits = 3000;
            int MinHeightUnits = 800;

            MinLookat = new Vector3(0, MinHeightUnits, 0);
            // The X and Z stops sit one tile spacing in from the far edge, plus 5 units. For a
            // board that is W units wide, X can reach W - TileSpacing + 5.
            MaxLookat = new Vector3((Sc.WidthInUnits - Scenario.TileSpacing + 5), MaxHeightUnits, (Sc.HeightInUnits - Scenario.TileSpacing + 5));
        }

        /**
         * Does not move the camera
         */
        public void KeepFocusOnBoard()
        {
            // Only the far edges are handled. A focus tile at or beyond the board width or height
            // pulls the look-at 10 units inside that edge.
            if (FocusCoords.X >= Sc.WidthInTiles)
                LookAtPoint.X = Sc.WidthInUnits - 10;
            if (FocusCoords.Y >= Sc.HeightInTiles)
                LookAtPoint.Z = Sc.HeightInUnits - 10;

            RecalcViewMovementClippingValues();

        }
        /// <summary>
        /// Keep the cone point on the board
        /// </summary>
        public void KeepConePointOnBoard()
        {
            // Clamps to the half-open range [0, size). For example, X = -3 becomes 0, and X =
            // WidthInUnits becomes WidthInUnits - 1. Y is left untouched.
            if (ConePoint.X < 0)
                ConePoint.X = 0;
            else if (ConePoint.X >= Sc.WidthInUnits)
                ConePoint.X = Sc.WidthInUnits - 1;

            if (ConePoint.Z < 0)
                ConePoint.Z = 0;
            else if (ConePoint.Z >= Sc.HeightInUnits)
                ConePoint.Z = Sc.HeightInUnits - 1;
        }

        /// <summary>
        /// Get the gamer tag, and load preferences for the gamer tag if it changed or if forceLoad is true
        /// </summary>
        public void CalcGamerTag(bool forceLoad)
        {
            // The previous tag is captured so preferences are reloaded only when the tag actually
            // changes, unless forceLoad is set.
            string prevGamer = _gamerTag;  

            if (TheGamer != null)
                _gamerTag = TheGamer.Gamertag;
            else
                _gamerTag = "Player " + PlayerControllerIndex;  

            if (_gamerTag != null)  // gamertag may be null if there is no controller
            {
                if ((_gamerTag != prevGamer)||forceLoad)
                    LoadGamerPrefsIf();
            }
        }

        #region Computed Values
        /// <summary>
        /// Requires both a gamer profile and its IsSig flag.
        /// </summary>
        public bool IsSignedIn { get { return TheGamer != null && TheGamer.IsSig; } }

        public Point FocusCoords
        {
            get { return ConePointBoard; }
            set
            {
                // Board tile coordinates are converted to world units. The look-at and cone X/Z
                // are set from them and the cone is clamped to the board before the view is
                // recomputed.
                LookAtPoint = new Vector3(BoardToWorld(value.X), 0, BoardToWorld(value.Y));
                ConePoint.X = LookAtPoint.X;
                ConePoint.Z = LookAtPoint.Z;
                KeepConePointOnBoard();
                SetViewPoint(false); 
            }
        }
        public float GetPlacementRotation
        {
            get
            {
                // While a blueprint is being placed, its rotation takes precedence over
                // ScriptRotation.
                if (TheBlueprint != null)
                    return TheBlueprint.Rotation;
                return ScriptRotation;
            }
        }
        public int FogDistance { get { return 2; } }
        /// <summary>
        /// AI players never count as being in fog, so FocusIsInFog is false and FocusNotInFog is
        /// true for them.
        /// </summary>
        public bool FocusIsInFog 
        { get { return (IsAI == false) && (IsFoggy(FocusCoords)); } }
        public bool FocusNotInFog
        { get { return (IsAI || IsNotFoggy(FocusCoords)); } }
       
        public static string PlayerPositionToI18NString(PlayerPositionType p)
        {

            switch (p)
            {
                case PlayerPositionType.One:
                    return Resources.player_position_one;
                case PlayerPositionType.Two:
                    return Resources.player_position_two;
                case PlayerPositionType.Three:
                    return Resources.player_position_three;
                case PlayerPositionType.Four:
                    return Resources.player_position_four;
                case PlayerPositionType.None:
                    return Resources.player_position_none;
            }
            // Any PlayerPositionType value not listed above throws, using the invalid_board_side
            // message.
            throw new System.Exception(Resources.invalid_board_side);
        }
        #endregion

        public static void ClearAllGamePadLockouts()
        {
            // Re-enables the stick and D-pad for every player. UpdateBegin reads these flags.
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Gm.Players[i].ControllerSticksEnabledFlag = true;
                Gm.Players[i].ControllerDPadEnabledFlag = true;
            }
        }

        /**
         * Called to read the controller buttons and sticks
         */
        public void UpdateBegin()
        {
            // Remote players have no local controller state to read.
            if (IsLocal == false)
                return;

            // Read the controller state
            if (NoGamePad)
            {
                // With no game pad, the previous state is reused, so held inputs stay as they
                // were.
                CurrentPadState = LastPadState;
            }
            else
            {
                CurrentPadState = GamePad.GetState(PlayerControllerIndex);
            }

            GamePadThumbSticks sticks = CurrentPadState.ThumbSticks;
            GamePadTriggers triggers = CurrentPadState.Triggers;
            GamePadDPad dpad = CurrentPadState.DPad;
            GamePadButtons buttons = CurrentPadState.Buttons;

            // ***** hack to fix multi press issue *****
            if ((LastPadState.DPad.Down == ButtonState.Pressed)
                &&(CurrentPadState.DPad.Down==ButtonState.Pressed))
                dpad = new GamePadDPad(ButtonState.Released, ButtonState.Pressed, ButtonState.Released, ButtonState.Released);
            else if ((LastPadState.DPad.Up == ButtonState.Pressed)
               && (CurrentPadState.DPad.Up == ButtonState.Pressed))
                dpad = new GamePadDPad(ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            else if ((LastPadState.DPad.Left == ButtonState.Pressed)
               && (CurrentPadState.DPad.Left == ButtonState.Pressed))
                dpad = new GamePadDPad(ButtonState.Released, ButtonState.Released, ButtonState.Pressed, ButtonState.Released);
            else if ((LastPadState.DPad.Right == ButtonState.Pressed)
               && (CurrentPadState.DPad.Right == ButtonState.Pressed))
                dpad = new GamePadDPad(ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Pressed);

            //kill all sticks if disabled
            if ((ControllerSticksEnabledFlag == false)&&(Gm.CurrentScreen==GameWrapperClient.Singelton))
            {
                LeftStickStates.Clear();
                RightStickStates.Clear();
                sticks = new GamePadThumbSticks();
            }

            if ((ControllerDPadEnabledFlag == false) && (Gm.CurrentScreen == GameWrapperClient.Singelton)) 
            {
                dpad = new GamePadDPad(ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released);
            }

            // The pad state is rebuilt from the filtered sticks and D-pad, while triggers and
            // buttons pass through unchanged.
            CurrentPadState = new GamePadState(sticks, triggers, buttons, dpad);

            // In no-pad mode the rebuilt state is replaced again by LastPadState, so the D-pad
            // collapse and lockouts above do not apply.
            if (NoGamePad)
                CurrentPadState = LastPadState;


            // A direction only counts when its stick axis goes past 0.4 either way. For example, a
            // vertical value of 0.5 sets CurrentUp, -0.5 sets CurrentDown, and 0.3 sets neither.
            float DEADZONE = 0.4f;
            LeftStickStates.CurrentUp = VertLeftStick() > DEADZONE;
            LeftStickStates.CurrentDown = VertLeftStick() < -DEADZONE;
            LeftStickStates.CurrentRight = HorizLeftStick() > DEADZONE;
            LeftStickStates.CurrentLeft = HorizLeftStick() < -DEADZONE;

            RightStickStates.CurrentUp = VertRightStick() > DEADZONE;
            RightStickStates.CurrentDown = VertRightStick() < -DEADZONE;
            RightStickStates.CurrentRight = HorizRightStick() > DEADZONE;
            RightStickStates.CurrentLeft = HorizRightStick() < -DEADZONE;
        }

        // Power curve =1 is a linear function
        // pow() won't return the sign... so I need this..
        float PowerCurve(float v)
        {
            // Math.Pow with exponent 1 leaves the magnitude as it is, so the result equals v. For
            // example, -0.6 gives 0.6 times -1, which is -0.6.
            return (float)Math.Pow(Math.Abs(v), 1) * (Math.Sign(v));
        }


        #region Update Functions
        public void Update(bool idle)
        {
            // ForceTimer measures how long the forced-idle state has lasted and resets to 0 as
            // soon as that state ends.
            if (ForceIdleUntillAllButtonsReleased)
                ForceTimer += DeltaT;
            else
            {
                ForceTimer = 0;
            }
            if (ErrorTimer > 0)
            {
                // The error timer is clamped at 0 so it never goes negative.
                ErrorTimer -= Detour.DeltaT;
                if (ErrorTimer < 0)
                    ErrorTimer = 0;
            }
            // When game inputs are disabled, button holds are cleared every frame.
            if (Gm.DisableInputs)
                ClearButtonHolds();

            if (ButtonLockoutTimer > 0)
            {
                // Holds are cleared on every frame while the lockout is positive. The timer is not
                // clamped, so it can end slightly below 0, which also ends the lockout.
                ButtonLockoutTimer -= DeltaT;
                ClearButtonHolds();
            }

            // The truck brake countdown is clamped at 0 so it never goes negative.
            if (TruckBreaksDelayCountdown > 0)
            {
                TruckBreaksDelayCountdown -= DeltaT; 
                if (TruckBreaksDelayCountdown < 0)
                    TruckBreaksDelayCountdown = 0;
            }
            RefreshTurretCount();
            MouseToBoard();
            
            if (UpgradeTruckButton != null)
            {
            UpgradeTruckButton.Active = true;
            // Branches are tried in order. Level 0 or 1 shows the matching upgrade tooltip unless
            // that upgrade is excluded. Survival levels above 2 show the next level number, so
            // level 3 shows 4. Every other case shows the third-upgrade tooltip unless it is
            // excluded.
            if ((Stats.TruckEngineLevel == 0)
                && (ExcludedActions.Contains(MenuItemId.FasterSpeed) == false))
              UpgradeTruckButton.Tooltip = Properties.Resources.menu_fastertruck1;
            else if((Stats.TruckEngineLevel==1)
                && (ExcludedActions.Contains(MenuItemId.FasterSpeed2) == false))
              UpgradeTruckButton.Tooltip = Properties.Resources.menu_fastertruck2;
            else if(Stats.TruckEngineLevel > 2 && Gm.IsSurvival)
                UpgradeTruckButton.Tooltip = string.Format(Resources.menu_fastertruckN,Stats.TruckEngineLevel + 1);
            else if (ExcludedActions.Contains(MenuItemId.FasterSpeed3) == false)
              UpgradeTruckButton.Tooltip = Properties.Resources.menu_fastertruck3;
            else {
              // When no branch applies, the button stays usable only in segment mode. padlocked
              // below always mirrors the inactive state.
              UpgradeTruckButton.Active = Sc.IsSegmentMode;
            }
            UpgradeTruckButton.padlocked = !UpgradeTruckButton.Active;
            }

            // Chat is only popped on the in-game wrapper and lobby screens.
            if ((Gm.CurrentScreen is GameWrapper) ||
                (Gm.CurrentScreen is LobbyBase))
                PopChatIf();

            // Editor updates run only for the editor owner. The rumble, tile tracker and fog
            // passes after this run on every call, whatever the game state.
            if (Gm.IsPlaying)
                UpdateInGame(idle);
            else if (Gm.IsEditing && IsEditorOwner)
                UpdateInEditor(idle);
            
            UpdateRumble();
            UpdateAllTileTrackers();
            ComputeSomeFogOfWarRows();
        }
        #endregion


    }
}
