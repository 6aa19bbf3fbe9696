using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Detour.Screens;
using Detour.ScreenComponents;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using WinForms = System.Windows.Forms;

namespace Detour.Tests
{
    /// <summary>
    /// The map editor and the map chooser, driven through their screens the way a player reaches
    /// them from the main menu. The maps are written under a folder of the test's own, and the
    /// scenario the game held is put back after each test.
    /// </summary>
    [Collection("Game")]
    public class EditorJobsTests : IDisposable
    {
        readonly Player p;
        readonly GameFixture fixture;
        readonly string storage, savedStorage, savedMap;
        readonly Scenario.ScenarioSource savedSource;

        public EditorJobsTests(GameFixture fixture)
        {
            this.fixture = fixture;
            p = DetourBase.Gm.ALocalGamer;
            savedStorage = DetourBase.Gm.SteamStorageDir;
            storage = Path.Combine(Path.GetTempPath(), "DetourEditorTests-" + Guid.NewGuid().ToString("N"));
            DetourBase.Gm.SteamStorageDir = storage;
            StringWriter sw = new StringWriter();
            DetourBase.Sc.Store(sw);
            savedMap = sw.ToString();
            savedSource = DetourBase.Sc.SourceLocation;
            DetourBase.Gm.LastKeyboardState = DetourBase.Gm.CurrentKeyboardState = new KeyboardState();
            ScreenBase.TheReason = ScreenBase.ReasonType.None;
            DetourBase.Gm.CurrentScreen = MainMenu.Singelton;
            MainMenu.Singelton.OnEnter();
        }

        public void Dispose()
        {
            DetourBase.Gm.LastKeyboardState = DetourBase.Gm.CurrentKeyboardState = new KeyboardState();
            DetourBase.Gm.CurrentScreen.SwitchTo(MainMenu.Singelton, p);
            DetourBase.Gm.IsEditing = false;
            p.IsEditorOwner = false;
            p.SymmetryLevel = 0;
            DetourBase.Sc.Load(new ScenarioLoadState(new StringReader(savedMap)));
            DetourBase.Sc.SourceLocation = savedSource;
            DetourBase.Gm.SteamStorageDir = savedStorage;
            if (Directory.Exists(storage))
                Directory.Delete(storage, true);
        }

        static void Press(ScreenBase screen, int entry, Player p)
        {
            ((ClickableComponent)screen.MainMenuButtonsList.Children[entry]).Fire(p);
        }

        /// <summary>A frame with nothing held, one with the keys newly down, one after; the screen
        /// and the player each take their turn, as in the game's loop.</summary>
        void KeyFrame(ScreenBase screen, params Keys[] keys)
        {
            DetourBase.Gm.LastKeyboardState = DetourBase.Gm.CurrentKeyboardState = new KeyboardState();
            DetourBase.Gm.CurrentKeyboardState = new KeyboardState(keys);
            screen.Update(false);
            p.Update(false);
            DetourBase.Gm.LastKeyboardState = DetourBase.Gm.CurrentKeyboardState;
            DetourBase.Gm.CurrentKeyboardState = new KeyboardState();
        }

        static string Stored()
        {
            StringWriter sw = new StringWriter();
            DetourBase.Sc.Store(sw);
            return sw.ToString();
        }

        string MyMap(string name)
        {
            return Path.Combine(storage, "MyMaps", name + ".scn");
        }

        /// <summary>Main menu, Map Editor, New: an empty 19 by 19 board in the editor.</summary>
        void NewBoard()
        {
            Press(MainMenu.Singelton, 2, p);
            Assert.Same(MapEditorNewOrLoad.Singelton, DetourBase.Gm.CurrentScreen);
            Press(MapEditorNewOrLoad.Singelton, 0, p);
            Assert.Same(GameWrapperEditor.Singelton, DetourBase.Gm.CurrentScreen);
        }

        /// <summary>Picks a tool from the editor's menu and acts with it at a tile.</summary>
        void Place(Player.MenuItemId tool, int x, int y)
        {
            p.SetSelectedIconButtonItemById(tool);
            p.FocusCoords = new Point(x, y);
            p.ActOnMenuItem((int)tool);
        }

