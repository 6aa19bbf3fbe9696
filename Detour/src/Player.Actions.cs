using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Detour.ScreenComponents;
using Detour.Screens;
using Detour.Graphics;
using Detour.GamePlay;
using Detour.AIRules;
using Detour.NetFacade;
using Detour.Screens.Blueprints;
using static Detour.Graphics.DetourModel;
using Detour.Communicators;
using Detour.Sfx;

namespace Detour
{
    public partial class Player : DetourBase, LoadStoreI, SfxListener
    {
		public bool ActionSmallBomb()
		{

			Point coords = ConePointBoard;
			// All five conditions must hold. A bomb on or too near an enemy factory is refused
			// locally before the host is told.
			if (Coins >= BuildCostCalc.SmallBombCost(this) &&
				FocusNotInFog &&
				Dynamite.IsPlaceableTile(FocusTile) &&
				!FocusTile.IsTooNearEnemyFactory(VirtualPosition) &&
				(!FocusTile.IsFactory)
				)
			{
				StartCooldownTimerIf();
				return Communicator.Communicators[SmallBomb.Id].TellHost(this, coords);
			}
			else
			{
				FlashError();
			}
			return false;
		}// end of ActionSmallBomb()

		public bool ActionDropNails()
		{
			Point coords = ConePointBoard;
			if (Coins >= BuildCostCalc.DropNailsCost(this) && FocusNotInFog)
			{

                // Blueprint placement is checked only after the cost and fog gates pass. The
                // too-close-to-truck announcement is made only on the blueprint failure path.
                if (TheBlueprint.CanBePlaced())
                {

                    StartCooldownTimerIf();
                    return Communicator.Communicators[DropNails.Id].TellHost(this, coords);
                }
                else
                {
                    if (NailsBlueprint.PlaceFailTooCloseToTruck)
                    {

                        Gm.Announce("Announcement_Nails_Too_Close", GamerTagSanitized, ref PlayerColorValues[(int)PositionColor]);
                    }
                    FlashError();
                }
			}
			else
			{
				FlashError();
			}
			return false;

		}// end of ActionDropNails()


        public bool ActionCharity()
        {
            Point coords = ConePointBoard;
            if (Coins >= BuildCostCalc.CharityCost(this))
            {
                StartCooldownTimerIf();
                return Communicator.Communicators[Charity.Id].TellHost(this, coords);
            }
            else
            {
                FlashError();
            }
            return false;
        }// end of ActionCharity()

        /// <summary>
        /// Turrets share their cooldown with the other turret type and the scanner tower, so
        /// building one also starts cooldown on the other two buttons. The turret cap is ignored in
        /// turret defense.
        /// </summary>
        public bool ActionBuildAirTurret()
        {
            Point coords = ConePointBoard;
            Tile spawnTile = Sc.Board[coords.Y][coords.X];
            if (spawnTile.IsCool(PlayerPosition)) {
                if ((Stats._turretCount < MAX_TURRETS) || Gm.IsTurretDefense)
                {
                    if (Coins >= BuildCostCalc.AirTurretCost(this) && TheBlueprint.CanBePlaced())
                    {
                        StartCooldownTimerIf();
                        DidntCauseAnyExplosions = false;
                        var button = GetIconButtonItemById(MenuItemId.BuildGroundTurret) as InGameIconButtonComponent;
                        if (button != null)
                        {
                            button.StartCooldown();
                        }
                        button = GetIconButtonItemById(MenuItemId.BuildScannerTower) as InGameIconButtonComponent;
                        if (button != null)
                        {
                            button.StartCooldown();
                        }
                        return Communicator.Communicators[AddGenericTile.Id].TellHost(this, TurretAirModel.ModelId);
                    }
                }
            }

            // On any failed build, a rejection within 5 of an enemy factory also announces the
            // cause before the error flash. This one passes an empty tag where the other builds
            // pass GamerTagSanitized.
            if (!Sc.IsDistanceFromEnemyFactories(this, 5))
            {
                Gm.Announce("too_close_to_factory", ""
                    , ref PlayerColorValues[(int)PositionColor]);
            }
            FlashError();
            return false;
        }// end of ActionBuildAirTurret()

