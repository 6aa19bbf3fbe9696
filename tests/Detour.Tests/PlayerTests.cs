using System.Linq;
using Detour.GamePlay;
using Detour.ScreenComponents;
using Detour.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Detour.Tests
{
    /// <summary>
    /// A local player's key presses go through Player.Update, over the loopback session to the
    /// host and back, into the board.
    /// </summary>
    [Collection("Game")]
    public class PlayerTests
    {
        readonly Player p;
        readonly GameFixture fixture;

        public PlayerTests(GameFixture fixture)
        {
            this.fixture = fixture;
            global::Detour.Detour.DeltaT = 0.1f;
            p = DetourBase.Gm.ALocalGamer;
            p.IsPartyLeader = true;
            // The cone follows the look-at point, not the window's mouse.
            p.IgnoreMouse = true;
        }

        /// <summary>
        /// A one-player game on the lobby map, with every tile already seen.
        /// </summary>
        void StartGame()
        {
            fixture.StartLobbyGame(global::Detour.Detour.GameTypeType.FreeForAll);
            Assert.True(DetourBase.Gm.IsPlaying);
            for (int i = 0; i < DetourBase.Sc.HeightInTiles; i++)
                p.Update(true);
            p.AutoMoveToViewPoint = false;
            p.Coins = 100;
        }

        /// <summary>
        /// One frame with the keys down that were up the frame before, then the host's handling
        /// and its broadcast.
        /// </summary>
        void Press(params Keys[] keys)
        {
            DetourBase.Gm.LastKeyboardState = new KeyboardState();
            DetourBase.Gm.CurrentKeyboardState = new KeyboardState(keys);
            p.UpdateBegin();
            p.Update(false);
            p.UpdateEnd();
            DetourBase.Gm.LastKeyboardState = DetourBase.Gm.CurrentKeyboardState;
            DetourBase.Gm.CurrentKeyboardState = new KeyboardState();
            for (int i = 0; i < 4; i++)
                DetourBase.Gm.ProcessNetworkEvents();
        }

        void Select(Player.MenuItemId id)
        {
            Assert.NotNull(p.SetSelectedIconButtonItemById(id));
        }

        Tile FrontOfFactory()
        {
            Tile front = p.FactoryInFrontTile;
            Assert.True(front.IsGrass);
            return front;
        }

        [Fact]
        public void MainActionBuildsTheSelectedRoad()
        {
            StartGame();
            Tile front = FrontOfFactory();
            p.FocusCoords = front.LocationBoard;

            Select(Player.MenuItemId.BuildRoad);
            Press(Keys.LeftControl);

            Assert.True(front.IsRoadway);
            Assert.Equal(p.PlayerPosition, front.Owner);
            Assert.Equal(Player.MenuItemId.BuildRoad, p.LastClickedOnAction);

            // Bulldoze (the right mouse button, here bound to a key as well) takes it away again.
            p.KeyBindingMap[KeyBinding.BindingCode.Bulldoze].Add(new KeyBinding(p, KeyBinding.BindingCode.Bulldoze, Keys.B));
            Press(Keys.B);
            Assert.False(front.IsRoadway);
        }

        // A left click on one of the menu's icons selects its item instead of acting at the cone,
        // though the other keys are read after the click in the same frame.
        [Fact]
        public void AClickOnAMenuIconSelectsItsItem()
        {
            StartGame();
            Select(Player.MenuItemId.BuildRoad);
            ScreenComponent icon = p.VerticalCategoryIcons.Children.Where(l => l.IsVisible).SelectMany(l => l.Children)
                .First(i => i is InGameIconButtonComponent && i.ClientInt != (int)Player.MenuItemId.BuildRoad);

            MouseState up = GameFixture.MouseAt(icon.AbsoluteRect.Center, false);
            DetourBase.Gm.LastMouseState = up;
            DetourBase.Gm.CurrentMouseState = GameFixture.MouseAt(icon.AbsoluteRect.Center, true);
            Press();
            DetourBase.Gm.LastMouseState = DetourBase.Gm.CurrentMouseState = up;

            Assert.Equal(icon.ClientInt, p.GetSelectedItemId());
            Assert.True(p.LastActionWasMouse);
        }

        [Fact]
        public void MainActionLaunchesATruck()
        {
            StartGame();
            p.FocusCoords = FrontOfFactory().LocationBoard;
            Select(Player.MenuItemId.BuildRoad);
            Press(Keys.LeftControl);

            Select(Player.MenuItemId.LaunchTruck);
            float coins = p.Coins;
            Press(Keys.LeftControl);

            Assert.Equal(1, p.TruckCount());
            Assert.True(p.Coins < coins);
        }

        [Fact]
        public void CoinsSpentInPlayAreCountedForThePostGamePage()
        {
            StartGame();
            Player.CoinsPerSecond = 0;
            float used = p.Stats.CreditsUsed;
            p.FocusCoords = FrontOfFactory().LocationBoard;
            Select(Player.MenuItemId.BuildRoad);
            Press(Keys.LeftControl);
            Select(Player.MenuItemId.LaunchTruck);
            Press(Keys.LeftControl);

            Assert.Equal(1, p.TruckCount());
            Assert.Equal(100 - p.Coins, p.Stats.CreditsUsed - used, 3);
        }

        [Fact]
        public void MainActionFiresTheLargeBombAtTheCone()
        {
            StartGame();
            Point target = new Point(DetourBase.Sc.WidthInTiles / 2, DetourBase.Sc.HeightInTiles / 2);
            p.FocusCoords = target;

            Select(Player.MenuItemId.LargeBomb);
            Press(Keys.LeftControl);

            Assert.True(p.FactoryIsTargeted);
            Assert.Equal(DetourBase.Sc.Board[target.Y][target.X].LocationWorld, p.FactoryTargetWorld);
            Assert.Equal(1, p.Stats.BombsLaunched);
            // The bomb costs 8; a frame of income may come on top.
            Assert.Equal(92f, p.Coins, 0);
        }

        [Fact]
        public void MainActionBuildsADonutShopBesideTheRoad()
        {
            StartGame();
            Tile front = FrontOfFactory();
            p.FocusCoords = front.LocationBoard;
            Select(Player.MenuItemId.BuildRoad);
            Press(Keys.LeftControl);

            Tile beside = null;
            foreach (Point d in Scenario.AdjacentDeltas)
            {
                Point pt = new Point(front.BoardX + d.X, front.BoardY + d.Y);
                if (DetourBase.Sc.IsOnBoard(pt.X, pt.Y) && DetourBase.Sc.Board[pt.Y][pt.X].IsGrass)
                    beside = DetourBase.Sc.Board[pt.Y][pt.X];
            }
            Assert.NotNull(beside);
            p.FocusCoords = beside.LocationBoard;

            Select(Player.MenuItemId.BuildDonutShop);
            Press(Keys.LeftControl);

            Assert.True(beside.IsDonutShop);
        }

        [Fact]
        public void EditorPlacesTheToolWithSymmetryAndRotatesIt()
        {
            DetourBase.Gm.EndGame();
            Assert.False(DetourBase.Gm.IsPlaying);
            DetourBase.Gm.CurrentScreen = MainMenu.Singelton;
            MapEditorNewOrLoad.Singelton.NewMapAction(null, p, null);
            Assert.Same(GameWrapperEditor.Singelton, DetourBase.Gm.CurrentScreen);

            // Left Alt turns on the two-fold symmetry: a placed tile is copied point-mirrored.
            Press(Keys.LeftAlt);
            Assert.Equal(2, p.SymmetryLevel);
            p.FocusCoords = new Point(2, 3);
            Select(Player.MenuItemId.EditorMountain);
            Press(Keys.LeftControl);
            Assert.True(DetourBase.Sc.Board[3][2].IsMountain);
            Assert.True(DetourBase.Sc.Board[DetourBase.Sc.HeightInTiles - 4][DetourBase.Sc.WidthInTiles - 3].IsMountain);

            // Q turns the tool a quarter.
            Select(Player.MenuItemId.BuildBridge);
            float rotation = p.TheBlueprint.Rotation;
            Press(Keys.Q);
            Assert.Equal(Tile.FixRotation(rotation + Tile.NINETY), p.TheBlueprint.Rotation, 3);
            DetourBase.Gm.IsEditing = false;
        }

        [Fact]
        public void ViewKeysPanZoomAndShowTheMinimap()
        {
            StartGame();
            p.FocusCoords = new Point(DetourBase.Sc.WidthInTiles / 2, DetourBase.Sc.HeightInTiles / 2);
            Vector3 start = p.LookAtPoint;
            p.ViewDistance = (Player.MinViewDistance + Player.MaxViewDistance) / 2;
            float distance = p.ViewDistance;

            // W pans toward the player's target side, here one tenth of a second's scroll.
            Press(Keys.W);
            Vector3 moved = p.LookAtPoint - start;
            Assert.Equal(p.MapScrollSpeed * 0.1f, Vector3.Dot(moved, p.PlayerTargetProcessor.ForewardVector()), 1);
            // The cone follows the view when the mouse is not used.
            Assert.Equal(p.LookAtPoint.X, p.ConePoint.X, 1);

            Press(Keys.OemMinus);
            Assert.True(p.ViewDistance > distance);

            Assert.False(p.ShowMinimap);
            Press(Keys.Tab);
            Assert.True(p.ShowMinimap);

            // Space goes to the newest announcement that has a place on the board.
            Vector3 there = DetourBase.BoardToWorld(new Point(2, 3));
            DetourBase.Gm.Announce("too_close_to_factory", p.GamerTagSanitized, ref Player.PlayerColorValues[(int)p.PositionColor], ref there);
            Press(Keys.Space);
            Assert.Equal(new Point(2, 3), p.FocusCoords);
        }
            /// <summary>A grass tile beside the player's road at the front of the factory.</summary>
        Tile BesideTheFirstRoad()
        {
            Tile front = FrontOfFactory();
            p.FocusCoords = front.LocationBoard;
            Select(Player.MenuItemId.BuildRoad);
            Press(Keys.LeftControl);
            foreach (Point d in Scenario.AdjacentDeltas)
            {
                Point pt = new Point(front.BoardX + d.X, front.BoardY + d.Y);
                if (DetourBase.Sc.IsOnBoard(pt.X, pt.Y) && DetourBase.Sc.Board[pt.Y][pt.X].IsGrass)
                    return DetourBase.Sc.Board[pt.Y][pt.X];
            }
            return null;
        }

        [Fact]
        public void TowersAreBuiltBesideTheRoad()
        {
            StartGame();
            Tile beside = BesideTheFirstRoad();
            p.FocusCoords = beside.LocationBoard;

            // F8, the hot key, selects the tower and fires it at once (the screen dispatches it).
            DetourBase.Gm.LastKeyboardState = new KeyboardState();
            DetourBase.Gm.CurrentKeyboardState = new KeyboardState(Keys.F8);
            GameWrapperClient.Singelton.Update(false);
            Press();
            Assert.Equal((int)Player.MenuItemId.BuildScannerTower, p.GetSelectedItemId());

            Assert.True(beside.IsScannerTower);
            Assert.Contains(beside, p.ScannerTowers);
        }

        [Fact]
        public void BrakesHoldTheTruckAndThePumpMendsAFlatTyre()
        {
            StartGame();
            p.FocusCoords = FrontOfFactory().LocationBoard;
            Select(Player.MenuItemId.BuildRoad);
            Press(Keys.LeftControl);
            Select(Player.MenuItemId.LaunchTruck);
            Press(Keys.LeftControl);
            Truck truck = (Truck)p.Vehicles[0];

            // E held: the brakes go on over the network and the truck stands.
            Press(Keys.E);
            Assert.True(p.TruckBreaksFlag);
            Vector3 at = truck.LocationWorld;
            Press(Keys.E);
            Assert.Equal(at, truck.LocationWorld);
            // Let go: off again, and a second's delay before they may go on again.
            Press();
            Assert.False(p.TruckBreaksFlag);
            Assert.True(p.TruckBreaksDelayCountdown > 0);

            // A flat tyre is pumped by Z and X in turn, one stroke each.
            truck.MakeFlat();
            Press();
            Assert.Same(truck, p.FocusedFlatTireTruck);
            Press(Keys.X);
            Press(Keys.X);
            Assert.Equal(19f, truck.FlatTirePumpCountdown);
            for (int i = 0; i < 9; i++)
            {
                Press(Keys.Z);
                Press(Keys.X);
            }
            Assert.Equal(1f, truck.FlatTirePumpCountdown);
            Press();
            Press();
            Assert.Equal(0f, truck.FlatTirePumpCountdown);
            Assert.Equal(Vehicle.VehicleState.Moving, truck.TheState);
        }
    }
}