        /// <summary>The factory tool asks for the team; choosing it places the factory.</summary>
        void PlaceFactory(int x, int y)
        {
            Place(Player.MenuItemId.EditorFactory, x, y);
            Assert.Same(FactoryColorPopup.Singelton, DetourBase.Gm.CurrentScreen);
            Assert.True(FactoryColorPopup.Singelton.ColorChoice.Children.OfType<ClickableComponent>().All(c => c.Active));
            FactoryColorPopup.Singelton.ColorCallback(FactoryColorPopup.Singelton.ColorChoice, p, null);
            Assert.Same(GameWrapperEditor.Singelton, DetourBase.Gm.CurrentScreen);
        }

        void SaveAs(string name)
        {
            KeyFrame(GameWrapperEditor.Singelton, Keys.Escape);
            Assert.Same(EditorSaveOptions.Singelton, DetourBase.Gm.CurrentScreen);
            Press(EditorSaveOptions.Singelton, 2, p);
            Assert.Same(ChatInput.Singelton, DetourBase.Gm.CurrentScreen);
            foreach (char c in name)
            {
                DetourBase.Gm.CurrentKeyboardState = char.IsUpper(c) ? new KeyboardState(Keys.LeftShift) : new KeyboardState();
                ChatInput.Singelton.TakeKey((Keys)char.ToUpper(c));
            }
            DetourBase.Gm.CurrentKeyboardState = new KeyboardState();
            ChatInput.Singelton.TakeKey(Keys.Enter);
        }

        MapChooser OpenChooserFromTheMenu()
        {
            DetourBase.Gm.CurrentScreen.SwitchTo(MainMenu.Singelton, p);
            Press(MainMenu.Singelton, 2, p);
            Press(MapEditorNewOrLoad.Singelton, 1, p);
            Assert.Same(MapChooser.Singelton, DetourBase.Gm.CurrentScreen);
            return MapChooser.Singelton;
        }

        static void Tab(MapChooser chooser, Scenario.ScenarioSource source)
        {
            chooser.SourceLocation = source;
            chooser.Update(false);
        }

        static ScreenComponent Entry(MapChooser chooser, string name)
        {
            return chooser.MainMenuButtonsList.Children.FirstOrDefault(c => (c.ClientObject as ScenarioFileInfo)?.Name == name);
        }

        static string[] Listed(MapChooser chooser)
        {
            return chooser.MainMenuButtonsList.Children.Select(c => (c.ClientObject as ScenarioFileInfo)?.Name).Where(n => n != null).ToArray();
        }