        public bool ActionBuildGroundTurret()
        {
            Point coords = ConePointBoard;
            Tile spawnTile = Sc.Board[coords.Y][coords.X];
            if (spawnTile.IsCool(PlayerPosition))
            {
                if ((Stats._turretCount < MAX_TURRETS) || Gm.IsTurretDefense)
                {
                    if (Coins >= BuildCostCalc.GroundTurretCost(this) && TheBlueprint.CanBePlaced())
                    {
                        StartCooldownTimerIf();
                        DidntCauseAnyExplosions = false;
                        var button = GetIconButtonItemById(MenuItemId.BuildAirTurret) as InGameIconButtonComponent;
                        if (button != null)
                        {
                            button.StartCooldown();

                        }
                        button = GetIconButtonItemById(MenuItemId.BuildScannerTower) as InGameIconButtonComponent;
                        if (button != null)
                        {
                            button.StartCooldown();
                        }
                        return Communicator.Communicators[AddGenericTile.Id].TellHost(this, TurretGroundModel.ModelId);
                    }
                }
            }

            if (!Sc.IsDistanceFromEnemyFactories(this, 5))
            {
                Gm.Announce("too_close_to_factory", GamerTagSanitized
                    , ref PlayerColorValues[(int)PositionColor]);
            }
            FlashError();
            return false;
        }// end of ActionBuildGroundTurret()

        public bool ActionBuildDonutShop()
        {
            Point coords = ConePointBoard;
            Tile spawnTile = Sc.Board[coords.Y][coords.X];

            if (spawnTile.IsCool(PlayerPosition) && Coins >= BuildCostCalc.DonutShopCost(this) && TheBlueprint.CanBePlaced())
            {
                StartCooldownTimerIf();
                bool ret = Communicator.Communicators[AddGenericTile.Id].TellHost(this, DonutShopModel.ModelId);
                Gm.PlayGlobalSfxForOwner(PlayerPosition, "action_donutshop");
                return ret;
            }

            if (!Sc.IsDistanceFromEnemyFactories(this, 5))
            {
                Gm.Announce("too_close_to_factory", GamerTagSanitized
                    , ref PlayerColorValues[(int)PositionColor]);

            }
            FlashError();
            return false;
        }// end of ActionBuildDonutShop()

        private bool ActionUpgradeTurrets(MenuItemId id)
        {

            // Validation runs before the cooldown starts, so a rejected upgrade does not lock the
            // button.
            var ret = Communicator.Communicators[UpgradeTurrets.Id].ValidateTellHost(this, id, FocusTile.BoardX, FocusTile.BoardY);
            if (ret)
            {
                StartCooldownTimerIf();
                return Communicator.Communicators[UpgradeTurrets.Id].TellHost(this, id, FocusTile.BoardX, FocusTile.BoardY);
            }
            FlashError();
            return false;
        } // end of ActionUpgradeTurrets()

        private bool ActionPlaceWetlands()
        {
            Point coords = ConePointBoard;
            return GenericActionPlace(BuildCostCalc.PlaceWetlands(coords.X, coords.Y), MenuItemId.PlaceWetlands, WetlandsModel.ModelId);
        }// end of ActionPlaceWetlands()

        private bool ActionPlaceRough()
        {
            Point coords = ConePointBoard;
            return GenericActionPlace(BuildCostCalc.PlaceRough(coords.X, coords.Y), MenuItemId.PlaceRough, RockyModel.ModelId);
        }// end of ActionPlaceRough()

        private bool ActionPlaceJaggedMountain()
        {
            Point coords = ConePointBoard;
            // Jagged mountain and hill are priced with the city cost.
            return GenericActionPlace(BuildCostCalc.PlaceCityCost(coords.X, coords.Y), MenuItemId.PlaceJaggedMountain, JaggedMountainModel.ModelId);
        }// end of ActionPlaceJaggedMountain()

        private bool ActionPlaceHill()
        {
            Point coords = ConePointBoard;
            return GenericActionPlace(BuildCostCalc.PlaceCityCost(coords.X, coords.Y), MenuItemId.PlaceHill, MountainModel.ModelId);
        }// end of ActionPlaceHill()

        private bool ActionPlaceGoldmine()
        {
            Point coords = ConePointBoard;
            return GenericActionPlace(BuildCostCalc.PlaceGoldMineCost(coords.X, coords.Y), MenuItemId.PlaceGoldmine, MineModel.ModelId);
        }// end of ActionPlaceGoldmine()

        /// <summary>
        /// A null blueprint skips the placement check, so only the tile test and the cost gate
        /// placement. Coins are compared against a cost priced at the cone point, not a per-player
        /// cost.
        /// </summary>
        private bool GenericActionPlace(float cost, MenuItemId menuId, int modelId)
        {

            Point coords = ConePointBoard;
            Tile spawnTile = Sc.Board[coords.Y][coords.X];

            if (spawnTile.IsCool(PlayerPosition) && Coins >= cost)
            {
                if (this.TheBlueprint == null || this.TheBlueprint.CanBePlaced())
                {
                    StartCooldownTimerIf();
                    var button = GetIconButtonItemById(menuId) as InGameIconButtonComponent;
                    if (button != null)
                    {
                        button.StartCooldown();
                    }
                    return Communicator.Communicators[AddGenericTile.Id].TellHost(this, modelId);
                }
            }

            FlashError();
            return false;
        }// end of GenericActionPlace

