using Microsoft.Xna.Framework;
using PalmEngine.Particles;
using Detour.GamePlay;
using Detour.Screens;
using Detour.Screens.Blueprints;
using Detour.ScreenComponents;
using Detour.Communicators;
using Detour.Sfx;
using static Detour.Graphics.DetourModel;

namespace Detour
{
    public partial class Player : DetourBase, LoadStoreI, SfxListener
    {
        #region Per-frame turn

        /// <summary>
        /// An AI player runs its rules on the leader box only, so an AI is not driven once per
        /// box. A local player moves the view, keeps the tool preview on the cone and acts on its
        /// keys; while idle (a popup is up) or typing a chat line it reads no keys.
        /// </summary>
        private void UpdateInGame(bool idle)
        {
            // Coins flow in at the game's rate from the end of the countdown until there is a winner;
            // the player's vehicles drive on their paths, and the leader box names the winner.
            if (!Gm.IsInStartupCountdown && !Gm.HasWinner && !Gm.IsGameHardPaused)
            {
                Coins += CoinsPerSecond * DeltaT;
                Stats.CreditsAcquired += CoinsPerSecond * DeltaT;
                Tile.UpdatePathCosts(this);
                UpdateVehicles();
            }
            if (Gm.IsLeaderBox)
            {
                Sc.CheckForWinner(this);
                GameWrapperClient.Singelton.AnnounceWinnerIf(this);
            }
            if (IsAI)
            {
                if (Gm.IsLeaderBox)
                    UpdateAI();
                return;
            }
            if (IsRemote)
                return;

            UpdateViewPointZoom();
            UpdateBrakeIconState();
            UpdateFocusedFlatTireTruck();
            if (LeftRightShoulderSuspendTimer > 0)
                LeftRightShoulderSuspendTimer -= DeltaT;

            if (idle || Gm.IsKeyboardOff)
                return;

            // The main action is taken here, so the same press must not also reach the focused
            // menu item as a click.
            bool mainAction = IsPressed(KeyBinding.BindingCode.MainAction);
            if (mainAction)
                Gm.EventAlreadyTaken = true;

            UpdateViewInput();
            if (IsPressed(KeyBinding.BindingCode.GotoAnnouncement) && ShouldersFree)
                GotoLatestAnnouncement();

            if (Gm.HasWinner || isLostChallenge || ScoreBoardFlag)
                return;

            UpdateToolBlueprint();
            // Under a bridge the rotate key lifts the nails onto the bridge deck instead.
            NailsBlueprint nails = TheBlueprint as NailsBlueprint;
            if (nails != null)
                nails.high = FocusTile.IsUnderABridge && (nails.high != IsBlueprintRotate());

            if (IsPressed(KeyBinding.BindingCode.Bulldoze))
                ActionBulldoze();
            else if (mainAction)
                MainActionPressed();
        }

        /// <summary>
        /// Each vehicle moves; one that is done is taken off the board (PreRemoval keeps it among
        /// the defunct ones).
        /// </summary>
        private void UpdateVehicles()
        {
            for (int i = 0; i < Vehicles.Count; i++)
            {
                Vehicles[i].Update();
                if (Vehicles[i].NeedsRemoval)
                {
                    Vehicles[i].PreRemoval();
                    Vehicles.RemoveAt(i--);
                }
            }
        }