        // A new board edited with every tool and both popups, saved under a typed name,
        // comes back through the map chooser as it was saved.
        [Fact]
        public void AnEditedBoardSavedUnderATypedNameLoadsBackAsSaved()
        {
            NewBoard();
            Assert.Equal(19, DetourBase.Sc.WidthInTiles);
            Assert.Equal("Untitled", DetourBase.Sc.Name);

            PlaceFactory(9, 0);
            PlaceFactory(9, 18);
            Assert.Equal(2, DetourBase.Sc.GetDefinedFactoriesCount());
            Place(Player.MenuItemId.EditorGarage, 8, 9);
            Assert.True(DetourBase.Sc.Board[9][8].IsAddonGarage);

            // Left Alt mirrors the mine through the centre.
            KeyFrame(GameWrapperEditor.Singelton, Keys.LeftAlt);
            Assert.Equal(2, p.SymmetryLevel);
            Place(Player.MenuItemId.EditorMine, 9, 8);
            Assert.True(DetourBase.Sc.Board[8][9].IsAddonMine);
            Assert.True(DetourBase.Sc.Board[10][9].IsAddonMine);
            p.SymmetryLevel = 1;

            Place(Player.MenuItemId.BuildGroundTurret, 7, 11);
            Assert.True(DetourBase.Sc.Board[11][7].IsAnyTurret);
            Place(Player.MenuItemId.EditorJaggedMountains, 11, 9);
            Assert.Equal(Graphics.DetourModel.JaggedMountainModel.ModelId, DetourBase.Sc.Board[9][11].GroundModelId);

            // Space: the focused mine's capacity.
            p.FocusCoords = new Point(9, 8);
            KeyFrame(GameWrapperEditor.Singelton, Keys.Space);
            Assert.Same(EditorTileOptions.Singelton, DetourBase.Gm.CurrentScreen);
            ((NumberSelectionComponent)EditorTileOptions.Singelton.MainMenuButtonsList.Children[0]).Step(1, p);
            Assert.Equal(250f, DetourBase.Sc.Board[8][9].GoldMineCapacity);
            KeyFrame(EditorTileOptions.Singelton, Keys.Escape);
            Assert.Same(GameWrapperEditor.Singelton, DetourBase.Gm.CurrentScreen);

            // R: the board's size and weather.
            KeyFrame(GameWrapperEditor.Singelton, Keys.R);
            Assert.Same(EditorBoardOptions.Singleton, DetourBase.Gm.CurrentScreen);
            EditorBoardOptions.Singleton.WidthChoice.Step(1, p);
            EditorBoardOptions.Singleton.WeatherChoice.Step(1, p);
            EditorBoardOptions.Singleton.OkCallback(null, p, null);
            Assert.Equal(20, DetourBase.Sc.WidthInTiles);

            SaveAs("edited");
            Assert.Equal("editorsave_saved", OkPopup.Singelton.MessageResourceTag);
            Assert.True(File.Exists(MyMap("edited")));
            Assert.False(DetourBase.Sc.IsDamagedInEditor);
            string saved = Stored();

            // Exit, then Map Editor, Load: the map is on the My maps tab.
            OkPopup.Singelton.OkCallback(null, p, null);
            KeyFrame(GameWrapperEditor.Singelton, Keys.Escape);
            Press(EditorSaveOptions.Singelton, 6, p);
            Assert.Same(MainMenu.Singelton, DetourBase.Gm.CurrentScreen);
            MapChooser chooser = OpenChooserFromTheMenu();
            Tab(chooser, Scenario.ScenarioSource.MyMaps);
            ScreenComponent entry = Entry(chooser, "edited");
            chooser.FileFocusedAction(entry, p, null);
            chooser.FileSelectedAction(entry, p, null);
            MapEditorNewOrLoad.Singelton.Update(false);
            Assert.Same(GameWrapperEditor.Singelton, DetourBase.Gm.CurrentScreen);
            Assert.Equal(saved, Stored());

            // The road tool (selected on entry) works on the loaded board.
            KeyFrame(GameWrapperEditor.Singelton);
            Assert.NotNull(p.TheBlueprint);
        }