        private bool ActionPlaceCity()
        {
            Point coords = ConePointBoard;
            return GenericActionPlace(BuildCostCalc.PlaceCityCost(coords.X, coords.Y), MenuItemId.PlaceCity, CityModel.ModelId);
        }// end of ActionPlaceCity()

        public bool ActionBuildScannerTower()
        {
            Point coords = ConePointBoard;
            Tile spawnTile = Sc.Board[coords.Y][coords.X];

            if (spawnTile.IsCool(PlayerPosition) && Coins >= BuildCostCalc.ScannerTowerCost(this) && TheBlueprint.CanBePlaced())
            {
                StartCooldownTimerIf();
                var button = GetIconButtonItemById(MenuItemId.BuildAirTurret) as InGameIconButtonComponent;
                if (button != null)
                {
                    button.StartCooldown();
                }
                button = GetIconButtonItemById(MenuItemId.BuildGroundTurret) as InGameIconButtonComponent;
                if (button != null)
                {
                    button.StartCooldown();
                }
                return Communicator.Communicators[AddGenericTile.Id].TellHost(this, ScannerTowerModel.ModelId);
            }

            if (!Sc.IsDistanceFromEnemyFactories(this, 5))
            {
                Gm.Announce("too_close_to_factory", GamerTagSanitized
                    , ref PlayerColorValues[(int)PositionColor]);
            }
            FlashError();
            return false;
        }// end of ActionBuildScannerTower()

        public bool ActionLaunchTruck()
        {

            Point coords = ConePointBoard;

            // Are we able to start a new one?
            if (Coins >= BuildCostCalc.LaunchTruckCost(this))
            {
                StartCooldownTimerIf();
                return Communicator.Communicators[LaunchTruck.Id].TellHost(this);
            }
            else
            {
                FlashError();
            }
            return false;

        }// end of ActionLaunchTruck()

        /// <summary>
        /// We need to start cool down timer on most things
        /// if we can.  Just not on AI
        /// </summary>
        private bool IsCoolCurrentButton
        {
            // No focused button counts as cool, so input is not blocked when nothing is focused.
            get
            {
                var button = VerticalCategoryIcons.GetFocusItem() as InGameIconButtonComponent;
                return (button == null) || button != null && button.IsCool;
            }
        }// end of IsCoolCurrentButton

        /// <summary>
        /// AI players have no menu, so no cooldown is started for them. The focused category icon
        /// is the button that goes on cooldown.
        /// </summary>
        private void StartCooldownTimerIf()
        {
            if (!IsAI)
            {
                var button = VerticalCategoryIcons.GetFocusItem() as InGameIconButtonComponent;
                if (button != null && button != null)
                {
                    button.StartCooldown();
                }
            }
        }// end of StartCooldownTimerIf()

        public bool ActionLaunchSweeper()
        {

            Point coords = ConePointBoard;

            // Are we able to start a new one?
            if (Coins >= BuildCostCalc.LaunchSweeperCost(this))
            {
                StartCooldownTimerIf();
                return Communicator.Communicators[LaunchSweeper.Id].TellHost(this);
            }
            else
            {
                FlashError();
            }
            return false;

        }// end of ActionLaunchSweeper()




        public bool ActionLaunchPolice()
        {

            Point coords = ConePointBoard;

            // Are we able to start a new one?
            if (Coins >= BuildCostCalc.LaunchPoliceCost(this))
            {
                StartCooldownTimerIf();
                Gm.PlayGlobalSfx("action_bribe");
                return Communicator.Communicators[LaunchPolice.Id].TellHost(this);
            }
            else
            {
                FlashError();
            }
            return false;

        }// end of ActionLaunchPolice()

        public bool ActionShieldTruck()
        {

            Point coords = ConePointBoard;

            // Are we able to start a new one?
            if (Coins >= BuildCostCalc.ShieldTruckCost(this))
            {
                StartCooldownTimerIf();
                return Communicator.Communicators[ShieldTruck.Id].TellHost(this);
            }
            else
            {
                FlashError();
            }
            return false;

        }// end of ActionShieldTruck()