        /// <summary>
        /// The editor owner's turn: the view, the symmetry mode (cycling 1 to 5; the quarter-turn
        /// mode 5 only on a square board), the tool preview and rotation, placing and
        /// bulldozing. Save menu, board options and tile settings are the editor screen's keys.
        /// </summary>
        private void UpdateInEditor(bool idle)
        {
            if (idle || Gm.IsKeyboardOff)
                return;

            bool mainAction = IsPressed(KeyBinding.BindingCode.MainAction);
            if (mainAction)
                Gm.EventAlreadyTaken = true;

            UpdateViewInput();

            if (IsPressed(KeyBinding.BindingCode.SymmetryModes))
            {
                Gm.PlayMenuClick();
                SymmetryLevel = SymmetryLevel % 5 + 1;
                if (SymmetryLevel == 5 && Sc.WidthInTiles != Sc.HeightInTiles)
                    SymmetryLevel = 1;
            }

            UpdateToolBlueprint();

            if (IsPressed(KeyBinding.BindingCode.Bulldoze))
                BulldozeInEditor();
            else if (mainAction)
                MainActionPressed();
        }

        /// <summary>
        /// A mouse press on one of the menu's item icons selects that item; any other press acts
        /// with the selected item at the cone.
        /// </summary>
        private void MainActionPressed()
        {
            InGameIconButtonComponent icon = LastActionWasMouse ? IconUnderMouse() : null;
            if (icon != null)
                SetSelectedIconButtonItemById((MenuItemId)icon.ClientInt);
            else
                ActOnMenuItem(GetSelectedItemId());
        }

        private InGameIconButtonComponent IconUnderMouse()
        {
            int x = DrawContext.PixelsToVirtualX(Gm.CurrentMouseState.X);
            int y = DrawContext.PixelsToVirtualY(Gm.CurrentMouseState.Y);
            foreach (ScreenComponent list in VerticalCategoryIcons.Children)
            {
                if (!list.IsVisible)
                    continue;
                foreach (ScreenComponent item in list.Children)
                {
                    if (item.AbsoluteRect.Contains(x, y))
                        return item as InGameIconButtonComponent;
                }
            }
            return null;
        }

        /// <summary>
        /// Pan with the pan keys or the mouse at the view's edge, along the player's own
        /// forward and right; the faster-scrolling key doubles the speed. The zoom keys cross the
        /// whole view distance range in one second. The wheel steps through the menu items and
        /// the minimap key shows or hides the minimap.
        /// </summary>
        private void UpdateViewInput()
        {
            if (IsPressed(KeyBinding.BindingCode.ViewMinimap) && ShouldersFree)
                ShowMinimap = !ShowMinimap;

            int wheel = Gm.GetMouseScrollDelta();
            if (wheel < 0)
                VerticalCategoryIcons.ScrollSelectPlus();
            else if (wheel > 0)
                VerticalCategoryIcons.ScrollSelectMinus();

            if (AutoMoveToViewPoint)
                return;

            float right = 0, forward = 0, zoom = 0;
            if (UseMouse && Gm.IsMouseOnScreen)
            {
                right = ViewPushX();
                forward = ViewPushY();
            }
            if (IsHeld(KeyBinding.BindingCode.PanRight)) right += 1;
            if (IsHeld(KeyBinding.BindingCode.PanLeft)) right -= 1;
            if (IsHeld(KeyBinding.BindingCode.PanUp)) forward += 1;
            if (IsHeld(KeyBinding.BindingCode.PanDown)) forward -= 1;
            if (IsHeld(KeyBinding.BindingCode.ZoomIn)) zoom -= 1;
            if (IsHeld(KeyBinding.BindingCode.ZoomOut)) zoom += 1;
            if (right == 0 && forward == 0 && zoom == 0)
                return;

            float speed = MapScrollSpeed * DeltaT;
            if (IsHeld(KeyBinding.BindingCode.FasterScrolling))
                speed *= 2;
            LookAtPoint += (PlayerTargetProcessor.RightVector() * right + PlayerTargetProcessor.ForewardVector() * forward) * speed;
            ViewDistance += zoom * (MaxViewDistance - MinViewDistance) * DeltaT;
            SetViewPoint();
        }

        /// <summary>
        /// On a pad the shoulders pump a flat tyre, so they do nothing else while a tyre is flat
        /// and for a moment after it is pumped up.
        /// </summary>
        private bool ShouldersFree
        {
            get { return FocusedFlatTireTruck == null && LeftRightShoulderSuspendTimer <= 0; }
        }

