using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Detour.Screens;
using Xunit;

namespace Detour.Tests
{
    /// <summary>
    /// Starts the game once the way Program.Main does, up to the end of Initialize (content,
    /// communicators, the local player), without running the frame loop. The game's state is
    /// static, so every class that uses it runs in this one collection, one test at a time.
    /// </summary>
    public class GameFixture
    {
        public readonly global::Detour.Detour Game;

        public GameFixture()
        {
            // The Steam stand-in keeps its lobbies in a folder of this run's own.
            Environment.SetEnvironmentVariable("STEAMLINK_DIR", Path.Combine(Path.GetTempPath(), "DetourTests-" + Guid.NewGuid().ToString("N")));
            Game = new global::Detour.Detour();
            Player.LoadResources();
            Game.Graphics.ApplyChanges();
            typeof(Microsoft.Xna.Framework.Game).GetMethod("Initialize", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Game, null);
            SteamLinkPump();
            // Update keeps the frame's time here; the tests drive the game without the loop.
            global::Detour.Detour.Gt = new Microsoft.Xna.Framework.GameTime();
        }

        /// <summary>
        /// A one-player loopback game of the given type on the lobby map, past its countdown.
        /// </summary>
        public void StartLobbyGame(global::Detour.Detour.GameTypeType type)
        {
            DetourBase.Gm.EndGame();
            DetourBase.Gm.CurrentScreen = MainMenu.Singelton;
            DetourBase.Gm.GameType = global::Detour.Detour.GameTypeType.FreeForAll;
            DetourBase.Sc.LoadFromFile("DefaultLobby", Scenario.ScenarioSource.DefaultMaps, true, true);
            DetourBase.Gm.GameType = type;
            DetourBase.Sc.PostLoadPlayerSetup();
            DetourBase.Gm.SetupGameServer(true, true);
            DetourBase.Gm.StartGame();
            Assert.Same(GameWrapperClient.Singelton, DetourBase.Gm.CurrentScreen);
            GameWrapper.countdownTimer = 10;
        }

        /// <summary>Lays the owner's road on a grass tile beside the building and settles ownership, as a turn does.</summary>
        public static void JoinRoadTo(Tile building, Player owner)
        {
            Microsoft.Xna.Framework.Point next = Scenario.AdjacentDeltas.Select(d => new Microsoft.Xna.Framework.Point(building.BoardX + d.X, building.BoardY + d.Y))
                .First(at => DetourBase.Sc.IsOnBoard(at.X, at.Y) && DetourBase.Sc.Board[at.Y][at.X].IsGrass);
            Tile road = DetourBase.Sc.Board[next.Y][next.X];
            road.GroundModelId = Graphics.DetourModel.RoadStraightModel.ModelId;
            road.Owner = owner.PlayerPosition;
            road.FlagCheckForNeighborsNearAndFar();
            while (DetourBase.Sc.EnsureConnectedOwnership()) { }
        }

        /// <summary>A mouse state with the pointer at a virtual point, the left button down if asked.</summary>
        public static Microsoft.Xna.Framework.Input.MouseState MouseAt(Microsoft.Xna.Framework.Point at, bool pressed)
        {
            var dc = DetourBase.Gm.DrawContext;
            object s = new Microsoft.Xna.Framework.Input.MouseState();
            typeof(Microsoft.Xna.Framework.Input.MouseState).GetProperty("X").SetValue(s, dc.ToPixelsX(at.X));
            typeof(Microsoft.Xna.Framework.Input.MouseState).GetProperty("Y").SetValue(s, dc.ToPixelsY(at.Y));
            if (pressed)
                typeof(Microsoft.Xna.Framework.Input.MouseState).GetProperty("LeftButton").SetValue(s, Microsoft.Xna.Framework.Input.ButtonState.Pressed);
            return (Microsoft.Xna.Framework.Input.MouseState)s;
        }

        /// <summary>Lets the Steam hook deliver the local user's arrival.</summary>
        public void SteamLinkPump()
        {
            for (int i = 0; i < 10; i++)
                NetFacade.SteamLinkHook.SH.Update();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