		/// <summary>
		/// Always returns false, even when the host was told. Upgrades are refused outside segment
		/// mode once the engine level reaches 3.
		/// </summary>
		public bool ActionUpgradeTruck()
		{

            Point coords = ConePointBoard;

            // AI can trigger a bomb to go boom then suiceide his own truck
            // then upgrade, expose the crash
            if(Coins < BuildCostCalc.TruckUpgradeCost(this) || ExcludedActions.Contains(MenuItemId.FasterSpeed))
            {
                FlashError();
                return false;
            }
			// Are we able to start a new one?
            if(!Sc.IsSegmentMode && Stats.TruckEngineLevel >=3)
            {
                FlashError();
                return false;
            }

            StartCooldownTimerIf();
            Gm.PlayGlobalSfxForOwner(PlayerPosition, "action_upgradetruck");
            bool ret = Communicator.Communicators[UpgradeTruck.Id].TellHost(this, (short)(Stats.TruckEngineLevel));
            // The branch reads the level before the upgrade was applied, so at 0 the icon moves on
            // to the second image; the maxed announcement appears only when the next tier is
            // excluded.
            if(Stats.TruckEngineLevel == 0)
            {
                UpgradeTruckButton.ChangeIconImage("GUI\\fastertruck_icon2");
                if (ret && ExcludedActions.Contains(MenuItemId.FasterSpeed2))
                {

                    if (!Gm.IsSurvival)
                    {
                        Gm.Announce("upgrade_truck_maxed", GamerTagSanitized
                            ,ref PlayerColorValues[(int)PositionColor]);
                    }
                }
            }
            else if(Stats.TruckEngineLevel == 1)
            {
                UpgradeTruckButton.ChangeIconImage("GUI\\fastertruck_icon3");
                if (ret && ExcludedActions.Contains(MenuItemId.FasterSpeed3))
                {

                    if (!Gm.IsSurvival)
                    {
                        Gm.Announce("upgrade_truck_maxed", GamerTagSanitized
                            , ref PlayerColorValues[(int)PositionColor]);
                    }

                }


            }
            else if(Stats.TruckEngineLevel >= 2)
            {
                               
                if (ret && !Gm.IsSurvival)
                {
                        Gm.Announce("upgrade_truck_maxed", GamerTagSanitized
                            , ref PlayerColorValues[(int)PositionColor]);
                }
            }
			return false;

		}// end of ActionUpgradeTruck()

		public bool ActionScanTacks()
		{

			Point coords = ConePointBoard;

			// Are we able to start a new one?
			if (Coins >= BuildCostCalc.ScanForTacksCost(this))
			{
				StartCooldownTimerIf();
				bool ret = Communicator.Communicators[ScanTacks.Id].TellHost(this);
                Gm.PlayGlobalSfx("action_scan");
				return ret;
			}
			else
			{
				FlashError();
			}
			return false;
		}// end of ActionScanTacks()

        /// <summary>
        /// The error flash lasts 0.25 seconds of ErrorTimer, alongside the menu error sound.
        /// </summary>
        public void FlashError()
        {

            Gm.PlayMenuError();
            ErrorTimer = 0.25f;
        }// end of FlashError()

		/* Start of point support methods */

		public Tile FocusTile
		{
			get { return Sc.Board[FocusCoords.Y][FocusCoords.X]; }
		}// end of FocusTiile property

		/// <summary>
		/// The upper view distance clamp is skipped when allowHigher is set, but the minimum always
		/// applies. LookAtPoint is clamped per component between MinLookat and MaxLookat.
		/// </summary>
		public void ClipPosition(bool allowHigher)
		{

			if (!allowHigher)
			{
				ViewDistance = Math.Min(ViewDistance, MaxViewDistance);
			}
			ViewDistance = Math.Max(ViewDistance, MinViewDistance);

			LookAtPoint = Vector3.Max(LookAtPoint, MinLookat);
			LookAtPoint = Vector3.Min(LookAtPoint, MaxLookat);

		}// end of ClipPosition

		/// <summary>
		/// Only local players shift pad and stick state to "last" here. This must run after input
		/// is read for the frame, or pressed edges would never be seen.
		/// </summary>
		public void UpdateEnd()
		{
			if(IsLocal)
			{
				LastPadState = CurrentPadState;
				RightStickStates.XferState();
				LeftStickStates.XferState();
			}
		}// end of UpdateEnd()

