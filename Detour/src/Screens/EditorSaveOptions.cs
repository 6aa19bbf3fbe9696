/*
 * Editor popup menu for saving, loading, starting and leaving maps. The button callbacks often
 * open another popup, such as a confirmation, the map chooser or text entry. That popup later
 * switches back here, and OnEnter dispatches on the returning reason: loading the chosen map,
 * discarding to the main menu, discarding and reloading, resetting to a new board, or finishing a
 * save-as. OutstandingAction carries the pending load across the map chooser round trip.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Detour.ScreenComponents;
using Detour.Properties;

namespace Detour.Screens
{
	public class EditorSaveOptions : ScreenBase
	{
		public static EditorSaveOptions Singelton = new EditorSaveOptions(null);

		/// <summary>
		/// Only Load is acted on when the screen is re-entered, and only with the FileChosen
		/// reason.
		/// </summary>
		public enum FileChoiceActionType { None, Load, Save, SaveAs };
		private string scenarioName;
		private bool FilenameIsDef;
		FileChoiceActionType OutstandingAction;

		public EditorSaveOptions(ScreenComponent parent) : base(parent, "EditorSaveOptions")
		{
			IsPopupScreen = true;
			SetBackground(null, Resources.editorsave_background_texture, null);
			TheMenuBackgroundElement.PositionAndTarget = DefaultPopupPosition;
			SetDefaultPopupTooltipPosition();

			Use3DBackground = false;
		}
		/// <summary>
		/// The old children are disposed first so that re-entering the screen does not stack a
		/// second set of buttons.
		/// </summary>
		public override void SetupMenuItems()
		{
			base.SetupMenuItems();
			DisposeAllChildern();
			SetupDefaultPopupMenuScreenComponents("GUI\\popupmenu", "editorsave_menutitle");

			TextButtonComponent t;
			t = new TextButtonComponent(MainMenuButtonsList, "editorsave_boardoptions", SwitchScreenButtonCallback, EditorBoardOptions.Singleton);
			t.SetToolTip("editorsave_boardoptions_tooltip");
			t.SetMinWidth(300);

			t = new TextButtonComponent(MainMenuButtonsList, "editorsave_save", SaveCallback);
			t.SetToolTip("editoptions_save_tooltip");
			t.SetMinWidth(300);

			t = new TextButtonComponent(MainMenuButtonsList, "editorsave_savenew", SaveNewCallback);
			t.SetToolTip("editoptions_saveas_tooltip");
			t.SetMinWidth(300);

			t = new TextButtonComponent(MainMenuButtonsList, "editorsave_load", LoadCallback);
			t.SetMinWidth(300);
			t.SetToolTip("editoptions_new_tooltip");

			t = new TextButtonComponent(MainMenuButtonsList, "editorsave_newboard", CreateCallback);
			t.SetToolTip("editoptions_saveas_tooltip");
			t.SetMinWidth(300);

			t = new TextButtonComponent(MainMenuButtonsList, "pausedgame_options", HelpAndOptionsCallback);
			t.SetToolTip("mainmenu_helpandoptions_tooltip", "pc_mainmenu_helpandoptions_tooltip");
			t.SetMinWidth(300);

			// Staff mode adds two buttons that write into the default maps folder instead of My
			// Maps.
			if (Detour.MelterixStaffMode)
			{
				t = new TextButtonComponent(MainMenuButtonsList, "save_to_default_maps", DefSaveCallback);
				t.SetToolTip("mainmenu_helpandoptions_tooltip");
				t.SetMinWidth(300);
			
				t = new TextButtonComponent(MainMenuButtonsList, "save_new_to_default_maps", DefSaveNewCallback);
				t.SetToolTip("mainmenu_helpandoptions_tooltip");
				t.SetMinWidth(300);
			}
			
			t = new TextButtonComponent(MainMenuButtonsList, "exitmapeditor", ExitEditorCallback);
			t.SetToolTip("editoptions_exit_tooltip");
			t.SetMinWidth(300);

			BOrBackButtonTarget = null;
			MoveToFirstMenuItem();
		}
		
		public override void OnEnter()
		{
			base.OnEnter();
			SetButtonState("", "", null, null, null, null, null);
			MoveToFirstMenuItem();

			// Loads the map picked in the chooser from the scenario's current SourceLocation.
			if (OutstandingAction == FileChoiceActionType.Load && TheReason == ReasonType.FileChosen)
			{
				DetourBase.Sc.LoadFromFile(MapChooser.Singelton.SelectedScenarioInfo, DetourBase.Sc.SourceLocation, false, false);
			}
			else if (TheReason == ReasonType.DiscardMap)
			{
				DetourBase.Gm.StopMusic();
				// Left from this popup, the editor screen's own OnLeave has already run for it.
				DetourBase.Gm.IsEditing = false;
				SwitchTo(MainMenu.Singelton, ThePlayer);
			}
			else if (TheReason == ReasonType.DiscardAndLoadMap)
			{
				OutstandingAction = FileChoiceActionType.Load;
				MapChooser.Singelton.BeginChooseMapCached(this, ThePlayer, false, !Detour.MelterixStaffMode);
				return;
			}
			else if (TheReason == ReasonType.DiscardAndNewMap)
			{
				// Discards changes and resets to an empty 20 by 20 board with the default name.
				// The alert then returns to the editor screen. The PC build uses its own alert
				// text.
				DetourBase.Sc.ClearScenario();
				DetourBase.Sc.SetupEmptyBoard(20, 20);
				DetourBase.Sc.Name = Resources.default_new_game_name;
				if (Detour.IsPC)
					OkPopup.Singelton.Popup("pc_editorsave_new_board_alert", GameWrapperEditor.Singelton, ThePlayer);
				else
					OkPopup.Singelton.Popup("editorsave_new_board_alert", GameWrapperEditor.Singelton, ThePlayer);
				return;
			}
			else if (TheReason == ReasonType.ChatEntered)
			{
				String s = ChatInput.Singelton.TheText.Label;
				SaveNewTextEntryDoneCallback(null);
			}
			// Every path that does not return early draws the editor screen behind this popup.
			BackgroundScreen = GameWrapperEditor.Singelton;
		}


		public override void Draw(bool idle)
		{
			base.Draw(idle);

			VerifySignedIn();
		}


		/// <summary>
		/// Left empty so that no background is drawn behind the menu items.
		/// </summary>
		public override void DrawMenuItemBackground()
		{

		}

		public override void Update(bool idle)
		{
			DetourBase.Gm.IfExpectedMusicPlay("editor", "splash");
			base.Update(idle);

			// Escape from any local player drops the pending action and returns to the editor.
			if (IsUseable())
				foreach (Player p in DetourBase.Gm.Players)
				{
					if (p.IsLocal && p.IsPressed(KeyBinding.BindingCode.Escape))
					{
						DetourBase.Gm.PlayMenuClick();
						OutstandingAction = FileChoiceActionType.None;
						SwitchTo(GameWrapperEditor.Singelton, ReasonType.Cancel, p);
						return;
					}
				}
		}

		/// <summary>
		/// Passes through the editor screen before opening board options, with the same player for
		/// both switches.
		/// </summary>
		public void OptionsCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
		{
			SwitchTo(GameWrapperEditor.Singelton, p);
			SwitchTo(EditorBoardOptions.Singleton, p);
		}



		public void SaveCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
		{
			// The placeholder name is refused so that new boards must be renamed first.
			if (DetourBase.Sc.Name == Resources.default_new_game_name)
				OkPopup.Singelton.Popup("bad_map_name", this, p);
			else
			{
				DetourBase.Sc.SourceLocation = Scenario.ScenarioSource.MyMaps;
				DetourBase.Sc.Singleplayer = false;
				DetourBase.Sc.SingleplayerOnly = false;
				DetourBase.Sc.IsMelterixMap = false;
				// The file is rewritten before the factory check. A non-segment map with fewer
				// than 2 defined factories is still saved, but the user gets the warning instead
				// of the saved message.
				DetourBase.Sc.ReviseToFile(DetourBase.Sc.SourceLocation);
				if (DetourBase.Sc.GetDefinedFactoriesCount() < 2 && !DetourBase.Sc.IsSegmentMode)
				{
					DetourBase.Gm.PlayMenuError();
					OkPopup.Singelton.Popup("min_factory_count", this, p);
				}
				else
					OkPopup.Singelton.Popup("editorsave_saved", GameWrapperEditor.Singelton, p);
			}
		}

		/// <summary>
		/// Save-as checks the factory count before asking for a name. Text entry returns here with
		/// ChatEntered, and SaveNewTextEntryDoneCallback writes the file.
		/// </summary>
		public void SaveNewCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
		{
			DetourBase.Sc.SourceLocation = Scenario.ScenarioSource.MyMaps;
			DetourBase.Sc.Singleplayer = false;
			DetourBase.Sc.SingleplayerOnly = false;
			DetourBase.Sc.IsMelterixMap = false;
			if (DetourBase.Sc.GetDefinedFactoriesCount() < 2 && !DetourBase.Sc.IsSegmentMode)
			{
				DetourBase.Gm.PlayMenuError();
				OkPopup.Singelton.Popup("min_factory_count", this, p);
			}
			else
			{
				UniqueMapName();
				FilenameIsDef = false;
				ChatInput.Singelton.Popup(false, this, DetourBase.Gm.ALocalGamer, true);
			}
		}
		
		/// <summary>
		/// Tries New001 through New999 and returns the first name free in all three folders.
		/// Example: with New001 and New002 taken, it returns New003. When all 999 are taken, it
		/// still returns New999.
		/// </summary>
		private string UniqueMapName()
		{
			for(int i=1;i<1000;++i)
			{
				string s = String.Format("New{0:000}", i);
				if (!NameTaken(s))
				{
					return s;
				}
			}
			return "New999";
		}

		/// <summary>
		/// A name counts as taken if it appears in My Maps, default maps or recent maps.
		/// </summary>
		public bool NameTaken(string n)
		{
			return NameTaken(n, Scenario.ScenarioSource.MyMaps)
				|| NameTaken(n, Scenario.ScenarioSource.DefaultMaps)
				|| NameTaken(n, Scenario.ScenarioSource.RecentMaps);
		}

		/// <summary>
		/// Compares the part of each .scn file name between the last separator and the last dot to
		/// the name exactly, so the match is case-sensitive. The folder is created first so
		/// GetFiles cannot fail on a missing path.
		/// </summary>
		public bool NameTaken(string name, Scenario.ScenarioSource source)
		{
			string path = Scenario.SourceLocationToPath(source);
			Scenario.EnsureFilePath(path);
			string[] files = System.IO.Directory.GetFiles(path, "*.scn");
			foreach (String f in files)
			{
				// LastIndexOf returns -1 when there is no separator, which makes start 0. Example:
				// a path ending in "New001.scn" gives "New001".
				int start = f.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1;
				int end = f.LastIndexOf(".");
				string entry = f.Substring(start, end - start);
				if (entry == name)
					return true;
			}
			return false;
		}

		public void DefSaveCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
		{
			if (DetourBase.Sc.Name == Resources.default_new_game_name)
				OkPopup.Singelton.Popup("bad_map_name", this, p);
			else
			{
				// Writes into the default maps folder. Unlike Save, it leaves the single-player
				// and IsMelterixMap flags untouched.
				DetourBase.Sc.SourceLocation = Scenario.ScenarioSource.DefaultMaps;
				DetourBase.Sc.ReviseToFile(DetourBase.Sc.SourceLocation);
				// As in Save, the file is written before the factory count is checked.
				if (DetourBase.Sc.GetDefinedFactoriesCount() < 2 && !DetourBase.Sc.IsSegmentMode)
				{
					DetourBase.Gm.PlayMenuError();
					OkPopup.Singelton.Popup("min_factory_count", this, p);
				}
				else
					OkPopup.Singelton.Popup("saved_to_default_maps", GameWrapperEditor.Singelton, p);
			}
		}

		public void DefSaveNewCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
		{
			// SourceLocation switches to default maps before the factory check, so a rejected
			// attempt still leaves it set.
			DetourBase.Sc.SourceLocation = Scenario.ScenarioSource.DefaultMaps;
			if (DetourBase.Sc.GetDefinedFactoriesCount() < 2 && !DetourBase.Sc.IsSegmentMode)
			{
				DetourBase.Gm.PlayMenuError();
				OkPopup.Singelton.Popup("min_factory_count", this, p);
			}
			else
			{
				UniqueMapName();
				// Clears the single-player flag and index. Unlike SaveNew, it leaves
				// SingleplayerOnly and IsMelterixMap as they were.
				DetourBase.Sc.Singleplayer = false;
				DetourBase.Sc.SingleplayerIdx = 0;
				FilenameIsDef = true;
				ChatInput.Singelton.Popup(false, this, DetourBase.Gm.ALocalGamer, true);
			}
		}

		public void LoadCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
		{
			// With unsaved changes, the confirmation returns here with DiscardAndLoadMap, and
			// OnEnter then opens the chooser.
			if (DetourBase.Sc.IsDamagedInEditor)
			{
				OkCancelPopup.Singelton.Popup(p, "unsaved_warning", this, ReasonType.DiscardAndLoadMap, Resources.unsaved_yes, ReasonType.Cancel, Resources.unsaved_no);
			}			
			else
			{
				OutstandingAction = FileChoiceActionType.Load;
				MapChooser.Singelton.BeginChooseMapCached(this, ThePlayer, false, !Detour.MelterixStaffMode);
			}
		}

		public void CreateCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
		{
			// With unsaved changes, the confirmation returns with DiscardAndNewMap. Otherwise the
			// board resets directly, using the console alert text on every platform.
			if (DetourBase.Sc.IsDamagedInEditor)
			{
				OkCancelPopup.Singelton.Popup(p, "unsaved_warning", this, ReasonType.DiscardAndNewMap, Resources.unsaved_yes, ReasonType.Cancel, Resources.unsaved_no);
			}
			else
			{
				DetourBase.Sc.ClearScenario();
				DetourBase.Sc.SetupEmptyBoard(20, 20);
				DetourBase.Sc.Name = Resources.default_new_game_name;
				OkPopup.Singelton.Popup("editorsave_new_board_alert", GameWrapperEditor.Singelton, p);
			}
		}

		/// <summary>
		/// The entered name is sanitized, then checked only against the folder of the current
		/// SourceLocation. Taken names and the placeholder name get a popup. A name left empty
		/// after sanitizing saves nothing. Unlike Save, this path uses SaveToFile.
		/// </summary>
		public void SaveNewTextEntryDoneCallback(IAsyncResult ar)
		{
			string entered = ChatInput.Singelton.TheText.Label;
			if (entered == null) return;

			// Clean file name
			entered = Scenario.SanitizeScenarioName(entered);
			if (NameTaken(entered, DetourBase.Sc.SourceLocation))
			{
				OkPopup.Singelton.Popup("name_taken", this, ThePlayer);
			}
			else if (entered == Resources.default_new_game_name)
				OkPopup.Singelton.Popup("bad_map_name", this, ThePlayer);
			else if (entered != null && entered.Length > 0)
			{
				DetourBase.Sc.Name = entered;
				DetourBase.Sc.SaveToFile(DetourBase.Sc.SourceLocation);
				OkPopup.Singelton.Popup("editorsave_saved", GameWrapperEditor.Singelton, ThePlayer);
			}
		}

		public void HelpAndOptionsCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
		{
			SwitchTo(HelpAndOptions.Singelton, p);
			// Set after the switch, so backing out of options returns to this popup.
			HelpAndOptions.Singelton.BOrBackButtonTarget = this;
		}

		public void ExitEditorCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
		{
			// With unsaved changes, the confirmation returns with DiscardMap and OnEnter leaves
			// the editor. Otherwise the editor is left right away and the symmetry level is reset
			// to 0.
			if (DetourBase.Sc.IsDamagedInEditor)
			{
				OkCancelPopup.Singelton.Popup(p, "unsaved_warning", this, ReasonType.DiscardMap, Resources.unsaved_yes, ReasonType.Cancel, Resources.unsaved_no);
			}
			else
			{
				DetourBase.Gm.StopMusic();
				DetourBase.Gm.IsEditing = false;
				SwitchTo(MainMenu.Singelton, p);
				DetourBase.Gm.ALocalGamer.SymmetryLevel = 0;
			}
		}
	}
}