        // Each tab lists its own folder; Del removes a My map (after asking) and copies a
        // Recent map into My maps (asking before it replaces one).
        [Fact]
        public void ChooserTabsListTheirMapsAndDelRemovesOrCopies()
        {
            DetourBase.Sc.SetupEmptyBoard(12, 12);
            DetourBase.Sc.Name = "mine1";
            DetourBase.Sc.SaveToFile(Scenario.ScenarioSource.MyMaps);
            // A map received from a host is kept under Recent maps.
            string recent = Path.Combine(storage, "RecentMaps", "recent1.scn");
            Scenario.EnsureFilePath(Scenario.ScenarioSource.RecentMaps);
            File.WriteAllText(recent, File.ReadAllText(MyMap("mine1")).Replace("scenario mine1", "scenario recent1"));

            MapChooser chooser = OpenChooserFromTheMenu();
            Assert.Contains("DefaultLobby", Listed(chooser));
            Assert.DoesNotContain("mine1", Listed(chooser));
            Tab(chooser, Scenario.ScenarioSource.MyMaps);
            Assert.Equal(new[] { "mine1" }, Listed(chooser));
            Tab(chooser, Scenario.ScenarioSource.RecentMaps);
            Assert.Equal(new[] { "recent1" }, Listed(chooser));

            // Del on a Recent map copies it to My maps at once.
            chooser.FileFocusedAction(Entry(chooser, "recent1"), p, null);
            KeyFrame(chooser, Keys.Delete);
            Assert.True(File.Exists(MyMap("recent1")));
            Assert.True(File.Exists(recent));

            // Again, it asks first, then replaces the My copy.
            File.WriteAllText(MyMap("recent1"), "changed");
            KeyFrame(chooser, Keys.Delete);
            Assert.Same(OkCancelPopup.Singelton, DetourBase.Gm.CurrentScreen);
            OkCancelPopup.Singelton.OkCallback(null, p, null);
            Assert.Same(MapChooser.Singelton, DetourBase.Gm.CurrentScreen);
            Assert.Equal(File.ReadAllText(recent), File.ReadAllText(MyMap("recent1")));

            // Del on a My map asks; Cancel keeps it, OK deletes it.
            Tab(chooser, Scenario.ScenarioSource.MyMaps);
            chooser.FileFocusedAction(Entry(chooser, "mine1"), p, null);
            KeyFrame(chooser, Keys.Delete);
            Assert.Same(OkCancelPopup.Singelton, DetourBase.Gm.CurrentScreen);
            OkCancelPopup.Singelton.CancelCallback(null, p, null);
            Assert.True(File.Exists(MyMap("mine1")));
            chooser.FileFocusedAction(Entry(chooser, "mine1"), p, null);
            KeyFrame(chooser, Keys.Delete);
            OkCancelPopup.Singelton.OkCallback(null, p, null);
            Assert.False(File.Exists(MyMap("mine1")));
            Assert.Equal(new[] { "recent1" }, Listed(chooser));

            // Default maps are not deleted.
            Tab(chooser, Scenario.ScenarioSource.DefaultMaps);
            chooser.FileFocusedAction(Entry(chooser, "DefaultLobby"), p, null);
            KeyFrame(chooser, Keys.Delete);
            Assert.Same(MapChooser.Singelton, DetourBase.Gm.CurrentScreen);
            Assert.Contains("DefaultLobby", Listed(chooser));
        }

        // A map loaded through the editor's Load stays loaded when a later chooser, opened from
        // the main menu, is left with Esc.
        [Fact]
        public void ALaterCancelledChooserKeepsTheMapLoadedInTheEditor()
        {
            DetourBase.Sc.SetupEmptyBoard(12, 12);
            DetourBase.Sc.Name = "mine1";
            DetourBase.Sc.SaveToFile(Scenario.ScenarioSource.MyMaps);
            NewBoard();
            KeyFrame(GameWrapperEditor.Singelton, Keys.Escape);
            Press(EditorSaveOptions.Singelton, 3, p);
            MapChooser chooser = MapChooser.Singelton;
            Assert.Same(chooser, DetourBase.Gm.CurrentScreen);
            Tab(chooser, Scenario.ScenarioSource.MyMaps);
            ScreenComponent entry = Entry(chooser, "mine1");
            chooser.FileFocusedAction(entry, p, null);
            chooser.FileSelectedAction(entry, p, null);
            Assert.Same(EditorSaveOptions.Singelton, DetourBase.Gm.CurrentScreen);
            Press(EditorSaveOptions.Singelton, 6, p);
            Assert.Same(MainMenu.Singelton, DetourBase.Gm.CurrentScreen);

            chooser = OpenChooserFromTheMenu();
            KeyFrame(chooser, Keys.Escape);
            Assert.Same(MapEditorNewOrLoad.Singelton, DetourBase.Gm.CurrentScreen);
            Assert.Equal("mine1", DetourBase.Sc.Name);
            Assert.Equal(12, DetourBase.Sc.WidthInTiles);
        }