        /// <summary>
        /// Copying current into last makes the next frame see no new edge, so pending presses are
        /// consumed. Each half is skipped while its force-idle flag is set, so the release wait
        /// still sees the live state.
        /// </summary>
        public void ClearPresses()
        {
            
            if (!ForceIdleUntillAllButtonsReleased)
            {
                LastPadState = CurrentPadState;
                RightStickStates.XferState();
                LeftStickStates.XferState();
            }
            if (!ForceIdleUntillAllMouseReleased)
            {
                Gm.LastKeyboardState = Gm.CurrentKeyboardState;
                Gm.LastMouseState = Gm.CurrentMouseState;
            }
        }
        /// <summary>
        /// Setting both pad states to blank and clearing the stick trackers drops any held input.
        /// Last is assigned first so current can be copied from it.
        /// </summary>
        public void ClearButtonHolds()
        {
            LastPadState = Detour.BlankGamePadState;
            CurrentPadState = LastPadState;
            LeftStickStates.Clear();
            RightStickStates.Clear();
        }

		/// <summary>
		/// The keyboard check applies only to controller index One. A disconnected pad always
		/// reports false; otherwise any difference from the blank pad state in buttons, dpad,
		/// sticks or triggers counts as input.
		/// </summary>
		public bool IsAnyActionPressed()
		{
			// Keyboard is pseudo since CurrentPadState is faked, but this way
			// nothing else is needed
			if (Detour.UseKeyboard && PlayerControllerIndex == PlayerIndex.One)
			{
				if (KeyBindingMap[KeyBinding.BindingCode.MainAction].IsHeld() ||
					KeyBindingMap[KeyBinding.BindingCode.MenuAction].IsHeld())
				{
					return true;
				}
			}

			// We set it to all defaults for comparison, even though who cares
			// really bc an inactive one will be disconnected so regardless
			// none of the 3 will evaluate true
			if (!CurrentPadState.IsConnected)
				return false;

			// Any kind of button press
			return CurrentPadState.Buttons != Detour.BlankGamePadState.Buttons ||
			 CurrentPadState.DPad != Detour.BlankGamePadState.DPad ||
				  CurrentPadState.ThumbSticks != Detour.BlankGamePadState.ThumbSticks ||
				   CurrentPadState.Triggers != Detour.BlankGamePadState.Triggers;
		}// end of IsAnyActionPressed

		public bool IsBlueprintRotate()
		{
			return IsPressed(KeyBinding.BindingCode.RotateTile) && !ScoreBoardFlag;
		}// end of IsBlueprintRotate

		/// <summary>
		/// Returns false for AI and remote players. While either force-idle flag is set, every
		/// binding reads as unpressed until all gamepad inputs or all three mouse buttons are
		/// released, and only then is the flag cleared.
		/// </summary>
		public bool IsPressed(KeyBinding.BindingCode k)
		{
			if (IsAI || !IsLocal)
				return false;


            // This only happens when going into main game
            if (ForceIdleUntillAllButtonsReleased == true)
            {
                // Have we gotten all the way such that nothing is pressed anylonger?
                if (IsAnyActionPressed())
                {
                    return false;
                }
                else
                {
                    ForceIdleUntillAllButtonsReleased = false;
                }
            }
            if (ForceIdleUntillAllMouseReleased == true)
            {
                if (Gm.CurrentMouseState.LeftButton == ButtonState.Released &&
                    Gm.CurrentMouseState.MiddleButton == ButtonState.Released &&
                    Gm.CurrentMouseState.RightButton == ButtonState.Released)
                {
                    ForceIdleUntillAllMouseReleased = false;
                }
                else
                {
                    return false;
                }
            }

			if (!(KeyBindingMap.ContainsKey(k)))
				return false;

			KeyBindingSet b = KeyBindingMap[k];
			return b.IsPressed();
		}// end of IsPressed()

		/// <summary>
		/// Same gating as IsPressed, except only the gamepad force-idle flag is checked here, so a
		/// held mouse button does not block IsHeld.
		/// </summary>
		public bool IsHeld(KeyBinding.BindingCode k)
		{
            
			if (IsAI || !IsLocal)
				return false;

			// This only happens when going into main game
			if (ForceIdleUntillAllButtonsReleased == true)
			{
				// Have we gotten all the way such that nothing is pressed anylonger?
				if (IsAnyActionPressed())
				{
					return false;
				}
				else
				{
					ForceIdleUntillAllButtonsReleased = false;
				}
			}

			if (!(KeyBindingMap.ContainsKey(k)))
				return false;

			KeyBindingSet b = KeyBindingMap[k];
			return b.IsHeld();
		}// end of IsHeld()

        public bool IsPressedMenuNextOrMetaNext()
        {
            return IsPressed(KeyBinding.BindingCode.MenuNext)
                || IsPressed(KeyBinding.BindingCode.MetaMenuNext);
        }// end of IsPressedMenuNextOrMEtaNext

        public bool IsPressedMenuPrevOrMetaPrev()
        {

            return IsPressed(KeyBinding.BindingCode.MenuPrev)
               || IsPressed(KeyBinding.BindingCode.MetaMenuPrev);
        }// end of IsPressedMenuPrevOrMetaPrev

