/*
 * Runs games on the shared game instance and checks which achievements the manager marks as
 * achieved and writes to the local user's achievements file. Each test calls Start to load the
 * lobby map as a free-for-all that is already past its countdown. It then sets the local player's
 * stats or sends the game's network messages (launch, truck win, vehicle destroyed), and End or
 * GameEnded finishes the game so the next manager update stores the result. The constructor sets
 * the frame step and TestFlag, and Dispose puts back TestFlag, the game clock and the lobby,
 * because the class shares the game with the other classes in the "Game" collection. Stored reads
 * the file that the assertions search for the achievement keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Detour.Achievements;
using Detour.Communicators;
using Detour.GamePlay;
using Detour.ScreenComponents;
using Detour.Screens;
using Microsoft.Xna.Framework;
using Xunit;

namespace Detour.Tests
{
    /// <summary>
    /// The achievements fired by the manager from the local player's stats when a game
    /// ends with the winner message. AchievementMgr.TestFlag stands in for the second human of a
    /// multiplayer game.
    /// </summary>
    [Collection("Game")]
    public class AchievementTests : IDisposable
    {
        readonly Player p;
        /// <summary>
        /// TestFlag as it was before this test, read before the constructor overwrites it so that
        /// Dispose can put it back.
        /// </summary>
        readonly bool testFlag;
        /// <summary>
        /// The game clock as it was before this test. LaunchAndWin and the coffee test replace
        /// Detour.Gt, and Dispose restores this value.
        /// </summary>
        readonly GameTime gt;

        public AchievementTests(GameFixture fixture)
        {
            // Fixes the frame step at a tenth of a second, so every run advances the game by the
            // same amount per update.
            global::Detour.Detour.DeltaT = 0.1f;
            p = DetourBase.Gm.ALocalGamer;
            p.IsPartyLeader = true;
            p.IgnoreMouse = true;
            // This must be read before TestFlag is set to true below; otherwise Dispose would
            // restore the test's own value instead of the original one.
            testFlag = AchievementMgr.TestFlag;
            gt = global::Detour.Detour.Gt;
            AchievementMgr.TestFlag = true;
        }

        public void Dispose()
        {
            AchievementMgr.TestFlag = testFlag;
            global::Detour.Detour.Gt = gt;
            // The game is ended before the computer players are removed. The winner and script are
            // cleared and the board is thawed, and then the lobby map is reloaded from the main
            // menu, so the next class starts from the same state as the constructor expects.
            DetourBase.Gm.EndGame();
            DetourBase.Gm.Players.RemoveAll(x => x.IsAI);
            DetourBase.Gm.WinnerGamertag = null;
            DetourBase.Sc.TheScript = null;
            DetourBase.Gm.Thaw();
            DetourBase.Gm.GameType = global::Detour.Detour.GameTypeType.FreeForAll;
            DetourBase.Gm.CurrentScreen = MainMenu.Singelton;
            DetourBase.Sc.LoadFromFile("DefaultLobby", Scenario.ScenarioSource.DefaultMaps, true, true);
        }

        T Active<T>() where T : Achievement
        {
            // Single throws unless exactly one achievement of type T exists. A failing lookup
            // therefore stops the test instead of picking an arbitrary instance.
            return DetourBase.AMgr.AllAchievements.OfType<T>().Single();
        }

        string Stored()
        {
            // Path.Combine throws when STEAMLINK_DIR is not set. The file name is the local Steam
            // user id with the .achievements extension.
            string path = Path.Combine(Environment.GetEnvironmentVariable("STEAMLINK_DIR"), "users",
                NetFacade.SteamLinkHook.SteamLink_User_GetLocalUserSteamID() + ".achievements");
            // A missing file reads as an empty string, so Contains checks fail cleanly rather than
            // throw before anything has been stored.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        /// <summary>A loopback free-for-all on the lobby map (its four gold mines grassed over if asked), past its countdown.</summary>
        void Start(bool noMines = false)
        {
            // Several tests call Start more than once, so any game left by the previous round is
            // ended before the map is reloaded.
            DetourBase.Gm.EndGame();
            DetourBase.Gm.IsEditing = false;
            DetourBase.Gm.CurrentScreen = MainMenu.Singelton;
            DetourBase.Gm.GameType = global::Detour.Detour.GameTypeType.FreeForAll;
            DetourBase.Sc.LoadFromFile("DefaultLobby", Scenario.ScenarioSource.DefaultMaps, true, true);
            if (noMines)
            {
                // The board is a list of rows, so it is flattened into one array of tiles.
                Tile[] tiles = DetourBase.Sc.Board.SelectMany(r => r).ToArray();
                // Uses the ground model of the first grass tile for the mines. First throws if the
                // map has no grass.
                int grass = tiles.First(x => x.IsGrass).GroundModelId;
                foreach (Tile t in tiles.Where(x => x.IsAddonMine))
                    t.GroundModelId = grass;
                // The mine count is refreshed after the mines become grass, so the scenario
                // reports none. The BearPaw test depends on this to keep that achievement out of
                // play.
                DetourBase.Sc.RefreshMineAndGarageCounts();
            }
            // As each frame of Detour.Update does.
            DetourBase.Sc.ValidateGaragesAndMines();
            // Player setup, then the loopback server with both flags set, then the game start, in
            // that order. The countdown timer and the seconds since start are then pushed to ten
            // so play has begun.
            DetourBase.Sc.PostLoadPlayerSetup();
            DetourBase.Gm.SetupGameServer(true, true);
            DetourBase.Gm.StartGame();
            GameWrapper.countdownTimer = 10;
            global::Detour.Detour.TotalSecondsSinceGameStart = 10;
            DetourBase.AMgr.Update(false);
            DetourBase.AMgr.Update(false);
        }

        /// <summary>The host names the winner; the message ends the game and the next update stores.</summary>
        void End(string winner)
        {
            // The winner message is broadcast with no sending player and with -1 as its last
            // argument, carrying the winner's gamer tag.
            Communicator.Communicators[(int)Winner.Id].Broadcast(null, winner, -1);
            // Four passes of network events are made. The assertion after them fails the test if
            // the winner message has not been handled by then.
            for (int i = 0; i < 4; i++)
                DetourBase.Gm.ProcessNetworkEvents();
            Assert.Equal(winner, DetourBase.Gm.WinnerGamertag);
            DetourBase.AMgr.Update(false);
        }

        [Fact]
        public void UnderTheRadarNeedsAnEnemyScanThatRevealedNoTruck()
        {
            Start();
            // Being scanned together with a revealed truck is the case that must not earn the
            // achievement.
            p.Stats.HasBeenScanned = true;
            p.Stats.HasHadTruckRevealed = true;
            End(p.GamerTag);
            Assert.False(Active<UnderTheRadarAchievement>().alreadyAchieved);

            // Because the first round did not earn it, the same achievement object is expected to
            // be active again in the next game.
            Start();
            Assert.Contains(Active<UnderTheRadarAchievement>(), DetourBase.AMgr.ActiveAchievements);
            // Scanned with no truck revealed: the winning game earns the achievement and stores
            // key NEW_ACHIEVEMENT_1_14.
            p.Stats.HasBeenScanned = true;
            End(p.GamerTag);
            Assert.True(Active<UnderTheRadarAchievement>().alreadyAchieved);
            Assert.Contains("NEW_ACHIEVEMENT_1_14", Stored());
        }

        [Fact]
        public void BearPawNeedsAMineMapWonWithoutEverHoldingAMine()
        {
            // No mines on the map: it does not take part.
            Start(true);
            Assert.DoesNotContain(Active<BearPawAchievement>(), DetourBase.AMgr.ActiveAchievements);

            Start();
            Tile mine = DetourBase.Sc.Mines.First();
            // The mine is owned by the local player for one manager update and released before the
            // end. This shows that holding a mine at any time disqualifies the win, not just
            // holding it at the finish.
            mine.Owner = p.PlayerPosition;
            DetourBase.AMgr.Update(false);
            mine.Owner = Player.PlayerPositionType.None;
            End(p.GamerTag);
            Assert.False(Active<BearPawAchievement>().alreadyAchieved);

            Start();
            // This time no mine is ever held across the update, so the win earns the achievement.
            DetourBase.AMgr.Update(false);
            End(p.GamerTag);
            Assert.True(Active<BearPawAchievement>().alreadyAchieved);
            Assert.Contains("NEW_ACHIEVEMENT_1_17", Stored());
        }

        [Fact]
        public void PacifistNeedsAWinWithoutAttacks()
        {
            Start();
            // A single nail used counts as an attack and spoils the win.
            p.Stats.NailsUsed = 1;
            End(p.GamerTag);
            Assert.False(Active<PacifistAchievement>().alreadyAchieved);

            // Lost: no award either.
            Start();
            // Any winner tag other than the local gamer's is a loss for the local player.
            End("TimeOut");
            Assert.False(Active<PacifistAchievement>().alreadyAchieved);

            Start();
            End(p.GamerTag);
            Assert.True(Active<PacifistAchievement>().alreadyAchieved);
            Assert.Contains("NEW_ACHIEVEMENT_2_0", Stored());
        }

        [Fact]
        public void KaChingNeedsFourMinesTakenAndHeldToTheEnd()
        {
            // Roads joined to the lobby map's four gold mines take them.
            Start();
            foreach (Tile mine in DetourBase.Sc.Mines.ToList())
                GameFixture.JoinRoadTo(mine, p);
            // Joining roads must have taken all four mines before the end, or the achievement
            // check below means nothing.
            Assert.Equal(4, p.Stats.GoldminesAcquired.Count);
            End(p.GamerTag);
            Assert.True(Active<KaChingAchievement>().alreadyAchieved);
            Assert.Contains("NEW_ACHIEVEMENT_2_5", Stored());
        }

        /// <summary>Launches a truck at the given second and has it win at another.</summary>
        void LaunchAndWin(double launchedAt, double wonAt)
        {
            // Sets both the total real time and the total game time to the launch second, with
            // zero elapsed time. The win message then carries the later second in the same way.
            global::Detour.Detour.Gt = new GameTime(TimeSpan.FromSeconds(launchedAt), TimeSpan.Zero, TimeSpan.FromSeconds(launchedAt), TimeSpan.Zero, false);
            Communicator.Communicators[(int)LaunchTruck.Id].Broadcast(p);
            DetourBase.Gm.ProcessNetworkEvents();
            // The truck just launched is the last one in the player's vehicle list.
            Truck truck = p.Vehicles.OfType<Truck>().Last();
            global::Detour.Detour.Gt = new GameTime(TimeSpan.FromSeconds(wonAt), TimeSpan.Zero, TimeSpan.FromSeconds(wonAt), TimeSpan.Zero, false);
            Communicator.Communicators[(int)TruckWinCount.Id].Broadcast(p, truck.Id);
            DetourBase.Gm.ProcessNetworkEvents();
            // One manager update after the win stores the achievement if it was earned.
            DetourBase.AMgr.Update(false);
        }

        [Fact]
        public void PardonOurDustNeedsATruckThatWinsWithinTenSecondsOfItsLaunch()
        {
            Start();
            // Won 112 - 100 = 12 seconds after launch, which is over the ten-second limit, so
            // nothing is stored.
            LaunchAndWin(100, 112);
            Assert.DoesNotContain("NEW_ACHIEVEMENT_2_3", Stored());
            // Won 207 - 200 = 7 seconds after launch, which is within the limit, so key
            // NEW_ACHIEVEMENT_2_3 appears.
            LaunchAndWin(200, 207);
            Assert.Contains("NEW_ACHIEVEMENT_2_3", Stored());
        }

        // The local player's truck kill counts only within the game's first thirty seconds.
        [Fact]
        public void TheCoffeeItBurnsNeedsATruckDestroyedInTheFirstThirtySeconds()
        {
            Start();
            TimeSpan start = global::Detour.Detour.GameStartTime.TotalGameTime;
            // The 40-second kill comes first. Once the 20-second kill has stored the key the file
            // keeps it, so checking in the other order could not show that the late kill stores
            // nothing.
            foreach (int second in new[] { 40, 20 })
            {
                // The clock is placed at the game's start time plus the given second. For example,
                // 20 is at most 30 and must store key NEW_ACHIEVEMENT_1_13, while 40 must not.
                TimeSpan at = start + TimeSpan.FromSeconds(second);
                global::Detour.Detour.Gt = new GameTime(at, TimeSpan.Zero, at, TimeSpan.Zero, false);
                Communicator.Communicators[(int)LaunchTruck.Id].Broadcast(p);
                DetourBase.Gm.ProcessNetworkEvents();
                Truck truck = p.Vehicles.OfType<Truck>().Last();
                Communicator.Communicators[(int)VehicleDestroyed.Id].Broadcast(p, truck.Id, p.GamerTag, false);
                DetourBase.Gm.ProcessNetworkEvents();
                DetourBase.AMgr.Update(false);
                // The truck exploding shows that the destroy message was handled before the stored
                // file is checked.
                Assert.True(truck.IsExploding);
                Assert.Equal(second <= 30, Stored().Contains("NEW_ACHIEVEMENT_1_13"));
            }
        }

        [Fact]
        public void PliableNeedsChallengeNineWon()
        {
            // Loads the challenge list that the challenge screen builds its slots from.
            Singleplayer.Singelton.LoadBoardDefsWorker();
            // The profile's progress is saved here because the loop below overwrites it; the
            // finally block restores it and writes it back.
            int completed = p.SinglePlayerMaxCompletedNumber, unlocked = p.SinglePlayerMaxUnlockedNumber;
            try
            {
                foreach (int n in new[] { 8, 9 })
                {
                    // The previous round's game and its computer players are cleared before the
                    // next challenge is loaded.
                    DetourBase.Gm.EndGame();
                    DetourBase.Gm.Players.RemoveAll(x => x.IsAI);
                    // With this flag set, every slot is active, so challenge 8 or 9 can be clicked
                    // whatever the progress is.
                    global::Detour.Detour.AllSinglePlayer = true;
                    DetourBase.Gm.CurrentScreen = Singleplayer.Singelton;
                    p.SinglePlayerMaxCompletedNumber = 0;
                    p.SinglePlayerMaxUnlockedNumber = 1;
                    Singleplayer.Singelton.SetupMenuItems();
                    // The slot at index n - 1 is challenge n, so index 8 is challenge 9.
                    InGameIconButtonComponent slot = Singleplayer.Singelton.Grid.Children.Cast<InGameIconButtonComponent>().ToList()[n - 1];
                    Singleplayer.Singelton.ClickedOnAnIcon(slot, p, null);
                    global::Detour.Detour.AllSinglePlayer = false;
                    // Only challenge 9 puts the achievement in play; challenge 8 must not.
                    Assert.Equal(n == 9, DetourBase.AMgr.ActiveAchievements.Contains(Active<PliableAchievement>()));
                }
                // Challenge 9 lost to the computer, then won: the AI rivals are allowed.
                DetourBase.Gm.WinnerGamertag = DetourBase.Gm.Players.First(x => x.IsAI).GamerTag;
                // GameEnded is called directly on the manager, without a winner message, after
                // setting the winner.
                DetourBase.AMgr.GameEnded();
                Assert.False(Active<PliableAchievement>().alreadyAchieved);
                DetourBase.Gm.WinnerGamertag = p.GamerTag;
                DetourBase.AMgr.GameEnded();
                // The update after a won game stores key NEW_ACHIEVEMENT_2_9.
                DetourBase.AMgr.Update(false);
                Assert.True(Active<PliableAchievement>().alreadyAchieved);
                Assert.Contains("NEW_ACHIEVEMENT_2_9", Stored());
            }
            finally
            {
                p.SinglePlayerMaxCompletedNumber = completed;
                p.SinglePlayerMaxUnlockedNumber = unlocked;
                // The restored progress is written to the profile, so later tests and runs read
                // the values this test found.
                p.StoreGamerPrefs();
            }
        }
    }
}
