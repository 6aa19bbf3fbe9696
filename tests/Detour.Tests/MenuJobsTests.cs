/*
 * Drives the game's menu screens from xUnit tests by firing their buttons and callbacks and by
 * feeding hand-built keyboard and mouse frames, then checks the game's fields and the files it
 * writes. The constructor first stores the profile and the box settings, snapshots the three
 * files' text and the volumes, and enters the main menu. Dispose writes those texts back, reloads
 * the profile from them, restores the volumes and keyboard state and returns to the main menu.
 * Press, KeyFrame and ClickOn stand in for what the frame loop would deliver. All tests share the
 * static game from GameFixture, so each depends on Dispose leaving that state as the constructor
 * found it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Detour.Graphics;
using Detour.Screens;
using Detour.ScreenComponents;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Detour.Tests
{
    /// <summary>
    /// Start, options (audio, graphics, key bindings), help pages, credits, the profile and the
    /// screenshot key, driven through the screens the way a player reaches them. The files the
    /// game writes under the home folder are put back after each test.
    /// </summary>
    [Collection("Game")]
    public class MenuJobsTests : IDisposable
    {
        /// <summary>
        /// The fixture's local gamer; every test acts as this player, and Dispose reloads its
        /// prefs.
        /// </summary>
        readonly Player p;
        /// <summary>
        /// The profile is named after the local user's Steam id with a .gmr extension in the prefs
        /// folder; the box settings file is "v" beside it; config.ini lives under the Personal
        /// folder, not under StoragePath.
        /// </summary>
        readonly string prefsDir, profileFile, boxFile, configFile;
        /// <summary>
        /// Indexed like profileFile, boxFile, configFile; an entry is null when that file did not
        /// exist, and Dispose writes back only the entries that are not null.
        /// </summary>
        readonly string[] savedFiles;
        readonly float musicVol, sfxVol;

        public MenuJobsTests(GameFixture fixture)
        {
            p = DetourBase.Gm.ALocalGamer;
            prefsDir = Path.Combine(DetourBase.Gm.StoragePath, Player.GamerPrefsDirectory);
            profileFile = Path.Combine(prefsDir, NetFacade.SteamLinkHook.SteamLink_User_GetLocalUserSteamID() + ".gmr");
            boxFile = Path.Combine(prefsDir, "v");
            configFile = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/SavedGames/DETOURStorage/config.ini";
            // Storing first makes the snapshot hold the current in-memory prefs and box settings,
            // so Dispose brings the files back to exactly that state.
            p.StoreGamerPrefs();
            global::Detour.Detour.StoreBoxLocalSettings();
            savedFiles = new[] { profileFile, boxFile, configFile }.Select(f => File.Exists(f) ? File.ReadAllText(f) : null).ToArray();
            musicVol = DetourBase.Gm.MusicVol;
            sfxVol = DetourBase.Gm.SfxVol;
            // Starts every test from the main menu with no screen reason set.
            ScreenBase.TheReason = ScreenBase.ReasonType.None;
            DetourBase.Gm.CurrentScreen = MainMenu.Singelton;
            MainMenu.Singelton.OnEnter();
        }

        public void Dispose()
        {
            // Must stay in the same order as the array that filled savedFiles.
            string[] files = { profileFile, boxFile, configFile };
            for (int i = 0; i < files.Length; i++)
                if (savedFiles[i] != null)
                    File.WriteAllText(files[i], savedFiles[i]);
            // Runs after the files are written back, so the player's in-memory prefs and key
            // bindings come from the restored profile rather than from the test's edits.
            p.LoadGamerPrefsIf();
            DetourBase.Gm.SetMusicVolume(musicVol);
            DetourBase.Gm.SetSfxVolume(sfxVol);
            // No key stays held into the next test's first frame.
            DetourBase.Gm.LastKeyboardState = DetourBase.Gm.CurrentKeyboardState = new KeyboardState();
            DetourBase.Gm.IsNoDispatch = false;
            // Leaves from whichever screen the test ended on.
            DetourBase.Gm.CurrentScreen.SwitchTo(MainMenu.Singelton, p);
        }

        /// <summary>
        /// Fires the child at that index in the screen's button list. The indices used here are 3
        /// on the main menu for Help and Options, and on Help and Options 0 Audio, 1 Graphics, 2
        /// How to play, 3 key bindings and 4 Credits.
        /// </summary>
        static void Press(ScreenBase screen, int entry, Player p)
        {
            ((ClickableComponent)screen.MainMenuButtonsList.Children[entry]).Fire(p);
        }

        /// <summary>A frame with nothing held, one with the keys newly down, one after.</summary>
        static void KeyFrame(ScreenBase screen, params Keys[] keys)
        {
            DetourBase.Gm.LastKeyboardState = DetourBase.Gm.CurrentKeyboardState = new KeyboardState();
            screen.Update(false);
            // Current holds the keys while Last is still empty, so this Update sees them as newly
            // pressed.
            DetourBase.Gm.CurrentKeyboardState = new KeyboardState(keys);
            screen.Update(false);
            // Last now holds the keys and Current is empty, so the third Update sees them released
            // and nothing stays held.
            DetourBase.Gm.LastKeyboardState = DetourBase.Gm.CurrentKeyboardState;
            DetourBase.Gm.CurrentKeyboardState = new KeyboardState();
            screen.Update(false);
        }

        void OpenHelpAndOptions()
        {
            Press(MainMenu.Singelton, 3, p);
            Assert.Same(HelpAndOptions.Singelton, DetourBase.Gm.CurrentScreen);
            HelpAndOptions.Singelton.Update(false);
        }

        // The splash leaves for the main menu on Enter.
        [Fact]
        public void SplashGoesToTheMainMenuOnAKey()
        {
            // Program.GlobalArgs is reached by reflection and set to an empty argument list, as
            // for a start with no command-line arguments.
            typeof(global::Detour.Detour).Assembly.GetType("Detour.Program").GetField("GlobalArgs").SetValue(null, new string[0]);
            DetourBase.Gm.CurrentScreen.SwitchTo(Splash.Singelton, p);
            // At most ten key frames, so a splash that never leaves fails on the assert below
            // instead of looping forever.
            for (int i = 0; i < 10 && DetourBase.Gm.CurrentScreen == Splash.Singelton; i++)
                KeyFrame(Splash.Singelton, Keys.Enter);
            Assert.Same(MainMenu.Singelton, DetourBase.Gm.CurrentScreen);
        }

        // The sliders set the volumes, which are saved to UserPrefs/v and come back from it.
        [Fact]
        public void AudioSlidersSetTheVolumesAndSaveThem()
        {
            OpenHelpAndOptions();
            Press(HelpAndOptions.Singelton, 0, p);
            Assert.Same(Audio.Singelton, DetourBase.Gm.CurrentScreen);

            // Worked numbers: the volume is the slider value times 0.2. Music 3 stepped up is 4,
            // giving 0.8; sfx 8 stepped down is 7, giving 1.4.
            Audio.Singelton.MusicSlider.CurrentValue = 3;
            Audio.Singelton.MusicSlider.Step(1, p);
            Audio.Singelton.SfxSlider.CurrentValue = 8;
            Audio.Singelton.SfxSlider.Step(-1, p);
            Assert.Equal(0.8f, DetourBase.Gm.MusicVol, 3);
            Assert.Equal(1.4f, DetourBase.Gm.SfxVol, 3);
            // The box file keeps the music volume on a line of the form "volmusic <value>".
            Assert.Contains("volmusic 0.8", File.ReadAllLines(boxFile));

            // The next start reads them back (the splash loads UserPrefs/v).
            DetourBase.Gm.SetMusicVolume(0);
            DetourBase.Gm.SetSfxVolume(0);
            // Zeroing the volumes first shows that the values come from the file, not from memory.
            global::Detour.Detour.LoadBoxLocalSettings();
            Assert.Equal(0.8f, DetourBase.Gm.MusicVol, 3);
            Assert.Equal(1.4f, DetourBase.Gm.SfxVol, 3);
        }

        // The sliders end at 0 and 10 steps; a step past an end changes nothing.
        [Fact]
        public void AudioSliderStopsAtItsEnds()
        {
            OpenHelpAndOptions();
            Press(HelpAndOptions.Singelton, 0, p);
            // Down from 10 to 9 and back up to 10 gives 10 × 0.2 = 2.
            Audio.Singelton.MusicSlider.CurrentValue = 10;
            Audio.Singelton.MusicSlider.Step(-1, p);
            Audio.Singelton.MusicSlider.Step(1, p);
            Assert.Equal(2f, DetourBase.Gm.MusicVol, 3);
            // Setting the volume directly leaves the slider at 10, so the next step up is past the
            // end and the volume stays at 0.5.
            DetourBase.Gm.SetMusicVolume(0.5f);
            Audio.Singelton.MusicSlider.Step(1, p);
            Assert.Equal(0.5f, DetourBase.Gm.MusicVol, 3);
        }

        // Accept writes config.ini, and the next start's ConfigData reads the settings back.
        [Fact]
        public void GraphicsAcceptWritesConfigIniThatIsReadBack()
        {
            OpenHelpAndOptions();
            Press(HelpAndOptions.Singelton, 1, p);
            GraphicsScreen g = GraphicsScreen.Singelton;
            Assert.Same(g, DetourBase.Gm.CurrentScreen);

            // Kept so the toggled value can be compared both in the game and in the files.
            bool tips = g.TooltipsCheckBox.TheValue;
            g.TooltipsCheckBox.Fire(p);
            // Portraits are toggled without a direct check; the read-back below compares
            // config.ini to the game's value.
            g.PortraitCheckBox.Fire(p);
            Assert.Equal(!tips, DetourBase.Gm.ShowTooltips);
            g.MainMenuBackground.Children.OfType<TextButtonComponent>().Single(b => b.Id == "AcceptButton").Fire(p);
            Assert.Same(HelpAndOptions.Singelton, DetourBase.Gm.CurrentScreen);

            // A fresh ConfigData on the same path reads the file as the next start would.
            ConfigData next = new ConfigData(Path.GetDirectoryName(configFile), "config.ini");
            next.ReadFile();
            Assert.Equal(!tips, next.ShowToolTips);
            Assert.Equal(DetourBase.Gm.ShowPortraits, next.ShowPortraits);
            Assert.Equal(DetourBase.Gm.Graphics.PreferredBackBufferWidth, next.ScreenWidth);
            // The tooltip choice also lands in the box file, written in lower case as "showtips
            // true" or "showtips false".
            Assert.Contains("showtips " + (!tips).ToString().ToLowerInvariant(), File.ReadAllLines(boxFile));

            // A second pass toggles both check boxes back and accepts, so config.ini again holds
            // the choices the test started with.
            Press(HelpAndOptions.Singelton, 1, p);
            g.TooltipsCheckBox.Fire(p);
            g.PortraitCheckBox.Fire(p);
            g.MainMenuBackground.Children.OfType<TextButtonComponent>().Single(b => b.Id == "AcceptButton").Fire(p);
        }

        // Leaving without Accept puts the accessibility choices back to config.ini's values.
        [Fact]
        public void GraphicsBackWithoutAcceptRestoresTheSavedChoices()
        {
            OpenHelpAndOptions();
            Press(HelpAndOptions.Singelton, 1, p);
            GraphicsScreen g = GraphicsScreen.Singelton;
            // The baseline is the saved value in ConfigInfo, which is what leaving without Accept
            // should bring back.
            bool hints = DetourBase.Gm.ConfigInfo.ShowHints;
            g.HintsCheckBox.Fire(p);
            Assert.Equal(!hints, DetourBase.Gm.ShowHints);
            g.LeaveButton.Fire(p);
            Assert.Same(HelpAndOptions.Singelton, DetourBase.Gm.CurrentScreen);
            Assert.Equal(hints, DetourBase.Gm.ShowHints);
            Assert.Equal(hints, g.HintsCheckBox.TheValue);
        }

        /// <summary>
        /// Finds the row whose ClientObject is the binding code and returns its text button at the
        /// slot index: 0 for the first key, 1 for the second.
        /// </summary>
        static TextButtonComponent BindingButton(KeyBinding.BindingCode code, int slot)
        {
            ScreenComponent row = KeyBindingSetup.Singelton.MainMenuButtonsList.Children.First(c => c.ClientObject is KeyBinding.BindingCode && (KeyBinding.BindingCode)c.ClientObject == code);
            return row.Children.OfType<TextButtonComponent>().ElementAt(slot);
        }

        /// <summary>
        /// Looks only at Keyboard1 of each binding the code has; a key in any other field does not
        /// count.
        /// </summary>
        static bool Bound(System.Collections.Generic.Dictionary<KeyBinding.BindingCode, KeyBindingSet> map, KeyBinding.BindingCode code, Keys k)
        {
            return map[code].Any(b => b.Keyboard1 == k);
        }

        // A key set on the key bindings screen and confirmed with OK is the
        // player's, is stored in the profile and comes back from it.
        [Fact]
        public void KeyBindingEditedAndConfirmedIsKeptInTheProfile()
        {
            OpenHelpAndOptions();
            Press(HelpAndOptions.Singelton, 3, p);
            Assert.Same(KeyBindingSetup.Singelton, DetourBase.Gm.CurrentScreen);

            BindingButton(KeyBinding.BindingCode.PanUp, 0).Fire(p);
            KeyFrame(KeyBindingSetup.Singelton, Keys.I);
            Assert.True(Bound(KeyBindingSetup.Singelton.KeyBindingMap, KeyBinding.BindingCode.PanUp, Keys.I));
            // The edit lives in the screen's own copy of the map until OK copies it to the player.
            Assert.False(Bound(p.KeyBindingMap, KeyBinding.BindingCode.PanUp, Keys.I));

            // The callbacks are called directly with null for the arguments the test does not
            // need.
            KeyBindingSetup.Singelton.OkCallback(null, p, null);
            Assert.Same(HelpAndOptions.Singelton, DetourBase.Gm.CurrentScreen);
            Assert.True(Bound(p.KeyBindingMap, KeyBinding.BindingCode.PanUp, Keys.I));

            // The next start: defaults first, then the profile.
            p.SetupDefaultKeyBindingMap(p.KeyBindingMap);
            p.LoadGamerPrefsIf();
            Assert.True(Bound(p.KeyBindingMap, KeyBinding.BindingCode.PanUp, Keys.I));
            Assert.True(Bound(p.KeyBindingMap, KeyBinding.BindingCode.PanUp, Keys.W));
        }

        // A key taken by another action moves to the new one; Cancel drops the edits, Reset
        // puts the defaults back into the screen's copy.
        [Fact]
        public void KeyBindingConflictsCancelAndReset()
        {
            OpenHelpAndOptions();
            Press(HelpAndOptions.Singelton, 3, p);
            // Slot 1 of PanUp gets A, a key the player's map has on PanLeft (see the Cancel check
            // below).
            BindingButton(KeyBinding.BindingCode.PanUp, 1).Fire(p);
            KeyFrame(KeyBindingSetup.Singelton, Keys.A);
            var setup = KeyBindingSetup.Singelton.KeyBindingMap;
            Assert.True(Bound(setup, KeyBinding.BindingCode.PanUp, Keys.A));
            Assert.False(Bound(setup, KeyBinding.BindingCode.PanLeft, Keys.A));

            // Cancel leaves the player's map as it was: A is still PanLeft's and not PanUp's.
            KeyBindingSetup.Singelton.CancelCallback(null, p, null);
            Assert.Same(HelpAndOptions.Singelton, DetourBase.Gm.CurrentScreen);
            Assert.True(Bound(p.KeyBindingMap, KeyBinding.BindingCode.PanLeft, Keys.A));
            Assert.False(Bound(p.KeyBindingMap, KeyBinding.BindingCode.PanUp, Keys.A));

            // Same edit on a second opening, then Reset. The asserts read the setup map taken on
            // the first opening, so they rely on the screen keeping the same map object between
            // openings.
            Press(HelpAndOptions.Singelton, 3, p);
            BindingButton(KeyBinding.BindingCode.PanUp, 1).Fire(p);
            KeyFrame(KeyBindingSetup.Singelton, Keys.A);
            KeyBindingSetup.Singelton.ResetToDefaultsCallback(null, p, null);
            Assert.True(Bound(setup, KeyBinding.BindingCode.PanLeft, Keys.A));
            Assert.False(Bound(setup, KeyBinding.BindingCode.PanUp, Keys.A));
        }

        /// <summary>A left click at the middle of the component, in window pixels.</summary>
        static void ClickOn(ScreenComponent c)
        {
            // Last holds an unpressed state and Current a pressed one at the same point, so the
            // Update sees a new left press; afterwards both are unpressed so the next click starts
            // clean.
            MouseState up = GameFixture.MouseAt(c.AbsoluteRect.Center, false);
            c.HasFocus = true;
            DetourBase.Gm.LastMouseState = up;
            DetourBase.Gm.CurrentMouseState = GameFixture.MouseAt(c.AbsoluteRect.Center, true);
            DetourBase.Gm.CurrentScreen.Update(false);
            DetourBase.Gm.LastMouseState = DetourBase.Gm.CurrentMouseState = up;
        }

        static string HowToPlayPage()
        {
            // The page counter is read from the last label on the background.
            return HowToPlay.Singelton.MainMenuBackground.Children.OfType<LabelComponent>().Last().Label;
        }

        // How to play turns through its 14 pages with the arrows and stops at both ends;
        // Escape on the credits goes back to Help and Options.
        [Fact]
        public void HowToPlayHasFourteenPagesAndCreditsGoBack()
        {
            OpenHelpAndOptions();
            Press(HelpAndOptions.Singelton, 2, p);
            Assert.Same(HowToPlay.Singelton, DetourBase.Gm.CurrentScreen);
            Assert.Contains(" 1 of 14", HowToPlayPage());
            // Exact type match keeps only plain ClickableComponent children, not subclasses such
            // as buttons; index 0 is the back arrow and 1 is the forward arrow.
            ScreenComponent[] arrows() => HowToPlay.Singelton.MainMenuBackground.Children.Where(c => c.GetType() == typeof(ClickableComponent)).ToArray();

            // Back on page 1 stays on page 1.
            ClickOn(arrows()[0]);
            Assert.Contains(" 1 of 14", HowToPlayPage());
            // From page 1, thirteen clicks reach page 14; the extra two show that forward stops
            // there.
            for (int i = 0; i < 15; i++)
                ClickOn(arrows()[1]);
            Assert.Contains(" 14 of 14", HowToPlayPage());
            ClickOn(arrows()[0]);
            Assert.Contains(" 13 of 14", HowToPlayPage());

            // Switches back directly, without a button.
            DetourBase.Gm.CurrentScreen.SwitchTo(HelpAndOptions.Singelton, p);
            Press(HelpAndOptions.Singelton, 4, p);
            Assert.Same(Credits.Singelton, DetourBase.Gm.CurrentScreen);
            KeyFrame(Credits.Singelton, Keys.Escape);
            Assert.Same(HelpAndOptions.Singelton, DetourBase.Gm.CurrentScreen);
        }

        // Progress, theme, keymap and map choice are written to UserPrefs/<id>.gmr and
        // read back.
        [Fact]
        public void ProfileKeepsProgressThemeKeymapAndMapChoice()
        {
            p.SinglePlayerMaxCompletedNumber = 5;
            p.SinglePlayerMaxUnlockedNumber = 6;
            p.Theme = Player.PlayerThemeType.HotRod;
            p.LastScenarioName = "MyBoard";
            p.LastScenarioLocation = Scenario.ScenarioSource.MyMaps;
            // Adds K to PanDown next to its other bindings, so the round trip shows added bindings
            // are kept.
            p.KeyBindingMap[KeyBinding.BindingCode.PanDown].Add(new KeyBinding(p, KeyBinding.BindingCode.PanDown, Keys.K));
            p.StoreGamerPrefs();

            // Everything is reset in memory, including the key map to its defaults, so each assert
            // below can only pass if the value came from the profile.
            p.SinglePlayerMaxCompletedNumber = p.SinglePlayerMaxUnlockedNumber = 0;
            p.Theme = Player.PlayerThemeType.Default;
            p.LastScenarioName = null;
            p.LastScenarioLocation = Scenario.ScenarioSource.DefaultMaps;
            p.SetupDefaultKeyBindingMap(p.KeyBindingMap);
            p.LoadGamerPrefsIf();

            Assert.Equal(5, p.SinglePlayerMaxCompletedNumber);
            Assert.Equal(6, p.SinglePlayerMaxUnlockedNumber);
            Assert.Equal(Player.PlayerThemeType.HotRod, p.Theme);
            Assert.Equal("MyBoard", p.LastScenarioName);
            Assert.Equal(Scenario.ScenarioSource.MyMaps, p.LastScenarioLocation);
            Assert.True(Bound(p.KeyBindingMap, KeyBinding.BindingCode.PanDown, Keys.K));
        }

        // The theme picked in the lobby's theme popup is in the profile written as it is picked.
        [Fact]
        public void AThemeChosenInTheLobbyIsStoredAsItIsChosen()
        {
            p.Theme = Player.PlayerThemeType.Default;
            // The flags combine only Default and HotRod, so the right arrow from Default moves to
            // HotRod.
            p.EnabledThemesBits = (int)(Player.PlayerThemeType.Default | Player.PlayerThemeType.HotRod);
            DetourBase.Gm.CurrentScreen = LobbySystemLink.Singelton;
            ChoosePlayerTheme.Singelton.Popup(p, LobbySystemLink.Singelton);
            ChoosePlayerTheme.Singelton.SetupMenuItems();
            // The right arrow steps from Default to HotRod; the pick is accepted.
            object chooser = typeof(ChoosePlayerTheme).GetField("ThemeChooser", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ChoosePlayerTheme.Singelton);
            ((ClickableComponent)typeof(IconChoiceComponent).GetField("RightArrow", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(chooser)).Fire(p);
            ChoosePlayerTheme.Singelton.ThemeCallback(null, p, null);

            // The test never calls StoreGamerPrefs, so HotRod coming back from the profile shows
            // the callback wrote it.
            p.Theme = Player.PlayerThemeType.Default;
            p.LoadGamerPrefsIf();
            Assert.Equal(Player.PlayerThemeType.HotRod, p.Theme);
        }

        // The theme popup opens on the theme the player has each time it is opened.
        [Fact]
        public void TheThemePopupOpensOnThePlayersTheme()
        {
            p.EnabledThemesBits = (int)(Player.PlayerThemeType.Default | Player.PlayerThemeType.HotRod);
            DetourBase.Gm.CurrentScreen = LobbySystemLink.Singelton;
            FieldInfo chooser = typeof(ChoosePlayerTheme).GetField("ThemeChooser", BindingFlags.Instance | BindingFlags.NonPublic);
            foreach (Player.PlayerThemeType theme in new[] { Player.PlayerThemeType.Default, Player.PlayerThemeType.HotRod })
            {
                p.Theme = theme;
                LobbySystemLink.Singelton.ChooseThemeCallback(null, p, null);
                Assert.Same(ChoosePlayerTheme.Singelton, DetourBase.Gm.CurrentScreen);
                // The chooser's value is the theme's number as a float.
                Assert.Equal((float)theme, ((IconChoiceComponent)chooser.GetValue(ChoosePlayerTheme.Singelton)).CurrentValue);
                ChoosePlayerTheme.Singelton.ThemeCallback(null, p, null);
                Assert.Equal(theme, p.Theme);
            }
        }

        // After a team is picked for an empty slot, the player's own team popup opens on the
        // player's team.
        [Fact]
        public void TheTeamPopupOpensOnThePlayersTeamAfterAnotherSlotsPopup()
        {
            p.PlayerTeam = Player.PlayerPositionType.TeamOne;
            DetourBase.Gm.CurrentScreen = LobbySystemLink.Singelton;
            // A team popup for the TeamTwo slot, not the player's own; after one Update the pick
            // comes out as Blue.
            ChoosePlayerColor.Singelton.Popup(Player.PlayerPositionType.TeamTwo, LobbySystemLink.Singelton, true);
            ChoosePlayerColor.Singelton.Update(false);
            ChoosePlayerColor.Singelton.ColorCallback(null, p, null);
            Assert.Equal(Player.PlayerColor.Blue, ChoosePlayerColor.Singelton.ChosenColor);

            LobbySystemLink.Singelton.ChooseTeamCallback(null, p, null);
            Assert.Same(ChoosePlayerColor.Singelton, DetourBase.Gm.CurrentScreen);
            FieldInfo choice = typeof(ChoosePlayerColor).GetField("PlayerColorChoice", BindingFlags.Instance | BindingFlags.NonPublic);
            // The player is on TeamOne, and the popup shows Red rather than the Blue left by the
            // TeamTwo popup.
            Assert.Equal((float)Player.PlayerColor.Red, ((IconChoiceComponent)choice.GetValue(ChoosePlayerColor.Singelton)).CurrentValue);
            // Cancels out of the popup back to the lobby.
            ChoosePlayerColor.Singelton.SwitchTo(LobbySystemLink.Singelton, ScreenBase.ReasonType.Cancel, p);
        }

        // With no profile on disk nothing changes and the default map is written as the last
        // board; a keymap that cannot be read gives the default bindings and does not stop the
        // rest of the profile from loading.
        [Fact]
        public void ProfileMissingOrWithABadKeymap()
        {
            // With the file gone, loading still marks the prefs as loaded and leaves the progress
            // value of 4 unchanged.
            File.Delete(profileFile);
            p.SinglePlayerMaxCompletedNumber = 4;
            p.LastScenarioName = null;
            p.LoadGamerPrefsIf();
            Assert.True(p.IsGamerPrefsLoaded);
            Assert.Equal(4, p.SinglePlayerMaxCompletedNumber);
            // With LastScenarioName null, no line beginning with "scn" is written, so the next
            // load leaves "Other" in memory.
            p.StoreGamerPrefs();
            Assert.DoesNotContain(File.ReadAllLines(profileFile), l => l.StartsWith("scn"));
            p.LastScenarioName = "Other";
            p.LoadGamerPrefsIf();
            Assert.Equal("Other", p.LastScenarioName);

            string[] lines = File.ReadAllLines(profileFile);
            // The keymap line gets a value that is not a key map and the spu line gets 9; the
            // check on 9 shows lines after a bad keymap are still read.
            File.WriteAllLines(profileFile, lines.Select(l => l.StartsWith("keymap") ? "keymap 12345" : l.StartsWith("spu") ? "spu 9" : l));
            p.LoadGamerPrefsIf();
            Assert.Equal(9, p.SinglePlayerMaxUnlockedNumber);
            // A missing LaunchTruck entry would make the map lookups elsewhere throw, so its
            // presence is checked on its own.
            Assert.True(p.KeyBindingMap.ContainsKey(KeyBinding.BindingCode.LaunchTruck));
            // The whole default map is back, not only the hot keys.
            Assert.True(Bound(p.KeyBindingMap, KeyBinding.BindingCode.MainAction, Keys.LeftControl));
            Assert.True(Bound(p.KeyBindingMap, KeyBinding.BindingCode.MenuAction, Keys.Enter));
            Assert.True(Bound(p.KeyBindingMap, KeyBinding.BindingCode.Escape, Keys.Escape));
        }

        // F12 / F11: one PNG of the frame per press, in the storage folder.
        [Fact]
        public void ScreenshotKeySavesTheFrameOncePerPress()
        {
            string dir = DetourBase.Gm.StoragePath;
            // Screenshots are found by the "screenshot-*.png" pattern in the storage folder; old
            // ones are deleted so the counts start at zero.
            Func<string[]> shots = () => Directory.GetFiles(dir, "screenshot-*.png");
            foreach (string f in shots())
                File.Delete(f);
            var device = DetourBase.Gm.GraphicsDevice;
            // A red clear gives a known colour to check in the saved pixels.
            device.Clear(Microsoft.Xna.Framework.Graphics.Color.Red);

            // Two calls with true make one file: the second counts as the same press still held.
            ScreenshotUtility.SaveScreenshot(device, true);
            ScreenshotUtility.SaveScreenshot(device, true);
            Assert.Single(shots());
            // Reads the PNG back; its width must equal the back buffer's and pixel (1, 1) must be
            // the clear colour.
            using (var image = new System.Drawing.Bitmap(shots()[0]))
            {
                Assert.Equal(device.PresentationParameters.BackBufferWidth, image.Width);
                Assert.Equal(System.Drawing.Color.Red.ToArgb(), image.GetPixel(1, 1).ToArgb());
            }

            System.Threading.Thread.Sleep(5);
            // False ends the press, so the following true is a new press and adds the second file.
            ScreenshotUtility.SaveScreenshot(device, false);
            ScreenshotUtility.SaveScreenshot(device, true);
            Assert.Equal(2, shots().Length);
            foreach (string f in shots())
                File.Delete(f);
        }
    }
}