        /// <summary>
        /// Pseudo thumbstick "buttons" fire only on the frame the stick enters a direction after
        /// all directions were off; real buttons fire on a down edge against LastPadState.
        /// </summary>
        public bool IsButtonPressed(Buttons button)
		{
			// Special *value* for directions, pseudo buttons
			if (button == Buttons.LeftThumbstickDown)
				return LeftStickStates.CurrentDown && LeftStickStates.AllWereOff;
			if (button == Buttons.LeftThumbstickUp)
				return LeftStickStates.CurrentUp && LeftStickStates.AllWereOff;
			if (button == Buttons.LeftThumbstickLeft)
				return LeftStickStates.CurrentLeft && LeftStickStates.AllWereOff;
			if (button == Buttons.LeftThumbstickRight)
				return LeftStickStates.CurrentRight && LeftStickStates.AllWereOff;

			if (button == Buttons.RightThumbstickDown)
				return RightStickStates.CurrentDown && RightStickStates.AllWereOff;
			if (button == Buttons.RightThumbstickUp)
				return RightStickStates.CurrentUp && RightStickStates.AllWereOff;
			if (button == Buttons.RightThumbstickLeft)
				return RightStickStates.CurrentLeft && RightStickStates.AllWereOff;
			if (button == Buttons.RightThumbstickRight)
				return RightStickStates.CurrentRight && RightStickStates.AllWereOff;




			if (CurrentPadState.IsButtonDown(button) && LastPadState.IsButtonUp(button))
				return true;
			return false;
		}// end of IsButtonPressed

		/// <summary>
		/// Held is level-triggered: thumbstick directions report their current state with no
		/// AllWereOff check, so they stay true every frame the stick is pushed.
		/// </summary>
		public bool IsButtonHeld(Buttons button)
		{


			// Special *value* for directions, pseudo buttons
			if (button == Buttons.LeftThumbstickDown)
				return LeftStickStates.CurrentDown;
			if (button == Buttons.LeftThumbstickUp)
				return LeftStickStates.CurrentUp;
			if (button == Buttons.LeftThumbstickLeft)
				return LeftStickStates.CurrentLeft;
			if (button == Buttons.LeftThumbstickRight)
				return LeftStickStates.CurrentRight;

			if (button == Buttons.RightThumbstickDown)
				return RightStickStates.CurrentDown;
			if (button == Buttons.RightThumbstickUp)
				return RightStickStates.CurrentUp;
			if (button == Buttons.RightThumbstickLeft)
				return RightStickStates.CurrentLeft;
			if (button == Buttons.RightThumbstickRight)
				return RightStickStates.CurrentRight;


			return CurrentPadState.IsButtonDown(button);
		}// end of IsButtonHeld

		/// <summary>
		/// Keyboard arrows stand in for the stick only for player One outside the main game screen.
		/// Up wins over Down when both are held.
		/// </summary>
		public float VertLeftStick()
		{
			// If keyboard, then convert from short to the whole thing
			if (Detour.UseKeyboard && PlayerControllerIndex == PlayerIndex.One && !Gm.IsInMainGameScreen)
			{
				if (Gm.IsKeyboardHeld(Keys.Up))
					return (float)KeyboardThumbstickEquiv;
				else if (Gm.IsKeyboardHeld(Keys.Down))
					return (float)(-KeyboardThumbstickEquiv);

			}
			return PowerCurve(CurrentPadState.ThumbSticks.Left.Y);

		}// end of VertLeftStick()

		public float HorizLeftStick()
		{
			// If keyboard, then convert from short to the whole thing
			if (Detour.UseKeyboard && PlayerControllerIndex == PlayerIndex.One && !Gm.IsInMainGameScreen)
			{
				if (Gm.IsKeyboardHeld(Keys.Left))
					return (float)-KeyboardThumbstickEquiv;
				else if (Gm.IsKeyboardHeld(Keys.Right))
					return (float)KeyboardThumbstickEquiv;

			}
			return PowerCurve(CurrentPadState.ThumbSticks.Left.X);

		}// end of HorizLeftStick()

        /// <summary>
        /// Horizontal component of any mouse movement that should push the
        /// view/crosshair direction
        /// </summary>
        /// <returns></returns>
		public float ViewPushX()
		{

			if (IgnoreMouse)
				return 0;

			if (ViewArea != null && Gm.IsPlaying)
			{
				// aNormalized coordinates is values -1 to 1. x and y is    
				// in [-1,1] bounds for x and world Z bounds for y zero being direct center
				// x and y are from -1 to 1, so 1 wide
				float xN = (float)(DrawContext.PixelsToVirtualX(Gm.CurrentMouseState.X) - ViewArea.AbsoluteCenterX);
				xN /= (float)(ViewArea.Width);
				if (Math.Abs(xN) > PushCenterHole)
				{
					return xN * PushFact;
				}
			}
			return 0;
		}// end of ViewPushX

