using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Detour.AIRules;
using Detour.GamePlay;
using Detour.NetFacade;
using Detour.ScreenComponents;
using Detour.Screens;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Detour.Tests
{
    /// <summary>
    /// Playing a game to its end: trucks drive the road to the target
    /// edge, the winner is named and the post-game follows; each game mode runs its own rule to
    /// its own end (a team's win, a lost survival truck, every garage taken in turret defense);
    /// a hosted lobby starts each type on its own board, and starts the next game after one ends.
    /// </summary>
    [Collection("Game")]
    public class PlayJobsTests
    {
        readonly Player p;
        readonly GameFixture fixture;

        public PlayJobsTests(GameFixture fixture)
        {
            this.fixture = fixture;
            global::Detour.Detour.DeltaT = 0.1f;
            p = DetourBase.Gm.ALocalGamer;
            p.IsPartyLeader = true;
            p.IgnoreMouse = true;
        }

        /// <summary>
        /// A one-player loopback game of the given type on the lobby map, past its countdown.
        /// </summary>
        void StartGame(global::Detour.Detour.GameTypeType type)
        {
            fixture.StartLobbyGame(type);
            global::Detour.Detour.TotalSecondsSinceGameStart = 0;
        }

        /// <summary>Leaves the shared game as the other classes expect it.</summary>
        void EndGame()
        {
            DetourBase.Gm.EndGame();
            DetourBase.Gm.Players.RemoveAll(x => x.IsAI);
            DetourBase.Gm.GameType = global::Detour.Detour.GameTypeType.FreeForAll;
            DetourBase.Gm.CurrentScreen = MainMenu.Singelton;
            DetourBase.Sc.LoadFromFile("DefaultLobby", Scenario.ScenarioSource.DefaultMaps, true, true);
        }

        /// <summary>One frame of the game loop for the local player, the network and the time.</summary>
        void Frame()
        {
            global::Detour.Detour.TotalSecondsSinceGameStart += global::Detour.Detour.DeltaT;
            p.Update(false);
            DetourBase.Gm.ProcessNetworkEvents();
        }

        void Press(Keys key)
        {
            DetourBase.Gm.LastKeyboardState = new KeyboardState();
            DetourBase.Gm.CurrentKeyboardState = new KeyboardState(key);
            GameWrapperClient.Singelton.Update(false);
            p.Update(false);
            DetourBase.Gm.LastKeyboardState = DetourBase.Gm.CurrentKeyboardState;
            DetourBase.Gm.CurrentKeyboardState = new KeyboardState();
            for (int i = 0; i < 4; i++)
                DetourBase.Gm.ProcessNetworkEvents();
        }

        /// <summary>The menu buttons' cooldowns run down with the screen.</summary>
        void CoolDown()
        {
            for (int i = 0; i < 3; i++)
                GameWrapperClient.Singelton.Update(false);
        }

        /// <summary>
        /// The shortest line of grass from the front of the factory to the player's target edge
        /// that a road may take.
        /// </summary>
        List<Point> GrassPathToTargetEdge()
        {
            Point start = p.FactoryInFrontTile.LocationBoard;
            Dictionary<Point, Point> from = new Dictionary<Point, Point> { { start, start } };
            Queue<Point> open = new Queue<Point>();
            open.Enqueue(start);
            while (open.Count > 0)
            {
                Point at = open.Dequeue();
                if (p.PlayerTargetProcessor.IsOnTargetEdge(at.X, at.Y))
                {
                    List<Point> path = new List<Point>();
                    for (; at != start; at = from[at])
                        path.Insert(0, at);
                    path.Insert(0, start);
                    return path;
                }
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
            return null;
        }

        /// <summary>Key 1 on each tile of that line, one at a time, as the cooldown allows.</summary>
        void BuildRoadToTargetEdge()
        {
            foreach (Point pt in GrassPathToTargetEdge())
            {
                p.FocusCoords = pt;
                CoolDown();
                Press(Keys.D1);
                Assert.True(DetourBase.Sc.Board[pt.Y][pt.X].IsRoadway);
            }
        }

        /// <summary>Multiplayer, Host Game: the lobby opens once the host's own link is up.</summary>
        void HostFromTheMenus()
        {
            p.LastScenarioName = "DefaultLobby";
            p.LastScenarioLocation = Scenario.ScenarioSource.DefaultMaps;
            ScreenBase.TheReason = ScreenBase.ReasonType.None;
            DetourBase.Gm.CurrentScreen = MainMenu.Singelton;
            MainMenu.Singelton.OnEnter();
            ((ClickableComponent)MainMenu.Singelton.MainMenuButtonsList.Children[1]).Fire(p);
            ((ClickableComponent)HostOrJoin.Singelton.MainMenuButtonsList.Children[1]).Fire(p);
            WaitForLobby();
        }

        /// <summary>The lobby's net-wait popup closes once the link is up.</summary>
        void WaitForLobby()
        {
            for (int i = 0; i < 250 && !SteamLinkHook.IsConnectedP2P; i++, Thread.Sleep(20))
                SteamLinkHook.SH.Update();
            LoadingPopup.Singelton.Update(false);
            Assert.Same(LobbySystemLink.Singelton, DetourBase.Gm.CurrentScreen);
        }

        /// <summary>The game type popup, the type chosen with the arrows, Select.</summary>
        void ChooseGameType(global::Detour.Detour.GameTypeType type)
        {
            LobbyGameType.Singelton.Popup(p, LobbySystemLink.Singelton);
            LobbyGameType.Singelton.ChooserItem.CurrentValue = (float)type;
            LobbyGameType.Singelton.GameTypeCallback(null, p, null);
        }

        /// <summary>The slot popup's Computer Player, a blue computer of medium skill, to play against.</summary>
        void AddComputer()
        {
            PlayerSlotOptions.Singleton.Popup(p, LobbySystemLink.Singelton);
            PlayerSlotOptions.Singleton.ComputerCallback(null, p, null);
            ChoosePlayerColor.Singelton.ChosenColor = Player.PlayerColor.Blue;
            ChoosePlayerColor.Singelton.MoveToPlayersItem();
            ChoosePlayerColor.Singelton.ColorCallback(null, p, null);
            ChooseAIDifficulty.Singelton.AIDifficultyCallback(null, p, null);
            for (int i = 0; i < 50 && !DetourBase.Gm.Players.Exists(x => x.IsAI); i++, Thread.Sleep(20))
            {
                SteamLinkHook.SH.Update();
                DetourBase.Gm.ProcessNetworkEvents();
            }
            Assert.Contains(DetourBase.Gm.Players, x => x.IsAI);
        }

        /// <summary>The key held over lobby frames (it reads its keys every two seconds) until the condition holds.</summary>
        void LobbyKey(Keys key, System.Func<bool> until)
        {
            DetourBase.Gm.LastKeyboardState = new KeyboardState();
            DetourBase.Gm.CurrentKeyboardState = new KeyboardState(key);
            for (int i = 0; i < 100 && !until(); i++)
            {
                DetourBase.Gm.CurrentScreen.Update(false);
                SteamLinkHook.SH.Update();
                DetourBase.Gm.ProcessNetworkEvents();
            }
            DetourBase.Gm.CurrentKeyboardState = new KeyboardState();
            Assert.True(until(), key.ToString());
        }

        /// <summary>F, then Q and the countdown, into the game.</summary>
        void StartFromTheLobby()
        {
            LobbyKey(Keys.F, () => LobbyBase.IsReady);
            LobbyKey(Keys.Q, () => DetourBase.Gm.CurrentScreen == GameWrapperClient.Singelton);
            GameWrapper.countdownTimer = 10;
        }

        /// <summary>The board the game runs on: the scrolling board or the named map.</summary>
        static string Board()
        {
            return DetourBase.Sc.IsSegmentMode ? DetourBase.Sc.WidthInTiles + "x" + DetourBase.Sc.HeightInTiles + " scrolling" : DetourBase.Sc.Name;
        }

        /// <summary>The leader ends the game, everyone goes back to the lobby, and Esc, OK leaves it.</summary>
        void EndAndLeaveTheLobby()
        {
            DetourBase.Gm.EndGame();
            WaitForLobby();
            LobbySystemLink.Singelton.SwitchTo(MainMenu.Singelton, ScreenBase.ReasonType.None, p);
            OkCancelPopup.Singelton.OkCallback(null, p, null);
            Assert.Same(MainMenu.Singelton, DetourBase.Gm.CurrentScreen);
            // No link or packet is left over for the loopback games.
            SteamLinkHook.SH.DestroyGameServer();
            SteamLinkHook.SH.IncomingClientData.Clear();
        }

        /// <summary>A computer where the lobby map needs an opponent, F and Q, the board checked, then out of the lobby.</summary>
        void StartOnItsBoard(string board)
        {
            if (board == "DefaultLobby")
                AddComputer();
            StartFromTheLobby();
            Assert.Equal(board, Board());
            EndAndLeaveTheLobby();
        }

        [Fact]
        public void EachGameTypeStartsOnItsOwnBoardInAFreshLobbyAndInOneHostedAgain()
        {
            var boards = new Dictionary<global::Detour.Detour.GameTypeType, string>
            {
                { global::Detour.Detour.GameTypeType.FreeForAll, "DefaultLobby" },
                { global::Detour.Detour.GameTypeType.Conglomerate, "DefaultLobby" },
                { global::Detour.Detour.GameTypeType.Merge, "DefaultLobby" },
                { global::Detour.Detour.GameTypeType.SurvivalCompete, "16x20 scrolling" },
                { global::Detour.Detour.GameTypeType.SurvivalEndless, "16x20 scrolling" },
                { global::Detour.Detour.GameTypeType.TurretDefense, "turrets" },
            };
            foreach (var type in boards)
            {
                HostFromTheMenus();
                ChooseGameType(type.Key);
                StartOnItsBoard(type.Value);

                // The lobby hosted again shows the type chosen last, and runs it on its board.
                HostFromTheMenus();
                Assert.Equal(type.Key, DetourBase.Gm.GameType);
                StartOnItsBoard(type.Value);
            }
            EndGame();
        }

        [Theory]
        [InlineData(global::Detour.Detour.GameTypeType.SurvivalCompete)]
        [InlineData(global::Detour.Detour.GameTypeType.FreeForAll)]
        public void AfterAGameEndsFAndQInTheLobbyStartAnother(global::Detour.Detour.GameTypeType type)
        {
            HostFromTheMenus();
            ChooseGameType(type);
            if (type == global::Detour.Detour.GameTypeType.FreeForAll)
                AddComputer();
            StartFromTheLobby();
            // The board scrolls until the truck is lost, or the computer's first truck wins.
            DetourBase.Sc.TrucksToWin = 1;
            for (int i = 0; i < 6000 && !DetourBase.Gm.HasWinner; i++)
            {
                global::Detour.Detour.TotalSecondsSinceGameStart += 0.1f;
                DetourBase.Sc.Update();
                foreach (Player q in DetourBase.Gm.Players.ToArray())
                    q.Update(false);
                // The link ping carries what the computer wrote for the host; the link takes a moment.
                if (i % 50 == 0)
                {
                    Communicators.Communicator.Communicators[(int)Communicators.Ping.Id].TellHost(p);
                    Thread.Sleep(20);
                }
                SteamLinkHook.SH.Update();
                DetourBase.Gm.ProcessNetworkEvents();
            }
            Assert.True(DetourBase.Gm.HasWinner);

            // Past the win, Enter goes back to the lobby, where F and Q start the next game.
            for (int i = 0; i < 40; i++)
                GameWrapperClient.Singelton.Update(false);
            p.ButtonLockoutTimer = 0;
            Press(Keys.Enter);
            WaitForLobby();
            StartFromTheLobby();
            EndAndLeaveTheLobby();
            EndGame();
        }

        [Fact]
        public void ATruckOnTheRoadToTheEdgeWinsAndThePostGameFollows()
        {
            StartGame(global::Detour.Detour.GameTypeType.FreeForAll);
            DetourBase.Sc.TrucksToWin = 1;
            p.Coins = 100;
            BuildRoadToTargetEdge();
            Press(Keys.D4);
            Assert.Equal(1, p.TruckCount());

            for (int i = 0; i < 3000 && !DetourBase.Gm.HasWinner; i++)
                Frame();

            Assert.Equal(p.GamerTag, DetourBase.Gm.WinnerGamertag);
            Assert.Equal(1, p.Stats.TruckWinCount);
            Assert.Equal(GameWrapper.GamesSubStateType.ShowingWinner, GameWrapperClient.Singelton.SubState);
            Assert.True(p.ShowPostGameStats);

            // The win is shown for three seconds, then the post-game takes the keys: R hides the
            // stats table and D pages it on.
            for (int i = 0; i < 40; i++)
                GameWrapperClient.Singelton.Update(false);
            Assert.True(global::Detour.Detour.IsPostGame);
            p.ButtonLockoutTimer = 0;
            Press(Keys.R);
            Assert.False(p.ShowPostGameStats);
            Press(Keys.R);
            Player.PostGameCategoryType category = p.PostGameCategory;
            Press(Keys.D);
            Assert.NotEqual(category, p.PostGameCategory);
            EndGame();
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
                CoolDown();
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
        public void CoinsFlowInAfterTheCountdownAndStopAtTheWinner()
        {
            StartGame(global::Detour.Detour.GameTypeType.FreeForAll);
            float coins = p.Coins;
            GameWrapper.countdownTimer = 1;
            Frame();
            Assert.Equal(coins, p.Coins);

            GameWrapper.countdownTimer = 10;
            Frame();
            Assert.Equal(coins + Player.CoinsPerSecond * 0.1f, p.Coins, 3);

            DetourBase.Gm.WinnerGamertag = p.GamerTag;
            coins = p.Coins;
            Frame();
            Assert.Equal(coins, p.Coins);
            DetourBase.Gm.WinnerGamertag = null;
            EndGame();
        }

        [Fact]
        public void ActionsAreRefusedWithoutCreditsAndWhileCoolingDown()
        {
            StartGame(global::Detour.Detour.GameTypeType.FreeForAll);
            p.FocusCoords = p.FactoryInFrontTile.LocationBoard;
            Press(Keys.D1);
            Assert.True(p.FactoryInFrontTile.IsRoadway);

            // No credits: the truck is refused and nothing is paid.
            p.Coins = 0;
            Press(Keys.D4);
            Assert.Equal(0, p.TruckCount());
            Assert.InRange(p.Coins, 0f, 1f);

            // The hot key launches once; at once again, the button is still cooling down.
            p.Coins = 100;
            p.SetSelectedIconButtonItemById(Player.MenuItemId.BuildRoad);
            Press(Keys.D4);
            Assert.Equal(1, p.TruckCount());
            float coins = p.Coins;
            Press(Keys.D4);
            Assert.Equal(1, p.TruckCount());
            Assert.True(p.Coins >= coins);
            EndGame();
        }

        [Fact]
        public void TurretDefenseSendsTruckWavesUntilEveryGarageIsTaken()
        {
            StartGame(global::Detour.Detour.GameTypeType.TurretDefense);
            Assert.Equal("turrets", DetourBase.Sc.Name);
            Assert.Empty(DetourBase.Gm.TowerAI.Trucks);
            for (int i = 0; i < 600 && DetourBase.Gm.TowerAI.Trucks.Count == 0; i++)
            {
                DetourBase.Gm.TowerAI.Update();
                Frame();
            }
            Assert.NotEmpty(DetourBase.Gm.TowerAI.Trucks);
            // The first wave (counted from 0) after the opening pause.
            Assert.Equal(0, DetourBase.Gm.TowerAI.Wave);
            Assert.Equal(DetourBase.Gm.TowerAI.Trucks.Count, DetourBase.Gm.TowerAI.TrucksLaunchedThisRound);

            // With no turrets the trucks take every garage, and the game ends with its score.
            for (int i = 0; i < 3000 && !p.ShowPostGameStats; i++)
            {
                DetourBase.Gm.TowerAI.Update();
                Frame();
            }
            Assert.Equal(0, DetourBase.Gm.TowerAI.GarageCount);
            Assert.True(p.ShowWinLosePopup);
            Assert.Equal(GameWrapper.GamesSubStateType.ShowingWinner, GameWrapperClient.Singelton.SubState);
            EndGame();
        }

        [Fact]
        public void ATurretDefenseTruckReachesAMemberUnderItsOwnId()
        {
            StartGame(global::Detour.Detour.GameTypeType.TurretDefense);
            TowerDefenseAI ai = DetourBase.Gm.TowerAI;
            for (int i = 0; i < 600 && ai.Trucks.Count < 2; i++)
            {
                global::Detour.Detour.TotalSecondsSinceGameStart += global::Detour.Detour.DeltaT;
                ai.Update();
            }
            List<Truck> launched = new List<Truck>(ai.Trucks);
            Assert.Equal(2, launched.Count);

            // This box reads the leader's launch messages as a member would.
            p.IsPartyLeader = false;
            for (int i = 0; i < 4; i++)
                DetourBase.Gm.ProcessNetworkEvents();
            p.IsPartyLeader = true;
            foreach (Truck t in launched)
                Assert.Single(ai.Trucks, c => c != t && c.Id == t.Id && c.BoardY == t.BoardY);
            EndGame();
        }

        /// <summary>Key 7 on a grass tile off the truck lanes: the player's ground turret.</summary>
        Tile PlaceTurret(int skip)
        {
            Tile at = null;
            foreach (Tile[] row in DetourBase.Sc.Board)
                foreach (Tile t in row)
                    if (at == null && t.IsGrass && !Tile.IsTowerDefenseLanePosition(t.BoardX, t.BoardY) && skip-- == 0)
                        at = t;
            p.FocusCoords = at.LocationBoard;
            CoolDown();
            Press(Keys.D7);
            Assert.True(at.IsAnyTurret);
            return at;
        }

        [Fact]
        public void BulldozingOwnTurretInTurretDefenseCostsOneRemoval()
        {
            StartGame(global::Detour.Detour.GameTypeType.TurretDefense);
            p.Coins = 100;
            Tile turret = PlaceTurret(0);
            Assert.Equal(p.PlayerPosition, turret.Owner);

            p.Coins = 50;
            Assert.True(p.ActionBulldoze());
            for (int i = 0; i < 4; i++)
                DetourBase.Gm.ProcessNetworkEvents();
            Assert.False(turret.IsAnyTurret);
            Assert.Equal(50 - p.BuildCostCalc.RoadDestroyCost(p), p.Coins);
            EndGame();
        }

        [Fact]
        public void ATurretUpgradeGoesToTheTileAskedForThoughTheFocusMovesOn()
        {
            StartGame(global::Detour.Detour.GameTypeType.TurretDefense);
            p.Coins = 100;
            Tile a = PlaceTurret(0);
            Tile b = PlaceTurret(5);
            a.TurretUpgradeLevelRange = 2;

            // The range upgrade is asked for at A; the focus is on B by the time the host reads it.
            p.FocusCoords = a.LocationBoard;
            CoolDown();
            Assert.True(p.ActOnMenuItem((int)Player.MenuItemId.UpgradeTurretRange));
            p.FocusCoords = b.LocationBoard;
            for (int i = 0; i < 4; i++)
                DetourBase.Gm.ProcessNetworkEvents();
            Assert.Equal(3, a.TurretUpgradeLevelRange);
            Assert.Equal(0, b.TurretUpgradeLevelRange);
            EndGame();
        }

        [Theory]
        [InlineData(global::Detour.Detour.GameTypeType.Merge, global::Detour.Detour.GameTypeType.SurvivalCompete)]
        [InlineData(global::Detour.Detour.GameTypeType.Conglomerate, global::Detour.Detour.GameTypeType.TurretDefense)]
        public void TheLobbyMenuStaysBuiltAfterATeamTypeGivesWayToAnother(global::Detour.Detour.GameTypeType team, global::Detour.Detour.GameTypeType next)
        {
            HostFromTheMenus();
            ChooseGameType(team);
            LobbySystemLink.Singelton.Update(false);
            ChooseGameType(next);
            LobbySystemLink.Singelton.Update(false);
            TextureComponent menu = LobbySystemLink.Singelton.MainMenuBackground;
            for (int i = 0; i < 3; i++)
                LobbySystemLink.Singelton.Update(false);
            Assert.Same(menu, LobbySystemLink.Singelton.MainMenuBackground);
            EndAndLeaveTheLobby();
            EndGame();
        }

        [Fact]
        public void AnEnemyTruckGoingIntoFogLosesItsModelButStaysInPlay()
        {
            StartGame(global::Detour.Detour.GameTypeType.FreeForAll);
            Player rival = new Player();
            rival.IsAI = true;
            rival.PlayerPosition = Player.PlayerPositionType.Three;
            rival.CreateTileTrackers();
            DetourBase.Gm.Players.Add(rival);
            try
            {
                Point at = p.FactoryInFrontTile.LocationBoard;
                p.TileTrackers[at.Y][at.X].ClearFog();
                Truck truck = new Truck(rival, at, Player.BoardSideType.East);
                Assert.Single(truck.TheModel);

                // The fog closes over the truck: the local view drops it, the game keeps it.
                p.TileTrackers[at.Y][at.X].SetFoggy();
                truck.UpdateModelsList();
                Assert.Empty(truck.TheModel);
                Assert.False(truck.IsRemoving);
                Assert.Empty(rival.VehiclesDefunct);
            }
            finally
            {
                DetourBase.Gm.Players.Remove(rival);
                EndGame();
            }
        }

        [Fact]
        public void AComputerTurretGoesBesideTheMiddleOfItsRoad()
        {
            StartGame(global::Detour.Detour.GameTypeType.FreeForAll);
            p.Coins = 100;
            BuildRoadToTargetEdge();
            Frame();
            Point front = p.FactoryInFrontTile.LocationBoard;
            DetourBase.Sc.FindBestPathTowardEdge(p, front.X, front.Y, 2000, true, false, p.CurrentBestPathRoadOnly);
            PathPoint middle = p.CurrentBestPathRoadOnly.ElementAt(p.CurrentBestPathRoadOnly.Count / 2);

            p.Coins = 100;
            Assert.NotEqual(AIRule.EVAL_FAILED, new GroundTurretRule(p).Evaluate(p));
            for (int i = 0; i < 4; i++)
                DetourBase.Gm.ProcessNetworkEvents();
            // The turret stands on a tile beside the middle of the road, not by its start.
            Tile turret = DetourBase.Sc.Board.SelectMany(row => row).Single(t => t.IsGroundTurret);
            Assert.Equal(1, System.Math.Abs(turret.BoardX - middle.X) + System.Math.Abs(turret.BoardY - middle.Y));
            EndGame();
        }

        [Fact]
        public void AHardComputerFollowsItsEmpAtAnAirTurretWithTheLargeBomb()
        {
            StartGame(global::Detour.Detour.GameTypeType.FreeForAll);
            p.Coins = 100;
            p.FocusCoords = p.FactoryInFrontTile.LocationBoard;
            Press(Keys.D1);
            Point spot = GrassPathToTargetEdge()[1];
            Tile turret = DetourBase.Sc.Board[spot.Y][spot.X];
            p.FocusCoords = turret.LocationBoard;
            p.SetSelectedIconButtonItemById(Player.MenuItemId.BuildAirTurret);
            CoolDown();
            Assert.True(p.ActOnMenuItem((int)Player.MenuItemId.BuildAirTurret));
            for (int i = 0; i < 4; i++)
                DetourBase.Gm.ProcessNetworkEvents();
            Assert.True(turret.IsAirTurret);

            Player rival = new Player();
            rival.IsAI = true;
            rival.AISkillLevel = Player.AIDifficultyFlags.Hard;
            rival.PlayerPosition = Player.PlayerPositionType.Three;
            rival.CreateTileTrackers();
            rival.Coins = 100;
            DetourBase.Gm.Players.Add(rival);
            try
            {
                // The large bomb rule has just fired, so the turret rule takes the shots.
                rival.FindAIRule(typeof(LargeBombRule)).StartCooldown();
                DestroyTurretRule rule = rival.TheDestroyTurretRule;
                rule.SuggestedTarget = turret;
                // The EMP goes first, and the large bomb is owed.
                Assert.NotEqual(AIRule.EVAL_FAILED, rule.Evaluate(rival));
                Assert.True(rule.DoSecondShot);
                Assert.False(rule.DoDoubleShot);
                // The next turn pays it: the pair is done, not begun again.
                Assert.NotEqual(AIRule.EVAL_FAILED, rule.Evaluate(rival));
                Assert.False(rule.DoSecondShot);
                Assert.False(rule.DoDoubleShot);
            }
            finally
            {
                DetourBase.Gm.Players.Remove(rival);
                EndGame();
            }
        }

        [Fact]
        public void TheMinimapTurnedEastOrWestKeepsEveryTileOfANonSquareBoard()
        {
            // The survival board is 16 wide and 20 high.
            StartGame(global::Detour.Detour.GameTypeType.SurvivalCompete);
            int w = DetourBase.Sc.WidthInTiles, h = DetourBase.Sc.HeightInTiles;
            Assert.NotEqual(w, h);
            Player.BoardSideType target = p.PlayerTarget;
            try
            {
                foreach (Player.BoardSideType side in new[] { Player.BoardSideType.East, Player.BoardSideType.West })
                {
                    p.PlayerTarget = side;
                    for (int y = 0; y < h; y++)
                        for (int x = 0; x < w; x++)
                        {
                            // One pixel a tile from the corner: the tile's centre is half a pixel in.
                            Vector2 at = DetourBase.Sc.MinimapCoordToScreen(x, y, p, 0, 0, 1) - new Vector2(0.5f, 0.5f);
                            Assert.InRange(at.X, 0, h - 1);
                            Assert.InRange(at.Y, 0, w - 1);
                        }
                }
            }
            finally
            {
                p.PlayerTarget = target;
                EndGame();
            }
        }

        [Fact]
        public void ASweeperTurningOnATileTakesTheTileTime()
        {
            StartGame(global::Detour.Detour.GameTypeType.FreeForAll);
            p.Coins = 100;
            BuildRoadToTargetEdge();
            Frame();
            global::Detour.Detour.DeltaT = 0.001f;
            // Facing each way in turn: straight on, a turn either way and a U-turn.
            foreach (float heading in new[] { Tile.ZERO, Tile.NINETY, Tile.ONEEIGHTY, Tile.TWOSEVENTY })
            {
                Sweeper sweeper = new Sweeper(p, p.FactoryInFrontTile.LocationBoard);
                sweeper.CabDragState.Angles.Y = heading;
                // Standing on the tile, as its last move leaves it.
                sweeper.Interps.Add(sweeper.LocationWorld, 0);
                sweeper.Repath();
                float seconds = 0;
                for (; !sweeper.Interps.IsDone && seconds < 2; seconds += global::Detour.Detour.DeltaT)
                {
                    sweeper.Interps.Update(1);
                    Assert.False(float.IsNaN(sweeper.Interps.XYZ.X) || float.IsNaN(sweeper.Interps.XYZ.Z), heading.ToString());
                }
                Assert.InRange(seconds, sweeper.MoveTimePerTile - 0.01f, sweeper.MoveTimePerTile + 0.01f);
                sweeper.PreRemoval();
            }
            // A step of no time stands at its end.
            Assert.Equal(5f, global::Detour.Interp.Interp.GetInstance(0, 5, 0).V);
            EndGame();
        }

        [Theory]
        [InlineData(global::Detour.Detour.GameTypeType.SurvivalEndless)]
        [InlineData(global::Detour.Detour.GameTypeType.SurvivalCompete)]
        public void SurvivalScrollsTheBoardUntilTheTruckIsLostEveryGame(global::Detour.Detour.GameTypeType type)
        {
            for (int game = 0; game < 2; game++)
            {
                StartGame(type);
                Assert.True(DetourBase.Sc.IsSegmentMode);
                Assert.NotEmpty(DetourBase.Sc.Segments);
                int rows = DetourBase.Sc.TotalRowsScrolled;
                for (int i = 0; i < 6000 && !DetourBase.Gm.HasWinner; i++)
                {
                    DetourBase.Sc.Update();
                    Frame();
                }
                Assert.True(DetourBase.Sc.TotalRowsScrolled > rows);
                Assert.True(DetourBase.Gm.HasWinner, "game " + game);
                Assert.True(p.isLostChallenge);
                Assert.Equal(GameWrapper.GamesSubStateType.ShowingWinner, GameWrapperClient.Singelton.SubState);
                EndGame();
            }
        }
    }
}
