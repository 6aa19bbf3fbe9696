using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Detour.ScreenComponents;
using Detour.Screens;
using Detour.Tutorial;
using Xunit;

namespace Detour.Tests
{
    /// <summary>
    /// Computer opponents (jobs row 6) on a board they can only cross by bridging its rivers.
    /// </summary>
    [Collection("Game")]
    public class AIJobsTests : IDisposable
    {
        readonly Player p;

        public AIJobsTests(GameFixture fixture)
        {
            global::Detour.Detour.DeltaT = global::Detour.Detour.FreezeDeltaT = 0.1f;
            p = DetourBase.Gm.ALocalGamer;
            p.IgnoreMouse = true;
            Singleplayer.Singelton.LoadBoardDefsWorker();
        }

        public void Dispose()
        {
            DetourBase.Gm.EndGame();
            DetourBase.Gm.Players.RemoveAll(x => x.IsAI);
            DetourBase.Gm.WinnerGamertag = null;
            DetourBase.Sc.TheScript = null;
            DetourBase.Gm.Thaw();
            DetourBase.Gm.CurrentScreen = MainMenu.Singelton;
            DetourBase.Sc.LoadFromFile("DefaultLobby", Scenario.ScenarioSource.DefaultMaps, true, true);
            global::Detour.Detour.AllSinglePlayer = false;
        }

        [Fact]
        public void OnTheRiverChallengeTheComputerBridgesTheRiversAndWins()
        {
            // Challenge 16 picked on the challenge screen with all challenges open (-sp).
            global::Detour.Detour.AllSinglePlayer = true;
            DetourBase.Gm.CurrentScreen = Singleplayer.Singelton;
            p.IsPartyLeader = true;
            Singleplayer.Singelton.SetupMenuItems();
            InGameIconButtonComponent slot = Singleplayer.Singelton.Grid.Children.Cast<InGameIconButtonComponent>().ElementAt(15);
            Singleplayer.Singelton.ClickedOnAnIcon(slot, p, null);
            global::Detour.Detour.AllSinglePlayer = false;
            GameWrapper.countdownTimer = 10;
            Script s = DetourBase.Sc.TheScript;
            Assert.IsType<Tutorial16>(s);
            Player ai = DetourBase.Gm.Players.Single(x => x.IsAI);

            // The talking heads' lines, up to the wait for a winner.
            FieldInfo seq = typeof(Script).GetField("Sequence", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo idx = typeof(Script).GetField("Idx", BindingFlags.Instance | BindingFlags.NonPublic);
            for (int i = 0; i < 2000 && ((IList)seq.GetValue(s))[(int)idx.GetValue(s)].GetType() != typeof(WaitForWinner); i++)
            {
                s.Update();
                if (DetourBase.Sc.TheCrease != null)
                    DetourBase.Sc.TheCrease.SpeechText = null;
                if (DetourBase.Sc.TheRightActor != null)
                    DetourBase.Sc.TheRightActor.SpeechText = null;
            }

            int bridges = 0;
            for (int i = 0; i < 6000 && !DetourBase.Gm.HasWinner; i++)
            {
                // One frame of the game loop, with the local gamer's ping every five seconds.
                global::Detour.Detour.TotalSecondsSinceGameStart += 0.1f;
                DetourBase.Sc.Update();
                foreach (Player q in DetourBase.Gm.Players.ToList())
                    q.Update(false);
                GameWrapperClient.Singelton.Update(false);
                DetourBase.Gm.ProcessNetworkEvents();
                if (i % 50 == 0)
                    Communicators.Communicator.Communicators[(int)Communicators.Ping.Id].TellHost(p);
                bridges = Math.Max(bridges, DetourBase.Sc.Board.Sum(row => row.Count(t => t.IsBridgeRaw && t.IsVirtualOwnedBy(ai))));
            }

            // Three rivers lie between the computer's factory and its target edge; once bridged,
            // its trucks cross them and win.
            Assert.Equal(3, bridges);
            Assert.True(ai.Stats.TrucksLaunched > 0, "trucks " + ai.Stats.TrucksLaunched);
            Assert.Equal(ai.GamerTag, DetourBase.Gm.WinnerGamertag);
        }

        [Fact]
        public void ARoadJoinedToAGoldMineTakesItSoTheRouteThroughItOpens()
        {
            // Challenge 27: the computer on the right plans its road through the mine at (15,10).
            DetourBase.Sc.LoadFromFile("Challenge 27 The Final Race", Scenario.ScenarioSource.DefaultMaps, true, true);
            Tile mine = DetourBase.Sc.Board[10][15];
            Tile road = DetourBase.Sc.Board[10][16];
            Assert.True(mine.IsAddonMine && mine.IsUnOwned);
            road.GroundModelId = Graphics.DetourModel.RoadStraightModel.ModelId;
            road.Owner = p.PlayerPosition;
            road.FlagCheckForNeighborsNearAndFar();
            while (DetourBase.Sc.EnsureConnectedOwnership()) { }
            DetourBase.Sc.ValidateGaragesAndMines();

            Assert.True(mine.IsPassableRoadwayVirtual(p));
            Assert.Equal(1, p.MineCount());
            Assert.Equal(new[] { mine }, p.Stats.GoldminesAcquired);
        }
    }
}