        // The editor saves under no name it may not use: Save refuses the default name, Save As
        // refuses the default name, a name already taken and an empty name, and needs two
        // factories before it asks for a name.
        [Fact]
        public void SaveRefusesTheDefaultTakenOrEmptyNameAndAskForTwoFactories()
        {
            NewBoard();
            KeyFrame(GameWrapperEditor.Singelton, Keys.Escape);
            Press(EditorSaveOptions.Singelton, 2, p);
            Assert.Equal("min_factory_count", OkPopup.Singelton.MessageResourceTag);
            OkPopup.Singelton.OkCallback(null, p, null);
            KeyFrame(EditorSaveOptions.Singelton, Keys.Escape);

            PlaceFactory(9, 0);
            PlaceFactory(9, 18);
            KeyFrame(GameWrapperEditor.Singelton, Keys.Escape);
            Press(EditorSaveOptions.Singelton, 1, p);
            Assert.Same(OkPopup.Singelton, DetourBase.Gm.CurrentScreen);
            Assert.Equal("bad_map_name", OkPopup.Singelton.MessageResourceTag);
            OkPopup.Singelton.OkCallback(null, p, null);
            KeyFrame(EditorSaveOptions.Singelton, Keys.Escape);

            SaveAs("Untitled");
            Assert.Equal("bad_map_name", OkPopup.Singelton.MessageResourceTag);
            OkPopup.Singelton.OkCallback(null, p, null);
            KeyFrame(EditorSaveOptions.Singelton, Keys.Escape);

            // Enter on an empty name saves nothing and stays in the save menu.
            SaveAs("");
            Assert.Same(EditorSaveOptions.Singelton, DetourBase.Gm.CurrentScreen);
            Assert.False(Directory.Exists(Path.Combine(storage, "MyMaps")) && Directory.GetFiles(Path.Combine(storage, "MyMaps")).Length > 0);
            KeyFrame(EditorSaveOptions.Singelton, Keys.Escape);

            SaveAs("first");
            Assert.True(File.Exists(MyMap("first")));
            OkPopup.Singelton.OkCallback(null, p, null);
            SaveAs("first");
            Assert.Equal("name_taken", OkPopup.Singelton.MessageResourceTag);
        }