        /// <summary>
        /// The newest announcement that has a place on the board, as the announcement list marks
        /// it.
        /// </summary>
        private void GotoLatestAnnouncement()
        {
            for (int i = Gm.Announcements.Count - 1; i >= 0; i--)
            {
                AnnouncementItem ai = Gm.Announcements[i];
                if (ai.TheVehicle != null)
                    LookAtPoint = ai.TheVehicle.LocationWorld;
                else if (ai.BoardLocation.X >= 0)
                    LookAtPoint = BoardToWorld(ai.BoardLocation);
                else
                    continue;
                SetViewPoint();
                return;
            }
        }

        /// <summary>
        /// The truck whose flat tyre the pump keys work on: the one already chosen while it is
        /// still flat, else the first flat one.
        /// </summary>
        private void UpdateFocusedFlatTireTruck()
        {
            if (FocusedFlatTireTruck != null && FocusedFlatTireTruck.FlatTirePumpCountdown > 0 && !FocusedFlatTireTruck.NeedsRemoval)
                return;
            FocusedFlatTireTruck = null;
            foreach (Vehicle v in Vehicles)
            {
                Truck t = v as Truck;
                if (t != null && t.FlatTirePumpCountdown > 0 && !t.IsDrivingOffBoard && !t.IsExploding && !t.NeedsRemoval)
                {
                    FocusedFlatTireTruck = t;
                    return;
                }
            }
        }

        /// <summary>
        /// The road preview takes the road piece that fits the tile under the cone.
        /// </summary>
        private void UpdateToolBlueprint()
        {
            if (GetSelectedItemId() == (int)MenuItemId.BuildRoad)
                SetupBuildRoadBlueprint();
            UpdateBlueprintIf();
        }

        public void UpdateBlueprintIf()
        {
            if (TheBlueprint != null)
                TheBlueprint.Update();
        }

        #endregion

        #region Menu actions

        /// <summary>
        /// Click handler of every in-game menu item: a click, the menu action key or a hot key on
        /// the item acts with it.
        /// </summary>
        private void InGameMenuHandler(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            ActOnMenuItem(source.ClientInt);
        }

