using System.Collections.Generic;
using Detour.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Detour.Tests
{
    /// <summary>
    /// Game modes played to their own end (jobs row 7): a team's truck wins for the whole team,
    /// a survival game ends when a truck is lost, game after game, and turret defense when every
    /// garage is taken.
    /// </summary>
    [Collection("Game")]
    public class ModeJobsTests
    {
        readonly Player p;
        readonly GameFixture fixture;

        public ModeJobsTests(GameFixture fixture)
        {
            this.fixture = fixture;
            global::Detour.Detour.DeltaT = 0.1f;
            p = DetourBase.Gm.ALocalGamer;
            p.IsPartyLeader = true;
            p.IgnoreMouse = true;
        }

        void StartGame(global::Detour.Detour.GameTypeType type)
        {
            fixture.StartLobbyGame(type);
            global::Detour.Detour.TotalSecondsSinceGameStart = 0;
        }

        void EndGame()
        {
            DetourBase.Gm.EndGame();
            DetourBase.Gm.GameType = global::Detour.Detour.GameTypeType.FreeForAll;
            DetourBase.Gm.CurrentScreen = MainMenu.Singelton;
            DetourBase.Sc.LoadFromFile("DefaultLobby", Scenario.ScenarioSource.DefaultMaps, true, true);
        }

        void Frame()
        {
            global::Detour.Detour.TotalSecondsSinceGameStart += global::Detour.Detour.DeltaT;
            p.Update(false);
            DetourBase.Gm.ProcessNetworkEvents();
        }

        void Press(Keys key)
        {
            for (int i = 0; i < 3; i++)
                GameWrapperClient.Singelton.Update(false);
            DetourBase.Gm.LastKeyboardState = new KeyboardState();
            DetourBase.Gm.CurrentKeyboardState = new KeyboardState(key);
            GameWrapperClient.Singelton.Update(false);
            p.Update(false);
            DetourBase.Gm.LastKeyboardState = DetourBase.Gm.CurrentKeyboardState;
            DetourBase.Gm.CurrentKeyboardState = new KeyboardState();
            for (int i = 0; i < 4; i++)
                DetourBase.Gm.ProcessNetworkEvents();
        }

        /// <summary>Road from the factory to the target edge, one tile at a time with key 1.</summary>
        void BuildRoadToTargetEdge()
        {
            Point start = p.FactoryInFrontTile.LocationBoard;
            Dictionary<Point, Point> from = new Dictionary<Point, Point> { { start, start } };
            Queue<Point> open = new Queue<Point>();
            open.Enqueue(start);
            Point at = start;
            while (open.Count > 0)
            {
                at = open.Dequeue();
                if (p.PlayerTargetProcessor.IsOnTargetEdge(at.X, at.Y))
                    break;
                foreach (Point d in Scenario.AdjacentDeltas)
                {
                    Point next = new Point(at.X + d.X, at.Y + d.Y);
                    if (from.ContainsKey(next) || !DetourBase.Sc.IsOnBoard(next.X, next.Y))
                        continue;
                    Tile t = DetourBase.Sc.Board[next.Y][next.X];
                    if (!t.IsGrass || t.IsTooNearEnemyFactory(p))
                        continue;
                    from[next] = at;
                    open.Enqueue(next);
                }
            }
            List<Point> path = new List<Point>();
            for (; at != start; at = from[at])
                path.Insert(0, at);
            path.Insert(0, start);
            foreach (Point pt in path)
            {
                p.FocusCoords = pt;
                Press(Keys.D1);
            }
        }

        [Theory]
        [InlineData(global::Detour.Detour.GameTypeType.Conglomerate)]
        [InlineData(global::Detour.Detour.GameTypeType.Merge)]
        public void ATeamTruckWinsTheGameForTheWholeTeam(global::Detour.Detour.GameTypeType type)
        {
            StartGame(type);
            // A teammate on the local player's team.
            Player mate = new Player();
            mate.IsAI = true;
            mate.PlayerTeam = p.PlayerTeam;
            mate.PlayerPosition = Player.PlayerPositionType.Three;
            mate.CreateTileTrackers();
            DetourBase.Gm.Players.Add(mate);
            try
            {
                DetourBase.Sc.TrucksToWin = 1;
                p.Coins = 100;
                BuildRoadToTargetEdge();
                Press(Keys.D4);
                for (int i = 0; i < 3000 && !DetourBase.Gm.HasWinner; i++)
                    Frame();
                // The truck's win is the team's: the teammate's count goes up with it.
                Assert.Equal(p.GamerTag, DetourBase.Gm.WinnerGamertag);
                Assert.Equal(1, mate.Stats.TruckWinCount);
                Assert.Equal(1, mate.Stats.Score);
                Assert.Equal(mate.VirtualPosition, p.VirtualPosition);
                Assert.Equal(1, DetourBase.Gm.TeamCount);
                Assert.True(p.ShowPostGameStats);
            }
            finally
            {
                DetourBase.Gm.Players.Remove(mate);
                EndGame();
            }
        }

        [Fact]
        public void TurretDefenseEndsWithItsScoreOnceTheTrucksHaveTakenEveryGarage()
        {
            StartGame(global::Detour.Detour.GameTypeType.TurretDefense);
            try
            {
                for (int i = 0; i < 3000 && !p.ShowPostGameStats; i++)
                {
                    DetourBase.Gm.TowerAI.Update();
                    Frame();
                }
                Assert.Equal(0, DetourBase.Gm.TowerAI.GarageCount);
                Assert.True(p.ShowWinLosePopup);
                Assert.Equal(GameWrapper.GamesSubStateType.ShowingWinner, GameWrapperClient.Singelton.SubState);
            }
            finally
            {
                EndGame();
            }
        }

        [Theory]
        [InlineData(global::Detour.Detour.GameTypeType.SurvivalCompete)]
        [InlineData(global::Detour.Detour.GameTypeType.SurvivalEndless)]
        public void ASurvivalGameEndsWhenTheTruckIsLostEveryGame(global::Detour.Detour.GameTypeType type)
        {
            for (int game = 0; game < 2; game++)
            {
                StartGame(type);
                Assert.True(DetourBase.Sc.IsSegmentMode);
                for (int i = 0; i < 6000 && !DetourBase.Gm.HasWinner; i++)
                {
                    DetourBase.Sc.Update();
                    Frame();
                }
                Assert.True(DetourBase.Gm.HasWinner, "game " + game);
                Assert.True(p.isLostChallenge);
                Assert.Equal(GameWrapper.GamesSubStateType.ShowingWinner, GameWrapperClient.Singelton.SubState);
                EndGame();
            }
        }
    }
}