        // A name tapped in faster than the frames come reaches the name box one press a
        // frame, in the order typed and with the Shift it was typed with.
        [Fact]
        public void ANameTypedFasterThanTheFramesIsSavedAsTyped()
        {
            NewBoard();
            PlaceFactory(9, 0);
            PlaceFactory(9, 18);
            KeyFrame(GameWrapperEditor.Singelton, Keys.Escape);
            Press(EditorSaveOptions.Singelton, 2, p);
            object form = typeof(GameWindow).GetField("Form", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(DetourBase.Gm.Window);
            Action<WinForms.Keys, string> key = (k, e) => form.GetType().GetMethod(e, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { new WinForms.KeyEventArgs(k) });
            foreach (char c in "Hello World 42\r")
            {
                if (char.IsUpper(c))
                    key(WinForms.Keys.ShiftKey, "OnKeyDown");
                key((WinForms.Keys)char.ToUpper(c), "OnKeyDown");
                key((WinForms.Keys)char.ToUpper(c), "OnKeyUp");
                if (char.IsUpper(c))
                    key(WinForms.Keys.ShiftKey, "OnKeyUp");
            }
            for (int frame = 0; frame < 40 && DetourBase.Gm.CurrentScreen == ChatInput.Singelton; frame++)
            {
                DetourBase.Gm.CurrentKeyboardState = Keyboard.GetState();
                ChatInput.Singelton.Update(false);
                DetourBase.Gm.LastKeyboardState = DetourBase.Gm.CurrentKeyboardState;
            }
            Assert.True(File.Exists(MyMap("Hello World 42")));
        }

        // Exit, Load and New board ask before dropping unsaved changes (factories among them); a
        // saved map leaves at once.
        [Fact]
        public void UnsavedChangesAreAskedAboutBeforeTheyAreDropped()
        {
            NewBoard();
            PlaceFactory(9, 0);
            PlaceFactory(9, 18);
            Assert.True(DetourBase.Sc.IsDamagedInEditor);

            KeyFrame(GameWrapperEditor.Singelton, Keys.Escape);
            Press(EditorSaveOptions.Singelton, 6, p);
            Assert.Same(OkCancelPopup.Singelton, DetourBase.Gm.CurrentScreen);
            Assert.Equal("unsaved_warning", OkCancelPopup.Singelton.MessageResourceTag);
            OkCancelPopup.Singelton.CancelCallback(null, p, null);
            Assert.Same(EditorSaveOptions.Singelton, DetourBase.Gm.CurrentScreen);
            Assert.Equal(2, DetourBase.Sc.GetDefinedFactoriesCount());

            // New board: confirming drops the factories for an empty 20 by 20 board.
            Press(EditorSaveOptions.Singelton, 4, p);
            Assert.Same(OkCancelPopup.Singelton, DetourBase.Gm.CurrentScreen);
            OkCancelPopup.Singelton.OkCallback(null, p, null);
            Assert.Equal(20, DetourBase.Sc.WidthInTiles);
            Assert.Equal(0, DetourBase.Sc.GetDefinedFactoriesCount());
            OkPopup.Singelton.OkCallback(null, p, null);
            Assert.Same(GameWrapperEditor.Singelton, DetourBase.Gm.CurrentScreen);

            // Exit: confirming leaves for the main menu.
            Place(Player.MenuItemId.EditorMine, 5, 5);
            KeyFrame(GameWrapperEditor.Singelton, Keys.Escape);
            Press(EditorSaveOptions.Singelton, 6, p);
            OkCancelPopup.Singelton.OkCallback(null, p, null);
            Assert.Same(MainMenu.Singelton, DetourBase.Gm.CurrentScreen);
        }

        // Exit Editor, at once or through the unsaved-changes warning, ends the editing: a game
        // started after it pauses on Esc instead of opening the editor's menu.
        [Fact]
        public void AGameStartedAfterExitEditorIsPlayedAsAGame()
        {
            foreach (bool unsaved in new[] { false, true })
            {
                NewBoard();
                if (unsaved)
                    Place(Player.MenuItemId.EditorMine, 5, 5);
                KeyFrame(GameWrapperEditor.Singelton, Keys.Escape);
                Press(EditorSaveOptions.Singelton, 6, p);
                if (unsaved)
                    OkCancelPopup.Singelton.OkCallback(null, p, null);
                Assert.Same(MainMenu.Singelton, DetourBase.Gm.CurrentScreen);

                fixture.StartLobbyGame(global::Detour.Detour.GameTypeType.FreeForAll);
                KeyFrame(GameWrapperClient.Singelton, Keys.Escape);
                Assert.Same(PausedGame.Singelton, DetourBase.Gm.CurrentScreen);
                DetourBase.Gm.EndGame();
                DetourBase.Gm.CurrentScreen = MainMenu.Singelton;
            }
        }

        // Symmetry cycles through its five modes (the quarter-turn one only on a square board),
        // Q turns the tool a quarter, and a factory goes only on an edge.
        [Fact]
        public void SymmetryRotateAndFactoryPlacementRules()
        {
            NewBoard();
            int[] levels = new int[5];
            for (int i = 0; i < 5; i++)
            {
                KeyFrame(GameWrapperEditor.Singelton, Keys.LeftAlt);
                levels[i] = p.SymmetryLevel;
            }
            Assert.Equal(new[] { 2, 3, 4, 5, 1 }, levels);

            p.SetSelectedIconButtonItemById(Player.MenuItemId.EditorGarage);
            float before = p.TheBlueprint.Rotation;
            KeyFrame(GameWrapperEditor.Singelton, Keys.Q);
            Assert.Equal(before + Tile.NINETY, p.TheBlueprint.Rotation, 3);

            // Off the edge nothing opens and nothing is placed.
            Place(Player.MenuItemId.EditorFactory, 9, 9);
            Assert.Same(GameWrapperEditor.Singelton, DetourBase.Gm.CurrentScreen);
            Assert.Equal(0, DetourBase.Sc.GetDefinedFactoriesCount());

            // On a board wider than it is tall the quarter-turn mode is skipped.
            KeyFrame(GameWrapperEditor.Singelton, Keys.R);
            EditorBoardOptions.Singleton.WidthChoice.Step(1, p);
            EditorBoardOptions.Singleton.OkCallback(null, p, null);
            p.SymmetryLevel = 4;
            KeyFrame(GameWrapperEditor.Singelton, Keys.LeftAlt);
            Assert.Equal(1, p.SymmetryLevel);
        }

        // A tunnel's copies face as the mode turns them: the top-bottom mirror keeps one facing
        // along X, the quarter turns turn it a quarter each way and the point copy a half.
        [Fact]
        public void MirroredAndTurnedTunnelCopiesFaceTheirOwnWay()
        {
            NewBoard();
            p.SymmetryLevel = 3;
            Place(Player.MenuItemId.BuildTunnel, 4, 5);
            Assert.Equal(Tile.ZERO, DetourBase.Sc.Board[13][4].RotationRads);

            p.SymmetryLevel = 5;
            Place(Player.MenuItemId.BuildTunnel, 6, 2);
            Assert.Equal(Tile.TWOSEVENTY, DetourBase.Sc.Board[6][16].RotationRads);
            Assert.Equal(Tile.ONEEIGHTY, DetourBase.Sc.Board[16][12].RotationRads);
            Assert.Equal(Tile.NINETY, DetourBase.Sc.Board[12][2].RotationRads);
        }

        // A factory goes in none of the four corners: the team popup does not open and nothing
        // is placed.
        [Fact]
        public void NoFactoryGoesInAnyCorner()
        {
            NewBoard();
            foreach (Point corner in new[] { new Point(0, 0), new Point(18, 0), new Point(0, 18), new Point(18, 18) })
            {
                Place(Player.MenuItemId.EditorFactory, corner.X, corner.Y);
                Assert.Same(GameWrapperEditor.Singelton, DetourBase.Gm.CurrentScreen);
                Assert.Equal(0, DetourBase.Sc.GetDefinedFactoriesCount());
            }
        }

        // With four-way symmetry, changing a mine's capacity changes its mirrored copy too and
        // leaves the focus on the tile being edited.
        [Fact]
        public void MirroredMineCapacityEditKeepsTheFocusOnTheEditedTile()
        {
            NewBoard();
            p.SymmetryLevel = 4;
            Place(Player.MenuItemId.EditorMine, 4, 5);
            KeyFrame(GameWrapperEditor.Singelton, Keys.Space);
            Assert.Same(EditorTileOptions.Singelton, DetourBase.Gm.CurrentScreen);
            ((NumberSelectionComponent)EditorTileOptions.Singelton.MainMenuButtonsList.Children[0]).Step(1, p);
            Assert.Equal(250f, DetourBase.Sc.Board[5][14].GoldMineCapacity);
            Assert.Equal(new Point(4, 5), p.FocusCoords);
        }

        // Resizing, loading or replacing the board from a popup leaves the selected tool working.
        [Fact]
        public void TheToolStillWorksAfterTheBoardIsReplaced()
        {
            NewBoard();
            Assert.Equal((int)Player.MenuItemId.BuildRoad, p.GetSelectedItemId());
            KeyFrame(GameWrapperEditor.Singelton, Keys.R);
            EditorBoardOptions.Singleton.HeightChoice.Step(1, p);
            EditorBoardOptions.Singleton.OkCallback(null, p, null);
            KeyFrame(GameWrapperEditor.Singelton);
            Assert.Equal(20, DetourBase.Sc.HeightInTiles);

            p.SetSelectedIconButtonItemById(Player.MenuItemId.EditorMine);
            KeyFrame(GameWrapperEditor.Singelton, Keys.Escape);
            Press(EditorSaveOptions.Singelton, 4, p);
            OkCancelPopup.Singelton.OkCallback(null, p, null);
            OkPopup.Singelton.OkCallback(null, p, null);
            KeyFrame(GameWrapperEditor.Singelton);
            p.FocusCoords = new Point(4, 4);
            p.ActOnMenuItem(p.GetSelectedItemId());
            Assert.True(DetourBase.Sc.Board[4][4].IsAddonMine);
        }
    }
}