        /// <summary>
        /// Acts with a menu item at the focus tile. An excluded item, or the focused button still
        /// cooling down, only flashes the error. In the editor the item's tool is placed.
        /// </summary>
        public bool ActOnMenuItem(int menuItemId)
        {
            MenuItemId id = (MenuItemId)menuItemId;
            if (ExcludedActions.Contains(id) || (!IsAI && !IsCoolCurrentButton))
            {
                FlashError();
                return false;
            }
            LastClickedOnAction = id;

            if (Gm.IsEditing)
                return PlaceInEditor();

            switch (id)
            {
                case MenuItemId.BuildRoad:
                    return GenericActionPlace(BuildCostCalc.RoadBuildCost(this), id, RoadStraightModel.ModelId);
                case MenuItemId.BuildBridge:
                    return GenericActionPlace(BuildCostCalc.RoadBuildBridgeCost(this), id, BridgeModel.ModelId);
                case MenuItemId.BuildTunnel:
                    return GenericActionPlace(BuildCostCalc.RoadBuildTunnelCost(this), id, TunnelModel.ModelId);
                case MenuItemId.Bulldoze:
                    return ActionBulldoze();
                case MenuItemId.LaunchTruck:
                    return ActionLaunchTruck();
                case MenuItemId.FasterSpeed:
                case MenuItemId.FasterSpeed2:
                case MenuItemId.FasterSpeed3:
                    return ActionUpgradeTruck();
                case MenuItemId.StreetSweeper:
                    return ActionLaunchSweeper();
                case MenuItemId.Scan:
                    return ActionScanTacks();
                case MenuItemId.ShieldTruck:
                    return ActionShieldTruck();
                case MenuItemId.Bribe:
                    return ActionLaunchPolice();
                case MenuItemId.DonateToCharity:
                    return ActionCharity();
                case MenuItemId.SmallBomb:
                    return ActionSmallBomb();
                case MenuItemId.LargeBomb:
                    return ActionLargeBomb();
                case MenuItemId.EmpBomb:
                    return ActionEmpBomb();
                case MenuItemId.Nails:
                    return ActionDropNails();
                case MenuItemId.BuildAirTurret:
                    return ActionBuildAirTurret();
                case MenuItemId.BuildGroundTurret:
                    return ActionBuildGroundTurret();
                case MenuItemId.BuildDonutShop:
                    return ActionBuildDonutShop();
                case MenuItemId.BuildScannerTower:
                    return ActionBuildScannerTower();
                case MenuItemId.PlaceGoldmine:
                    return ActionPlaceGoldmine();
                case MenuItemId.PlaceJaggedMountain:
                    return ActionPlaceJaggedMountain();
                case MenuItemId.PlaceHill:
                    return ActionPlaceHill();
                case MenuItemId.PlaceCity:
                    return ActionPlaceCity();
                case MenuItemId.PlaceWetlands:
                    return ActionPlaceWetlands();
                case MenuItemId.PlaceRough:
                    return ActionPlaceRough();
                case MenuItemId.UpgradeTurretArmor:
                case MenuItemId.UpgradeTurretDamage:
                case MenuItemId.UpgradeTurretRange:
                case MenuItemId.UpgradeTurretRateOfFire:
                    return ActionUpgradeTurrets(id);
            }
            return false;
        }

        public bool ActionLargeBomb()
        {
            Point coords = ConePointBoard;
            if (Coins >= BuildCostCalc.BigBombCost(this))
            {
                StartCooldownTimerIf();
                return Communicator.Communicators[LargeBomb.Id].TellHost(this, coords);
            }
            FlashError();
            return false;
        }

        public bool ActionEmpBomb()
        {
            Point coords = ConePointBoard;
            if (Coins >= BuildCostCalc.EmpBombCost(this))
            {
                StartCooldownTimerIf();
                return Communicator.Communicators[EmpBomb.Id].TellHost(this, coords);
            }
            FlashError();
            return false;
        }

        /// <summary>
        /// Removes the player's own road, bridge, tunnel, turret or donut shop, or rocks or
        /// trees, at the focus tile; the host checks which.
        /// </summary>
        public bool ActionBulldoze()
        {
            if (Coins >= BuildCostCalc.RoadDestroyCost(this) && Communicator.Communicators[RemoveRoadTile.Id].TellHost(this))
                return true;
            FlashError();
            return false;
        }

        #endregion

        #region Editor tools

        /// <summary>
        /// A factory needs its team first: the colour popup opens, and the editor places the
        /// factory at FactoryPoint when the colour is chosen.
        /// </summary>
        private bool PlaceInEditor()
        {
            if (TheBlueprint is FactoryBlueprint)
            {
                if (!TheBlueprint.CanBePlaced())
                {
                    FlashError();
                    return false;
                }
                GameWrapperEditor.Singelton.FactoryPoint = FocusCoords;
                GameWrapperEditor.Singelton.SwitchTo(FactoryColorPopup.Singelton, ScreenBase.ReasonType.PoppingUp, this);
                return true;
            }
            if (TheBlueprint == null)
                return false;
            TheBlueprint.PerformInEditorPlacement();
            return true;
        }

