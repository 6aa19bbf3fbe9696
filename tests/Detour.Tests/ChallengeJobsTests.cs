/*
 * Tests the single-player challenges on the shared game instance: the challenge screen's slots and
 * locking, progress stored on a win, restarting and leaving a challenge, computer opponents
 * playing to a win, and achievements in challenges. Play clicks a slot on the challenge screen,
 * which loads the challenge map and its script and starts the game. TalkThrough steps that script,
 * reading its private Idx and Sequence by reflection, until it reaches a given node type.
 * RunToTheWinner drives whole game frames until someone wins. The constructor saves the profile's
 * progress and loads the challenge list. Dispose ends the game and restores the progress, because
 * the class shares the game with the rest of the "Game" collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Detour.Achievements;
using Detour.ScreenComponents;
using Detour.Screens;
using Detour.Tutorial;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Detour.Tests
{
    /// <summary>
    /// Single-player challenges, computer opponents and achievements fired in play, through the
    /// challenge screen, the tutorial scripts and the AI rules.
    /// </summary>
    [Collection("Game")]
    public class ChallengeJobsTests : IDisposable
    {
        readonly Player p;
        /// <summary>
        /// Kept only for StartLobbyGame in the survival test.
        /// </summary>
        readonly GameFixture fixture;
        /// <summary>
        /// The profile's progress as it was before the test; Dispose restores it and stores the
        /// profile.
        /// </summary>
        readonly int completed, unlocked;

        public ChallengeJobsTests(GameFixture fixture)
        {
            this.fixture = fixture;
            // The normal and frozen frame steps are both fixed at a tenth of a second.
            global::Detour.Detour.DeltaT = global::Detour.Detour.FreezeDeltaT = 0.1f;
            p = DetourBase.Gm.ALocalGamer;
            p.IgnoreMouse = true;
            completed = p.SinglePlayerMaxCompletedNumber;
            unlocked = p.SinglePlayerMaxUnlockedNumber;
            // The challenge list is read as the main menu's worker thread reads it.
            Singleplayer.Singelton.LoadBoardDefsWorker();
        }

        /// <summary>Leaves the shared game, its players and the profile as the other classes expect.</summary>
        public void Dispose()
        {
            DetourBase.Gm.EndGame();
            DetourBase.Gm.Players.RemoveAll(x => x.IsAI);
            DetourBase.Gm.WinnerGamertag = null;
            DetourBase.Sc.TheScript = null;
            DetourBase.Gm.Thaw();
            DetourBase.Gm.CurrentScreen = MainMenu.Singelton;
            DetourBase.Sc.LoadFromFile("DefaultLobby", Scenario.ScenarioSource.DefaultMaps, true, true);
            // Tests that use Play or set the flag themselves may leave it set, so it is cleared
            // here.
            global::Detour.Detour.AllSinglePlayer = false;
            p.SinglePlayerMaxCompletedNumber = completed;
            p.SinglePlayerMaxUnlockedNumber = unlocked;
            // Tests that win a challenge write progress to the profile. Storing the restored
            // values undoes that on disk as well.
            p.StoreGamerPrefs();
        }

        /// <summary>The challenge screen's slots for the given progress, as the screen lays them out.</summary>
        List<InGameIconButtonComponent> Slots(int done, int open)
        {
            p.SinglePlayerMaxCompletedNumber = done;
            p.SinglePlayerMaxUnlockedNumber = open;
            // The grid is rebuilt from the progress just assigned, so both values must be set
            // before this call.
            Singleplayer.Singelton.SetupMenuItems();
            return Singleplayer.Singelton.Grid.Children.Cast<InGameIconButtonComponent>().ToList();
        }

        /// <summary>Picks challenge n on the challenge screen, which loads and starts it.</summary>
        void Play(int n)
        {
            // With this flag set, every slot is built active, so any challenge can be clicked.
            global::Detour.Detour.AllSinglePlayer = true;
            DetourBase.Gm.CurrentScreen = Singleplayer.Singelton;
            // As the challenge screen makes the local gamer on entry.
            p.IsPartyLeader = true;
            // The slot at index n - 1 is challenge n; for example, Play(27) clicks index 26.
            // Progress 0 and 1 only matter once the flag is cleared.
            InGameIconButtonComponent slot = Slots(0, 1)[n - 1];
            Singleplayer.Singelton.ClickedOnAnIcon(slot, p, null);
            // The flag is cleared after the click, so later Slots calls show locking by progress
            // again.
            global::Detour.Detour.AllSinglePlayer = false;
            GameWrapper.countdownTimer = 10;
        }

        int Idx(Script s)
        {
            // Reads the script's private position. If the field is renamed, GetField gives null
            // and the call throws.
            return (int)typeof(Script).GetField("Idx", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s);
        }

        int Count(Script s)
        {
            // The number of nodes in the script's private Sequence. Idx equal to this means the
            // script has finished.
            return ((IList)typeof(Script).GetField("Sequence", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s)).Count;
        }

        /// <summary>Runs the challenge's script, reading each talking head's line, until it stops at a node of type T or ends.</summary>
        void TalkThrough(Script s, Type until)
        {
            // At most 2000 steps are taken, so a script that never reaches the wanted node ends
            // the loop instead of hanging the test.
            for (int i = 0; i < 2000 && Idx(s) < Count(s); i++)
            {
                IList seq = (IList)typeof(Script).GetField("Sequence", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s);
                // Stops before updating the matching node, so Idx points at it. The match is by
                // exact type, not by subclass.
                if (until != null && seq[Idx(s)].GetType() == until)
                    return;
                s.Update();
                // Clearing the speech after each step stands for the player reading the line.
                // Actors that are absent are skipped.
                if (DetourBase.Sc.TheCrease != null)
                    DetourBase.Sc.TheCrease.SpeechText = null;
                if (DetourBase.Sc.TheRightActor != null)
                    DetourBase.Sc.TheRightActor.SpeechText = null;
            }
        }

        // ---- The challenges ----

        [Fact]
        public void TheChallengeScreenListsTheChallengesAndLocksThoseAfterTheFirstUnwon()
        {
            // With nothing done and one challenge open, one panel of nine slots shows, and only
            // the first slot is active.
            List<InGameIconButtonComponent> slots = Slots(0, 1);
            Assert.Equal(9, slots.Count);
            Assert.Equal("Challenge 1 First Road.scn", slots[0].ClientObject);
            Assert.True(slots[0].Active);
            Assert.All(slots.Skip(1), s => Assert.False(s.Active));

            // Ten unlocked show two panels of nine; the eleventh on is locked.
            slots = Slots(9, 10);
            Assert.Equal(18, slots.Count);
            // Slots are numbered 1 to 18 in order, and with ten unlocked the first ten are active.
            Assert.Equal(Enumerable.Range(1, 18), slots.Select(s => s.ClientInt));
            Assert.All(slots.Take(10), s => Assert.True(s.Active));
            Assert.All(slots.Skip(10), s => Assert.False(s.Active));

            // -sp opens all 27.
            global::Detour.Detour.AllSinglePlayer = true;
            slots = Slots(0, 1);
            Assert.Equal(27, slots.Count);
            Assert.All(slots, s => Assert.True(s.Active));
            // The flag stays set to the end of this test; Dispose clears it.
            Assert.StartsWith("Challenge 27 ", (string)slots[26].ClientObject);
        }

        [Fact]
        public void WinningAChallengeUnlocksTheNextAndKeepsItInTheProfile()
        {
            Play(7);
            Script s = DetourBase.Sc.TheScript;
            Assert.IsType<Tutorial7>(s);
            Assert.Equal(Scenario.ScenarioSource.DefaultMaps, DetourBase.Sc.SourceLocation);
            Assert.True(DetourBase.Gm.IsPlaying);
            // Progress is set to known values after loading, so the assertions below show only
            // what the script wrote.
            p.SinglePlayerMaxCompletedNumber = 0;
            p.SinglePlayerMaxUnlockedNumber = 1;

            // The script runs up to the node that waits for a winner, and the winner is named
            // before the rest of the script runs.
            TalkThrough(s, typeof(WaitForWinner));
            DetourBase.Gm.WinnerGamertag = p.GamerTag;
            TalkThrough(s, null);
            // The script has run to its end.
            Assert.Equal(Count(s), Idx(s));
            // Winning challenge 7 records 7 as completed and 8 as unlocked.
            Assert.Equal(7, p.SinglePlayerMaxCompletedNumber);
            Assert.Equal(8, p.SinglePlayerMaxUnlockedNumber);

            // The profile read back at the next start holds the progress, and slot 8 is open.
            p.SinglePlayerMaxCompletedNumber = 0;
            p.SinglePlayerMaxUnlockedNumber = 1;
            // The progress is read back from the stored profile, not taken from memory.
            p.LoadGamerPrefsIf();
            Assert.Equal(7, p.SinglePlayerMaxCompletedNumber);
            Assert.Equal(8, p.SinglePlayerMaxUnlockedNumber);
            List<InGameIconButtonComponent> slots = Slots(p.SinglePlayerMaxCompletedNumber, p.SinglePlayerMaxUnlockedNumber);
            // Index 7 is challenge 8, which is now open; index 8 is challenge 9, which stays
            // locked.
            Assert.True(slots[7].Active);
            Assert.False(slots[8].Active);
        }

        [Fact]
        public void AChallengeTheComputerWinsRecordsNoProgress()
        {
            Play(7);
            Script s = DetourBase.Sc.TheScript;
            // Any progress will do here; the computer's win must leave it unchanged.
            p.SinglePlayerMaxCompletedNumber = 3;
            p.SinglePlayerMaxUnlockedNumber = 4;
            TalkThrough(s, typeof(WaitForWinner));
            DetourBase.Gm.WinnerGamertag = DetourBase.Gm.Players.First(x => x.IsAI).GamerTag;
            TalkThrough(s, null);
            Assert.Equal(Count(s), Idx(s));
            Assert.Equal(3, p.SinglePlayerMaxCompletedNumber);
            Assert.Equal(4, p.SinglePlayerMaxUnlockedNumber);
        }

        [Fact]
        public void PickingAChallengeWhileOneIsPlayingIsIgnored()
        {
            Play(1);
            Assert.Equal(1, DetourBase.Sc.SingleplayerIdx);
            // The grid still holds the slots Play built with every challenge open, so the second
            // one, challenge 2, is active. The click is still refused because challenge 1 is
            // playing.
            InGameIconButtonComponent second = Singleplayer.Singelton.Grid.Children.Cast<InGameIconButtonComponent>().ElementAt(1);
            Singleplayer.Singelton.ClickedOnAnIcon(second, p, null);
            Assert.Equal(1, DetourBase.Sc.SingleplayerIdx);
            Assert.IsType<Tutorial1>(DetourBase.Sc.TheScript);
        }

        [Fact]
        public void LeavingAChallengeFromThePauseMenuLetsTheNextOneStart()
        {
            Play(1);
            GameWrapperClient.Singelton.SwitchTo(PausedGame.Singelton, p);
            // Leaving asks for confirmation, so OK follows Leave. The traffic this produces is
            // processed before the screen is checked.
            PausedGame.Singelton.LeaveCallback(null, p, null);
            OkCancelPopup.Singelton.OkCallback(null, p, null);
            Communicators.Communicator.ProcessNetworkTraffic(p.TheGamer);
            Assert.Same(MainMenu.Singelton, DetourBase.Gm.CurrentScreen);

            Play(2);
            Assert.Equal(2, DetourBase.Sc.SingleplayerIdx);
            Assert.IsType<Tutorial2>(DetourBase.Sc.TheScript);
        }

        [Fact]
        public void AChallengePickedAfterASurvivalGameIsPlayedAsAChallenge()
        {
            p.IsPartyLeader = true;
            // A survival game is started and ended first. The challenge must not inherit that game
            // type.
            fixture.StartLobbyGame(global::Detour.Detour.GameTypeType.SurvivalEndless);
            DetourBase.Gm.EndGame();
            DetourBase.Gm.CurrentScreen = MainMenu.Singelton;

            Play(1);
            Assert.Same(GameWrapperClient.Singelton, DetourBase.Gm.CurrentScreen);
            Assert.False(DetourBase.Gm.IsSurvival);
            Assert.IsType<Tutorial1>(DetourBase.Sc.TheScript);
        }

        [Fact]
        public void TheRestartKeyAfterAChallengePlaysItAgainFromTheStart()
        {
            Play(1);
            Script s = DetourBase.Sc.TheScript;
            TalkThrough(s, typeof(WaitForViewMovesNode));
            // The script must have moved on before the restart, or the rewind to 0 below would
            // prove nothing.
            Assert.True(Idx(s) > 0);
            DetourBase.Gm.WinnerGamertag = p.GamerTag;
            // Puts the game in its post-game state with a winner named, which is where the restart
            // key applies.
            GameWrapperClient.Singelton.SubState = GameWrapper.GamesSubStateType.PostGame;
            DetourBase.Gm.CurrentScreen = GameWrapperClient.Singelton;
            // Button lockout and the wait for released buttons are cleared, so this frame's key
            // press is taken.
            p.ButtonLockoutTimer = 0;
            p.ForceIdleUntillAllButtonsReleased = false;

            // Q is down in this frame and up in the last one, so it reads as a fresh press. It is
            // released again after a single update.
            DetourBase.Gm.LastKeyboardState = new KeyboardState();
            DetourBase.Gm.CurrentKeyboardState = new KeyboardState(Keys.Q);
            GameWrapperClient.Singelton.Update(false);
            DetourBase.Gm.CurrentKeyboardState = new KeyboardState();

            Assert.Null(DetourBase.Gm.WinnerGamertag);
            Assert.Equal(GameWrapper.GamesSubStateType.Playing, GameWrapperClient.Singelton.SubState);
            // The restart keeps the same script object, rewinds it to its first node, and reloads
            // the same map.
            Assert.Same(s, DetourBase.Sc.TheScript);
            Assert.Equal(0, Idx(s));
            Assert.Equal("Challenge 1 First Road", DetourBase.Sc.Name);
            Assert.True(DetourBase.Gm.IsPlaying);
        }

        // ---- Computer opponents ----

        [Fact]
        public void JoiningARoadToAGoldMineInChallengeThreeBringsItsLine()
        {
            Play(3);
            Script s = DetourBase.Sc.TheScript;
            // Enter closes the unlocked item's card.
            TalkThrough(s, typeof(ItemUnlockedNode));
            // The lockout is cleared and Enter is made a fresh press for one script update, which
            // is what closes the card.
            p.ButtonLockoutTimer = 0;
            DetourBase.Gm.LastKeyboardState = new KeyboardState();
            DetourBase.Gm.CurrentKeyboardState = new KeyboardState(Keys.Enter);
            s.Update();
            DetourBase.Gm.CurrentKeyboardState = new KeyboardState();
            TalkThrough(s, typeof(WaitForWinner));
            Assert.IsType<WaitForWinner>(((IList)typeof(Script).GetField("Sequence", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(s))[Idx(s)]);
            // The first free gold mine on the board. First throws if there is none.
            GameFixture.JoinRoadTo(DetourBase.Sc.Board.SelectMany(row => row).First(t => t.IsAddonMine && t.IsUnOwned), p);

            const string line = "You connected a gold mine. More coins for you!";
            // The line may take several script updates to appear, so up to twenty are run.
            for (int i = 0; i < 20 && DetourBase.Sc.TheCrease.SpeechText != line; i++)
                s.Update();
            Assert.Equal(line, DetourBase.Sc.TheCrease.SpeechText);
        }

        /// <summary>
        /// Frames of the game loop (the board, each player's turn, the screen and the network)
        /// until a winner is named; every five seconds the local gamer's link ping, which also
        /// carries what the computer wrote for the host, and the given check.
        /// </summary>
        void RunToTheWinner(Action everyFiveSeconds)
        {
            // At most 6000 frames of 0.1 seconds are run, which is ten minutes of game time.
            for (int i = 0; i < 6000 && !DetourBase.Gm.HasWinner; i++)
            {
                global::Detour.Detour.TotalSecondsSinceGameStart += 0.1f;
                DetourBase.Sc.Update();
                foreach (Player q in DetourBase.Gm.Players.ToList())
                    q.Update(false);
                GameWrapperClient.Singelton.Update(false);
                DetourBase.Gm.ProcessNetworkEvents();
                // Every 50 frames of 0.1 seconds is every five seconds. The first check comes on
                // the very first frame, when i is 0.
                if (i % 50 == 0)
                {
                    Communicators.Communicator.Communicators[(int)Communicators.Ping.Id].TellHost(p);
                    everyFiveSeconds();
                }
            }
        }

        [Fact]
        public void AComputerOpponentBuildsItsRoadLaunchesTrucksAndWins()
        {
            Play(7);
            Player ai = DetourBase.Gm.Players.Single(x => x.IsAI);
            TalkThrough(DetourBase.Sc.TheScript, typeof(WaitForWinner));
            // Challenge 7's computer plays on its own at the easy level and has rules to follow.
            Assert.False(ai.AIOnCommandOnly);
            Assert.Equal(Player.AIDifficultyFlags.Easy, ai.AISkillLevel);
            Assert.NotEmpty(ai.Rules);

            int roads = 0;
            RunToTheWinner(() =>
            {
                // The computer's road never runs into another side's factory zone, where no
                // road may be built.
                Assert.All(ai.CurrentBestPathPredictive, pt => Assert.False(DetourBase.Sc.Board[pt.Y][pt.X].IsTooNearEnemyFactory(ai)));
                // The largest number of road tiles the computer has owned at any check, counting
                // virtual ownership.
                roads = Math.Max(roads, DetourBase.Sc.Board.Sum(row => row.Count(t => t.IsRoadway && t.IsVirtualOwnedBy(ai))));
            });

            // At least twelve road tiles at some point, at least one truck launched, and the
            // computer named as the winner.
            Assert.True(roads >= 12, "roads " + roads);
            Assert.True(ai.Stats.TrucksLaunched > 0, "trucks " + ai.Stats.TrucksLaunched);
            Assert.Equal(ai.GamerTag, DetourBase.Gm.WinnerGamertag);
        }

        [Fact]
        public void OnTheRiverChallengeTheComputerBridgesTheRiversAndWins()
        {
            Play(16);
            Assert.IsType<Tutorial16>(DetourBase.Sc.TheScript);
            Player ai = DetourBase.Gm.Players.Single(x => x.IsAI);
            TalkThrough(DetourBase.Sc.TheScript, typeof(WaitForWinner));

            int bridges = 0;
            // The largest number of bridge tiles the computer has owned at any check.
            RunToTheWinner(() => bridges = Math.Max(bridges, DetourBase.Sc.Board.Sum(row => row.Count(t => t.IsBridgeRaw && t.IsVirtualOwnedBy(ai)))));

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
            // The board is indexed by row and then column, so this is the tile at x 15, y 10.
            Tile mine = DetourBase.Sc.Board[10][15];
            Assert.True(mine.IsAddonMine && mine.IsUnOwned);
            GameFixture.JoinRoadTo(mine, p);
            // Mines and garages are checked after the road is joined, as a game frame would do.
            DetourBase.Sc.ValidateGaragesAndMines();

            // The taken mine now counts as passable road for the player, which opens the route
            // through it.
            Assert.True(mine.IsPassableRoadwayVirtual(p));
            Assert.Equal(1, p.MineCount());
            Assert.Equal(new[] { mine }, p.Stats.GoldminesAcquired);
        }

        [Fact]
        public void TheDifficultyNodeSetsTheComputersLevelAndPace()
        {
            Play(7);
            Player ai = DetourBase.Gm.Players.Single(x => x.IsAI);
            foreach (Player.AIDifficultyFlags level in new[] { Player.AIDifficultyFlags.Easy, Player.AIDifficultyFlags.Medium, Player.AIDifficultyFlags.Hard })
            {
                // Each level's node is entered directly, without running the script.
                AIDifficultyNode node = new AIDifficultyNode(level);
                node.OnEnter();
                Assert.Equal(level, ai.AISkillLevel);
                Assert.Equal(level, DetourBase.Sc.TheScript.AIDifficultyLevel);
                // The computer's pace is the entry for that level in AIDifficultyTimes, indexed by
                // the level's value.
                Assert.Equal(Player.AIDifficultyTimes[(int)level], ai.TimeBetweenAIMovesSeconds);
            }
            // Hard splits the sides into teams: the computer against the player.
            Assert.Equal(Player.PlayerPositionType.TeamTwo, ai.PlayerTeam);
            Assert.Equal(Player.PlayerPositionType.TeamOne, p.PlayerTeam);
        }

        // ---- Achievements ----

        string StoredAchievements()
        {
            // The same file that AchievementTests reads. A missing file reads as an empty string.
            string path = Path.Combine(Environment.GetEnvironmentVariable("STEAMLINK_DIR"), "users",
                NetFacade.SteamLinkHook.SteamLink_User_GetLocalUserSteamID() + ".achievements");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        bool Holy()
        {
            // True when the Holy theme's bit is set in the player's enabled themes.
            return (p.EnabledThemesBits & (int)Player.PlayerThemeType.Holy) != 0;
        }

        [Fact]
        public void WinningTheLastChallengeWithoutMinesStoresItsAchievementAndUnlocksItsTruck()
        {
            // The enabled themes are saved here and restored in the finally block, because the
            // test changes them and the win can change them too.
            int themes = p.EnabledThemesBits;
            try
            {
                p.EnabledThemesBits = 16384;
                Play(27);
                // Challenge 27 puts this achievement in play.
                Assert.Contains(DetourBase.AMgr.ActiveAchievements, a => a is BootstrappedAchievement);
                DetourBase.Gm.WinnerGamertag = p.GamerTag;
                // As the winner message ends the game.
                DetourBase.AMgr.GameEnded();
                // The update after the game ends stores key NEW_ACHIEVEMENT_2_6.
                DetourBase.AMgr.Update(false);

                Assert.Contains("NEW_ACHIEVEMENT_2_6", StoredAchievements());
                Assert.True(Holy());
                // The themes are reset to the value set before play, so the Holy check after
                // loading reflects the stored profile rather than the value in memory.
                p.EnabledThemesBits = 16384;
                p.LoadGamerPrefsIf();
                Assert.True(Holy());
            }
            finally
            {
                p.EnabledThemesBits = themes;
            }
        }

        [Fact]
        public void AnAchievementWhoseConditionFailsIsNotStored()
        {
            int themes = p.EnabledThemesBits;
            try
            {
                // Lost: the computer wins challenge 27.
                p.EnabledThemesBits = 16384;
                Play(27);
                DetourBase.Gm.WinnerGamertag = DetourBase.Gm.Players.First(x => x.IsAI).GamerTag;
                // A snapshot of the stored file before the loss, so any write caused by the loss
                // would show as a difference.
                string before = StoredAchievements();
                BootstrappedAchievement b = DetourBase.AMgr.ActiveAchievements.OfType<BootstrappedAchievement>().Single();
                // GameEnded is called on this achievement alone, with the computer named as the
                // winner.
                b.GameEnded();
                DetourBase.AMgr.Update(false);
                Assert.Equal(before, StoredAchievements());
                Assert.False(Holy());

                // Another challenge does not take part at all.
                DetourBase.Gm.EndGame();
                // The computer players of challenge 27 are removed before the next challenge is
                // loaded.
                DetourBase.Gm.Players.RemoveAll(x => x.IsAI);
                Play(26);
                Assert.DoesNotContain(DetourBase.AMgr.ActiveAchievements, a => a is BootstrappedAchievement);
            }
            finally
            {
                p.EnabledThemesBits = themes;
            }
        }
    }
}