		/// <summary>
		/// Vertical component of any mouse movement that should push the
		/// view/crosshair direction
		/// </summary>
		/// <returns></returns>
		public float ViewPushY()
		{
			if (IgnoreMouse)
				return 0;

			if (ViewArea != null && Gm.IsPlaying)
			{
				// normalized coordinates is values -1 to 1. x and y is    
				// in [-1,1] bounds for x and world Z bounds for y zero being direct center
				// x and y are from -1 to 1, so 1 wide
				float yN = (float)(DrawContext.PixelsToVirtualY(Gm.CurrentMouseState.Y) - ViewArea.AbsoluteCenterY);
				yN /= (float)(ViewArea.Height);
				if (Math.Abs(yN) > PushCenterHole)
				{
					// Negated because screen Y grows downward while a positive push means up.
					return -yN * PushFact;
				}
			}
			return 0;
		}// end of ViewPushY

		public float VertRightStick()
		{
			return PowerCurve(CurrentPadState.ThumbSticks.Right.Y);
		}// end of VertRightStick()

		public float HorizRightStick()
		{
			return PowerCurve(CurrentPadState.ThumbSticks.Right.X);
		}// end of HorizRightStick()

        /// <summary>
        /// Tried to wrap this per MSDN, but they lied!  There is no FromAPM() extension.
        /// That should be all there is Too it.  /sigh
        /// </summary>
        internal void BeginGetProfile()
        {
            TheGamer.BeginGetProfile(GetProfileCallback, TheGamer);
        }// end of BeginGetGamerProfile()

        /// <summary>
        /// This runs on the async callback. A profile lookup failure is swallowed, so
        /// IsProfileValid stays unset and the icon is unchanged.
        /// </summary>
        private static void GetProfileCallback(IAsyncResult ar)
        {
            IGamer player = ar.AsyncState as IGamer;
            Player pd = player.Tag as Player;

            try
            {

                IGamerProfile profile = (player as SteamGamer).EndGetProfile(ar);

                pd.GamerIcon = profile.GamerPicture;

                pd.IsProfileValid = true;
            }
            catch
            {
                // This generally means user is not found!
            }
        }// end of GetProfileCallback()

        /// <summary>
        /// Separted out things from LeaveGame() which were both needed on host for
        /// when one left and on client for when it left.
        /// </summary>
        internal void LeaveGame()
        {
            // This path runs both on the host when another player leaves and on the client that
            // leaves. The factory is dropped before GameEnded runs.
            IsPartyLeader = false;
            isAbandoned = true;
            FactoryTile = null;
            GameEnded();
        }// end of LeaveGame()

        public bool IsLocal
        {
            // A player with no gamer, such as AI, counts as local and never as remote.
            get { return TheGamer == null || TheGamer.IsLocal; }
        }// end of IsLocal

        public bool IsRemote
        {
            get { return TheGamer != null && !TheGamer.IsLocal; }
        }// end of IsRemote

		/// <summary>
		/// The target is the edge opposite the factory's edge. A factory on no edge leaves the
		/// target unchanged.
		/// </summary>
		public void ValidatePlayerTargetSide()
		{

			// These party games don't support a per-player target side.
			if (Gm.IsSurvival || Gm.IsTurretDefense)
			{
				PlayerTarget = BoardSideType.North; // not set, can be everyone attacking north.
			}
			else
			{
				ValidatePlayersFactory();
				if (FactoryTile != null)
				{
					if (FactoryTile.IsOnBoardEdge(BoardSideType.North))
					{
						this.PlayerTarget = BoardSideType.South;
					}
					else if (FactoryTile.IsOnBoardEdge(BoardSideType.South))
					{
						this.PlayerTarget = BoardSideType.North;
					}
					else if (FactoryTile.IsOnBoardEdge(BoardSideType.East))
					{
						this.PlayerTarget = BoardSideType.West;
					}
					else if (FactoryTile.IsOnBoardEdge(BoardSideType.West))
					{
						this.PlayerTarget = BoardSideType.East;
					}
				}
			}
		}// end of ValidatePlayerTargetSide()