        /// <summary>
        /// Clears the focus tile and its symmetric copies to grass, as many copies as the
        /// blueprints place.
        /// </summary>
        private void BulldozeInEditor()
        {
            int copies = SymmetryLevel == 1 ? 1 : (SymmetryLevel <= 3 ? 2 : 4);
            for (int i = 0; i < copies; i++)
            {
                Point pt = Blueprint.GetSymmetricLocation(SymmetryLevel, FocusCoords, i);
                Sc.ClearTileToGrass(null, pt.X, pt.Y);
                Sc.Board[pt.Y][pt.X].FlagCheckForNeighborsNearAndFar();
            }
            Sc.IsDamagedInEditor = true;
            Sc.ValidateFactoriesListAndMineAndGarageCounts();
        }

        #endregion

        #region Chat, view and counts

        /// <summary>
        /// The chat keys open the chat line over the current screen: one to everyone, one to the
        /// team.
        /// </summary>
        private void PopChatIf()
        {
            if (IsPressed(KeyBinding.BindingCode.GlobalChat))
                ChatInput.Singelton.Popup(true, Gm.CurrentScreen, this, false);
            else if (IsPressed(KeyBinding.BindingCode.TeamChat))
                ChatInput.Singelton.Popup(false, Gm.CurrentScreen, this, false);
        }

        /// <summary>
        /// The camera looks 300 units below the look-at point, as SetupCamera sets it.
        /// </summary>
        public void UpdateCameraPosition()
        {
            camera.View = Matrix.CreateLookAt(ViewPoint, LookAtPoint + (Vector3.Down * 300), Vector3.Up);
            camera.Position = ViewPoint;
        }

        public void SynchConeToLookAtPoint()
        {
            ConePoint.X = LookAtPoint.X;
            ConePoint.Z = LookAtPoint.Z;
            KeepConePointOnBoard();
        }

        /// <summary>
        /// Recounts the player's turrets; a local player is told once when the count reaches the
        /// limit, and again only after it has dropped below it.
        /// </summary>
        public void RefreshTurretCount()
        {
            Stats._turretCount = ScanForOwnerTurrets();
            if (Stats._turretCount < MAX_TURRETS)
            {
                TurretLimitAnnounced = false;
            }
            else if (!TurretLimitAnnounced && !IsAI && IsLocal && Gm.IsPlaying && !Gm.IsTurretDefense)
            {
                TurretLimitAnnounced = true;
                Gm.Announce("turret_limit_reached", GamerTagSanitized, ref PlayerColorValues[(int)PositionColor]);
            }
        }

        public int TurretCount
        {
            get { return Stats._turretCount; }
        }

        public int MineCount()
        {
            int count = 0;
            foreach (Tile t in Sc.Mines)
                if (t.IsVirtualOwnedBy(this))
                    count++;
            return count;
        }

        public int GarageCount()
        {
            int count = 0;
            foreach (Tile t in Sc.Garages)
                if (t.IsVirtualOwnedBy(this))
                    count++;
            return count;
        }

        public void RemoveAllVehicles()
        {
            while (Vehicles.Count > 0)
            {
                Vehicles[0].PreRemoval();
                Vehicles.RemoveAt(0);
            }
        }

        /// <summary>
        /// A short burst of the road tile's particle effects on a tile just built.
        /// </summary>
        public void PlaceConstructionDust(Point tb)
        {
            for (int i = 0; i < RoadStraightModel.ParticleEffects.Length; ++i)
            {
                var te = RoadStraightModel.ParticleEffects[i].CreateEmitter<TimedEmitter>(Tile.CreateWorldMatrix(tb.X, tb.Y));
                te.Lifetime = 0.3f;
            }
        }

        /// <summary>
        /// A short burst of the rubble tile's particle effects on a tile just wrecked.
        /// </summary>
        public void PlaceRubbleDust(Point tb)
        {
            for (int i = 0; i < RubbleModel.ParticleEffects.Length; ++i)
            {
                var te = RubbleModel.ParticleEffects[i].CreateEmitter<TimedEmitter>(Tile.CreateWorldMatrix(tb.X, tb.Y));
                te.Lifetime = 0.3f;
            }
        }

        #endregion
    }
}
