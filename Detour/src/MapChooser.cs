/*
 * Lets a player browse scenario files from three sources (default, custom and recent maps),
 * preview each one and either pick it or cancel back to the calling screen. BeginChooseMap or
 * BeginChooseMapCached records how to restore the currently loaded scenario Sc, then switches
 * here. OnEnter carries out a confirmed delete or copy and builds the list, and SetupMenuItems
 * creates one button per file. Focusing or hovering a button loads that file into Sc, so Update's
 * labels and Draw's minimap describe it. Selecting returns to the caller with Sc holding the
 * choice, while a Cancel makes OnLeave restore the recorded scenario.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Detour.Screens;
using Detour.Screens.Elements;
using Detour.Properties;
#endregion


namespace Detour. Screens {
  public class MapChooser : ScreenBase {
    /// <summary>
    /// Screen switched back to on selection, also used as the B/back target and as the LeaveButton
    /// destination.
    /// </summary>
    public ScreenBase    ReturnToThisScreenWhenDone;

    // Mostly used to display information about the map in the lobby
    public ScenarioFileInfo           SelectedScenarioInfo;

    // Used if they cancel with BButton
    public string                   OriginalMap;
    /// <summary>
    /// Together with OriginalMap and OriginalHadAI, this is what OnLeave reloads from file on
    /// Cancel when no serialized snapshot exists.
    /// </summary>
    public Scenario.ScenarioSource   OriginalSource;
    public bool                     OriginalHadAI;
    public bool                     OriginalIsDamagedInEditor;
    /// <summary>
    /// Horizontal shift added to most X positions in the layout and to the scrollbar and hit-test
    /// positions, so changing it moves the whole panel.
    /// </summary>
    public int               backPad = 420;

    public ScreenComponents.TextButtonComponent DefaultMapsLabel;
    public ScreenComponents.TextButtonComponent CustomMapsLabel;
    public ScreenComponents.TextButtonComponent RescentMapsLabel;

    public ScreenComponents.ScreenComponent MinimapArea;
    public ScreenComponents.TextureComponent MapWeatherComponent;
    public ScreenComponents.TextureComponent MapIsMelterixComponent;

    public ScreenComponents.TextButtonComponent LeaveButton;


    /// <summary>
    /// Setting this only raises _sourceLocationChanged, and the list is rebuilt on the next
    /// non-idle Update, not right away.
    /// </summary>
    public Scenario.ScenarioSource SourceLocation {
      get {
        return _sourceLocation;
      }
      set {
        _sourceLocation = value;
        _sourceLocationChanged = true;
      }
    }
    private List<ScenarioFileInfo>  ChoosableScenarios = new List<ScenarioFileInfo>();
    /// <summary>
    /// Starts true so the first non-idle Update rebuilds the list even if SourceLocation was never
    /// assigned.
    /// </summary>
    private bool                    _sourceLocationChanged = true;
    private Scenario.ScenarioSource _sourceLocation        = Scenario.ScenarioSource.DefaultMaps;

    /// <summary>
    /// Text snapshot of Sc taken by BeginChooseMapCached. When it is non-null, a Cancel reloads
    /// from it instead of from file, and OnLeave clears it after use.
    /// </summary>
    public string       OriginalSerializedMap;
    public bool         NoAIPlayers;


    public Texture2D ScrollbarTexture;
    public bool      ExcludeSinglePlayerOnlyMaps = false;

    /// <summary>
    /// Shared instance built with no parent, so callers reach the chooser through this field.
    /// </summary>
    public static MapChooser Singelton = new MapChooser(null);
    
    public MapChooser(ScreenComponents.ScreenComponent parent) : base(parent, "MapChooser")
    {
      SetBackground("", Resources.mapchooser_background_texture);
      TheMenuBackgroundElement.PositionAndTarget = new Vector2(960, 0);
      UseUpDownAutoRepeat = true;
      ScrollbarTexture = Gm.Content.Load<Texture2D>("GUI\\scrollbar");
      MelterixMapSymbol = Gm.Content.Load<Texture2D>("GUI\\default_map");
      TheMenuBackgroundElement.SpriteAnimation = Sprite.Animation.Sideslip;
    }

    public Texture2D MelterixMapSymbol;

    /// <summary>
    /// Resets the source to default maps and leaves OriginalSerializedMap null, so a Cancel reloads
    /// the original map from file by name and source. The fields are filled before SwitchTo,
    /// because entering the screen starts loading previews into Sc.
    /// </summary>
    public void BeginChooseMap(ScreenBase caller, Player thePlayer, bool noAIPlayers, bool excludeSinglePlayerOnlyMaps) {
      SourceLocation               = Scenario.ScenarioSource.DefaultMaps;
      OriginalMap                  = Sc.Name;
      OriginalSource               = Sc.SourceLocation;
      OriginalHadAI                = Sc.LoadedWithNoAIPlayersSet;
      OriginalIsDamagedInEditor    = Sc.IsDamagedInEditor;
      OriginalSerializedMap        = null;
      
      NoAIPlayers                  = noAIPlayers;
      ReturnToThisScreenWhenDone   = caller;
      ExcludeSinglePlayerOnlyMaps  = excludeSinglePlayerOnlyMaps;

      SelectedScenarioInfo         = null;
      SwitchTo(this, ReasonType.PoppingUp, thePlayer);
    }

    /// <summary>
    /// Serializes the whole current Sc into memory before any preview overwrites it, so a Cancel
    /// restores unsaved state such as edits. Unlike BeginChooseMap, it keeps the previously chosen
    /// SourceLocation and switches without a reason.
    /// </summary>
    public void BeginChooseMapCached(ScreenBase caller, Player thePlayer, bool noAIPlayers, bool excludeSinglePlayerOnlyMaps) {
      OriginalMap        = Sc.Name;
      OriginalSource     = Sc.SourceLocation;
      OriginalHadAI      = Sc.LoadedWithNoAIPlayersSet;
      OriginalIsDamagedInEditor    = Sc.IsDamagedInEditor;

      StringWriter sw = new StringWriter();
      Sc.Store(sw);
      OriginalSerializedMap      = sw.ToString();
      sw.Close();

      SetButtonState("", "", "", null, null, null, null);
      NoAIPlayers = noAIPlayers;
      ReturnToThisScreenWhenDone = caller;
      ExcludeSinglePlayerOnlyMaps = excludeSinglePlayerOnlyMaps;

      SelectedScenarioInfo = null;
      SwitchTo(this, thePlayer);
    }

    public override void OnEnter() {
      base.OnEnter();

      // The delete/copy confirm popups return here with their reason, so the confirmed action runs
      // before the list is read again and the change is shown.
      if (TheReason == ReasonType.DeleteCustomMap) DeleteCustomMap();
      else if (TheReason == ReasonType.MoveMapToCustomMaps) CopyCurrentToCustomMaps();
      ChoosableScenarios = Sc.GetScenarioFileInfos(SourceLocation, Detour.MelterixStaffMode, ExcludeSinglePlayerOnlyMaps, ExcludeSinglePlayerOnlyMaps);

      SetupMenuItems();
      SetButtonState("", "", "", null, null, null, null);
      A.ShowBackgroundBar = false;
      B.ShowBackgroundBar = false;
      X.ShowBackgroundBar = false;

      // A and B sit 400 units either side of centre. X sits 200 left of centre, and Update decides
      // whether it shows.
      A.Position = new Vector2(ScreenCenter.X - 400, ScreenHeight - 170);
      B.Position = new Vector2(ScreenCenter.X + 400, ScreenHeight - 170);
      X.Position = new Vector2(ScreenCenter.X - 200, ScreenHeight - 170);
    }

    public override bool OnLeave() {
      // Runs on every leave, including a file being chosen, so the next entry starts from a fresh
      // list.
      ChoosableScenarios.Clear();

      if (TheReason == ReasonType.Cancel) {
        // Only a Cancel restores. On FileChosen, Sc keeps the last previewed map as the result.
        if (OriginalSerializedMap != null) {
          StringReader sr = new StringReader(OriginalSerializedMap);
          ScenarioLoadState sls = new ScenarioLoadState(sr);
          Sc.Load(sls);
          sls.Close();
          OriginalSerializedMap = null;
          Sc.IsDamagedInEditor = OriginalIsDamagedInEditor;
        } else {
          Sc.LoadFromFile(OriginalMap, OriginalSource, OriginalHadAI, false);
        }
      }

      X.Visible = false;
      return base.OnLeave();
    }

    public override void SetupMenuItems() {
      base.SetupMenuItems();

      SetupDefaultPopupMenuScreenComponents("GUI\\mapselection", null);

      // The popup background is pushed down 200 before the children below are placed relative to
      // it.
      MainMenuBackground.Y += 200;


      MainMenuButtonsList.X = 20 + backPad;
      MainMenuButtonsList.Y = 93;
      MainMenuButtonsList.Width = MainMenuBackground.Width / 2 - 130;
      MainMenuButtonsList.Height = MainMenuBackground.Height - 93 - 20;
      // 20 rows of 23 units each, matching SetAllChildrenHeights(23) at the end of this method.
      MainMenuButtonsList.MaxRowsVisible = 20;
      MainMenuButtonsList.VerticalSpacing = 23;

      // Rebuilt on every source change, so the list and the scrollbar maths in DrawScrollbar
      // always use the current source's files.
      ChoosableScenarios = Sc.GetScenarioFileInfos(SourceLocation, true, ExcludeSinglePlayerOnlyMaps, true);
        
      foreach (ScenarioFileInfo sfi in ChoosableScenarios)
      {
        ScreenComponents.TextButtonComponent tbc = new ScreenComponents.TextButtonComponent(MainMenuButtonsList, sfi.Name, FileSelectedAction, true);
        // The file info rides on the button. The focus, hover and select handlers read it back
        // from ClientObject.
        tbc.ClientObject = sfi;
        // Focus (keyboard/pad) and hover (mouse) share one handler, so moving over an entry loads
        // its preview either way.
        tbc.GotFocusHandler = FileFocusedAction;
        tbc.GotHoverHandler = FileFocusedAction;
        tbc.TheFont = Gm.Font18;
        tbc.Width = 450;
      }


      DefaultMapsLabel = new ScreenComponents.TextButtonComponent(MainMenuBackground, "default_maps", DefaultMapsEvent);
      DefaultMapsLabel.X = 95 + backPad;
      DefaultMapsLabel.Y = 17;
      DefaultMapsLabel.Width = 300;

      CustomMapsLabel = new ScreenComponents.TextButtonComponent(MainMenuBackground, "custom_maps", CustomMapsEvent);
      CustomMapsLabel.X = 505 + backPad;
      CustomMapsLabel.Y = 17;
      CustomMapsLabel.Width = 300;

      RescentMapsLabel = new ScreenComponents.TextButtonComponent(MainMenuBackground, "recent_maps", RecentMapsEvent);
      RescentMapsLabel.X = 895 + backPad;
      RescentMapsLabel.Y = 17;
      RescentMapsLabel.Width = 300;

      MinimapArea = new ScreenComponents.ScreenComponent(MainMenuBackground);
      MinimapArea.LocationMethod = ScreenComponents.ScreenComponent.LocationMethodEnum.UpperLeft;
      MinimapArea.X = 655 + backPad;
      MinimapArea.Y = 100;
      MinimapArea.Width = MainMenuBackground.Width / 2 - 70;
      MinimapArea.Height = 514;
      MinimapArea.Id = "MinimapArea";

      CreatorGamerTagLabel = new ScreenComponents.LabelComponent(MinimapArea, "blank_text");
      CreatorGamerTagLabel.X = 110;
      CreatorGamerTagLabel.Y = 460;
      CreatorGamerTagLabel.TheFont = Gm.Font18;

      MaxPlayersLabel = new ScreenComponents.LabelComponent(MinimapArea, "blank_text");
      MaxPlayersLabel.X = 90;
      MaxPlayersLabel.Y = 40;
      MaxPlayersLabel.TheFont = Gm.Font18;

      MapSizeLabel = new ScreenComponents.LabelComponent(MinimapArea, "blank_text");
      MapSizeLabel.X = 350;
      MapSizeLabel.Y = 40;
      MapSizeLabel.TheFont = Gm.Font18;

      MapWeatherComponent = new ScreenComponents.TextureComponent(MinimapArea, null, 0, 0);
      MapWeatherComponent.LocationMethod = ScreenComponents.ScreenComponent.LocationMethodEnum.CenterLeft;
      MapWeatherComponent.X = 460;
      MapWeatherComponent.Y = -80;
      MapWeatherComponent.Id = "MapWeatherComponent";

      MapIsMelterixComponent = new ScreenComponents.TextureComponent(MinimapArea, null, 0, 0);
      MapIsMelterixComponent.LocationMethod = ScreenComponents.ScreenComponent.LocationMethodEnum.CenterLeft;
      MapIsMelterixComponent.X = 460;
      MapIsMelterixComponent.Y = 80;
      MapIsMelterixComponent.Id = "MapIsMelterixComponent";


      // Set here rather than in the constructor because ReturnToThisScreenWhenDone is only known
      // after BeginChooseMap or BeginChooseMapCached, and LeaveButton below captures it.
      BOrBackButtonTarget = ReturnToThisScreenWhenDone;
      UpArrowMenuItem = new ScreenComponents.ClickableComponent(MainMenuBackground, 0, 0);
      UpArrowMenuItem.X = 504 + backPad;
      UpArrowMenuItem.Y = 97;
      UpArrowMenuItem.Width = 40;
      UpArrowMenuItem.Height = 85;
      UpArrowMenuItem.EventHandler = ScrollUpAction;
      UpArrowMenuItem.SetupDefaultFocusTexture();


      DownArrowMenuItem = new ScreenComponents.ClickableComponent(MainMenuBackground, 0, 0);
      DownArrowMenuItem.X = 504 + backPad;
      DownArrowMenuItem.Y = 496;
      DownArrowMenuItem.Width = 40;
      DownArrowMenuItem.Height = 85;
      DownArrowMenuItem.EventHandler = ScrollDownAction;
      DownArrowMenuItem.SetupDefaultFocusTexture();

      LeaveButton = new ScreenComponents.TextButtonComponent(MainMenuBackground, "back_to_previous_menu_short", true, SwitchScreenButtonCallback, BOrBackButtonTarget);
      LeaveButton.SetMinWidth(200);
      LeaveButton.TextAlignment = ScreenComponents.ScreenComponent.LocationMethodEnum.Centered;
      LeaveButton.InvertTextColor = true;
      LeaveButton.LocationMethod = ScreenComponents.ScreenComponent.LocationMethodEnum.LowerCenter;
      LeaveButton.SetupDefaultFocusTexture();
      LeaveButton.X = -500;
      LeaveButton.Y = -350;
      LeaveButton.Id = "LeaveButton";
      LeaveButton.IsVisible = true;

      MoveToFirstMenuItem();
      MainMenuButtonsList.SetAllChildrenHeights(23);
    }


    public override void Draw(bool idle) {
      base.Draw(idle);

      // When VerifySignedIn returns true, the rest of the screen is not drawn.
      if(VerifySignedIn())
        return;

      if (Detour.UseController) {
        Sd.Draw(Gm.DrawContext, Detour.ButtonBarMiddle, new Rectangle(ScreenCenter.X - 600, ScreenHeight - 167, 1200, Detour.ButtonBarMiddle.Height), Color.White);
      }

      if (ChoosableScenarios != null && ChoosableScenarios.Count > 0) {
        // Sc holds whichever file was last focused, so this shows the preview, not the caller's
        // original map.
        Sc.DrawMinimap(MinimapArea.AbsoluteX + 90, MinimapArea.AbsoluteY + 80, null, false);
      }

      DrawScrollbar();
    }

    /// <summary>
    /// Draws a bar whose length is proportional to the visible share of the list and whose position
    /// follows TopOffset. For example, with 40 files and 20 visible rows, the height is 317*20/40 =
    /// 158, and at TopOffset 10 the top moves down (317-158)*10/20 = 79 units, using integer
    /// division.
    /// </summary>
    private void DrawScrollbar() {
      int posTop = MainMenuBackground.AbsoluteY + 182;
      int height = 317;

      // With 20 or fewer files the bar fills the full 317-unit track. The check also keeps the
      // divisor below positive.
      if (ChoosableScenarios.Count > MainMenuButtonsList.MaxRowsVisible) {
        height = height * MainMenuButtonsList.MaxRowsVisible / ChoosableScenarios.Count;
        posTop = posTop + (317 - height) * MainMenuButtonsList.TopOffset / (ChoosableScenarios.Count - MainMenuButtonsList.MaxRowsVisible);
      }

      Rectangle r = new Rectangle(MainMenuBackground.AbsoluteX + 511 + backPad, posTop - 2, 21, height);

      // The source rectangle matches the bar's size, so the texture is cropped from its top-left
      // corner rather than stretched.
      Sd.Draw(Gm.DrawContext, ScrollbarTexture, r, new Rectangle(0, 0, r.Width, r.Height), Color.LightGray);
    }


    private int InBubbleOffset(int screenx, int screeny) {
      if (screenx >= (int)TheMenuBackgroundElement.Position.X + backPad - 92 && screeny <= (int)TheMenuBackgroundElement.Position.X + backPad - 92 + 21 && screeny >= 459 && screeny <= 776) {
        return screeny - 459;
      }
      return -1;
    }

    public override void Update(bool idle) {
      Gm.ProcessNetworkEvents();

      if (idle == false) {
        // Applies a SourceLocation change made by the tab buttons or the cached entry path.
        if (_sourceLocationChanged) {
          _sourceLocationChanged = false;
          SetupMenuItems();
        }
        if (ThePlayer.IsPressed(KeyBinding.BindingCode.MetaMenuPrev)) {
          Gm.PlayMenuClick();
          // Prev steps the source up by one and wraps above 2 to MyMaps. Next steps down and wraps
          // below 0 to RecentMaps.
          SourceLocation = (Scenario.ScenarioSource)((int)SourceLocation + 1);
          if ((int)SourceLocation > 2) SourceLocation = Scenario.ScenarioSource.MyMaps;
          SetupMenuItems();
        } else if (ThePlayer.IsPressed(KeyBinding.BindingCode.MetaMenuNext)) {
          Gm.PlayMenuClick();
          SourceLocation = (Scenario.ScenarioSource)((int)SourceLocation - 1);
          if ((int)SourceLocation < 0) SourceLocation = Scenario.ScenarioSource.RecentMaps;
          SetupMenuItems();
        } else if (ThePlayer.IsPressed(KeyBinding.BindingCode.DeleteMapFile) && SourceLocation != Scenario.ScenarioSource.DefaultMaps) {
          if (SourceLocation == Scenario.ScenarioSource.MyMaps) {
            OkCancelPopup.Singelton.Popup(ThePlayer, "mapchooser_really_delete", this, ReasonType.DeleteCustomMap, Resources.okcancelpopup_ok,
                                                                                                                  ReasonType.Cancel, Resources.okcancelpopup_cancel);
            // Returns before the label updates and base.Update. The actual delete happens in
            // OnEnter when the popup comes back with DeleteCustomMap.
            return;
          } else {
            string fileName = SelectedScenarioInfo.Name;
            string copyName = Sc.FileNameToFullPath(fileName + ".scn", Scenario.ScenarioSource.MyMaps);

            // Asks before overwriting an existing custom file of the same name. Without a clash,
            // the copy happens at once without a popup.
            if (File.Exists(copyName)) {
              OkCancelPopup.Singelton.Popup(ThePlayer, "mapchooser_overwrite", this, ReasonType.MoveMapToCustomMaps, Resources.okcancelpopup_ok,
                                                                                                                    ReasonType.Cancel, Resources.okcancelpopup_cancel);
              return;
            } else {
              CopyCurrentToCustomMaps();
            }
          }
        }

        if (Detour.UseMouse) {
          int offset = InBubbleOffset(Dc.PixelsToVirtualX(Gm.CurrentMouseState.X), Dc.PixelsToVirtualY(Gm.CurrentMouseState.Y));
          if (Gm.GetMouseScrollDelta() > 0) {
            Gm.PlayMenuClick();
          } else if (Gm.GetMouseScrollDelta() < 0) {
            Gm.PlayMenuClick();
          }
        }


        // Highlights the tab for the current source and greys the other two.
        DefaultMapsLabel.TheColor = SourceLocation == Scenario.ScenarioSource.DefaultMaps ? Color.White : Color.Gray;
        CustomMapsLabel.TheColor = SourceLocation == Scenario.ScenarioSource.MyMaps ? Color.White : Color.Gray;
        RescentMapsLabel.TheColor = SourceLocation == Scenario.ScenarioSource.RecentMaps ? Color.White : Color.Gray;
        
        // Reflects Sc, the last previewed map. A null gamer tag formats as an empty author name.
        if (Sc.GamerTag != null) {
          CreatorGamerTagLabel.SetLabelLitteral(String.Format(Resources.map_author, Sc.GamerTag));
        } else {
          CreatorGamerTagLabel.SetLabelLitteral(String.Format(Resources.map_author, ""));
        }

        if (Sc.IsMelterixMap) {
          MapIsMelterixComponent.SetTexture("GUI\\default_map", true);
        } else {
          MapIsMelterixComponent.TheTexture = null;
        }

        MapWeatherComponent.SetTexture(Weather.Icon, true);

        MapSizeLabel.SetLabelLitteral(String.Format(Resources.lobby_map_size, Sc.WidthInTiles, Sc.HeightInTiles));
          
        int maxPlayers = Sc.GetDefinedFactoriesCount();
        // A map with two factories shows a single count. Any other count shows the range from 2,
        // for example 4 factories gives a range from 2 to 4.
        if (maxPlayers == 2)
          MaxPlayersLabel.SetLabelLitteral(String.Format(Resources.lobby_map_player_count_single, 2));
        else
          MaxPlayersLabel.SetLabelLitteral(String.Format(Resources.lobby_map_player_counts_range, 2, maxPlayers));

        // X has no action for default maps, is labelled as delete in custom maps, and is labelled
        // as move in recent maps, matching the delete-key branch above.
        if (SourceLocation == Scenario.ScenarioSource.DefaultMaps) {
          X.Visible = false;
        } else if (SourceLocation == Scenario.ScenarioSource.MyMaps) {
          X.SetLabelTextOnly(Resources.mapchooser_delete_map);
          X.IconToTheRightOfTheText = true;
          X.Position = new Vector2(ScreenCenter.X - 200, ScreenHeight - 170);
          X.Visible = true;
          X.Dimmed=false;
        } else {
          X.SetLabelTextOnly(Resources.mapchooser_move_to_mymaps);
          X.IconToTheRightOfTheText = true;
          X.Position = new Vector2(ScreenCenter.X - 200, ScreenHeight - 170);
          X.Visible = true;
          X.Dimmed = false;
        }
      }

      base.Update(idle);
    }

    /// <summary>
    /// Copies the selected file from the current source into custom maps, overwriting any file of
    /// that name. It does nothing if the source file is absent.
    /// </summary>
    private void CopyCurrentToCustomMaps() {
      string fileName = SelectedScenarioInfo.Name;
      string copyName = Sc.FileNameToFullPath(fileName + ".scn", Scenario.ScenarioSource.MyMaps);
      string origName = Sc.FileNameToFullPath(fileName + ".scn", SourceLocation);
      if (File.Exists(origName)) {
        Gm.PlayGlobalSfx("move_file");
        File.Copy(origName, copyName, true);
      }
    }

    /// <summary>
    /// Removes the selected file from custom maps only, and plays the sound only if a file was
    /// there to delete.
    /// </summary>
    private void DeleteCustomMap() {
      string fileName = SelectedScenarioInfo.Name;
      string copyName = Sc.FileNameToFullPath(fileName + ".scn", Scenario.ScenarioSource.MyMaps);
      if (File.Exists(copyName)) {
        File.Delete(copyName);
        Gm.PlayGlobalSfx("delete_file");
      }
    }

    /// <summary>
    /// Loads each focused entry into Sc so the labels and minimap show it. This overwrites the
    /// caller's scenario, which is why OnLeave restores it on Cancel.
    /// </summary>
    public void FileFocusedAction(ScreenComponents.ScreenComponent source, Player p, ScreenComponents.ScreenComponent nextScreen) {
      SelectedScenarioInfo = source.ClientObject as ScenarioFileInfo;

      Sc.LoadFromFile(SelectedScenarioInfo, SourceLocation, true, true);
    }

    public void FileSelectedAction(ScreenComponents.ScreenComponent source, Player p, ScreenComponents.ScreenComponent nextScreen) {
      SelectedScenarioInfo = source.ClientObject as ScenarioFileInfo;
      // Sc already holds this file from the focus handler, so the values stored below are the
      // chosen map's name and source.
      SwitchTo(ReturnToThisScreenWhenDone, ReasonType.FileChosen, p);

      p.LastScenarioLocation = Sc.SourceLocation;
      p.LastScenarioName = Sc.Name;
      p.StoreGamerPrefs();
    }


    private ScreenComponents.ClickableComponent UpArrowMenuItem;
    private ScreenComponents.ClickableComponent DownArrowMenuItem;
    private ScreenComponents.LabelComponent CreatorGamerTagLabel;
    private ScreenComponents.LabelComponent MaxPlayersLabel;
    private ScreenComponents.LabelComponent MapSizeLabel;

    /// <summary>
    /// Scroll arrows move the list window by one row. The scrollbar position follows TopOffset in
    /// DrawScrollbar.
    /// </summary>
    public void ScrollUpAction(ScreenComponents.ScreenComponent source, Player p, ScreenComponents.ScreenComponent nextScreen) {
      MainMenuButtonsList.TopOffset = MainMenuButtonsList.TopOffset - 1;
    }

    public void ScrollDownAction(ScreenComponents.ScreenComponent source, Player p, ScreenComponents.ScreenComponent nextScreen) {
      MainMenuButtonsList.TopOffset = MainMenuButtonsList.TopOffset + 1;
    }

    /// <summary>
    /// The tab handlers only set the source; the list is rebuilt on the next non-idle Update.
    /// </summary>
    public void DefaultMapsEvent(ScreenComponents.ScreenComponent source, Player p,  ScreenComponents.ScreenComponent nextScreen) {
      SourceLocation = Scenario.ScenarioSource.DefaultMaps;
    }

    public void CustomMapsEvent(ScreenComponents.ScreenComponent source, Player p,  ScreenComponents.ScreenComponent nextScreen) {
      SourceLocation = Scenario.ScenarioSource.MyMaps;
    }

    public void RecentMapsEvent(ScreenComponents.ScreenComponent source, Player p, ScreenComponents.ScreenComponent nextScreen) {
      SourceLocation = Scenario.ScenarioSource.RecentMaps;
    }
  }
}
