/*
 * Drives the game's menu screens on the shared game through their buttons and callbacks, without
 * the game loop. It covers the main menu entries, single player after a failed join, the lobby
 * game options, the editor board options and how they are saved, the audio slider and its stored
 * setting, and the layout scale of the game screen. The constructor starts every test on the main
 * menu with no pending reason; each test resets the flags it changed itself.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Detour.NetFacade;
using Detour.Screens;
using Detour.ScreenComponents;
using SteamLink;
using Xunit;

namespace Detour.Tests
{
    /// <summary>
    /// Shares the "Game" collection, so xUnit never runs these tests in parallel with others that
    /// use the same static game and screens.
    /// </summary>
    [Collection("Game")]
    public class ScreenTests
    {
        readonly Player p;

        public ScreenTests(GameFixture fixture)
        {
            // The shared local player that all buttons are fired for.
            p = DetourBase.Gm.ALocalGamer;
            ScreenBase.TheReason = ScreenBase.ReasonType.None;
            DetourBase.Gm.CurrentScreen = MainMenu.Singelton;
            MainMenu.Singelton.OnEnter();
        }

        /// <summary>
        /// Fires the menu button at position entry, counting from 0, for the given player.
        /// </summary>
        static void Press(ScreenBase screen, int entry, Player p)
        {
            ((ClickableComponent)screen.MainMenuButtonsList.Children[entry]).Fire(p);
        }

        [Fact]
        public void MainMenuEntriesOpenTheirScreens()
        {
            // Single player reads the challenge list behind the loading popup, then opens.
            Press(MainMenu.Singelton, 0, p);
            Assert.Same(LoadingPopup.Singelton, DetourBase.Gm.CurrentScreen);
            for (int i = 0; i < 500 && LoadingPopup.Singelton.LoadIsDoneFlag != LoadingPopup.LoadingStatusType.Done; i++)
                Thread.Sleep(10);
            LoadingPopup.Singelton.Update(false);
            Assert.Same(Singleplayer.Singelton, DetourBase.Gm.CurrentScreen);
            Assert.NotNull(Singleplayer.Singelton.ScenarioInfoCache);

            DetourBase.Gm.CurrentScreen.SwitchTo(MainMenu.Singelton, p);
            Press(MainMenu.Singelton, 1, p);
            Assert.Same(HostOrJoin.Singelton, DetourBase.Gm.CurrentScreen);
            // The multiplayer entry opens Host or Join set for system-link sessions.
            Assert.Equal(Microsoft.Xna.Framework.Net.NetworkSessionType.SystemLink, HostOrJoin.Singelton.NetworkSessionStyle);

            DetourBase.Gm.CurrentScreen.SwitchTo(MainMenu.Singelton, p);
            Press(MainMenu.Singelton, 2, p);
            Assert.Same(MapEditorNewOrLoad.Singelton, DetourBase.Gm.CurrentScreen);

            DetourBase.Gm.CurrentScreen.SwitchTo(MainMenu.Singelton, p);
            Press(MainMenu.Singelton, 3, p);
            Assert.Same(HelpAndOptions.Singelton, DetourBase.Gm.CurrentScreen);
            // Help and options has its back button lead to the main menu.
            Assert.Same(MainMenu.Singelton, HelpAndOptions.Singelton.BOrBackButtonTarget);

            // Exit asks first; cancelling stays in the menu, confirming comes back to exit.
            DetourBase.Gm.CurrentScreen.SwitchTo(MainMenu.Singelton, p);
            Press(MainMenu.Singelton, 4, p);
            Assert.Same(OkCancelPopup.Singelton, DetourBase.Gm.CurrentScreen);
            OkCancelPopup.Singelton.CancelCallback(null, p, null);
            Assert.Same(MainMenu.Singelton, DetourBase.Gm.CurrentScreen);
            Press(MainMenu.Singelton, 4, p);
            OkCancelPopup.Singelton.OkCallback(null, p, null);
            // Confirming only records the exit-game reason; the test does not run the exit itself.
            Assert.Equal(ScreenBase.ReasonType.ExitGame, ScreenBase.TheReason);
        }

        [Fact]
        public void SinglePlayerStillOpensAfterAJoinThatFailed()
        {
            // A join whose host cannot be reached ends its wait on the main menu.
            SteamLinkHook.SteamGameHostID = SteamClient.IndividualID(7999);
            LoadingPopup.Singelton.PopupNetWait(MainMenu.Singelton, p);
            // A game server is set up first so the popup's update can end the wait; the update
            // then goes back to the main menu.
            SteamLinkHook.SH.SetupGameServer();
            LoadingPopup.Singelton.Update(false);
            Assert.Same(MainMenu.Singelton, DetourBase.Gm.CurrentScreen);

            // The same menu must still load single player after the failed join.
            Press(MainMenu.Singelton, 0, p);
            for (int i = 0; i < 500 && LoadingPopup.Singelton.LoadIsDoneFlag != LoadingPopup.LoadingStatusType.Done; i++)
                Thread.Sleep(10);
            LoadingPopup.Singelton.Update(false);
            Assert.Same(Singleplayer.Singelton, DetourBase.Gm.CurrentScreen);

            // The server, the P2P failure flag and the host id are reset so later tests do not see
            // this failed join.
            SteamLinkHook.SH.DestroyGameServer();
            SteamLinkHook.P2PFailedFlag = false;
            SteamLinkHook.SteamGameHostID = 0;
        }

        [Fact]
        public void LobbyGameOptionsChangeTheScenarioAndAreBroadcast()
        {
            p.IsPartyLeader = true;
            LobbyGameOptions.Singelton.Popup(MainMenu.Singelton, p);
            Assert.Same(LobbyGameOptions.Singelton, DetourBase.Gm.CurrentScreen);

            // Scenario and chooser both start at 10, so one step up moves to 15 and must write
            // that to the scenario.
            DetourBase.Sc.TrucksToWin = 10;
            LobbyGameOptions.Singelton.TrucksToWinChoice.CurrentValue = 10;
            // Cleared so the assertion only sees a message set by this step, which must start with
            // Broadcast.
            global::Detour.Detour.ErrorMessage = null;
            LobbyGameOptions.Singelton.TrucksToWinChoice.Step(1, p);
            Assert.Equal(15, DetourBase.Sc.TrucksToWin);
            Assert.StartsWith("Broadcast", global::Detour.Detour.ErrorMessage);

            // The first time-limit choice is no limit at all.
            LobbyGameOptions.Singelton.TimeLimitChoice.CurrentIdx = 1;
            LobbyGameOptions.Singelton.TimeLimitChoice.Step(-1, p);
            Assert.Equal(0f, DetourBase.Sc.TimeLimitSeconds);

            // Another box sees the options but cannot change them.
            p.IsPartyLeader = false;
            // Opened again without leadership, the options are shown but inactive.
            LobbyGameOptions.Singelton.Popup(MainMenu.Singelton, p);
            Assert.False(LobbyGameOptions.Singelton.CoinsPerSecondChoice.Active);
        }

        [Fact]
        public void EditorBoardOptionsAreSavedWithTheMap()
        {
            // A new map opens the editor's game screen, from which the board options pop up.
            MapEditorNewOrLoad.Singelton.NewMapAction(null, p, null);
            Assert.Same(GameWrapperEditor.Singelton, DetourBase.Gm.CurrentScreen);
            DetourBase.Gm.CurrentScreen.SwitchTo(EditorBoardOptions.Singleton, ScreenBase.ReasonType.PoppingUp, p);

            // One step of the width and one click of the checkbox must change the scenario
            // directly, with no confirm.
            EditorBoardOptions.Singleton.WidthChoice.Step(1, p);
            EditorBoardOptions.Singleton.SegmentCheckbox.Fire(p);
            Assert.Equal(20, DetourBase.Sc.WidthInTiles);
            Assert.True(DetourBase.Sc.IsDamagedInEditor);

            DetourBase.Sc.Name = "screentests_board";
            // The map is saved under My Maps in the storage path, and the file text must carry the
            // new board line and the segment setting.
            DetourBase.Sc.ReviseToFile(Scenario.ScenarioSource.MyMaps);
            string saved = File.ReadAllText(Path.Combine(DetourBase.Gm.StoragePath, "MyMaps", "screentests_board.scn"));
            Assert.Contains("board 20 19", saved);
            Assert.Contains("segment", saved);
            // Editing mode is switched off so later tests do not run with the editor active.
            DetourBase.Gm.IsEditing = false;
        }

        [Fact]
        public void AudioSliderChangesAndStoresTheVolume()
        {
            DetourBase.Gm.CurrentScreen.SwitchTo(Audio.Singelton, p);
            Audio.Singelton.MusicSlider.CurrentValue = 2;
            // One step up from value 2 must set the game's music volume to 0.6, within 3 decimal
            // places.
            Audio.Singelton.MusicSlider.Step(1, p);
            Assert.Equal(0.6f, DetourBase.Gm.MusicVol, 3);

            // The step also writes the volume to the player's preference file, which must then
            // name the music setting.
            string v = File.ReadAllText(Path.Combine(DetourBase.Gm.StoragePath, Player.GamerPrefsDirectory, "v"));
            Assert.Contains("volmusic", v);

            // The slider stops at its ends rather than wrapping.
            Audio.Singelton.MusicSlider.CurrentIdx = 10;
            Audio.Singelton.MusicSlider.Step(1, p);
            Assert.Equal(10, Audio.Singelton.MusicSlider.CurrentIdx);
        }

        [Fact]
        public void GameWrapperScalesTheLayoutToTheScreen()
        {
            Microsoft.Xna.Framework.Rectangle small = new Microsoft.Xna.Framework.Rectangle(0, 0, 1280, 720);
            // A 1280 by 720 screen scales the layout by 1280/1920, about 0.6667, while the layout
            // keeps its 1920 by 1080 size.
            Assert.Equal(1280f / 1920f, GameWrapper.ComputeScale(small), 4);
            Assert.Equal(new Microsoft.Xna.Framework.Point(1920, 1080), GameWrapper.ComputeEffectiveSize(small));

            // A forced half is the top or bottom of the screen.
            GameWrapper.ForceSubScreenRect = GameWrapper.ForceHalf2 = true;
            Assert.Equal(new Microsoft.Xna.Framework.Rectangle(0, 360, 1280, 360), GameWrapper.SubScreenRect(small, 0, 1));
            GameWrapper.ForceSubScreenRect = GameWrapper.ForceHalf2 = false;
        }
    }
}
