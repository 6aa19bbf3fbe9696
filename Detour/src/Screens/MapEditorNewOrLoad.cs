/*
 * Menu screen where a player starts a new map in the editor or picks one to load. NewMapAction
 * builds an empty 19x19 board and switches straight to the editor. LoadMapAction records a pending
 * Load and hands control to MapChooser, which returns to this screen. Update then sees a
 * FileChosen reason, loads the chosen scenario, sets up the player as for a new map, and switches
 * to the editor. OnEnter clears editor ownership from every player, so only the one who picks New
 * or Load owns the editor.
 */
using Microsoft.Xna.Framework;
using Detour.ScreenComponents;

namespace Detour.Screens
 {
    public class MapEditorNewOrLoad : ScreenBase
    {
        public MapEditorNewOrLoad(ScreenComponent parent)
            : base(parent, "MapEditorNewOrLoad")
        {
            SetBackground();
        }

        /// <summary>
        /// Created at type initialisation with no parent.
        /// </summary>
        public static MapEditorNewOrLoad Singelton = new MapEditorNewOrLoad(null);

        public override void SetupMenuItems()
        {
            base.SetupMenuItems();

            // Existing children are disposed first, so each setup builds exactly three buttons.
            DisposeAllChildern();
            SetupDefaultMenuScreenComponents("mainmenu_mapeditor");

            TextButtonComponent newOrLoad;
            newOrLoad = new TextButtonComponent(MainMenuButtonsList, "mapeditnewload_new", NewMapAction);
            newOrLoad.SetToolTip("mapeditnewload_new_tooltip");
      
            newOrLoad = new TextButtonComponent(MainMenuButtonsList, "mapeditnewload_load", LoadMapAction);
            newOrLoad.SetToolTip("mapeditnewload_load_tooltip");
            
            newOrLoad = new TextButtonComponent(MainMenuButtonsList, "back_to_previous_menu_short_caps", BackCallback);
            newOrLoad.SetToolTip("blank_text");

            // The B or Back input goes to the main menu, the same target as the third button.
            BOrBackButtonTarget = MainMenu.Singelton;
            MoveToFirstMenuItem();
        }
        
        public override void OnEnter()
        {
            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
                DetourBase.Gm.Players[i].IsEditorOwner = false;
            }

            // Clears every button state before the base class handles entry.
            SetButtonState("", "", null, null, null, null, null);
            base.OnEnter();
        }
   
        public override void Draw(bool idle)
        {
            base.Draw(idle);
            VerifySignedIn();
        }

        // This one is tricky due to the way a choose screen works.
        EditorSaveOptions.FileChoiceActionType OutstandingAction;

        public override void Update(bool idle)
        {
            DetourBase.Gm.IfExpectedMusicPlay("menu", "splash");
            
            // The load runs only after LoadMapAction has set Load and the chooser has come back
            // with a chosen file.
            if (OutstandingAction == EditorSaveOptions.FileChoiceActionType.Load)
            {
                if (TheReason == ReasonType.FileChosen)
                {
                    DetourBase.Sc.LoadFromFile(MapChooser.Singelton.SelectedScenarioInfo, MapChooser.Singelton.SourceLocation, false, false);
                    // In staff mode the map is tagged with a fixed name. Otherwise it takes the
                    // editing player's gamer tag.
                    if (Detour.MelterixStaffMode) DetourBase.Sc.GamerTag = "Melterix";
                    else DetourBase.Sc.GamerTag = this.ThePlayer.GamerTag;
                    
                    ThePlayer.IsEditorOwner = true;
                    ThePlayer.AssignPositionAndTeamAndColorIf(true);
                    // Editing always uses north as the target side and symmetry level 1, the same
                    // as for a new map. As on a new map the editor holds no factory, whose front
                    // would lie off the board for a north target.
                    ThePlayer.FactoryTile = null;
                    ThePlayer.PlayerTarget = Player.BoardSideType.North;

                    // The view is set up after the target side is fixed as North.
                    ThePlayer.SetupGameStartViewPosition(false);
                    DetourBase.Gm.ALocalGamer.SymmetryLevel = 1;
                    SwitchTo(GameWrapperEditor.Singelton, ThePlayer);
                }
            }
            base.Update(idle);
        }

        public void NewMapAction(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            p.IsEditorOwner = true;
            // Resets the board and players before the editor opens: the scenario is cleared, AI
            // players are removed, and the local gamer is made human.
            DetourBase.Sc.ClearScenario();  // Nuke whatever that used to be there
            DetourBase.Gm.RemoveAIPlayers();
            DetourBase.Gm.ALocalGamer.IsAI = false;
            // Every new map starts as an empty 19x19 board.
            DetourBase.Sc.SetupEmptyBoard(19, 19);
            if (Detour.MelterixStaffMode) DetourBase.Sc.GamerTag = "Melterix";
            else DetourBase.Sc.GamerTag = p.GamerTag;
            p.RefreshBoardGraphics();
            // Setup all of the editor-specific player data
            p.AssignPositionAndTeamAndColorIf(true);
            p.PlayerTarget = Player.BoardSideType.North;

            // setup other stuff
            p.SetupGameStartViewPosition(false);
            DetourBase.Gm.ALocalGamer.SymmetryLevel = 1;
            SwitchTo(GameWrapperEditor.Singelton, p);
         }

        public void LoadMapAction(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            OutstandingAction = EditorSaveOptions.FileChoiceActionType.Load;
            MapChooser.Singelton.BeginChooseMap(this, p, false, !Detour.MelterixStaffMode); // Does not lock scenario, and disallows trial map load for now.
            // These record the scenario loaded at the time of the call, not the one about to be
            // chosen, and they are saved with the gamer prefs.
            p.LastScenarioLocation = DetourBase.Sc.SourceLocation;
            p.LastScenarioName = DetourBase.Sc.Name;
            p.StoreGamerPrefs();
        }

        public void BackCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        { 
            // Same destination as the B or Back button.
            SwitchTo(MainMenu.Singelton, p); 
        }
    }
}