		public void ValidatePlayersFactory()
		{
			// This can happen late since when Quest is selected, by the time we send
			// the challenge specific factoryTile, the GenerateFactoryTiles has
			// already been called.
			if (FactoryTile == null)
			{
				// If several factories match, the last matching one wins.
				for (int index = 0; index < Sc.Factories.Length; index++)
				{
					if (Sc.Factories[index] != null &&
						 Sc.Factories[index].Owner == this.PlayerPosition)
					{
						FactoryTile = Sc.Factories[index];
					}
				}
			}
		}// end of ValidatePlayersFactory()

		/// <summary>
		/// Order matters: stats and turret count are set before the target side, and the cannon
		/// rotation depends on that target. Coins are reset after the rules run, and turret defense
		/// then overrides them with 20 coins and no income.
		/// </summary>
		public void GameStarted()
        {

			SetupDefaultHotKeyBindingMap(KeyBindingMap);
            ShowPostGameStats = false;
            Stats.Clear();
            Stats.TruckWinCount = 0;
			if(!Gm.IsSurvival)
			{
				RemoveAllVehicles();
			}


			DidntCauseAnyExplosions = true;
			TotalTruckFlatTireWinsThisGame = 0;
			CountOfTrucksThatDroveByDonutShopsWhileFullyUpgraded = 0;


            // At least one overlay callback happens before the EndGame
            // overlay gets added in, this is evil to stale callbacks
            WinLosePopupTimer = 0;
            WinLoseTexture = null;

            ShowMinimap = false;
            ShowPostGameStats = false;
			Stats._turretCount = ScanForOwnerTurrets();
			ShowWinLosePopup = false;

			ValidatePlayerTargetSide();

			AutoMoveToViewPoint = false;
			FactoryDoorTimer = 0;
			FactoryIsTargeted = false;
			ItemCostOdo.Value = 1;

			FactoryCannonRotation = PlayerTargetProcessor.RotationTowardTargetSide();

			// Postpones the next ping by 5 seconds of real time from match start.
			LastPingTime = Detour.Gt.TotalRealTime.TotalSeconds + 5;

			for(int index =0; index < Rules.Count; index++)
			{
				Rules[index].GameStarted();
			}

			if (Detour.MelterixStaffMode)
			{
				CoinsPerSecond = 2;
			}
			else
			{
				CoinsPerSecond = Sc.CoinsPerSecond;// Set in Server flow too
			}


			// reset
			Coins = Sc.StartCredits;
			Stats.CreditsAcquired = 0;

			if (!Gm.IsTurretDefense && !Gm.IsSurvival)
			{
				GoArrowOn();
			}

			if (Gm.IsTurretDefense)
			{
				Coins = 20;
				CoinsPerSecond = 0;
			}

            // Excluded actions are rebuilt from the screen's list each match, so anything excluded
            // during play does not carry over.
            ExcludedActions.Clear();
            ExcludedActions.AddRange(Sc.ExcludedActions);
			OverrideMenuItemLockDisplay = MenuItemId.None;

            SetupGameStartViewPosition(!Gm.IsTutorial);

			// This is rk3, for old tumbleweed method, we
			// don't need to.
			DestroyScrollingWaterMaskTiles();

			if (!Sc.IsSegmentMode)
			{
				Vehicles.Clear();
			}
			else
			{
				// In segment mode the factory is cleared after ValidatePlayerTargetSide has used
				// it.
				_factoryTile = null; // setk this in line with main screen
				CreateScrollingWaterMaskTiles();
			}

			if (!IsAI)
			{
				SetupNoBuildPlanarTextureTrackers();
			}


            // The charity button is greyed out when the map has no swamps.
            InGameIconButtonComponent charityButton = GetIconButtonItemById(MenuItemId.DonateToCharity) as InGameIconButtonComponent;

            // Grey out this action if no oasises on the map
            if (Sc.HasSwamps)
            {
                if(charityButton != null)
                    charityButton.RedOut = false;
            }
            else
            {
                if(charityButton != null)
                    charityButton.RedOut = true;
            }
			SetupTeamRepFlagsAllPlayers();

            if (IsBoxLeader)
            {
                SetupOdos();
			}

			// Fog is cleared and then set again, so the fog starts fresh for the new match.
			ClearAllFog();
			SetAllFog();

        }// end of GameStarted()

        /// <summary>
        /// Returns the first rule that is an instance of the type, subclasses included, or null if
        /// none matches.
        /// </summary>
        public AIRule FindAIRule(Type typeOfRule)
        {
            for (int index = 0; index < Rules.Count; index++)
            {
                if (typeOfRule.IsInstanceOfType(Rules[index]))
                {
                    return Rules[index];
                }
            }
            return null;
        }// end of FindAIRule()

	}// end of partial Player class
}// end of namespace Detour
