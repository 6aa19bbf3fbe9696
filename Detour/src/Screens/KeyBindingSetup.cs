/*
 * Lets a player remap game actions to keyboard keys, mouse buttons or the mouse wheel.
 * CopyPlayerKeyMapToSetup clones the player's bindings into KeyBindingMap, and every edit goes to
 * this working copy. CopySetupToPlayerKeyMap writes the copy back. SetupMenuItems rebuilds the
 * whole screen, with one row per action and two buttons in each row. Clicking a button stores it
 * in PendingChangeItem and sets IsNoDispatch. Update then catches the next key or mouse input,
 * removes that input from every rebindable set, adds it to the pending action and flags the rows
 * for a rebuild. Update also drives a custom scrollbar that works by wheel, arrow buttons or
 * dragging.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Detour.ScreenComponents;
using Detour.Properties;
using PalmEngine;

#endregion

namespace Detour.Screens
{
	public class KeyBindingSetup : ScreenBase
	{
		
		#region Public Screen Specific Vars / Accessors

		/// <summary>
		/// Built with a null parent when the type is first used; the constructor loads a texture
		/// through DetourBase.Gm.Content, so Gm must exist before this class is touched.
		/// </summary>
		public static KeyBindingSetup Singelton = new KeyBindingSetup(null);
		
		//The binding map being edited during the setup.
		public Dictionary<KeyBinding.BindingCode, KeyBindingSet> KeyBindingMap = new Dictionary<KeyBinding.BindingCode, KeyBindingSet>();
		/// <summary>
		/// Also used as the list's row spacing and, in Update, as the pixels-per-row factor when
		/// the scrollbar is dragged.
		/// </summary>
		public int RowHeight = 30;
		/// <summary>
		/// Width of the action-name column; each of the two binding buttons is SecondWidth wide, so
		/// a row spans 20 + 270 + 270 + 270 = 830 pixels.
		/// </summary>
		public int FirstWidth = 270;
		public int SecondWidth = 270;
		
		//These are used to drive the scrollbar
		public ScreenComponents.ScreenComponent LowerButtons;
		public ScreenComponents.ScreenComponent RightScrollbar;		
		private ScreenComponents.TextButtonComponent ResetToDefaultsButton;
		private ScreenComponents.TextButtonComponent OkButton;
		private ScreenComponents.TextButtonComponent CancelButton;
		private ScreenComponents.LabelComponent StatusText;
		public Texture2D ScrollbarTexture;
		/// <summary>
		/// Fraction of a row left over from earlier drag frames, carried so slow drags still
		/// scroll; reset whenever a drag ends.
		/// </summary>
		public float lastMouseScrollbarError = 0.0f;
		/// <summary>
		/// Button labels are fixed when rows are built, so any change to the bindings sets this
		/// flag and Update rebuilds the screen on the next frame.
		/// </summary>
		private bool NeedsMenuItemsResetup = false;
		
		private ImageButtonComponent UpArrowMenuItem;
		private ImageButtonComponent DownArrowMenuItem;
				
		/// <summary>
		/// Non-null while a button is waiting for the player's next input; its ClientObject holds
		/// the BindingCode being changed.
		/// </summary>
		private ScreenComponents.ScreenComponent PendingChangeItem = null;
		private bool PendingIsSecondItem;
		/// <summary>
		/// Message shown once in the status label by the next rebuild, then cleared.
		/// </summary>
		private string AfterSetupPrompt = "";
		public Player KeyMapOwner = null;
		
		/// <summary>
		/// -1 means no drag is in progress, so the first frame of a drag only records the mouse
		/// position.
		/// </summary>
		public int lastMouseYOnScrollbar = -1;

		#endregion

		#region Construction / Initialization

		public KeyBindingSetup(ScreenComponents.ScreenComponent parent) 
			: base(parent, "KeyBindingSetup")
		{
			SetBackground();
			
			ScrollbarTexture = DetourBase.Gm.Content.Load<Texture2D>(@"GUI\scrollbar");
		}


		/// <summary>
		/// Rebuilds the whole component tree from scratch each time it is called, so it can refresh
		/// every button label after a binding changes.
		/// </summary>
		public override void SetupMenuItems()
		{

			NeedsMenuItemsResetup = false;
			

			//Set this screen up exactly the same as HowToPlay
			base.SetupMenuItems();
			MainMenuBackground = new TextureComponent(this, @"GUI\howtoplay-blank", 908, 536);
			MainMenuBackground.LocationMethod = ScreenComponent.LocationMethodEnum.Centered;
			MainMenuButtonsList = new VerticalListComponent(MainMenuBackground);
			MainMenuButtonsList.LocationMethod = ScreenComponent.LocationMethodEnum.Centered;
			MainMenuButtonsList.Height = MainMenuBackground.Height-MainMenuButtonsList.Y-100;
			MainMenuButtonsList.Width = MainMenuBackground.Width-80;
			MainMenuButtonsList.Y = -15;
			MainMenuButtonsList.X = -10;
			MainMenuButtonsList.VerticalSpacing = RowHeight;
			// The scroll logic compares this with Children.Count, and that count includes the
			// topic header rows as well as the binding rows.
			MainMenuButtonsList.MaxRowsVisible = 14;
			
			LabelComponent titleLabel = new LabelComponent(MainMenuBackground, "keybindings_menutitle");
			titleLabel.LocationMethod = ScreenComponent.LocationMethodEnum.UpperCenter;
			titleLabel.TextAlignment = ScreenComponent.LocationMethodEnum.Centered;
			titleLabel.Y = -50;
			
			
			LowerButtons = new ScreenComponent(MainMenuBackground);
			LowerButtons.Width=MainMenuBackground.Width-80;
			LowerButtons.LocationMethod = ScreenComponent.LocationMethodEnum.LowerCenter;
			LowerButtons.Y = -24;
			LowerButtons.Height = 30;
			
			RightScrollbar = new ScreenComponent(MainMenuBackground);
			RightScrollbar.LocationMethod = ScreenComponent.LocationMethodEnum.CenterRight;
			RightScrollbar.X = -25;
			RightScrollbar.Y = -15;
			RightScrollbar.Width = 15;
			RightScrollbar.Height = MainMenuBackground.Height-100;			
			
			UpArrowMenuItem = new ImageButtonComponent(RightScrollbar, @"GUI\up_scrollbar_arrow",0,0);
			UpArrowMenuItem.LocationMethod = ScreenComponent.LocationMethodEnum.UpperCenter;
			UpArrowMenuItem.IsHoverTakesFocus = true;
			UpArrowMenuItem.IsClickTakesFocus = false;
			UpArrowMenuItem.IsHoverHighlights = true;
			UpArrowMenuItem.EventHandler = ScrollUpAction;
			UpArrowMenuItem.Width = RightScrollbar.Width;
			UpArrowMenuItem.Height = RightScrollbar.Width;
			UpArrowMenuItem.SetupDefaultFocusTexture();

			DownArrowMenuItem = new ImageButtonComponent(RightScrollbar, @"GUI\down_scrollbar_arrow",0,0);
			DownArrowMenuItem.LocationMethod = ScreenComponent.LocationMethodEnum.LowerCenter;
			DownArrowMenuItem.EventHandler = ScrollDownAction;
			DownArrowMenuItem.Width = RightScrollbar.Width;
			DownArrowMenuItem.Height = RightScrollbar.Width;
			DownArrowMenuItem.SetupDefaultFocusTexture();
			DownArrowMenuItem.IsHoverTakesFocus = true;
			DownArrowMenuItem.IsClickTakesFocus = false;
			DownArrowMenuItem.IsHoverHighlights = true;
			
			ResetToDefaultsButton = new TextButtonComponent(LowerButtons,
				"keybindings_reset",
				ResetToDefaultsCallback);
			ResetToDefaultsButton.SetMinWidth(100);
			ResetToDefaultsButton.LocationMethod = ScreenComponent.LocationMethodEnum.CenterLeft;
			ResetToDefaultsButton.TextAlignment = ScreenComponent.LocationMethodEnum.Centered;
			ResetToDefaultsButton.TheFont = DetourBase.Gm.Font18;
			ResetToDefaultsButton.SetupDefaultFocusTexture();
			
			OkButton = new TextButtonComponent(LowerButtons, 
				/* Text */ "okcancelpopup_ok",
				OkCallback);
			OkButton.SetMinWidth(100);
			OkButton.LocationMethod = ScreenComponent.LocationMethodEnum.Centered;
			OkButton.TextAlignment = ScreenComponent.LocationMethodEnum.Centered;
			OkButton.TheFont = DetourBase.Gm.Font18;
			OkButton.SetupDefaultFocusTexture();

			
			CancelButton = new TextButtonComponent(LowerButtons,
				/* Text */ "okcancelpopup_cancel",
				CancelCallback);
			CancelButton.SetMinWidth(100);
			CancelButton.LocationMethod = ScreenComponent.LocationMethodEnum.CenterRight;
			CancelButton.TextAlignment = ScreenComponent.LocationMethodEnum.Centered;
			CancelButton.TheFont = DetourBase.Gm.Font18;
			CancelButton.SetupDefaultFocusTexture();

			// The pending prompt is shown in this rebuild only; clearing it means the next rebuild
			// shows an empty status unless Update sets a new prompt.
			StatusText = new LabelComponent(LowerButtons, AfterSetupPrompt, true);
			AfterSetupPrompt = "";
			StatusText.LocationMethod = ScreenComponent.LocationMethodEnum.Centered;
			StatusText.TextAlignment = ScreenComponent.LocationMethodEnum.Centered;
			StatusText.Y = -23;
			StatusText.TheFont = DetourBase.Gm.Font18;
			StatusText.TheColor = Color.Yellow;

			SetupRowsForKeybindings();
			

			BOrBackButtonTarget = HelpAndOptions.Singelton;
			MoveToFirstMenuItem();
		}
		
		/// <summary>
		/// First marks every set in the map as not rebindable, and then each SetupKeybindingRow
		/// call marks its own set rebindable again. As a result, only actions that have a row here
		/// take part in the conflict removal in Update, and codes without a row keep their inputs.
		/// The list ends up with 4 topic rows and 28 binding rows, 32 children in all.
		/// </summary>
		private void SetupRowsForKeybindings() 
		{
			foreach(KeyBinding.BindingCode code in KeyBindingMap.Keys)
				KeyBindingMap[code].IsRebindable = false;

			SetupTopicRow("key_topic_movement");
			SetupKeybindingRow(KeyBinding.BindingCode.PanUp, "key_event_panup");
			SetupKeybindingRow(KeyBinding.BindingCode.PanLeft, "key_event_panleft");
			SetupKeybindingRow(KeyBinding.BindingCode.PanRight, "key_event_panright");
			SetupKeybindingRow(KeyBinding.BindingCode.PanDown, "key_event_pandown");
			SetupKeybindingRow(KeyBinding.BindingCode.ZoomIn, "key_event_zoomin");
			SetupKeybindingRow(KeyBinding.BindingCode.ZoomOut, "key_event_zoomout");
			SetupKeybindingRow(KeyBinding.BindingCode.FasterScrolling, "key_event_fasterscroll");
			SetupKeybindingRow(KeyBinding.BindingCode.GotoAnnouncement, "key_event_goto_ann");
			
			SetupTopicRow("key_topic_action");
			SetupKeybindingRow(KeyBinding.BindingCode.ItemMenuUp, "key_event_itemup");
			SetupKeybindingRow(KeyBinding.BindingCode.ItemMenuDown, "key_event_itemdown");
			SetupKeybindingRow(KeyBinding.BindingCode.ItemMenuLeft, "key_event_itemleft");
			SetupKeybindingRow(KeyBinding.BindingCode.ItemMenuRight, "key_event_itemright");
			SetupKeybindingRow(KeyBinding.BindingCode.MainAction, "key_event_mainaction");
			SetupKeybindingRow(KeyBinding.BindingCode.MenuAction, "key_event_menuaction");
			SetupKeybindingRow(KeyBinding.BindingCode.Brakes, "key_event_brakes");
			SetupKeybindingRow(KeyBinding.BindingCode.Bulldoze, "key_event_bulldoze");
			SetupKeybindingRow(KeyBinding.BindingCode.RotateTile, "key_event_rotatetile");
			SetupKeybindingRow(KeyBinding.BindingCode.LeftTirePump, "key_event_leftpump");
			SetupKeybindingRow(KeyBinding.BindingCode.RightTirePump, "key_event_rightpump");
			
			SetupTopicRow("key_topic_editor");
			SetupKeybindingRow(KeyBinding.BindingCode.MapOptions, "key_event_mapoptions");
			SetupKeybindingRow(KeyBinding.BindingCode.SymmetryModes, "key_event_symmetrymode");
			SetupKeybindingRow(KeyBinding.BindingCode.TileSettings, "key_event_tilesettings");
			
			SetupTopicRow("key_topic_other");
			SetupKeybindingRow(KeyBinding.BindingCode.ItemInfo, "key_event_iteminfo");
			SetupKeybindingRow(KeyBinding.BindingCode.ViewMinimap, "key_event_viewmini");
			SetupKeybindingRow(KeyBinding.BindingCode.Scoreboard, "key_event_scoreboard");
			SetupKeybindingRow(KeyBinding.BindingCode.Pause, "key_event_pause");
			SetupKeybindingRow(KeyBinding.BindingCode.GlobalChat, "key_event_globalchat");
			SetupKeybindingRow(KeyBinding.BindingCode.TeamChat, "key_event_teamchat");
		}
		
		private void SetupTopicRow(string resourceKey)
		{
			LabelComponent kb2TopicLabel = new LabelComponent(MainMenuButtonsList, resourceKey);
			kb2TopicLabel.TheFont = DetourBase.Gm.Font15;
			kb2TopicLabel.Height = RowHeight;
			kb2TopicLabel.TheColor = Color.Yellow;			
		}

		private void SetupKeybindingRow(KeyBinding.BindingCode bindingCode, string resourceKey)
		{
			int xPad=20;
			// An action missing from the working map gets a new empty set owned by KeyMapOwner, so
			// every row has a set to edit.
			if(!KeyBindingMap.ContainsKey(bindingCode))
			{
				KeyBindingSet newKbs = new KeyBindingSet(KeyMapOwner, bindingCode);
				newKbs.Code = bindingCode;
				KeyBindingMap.Add(bindingCode, newKbs);
			}
			KeyBindingSet mapToWorkAgainst = KeyBindingMap[bindingCode];
			mapToWorkAgainst.IsRebindable = true;
				

			//The first class of control holds all the actions for this row, clicking on any of them fires off an update.
			ScreenComponent row = new ScreenComponent(MainMenuButtonsList);
			row.Width=MainMenuButtonsList.Width;
			row.Height=RowHeight;
			row.ClientObject = bindingCode;
			
			// Must stay the row's first child, because KeySettingButtonCallback reads
			// Parent.Children[0] as a label for the status prompt.
			LabelComponent actionName = new LabelComponent(row, resourceKey);
			actionName.X=xPad;
			actionName.Width = FirstWidth;
			actionName.TheFont=DetourBase.Gm.Font15;
		
			// Text comes from the set's display name at build time, which is why a change to the
			// binding needs a full rebuild to show up.
			TextButtonComponent button1 = new TextButtonComponent(row, mapToWorkAgainst.ToDisplayName1(false), KeySettingButtonCallback, true);
			button1.TheFont=DetourBase.Gm.Font15;			
			button1.X=xPad+FirstWidth;
			button1.Width = SecondWidth;
			button1.Height=RowHeight;
			button1.SetupDefaultFocusTexture();
			button1.TextAlignment=ScreenComponent.LocationMethodEnum.Centered;
			// ClientInt 0 marks the first column; KeySettingButtonCallback treats ClientInt 1 as
			// the second.
			button1.ClientInt = 0;
			button1.ClientObject = bindingCode;
			button1.IsHoverTakesFocus = false;
			button1.IsClickTakesFocus = true;
			button1.IsHoverHighlights = true;

			TextButtonComponent button2 = new TextButtonComponent(row, mapToWorkAgainst.ToDisplayName2(false), KeySettingButtonCallback, true);
			button2.TheFont=DetourBase.Gm.Font15;
			button2.X=xPad+FirstWidth+SecondWidth;
			button2.Width = SecondWidth;
			button2.Height=RowHeight;
			button2.SetupDefaultFocusTexture();
			button2.TextAlignment=ScreenComponent.LocationMethodEnum.Centered;
			button2.ClientInt = 1;
			button2.ClientObject = bindingCode;
			button2.IsHoverTakesFocus = false;
			button2.IsClickTakesFocus = true;
			button2.IsHoverHighlights = true;
		}
		
		/// <summary>
		/// Takes a copy of each set through the constructor, so edits on this screen do not reach
		/// the player until CopySetupToPlayerKeyMap runs. It then calls the player's
		/// SetupDefaultHotKeyBindingMap on the working copy.
		/// </summary>
		public void CopyPlayerKeyMapToSetup(Player p)
		{
			Dictionary<KeyBinding.BindingCode, KeyBindingSet> sourceMap = p.KeyBindingMap;
						
			KeyMapOwner = p;
			KeyBindingMap.Clear();
			foreach(KeyBinding.BindingCode code in sourceMap.Keys)
			{
				//Deep clone by constructor.
				KeyBindingMap.Add(code, new KeyBindingSet(p, sourceMap[code]));
			}

			p.SetupDefaultHotKeyBindingMap(KeyBindingMap);
		}
		
		/// <summary>
		/// KeyMapOwner must already be set by CopyPlayerKeyMapToSetup, or this dereferences null.
		/// The player's map is emptied and refilled with copies, so the screen's map stays separate
		/// afterwards.
		/// </summary>
		public void CopySetupToPlayerKeyMap()
		{
			Dictionary<KeyBinding.BindingCode, KeyBindingSet> targetMap = KeyMapOwner.KeyBindingMap;
			
			targetMap.Clear();
			foreach(KeyBinding.BindingCode code in KeyBindingMap.Keys)
			{
				//Deep clone.
				targetMap.Add(code, new KeyBindingSet(KeyMapOwner, KeyBindingMap[code]));
			}
			KeyMapOwner.SetupDefaultHotKeyBindingMap(targetMap);
		}
		#endregion

		#region Life Cycle
		/// <summary>
		/// Rebuilds the rows on every entry and borrows the previous screen's background.
		/// </summary>
		public override void OnEnter()
		{
			base.OnEnter();
			SetupMenuItems();
			BackgroundScreen = DetourBase.Gm.PreviousScreen.BackgroundScreen;
		}


		public override void Draw(bool idle)
		{
			base.Draw(idle);
			// When VerifySignedIn returns true the bubble is skipped; otherwise it is drawn after
			// base.Draw so it sits on top of the scrollbar area.
			if(VerifySignedIn()) return;
			DrawScrollbarBubble();
		}

		public override void Update(bool idle)
		{
			// The rebuild happens before input is read, so a change made last frame shows before
			// new input is handled.
			if(NeedsMenuItemsResetup)
				SetupMenuItems();
					
			if( DetourBase.Gm.IsPlaying ) 
				DetourBase.Gm.IfExpectedMusicPlay("bgm");
			else if( DetourBase.Gm.IsEditing ) 
				DetourBase.Gm.IfExpectedMusicPlay("editor");
			else 
				DetourBase.Gm.IfExpectedMusicPlay("menu","splash");
			
			// Each frame with a non-zero delta scrolls exactly one row, whatever the size of the
			// delta; a negative delta moves down the list.
			int wheel = DetourBase.Gm.GetMouseScrollDelta();
			if(wheel<0)
				MainMenuButtonsList.TopOffset = MainMenuButtonsList.TopOffset+1;
			else if(wheel>0)
				MainMenuButtonsList.TopOffset = MainMenuButtonsList.TopOffset-1;
			
			// Dragging counts only while the cursor is inside the scrollbar, the left button is
			// held and there are more rows than fit on screen, which also keeps the divisor below
			// from being zero.
			if(RightScrollbar.AbsoluteRect.Contains(DetourBase.Gm.CurrentMouseState.X, DetourBase.Gm.CurrentMouseState.Y) &&
				DetourBase.Gm.IsMouseLeftHeld() &&
				MainMenuButtonsList.MaxRowsVisible < MainMenuButtonsList.Children.Count)
			{
				//Mouse is over the scrollbar, and dragging it.
				int mouseYnow = DetourBase.Gm.CurrentMouseState.Y;
				int changeY = mouseYnow-lastMouseYOnScrollbar;
				if(lastMouseYOnScrollbar!=-1 && changeY!=0)
				{
					// Example: with 32 rows and 14 visible, rowsPerHeight is 32 / 18 ≈ 1.78, and a
					// 20-pixel drag gives 1.78 × 20 / 30 ≈ 1.19 rows. The list moves 1 row and
					// 0.19 is carried to the next frame.
					float rowsPerHeight = (MainMenuButtonsList.Children.Count/(((float)MainMenuButtonsList.Children.Count)-MainMenuButtonsList.MaxRowsVisible));
					//We can move the mouse less than one row, so store the float, truncate to an int,
					//  and use the error caused by that.

					float fmoveRows = rowsPerHeight * changeY / RowHeight;
					// The cast truncates toward zero, so the leftover fraction is kept for upward
					// drags as well as downward ones.
					int imoveRows = (int)(fmoveRows+lastMouseScrollbarError);
					
					MainMenuButtonsList.TopOffset = MainMenuButtonsList.TopOffset+imoveRows;
					lastMouseScrollbarError += fmoveRows-imoveRows;
				}
				lastMouseYOnScrollbar = DetourBase.Gm.CurrentMouseState.Y;
			}
			else
			{
				lastMouseYOnScrollbar=-1;
				lastMouseScrollbarError = 0f;
			}
			
			//This screen needs to capture all inputs when a rebind is pending.
			//It needs to do this before sending the messages to all the focusables.
			if(PendingChangeItem!=null)
			{
				KeyBinding.BindingCode bindingCodeBeingUpdated = (KeyBinding.BindingCode)PendingChangeItem.ClientObject;
				Keys[] pressed = DetourBase.Gm.CurrentKeyboardState.GetPressedKeys();
				// Keyboard input is checked before any mouse input, and only the first key in the
				// pressed array is used.
				if(pressed.Length>0)
				{
					NeedsMenuItemsResetup = true;
					AfterSetupPrompt = Resources.keybinding_success;

					DetourBase.Gm.ForceAllPlayersToWaitForClearControllerButtons();

					//Keyboard
					Keys keyPressed = pressed[0];
					//A special value for Keys is None = 0, which is not a valid key.
					if(keyPressed!=Keys.None)
					{
						KeyBindingSet mapToWorkAgainst = KeyBindingMap[bindingCodeBeingUpdated];
						//Scan through the bindings, removing any conflicting bindings...
						foreach(KeyBinding.BindingCode bc in KeyBindingMap.Keys)
						{
							if(KeyBindingMap[bc].IsRebindable)
							{
								KeyBindingMap[bc].RemoveKeyboardBindingIf(keyPressed);
							}
						}
						
						mapToWorkAgainst.Add(new KeyBinding(OwnerPlayer, bindingCodeBeingUpdated, keyPressed));
						
						// Clearing the pending item and turning dispatch back on ends the capture
						// that KeySettingButtonCallback started.
						PendingChangeItem = null;
						DetourBase.Gm.IsNoDispatch = false;
					}
				}
				//MouseButtons
				else if(DetourBase.Gm.IsMouseLeftClicked())
				{
					NeedsMenuItemsResetup = true;
					AfterSetupPrompt = Resources.keybinding_success;

					DetourBase.Gm.ForceAllPlayersToWaitForClearControllerButtons();
					
					KeyBindingSet mapToWorkAgainst = KeyBindingMap[bindingCodeBeingUpdated];
					//Scan through the bindings, removing any conflicting bindings...
					foreach(KeyBinding.BindingCode bc in KeyBindingMap.Keys)
					{
						if(KeyBindingMap[bc].IsRebindable)
						{
							KeyBindingMap[bc].RemoveLeftMouseIf();
						}
					}

					// The four flags pick left, right, middle and wheel in that order, so this
					// binding is the left mouse button.
					mapToWorkAgainst.Add(new KeyBinding(OwnerPlayer, bindingCodeBeingUpdated, true, false, false, false));
					
					PendingChangeItem = null;
					DetourBase.Gm.IsNoDispatch = false;
				}
				else if(DetourBase.Gm.IsMouseRightClicked())
				{
					NeedsMenuItemsResetup = true;
					AfterSetupPrompt = Resources.keybinding_success;

					DetourBase.Gm.ForceAllPlayersToWaitForClearControllerButtons();

					KeyBindingSet mapToWorkAgainst = KeyBindingMap[bindingCodeBeingUpdated];
					//Scan through the bindings, removing any conflicting bindings...
					foreach(KeyBinding.BindingCode bc in KeyBindingMap.Keys)
					{
						if(KeyBindingMap[bc].IsRebindable)
						{
							KeyBindingMap[bc].RemoveRightMouseIf();
						}
					}

					// Right mouse button: only the second flag is set.
					mapToWorkAgainst.Add(new KeyBinding(OwnerPlayer, bindingCodeBeingUpdated, false, true, false, false));
					
					PendingChangeItem = null;
					DetourBase.Gm.IsNoDispatch = false;
				}
				else if(DetourBase.Gm.IsMouseMiddleClicked())
				{
					NeedsMenuItemsResetup = true;
					AfterSetupPrompt = Resources.keybinding_success;

					DetourBase.Gm.ForceAllPlayersToWaitForClearControllerButtons();

					KeyBindingSet mapToWorkAgainst = KeyBindingMap[bindingCodeBeingUpdated];
					//Scan through the bindings, removing any conflicting bindings...
					foreach(KeyBinding.BindingCode bc in KeyBindingMap.Keys)
					{
						if(KeyBindingMap[bc].IsRebindable)
						{
							KeyBindingMap[bc].RemoveMiddleMouseIf();
						}
					}

					// Middle mouse button: only the third flag is set.
					mapToWorkAgainst.Add(new KeyBinding(OwnerPlayer, bindingCodeBeingUpdated, false, false, true, false));
					
					PendingChangeItem = null;
					DetourBase.Gm.IsNoDispatch = false;
				}
				else if(DetourBase.Gm.GetMouseScrollDelta()!=0)
				{
					NeedsMenuItemsResetup = true;
					AfterSetupPrompt = Resources.keybinding_success;

					DetourBase.Gm.ForceAllPlayersToWaitForClearControllerButtons();

					KeyBindingSet mapToWorkAgainst = KeyBindingMap[bindingCodeBeingUpdated];
					//Scan through the bindings, removing any conflicting bindings...
					foreach(KeyBinding.BindingCode bc in KeyBindingMap.Keys)
					{
						if(KeyBindingMap[bc].IsRebindable)
						{
							KeyBindingMap[bc].RemoveMouseWheelIf();
						}
					}

					// Mouse wheel: only the fourth flag is set.
					mapToWorkAgainst.Add(new KeyBinding(OwnerPlayer, bindingCodeBeingUpdated, false, false, false, true));
					
					PendingChangeItem = null;
					DetourBase.Gm.IsNoDispatch = false;
				}
			}
			
			base.Update(idle);
		}
		
		/// <summary>
		/// Draws the draggable bubble inside the track, which is the scrollbar height minus the two
		/// square arrow buttons. Example: a 436-pixel bar with 15-pixel arrows gives a 406-pixel
		/// track. With 14 of 32 rows visible the ratio is 0.4375, the remainder is about 228 and
		/// the bubble is 177 pixels tall. At TopOffset 9 it sits 228 × 9 / 18 = 114 pixels down.
		/// </summary>
		private void DrawScrollbarBubble()
		{
			if(MainMenuButtonsList.Children.Count==0)
				return;
			// Returns early when every row fits, which also keeps the divisor in the offset
			// calculation from being zero.
			if(MainMenuButtonsList.MaxRowsVisible>=MainMenuButtonsList.Children.Count)
				return;
					
			float ratioBubbleToArea = ((float)MainMenuButtonsList.MaxRowsVisible)/MainMenuButtonsList.Children.Count;
			if(ratioBubbleToArea>1.0f)
				ratioBubbleToArea=1.0f;
			// Keeps the bubble at least 2% of the track even for very long lists.
			if(ratioBubbleToArea<0.02f)
				ratioBubbleToArea=0.02f;
					
			float remainderHeight = (RightScrollbar.Height-RightScrollbar.Width*2)*(1.0f-ratioBubbleToArea);
			int bubbleHeight = (int)((RightScrollbar.Height-RightScrollbar.Width*2)-remainderHeight);
			int offsetBubble = (int)(remainderHeight*MainMenuButtonsList.TopOffset/(MainMenuButtonsList.Children.Count-((float)MainMenuButtonsList.MaxRowsVisible)));

			int bubbleX = RightScrollbar.AbsoluteX;
			// The bubble's travel starts just below the up arrow.
			int bubbleY = RightScrollbar.AbsoluteY+RightScrollbar.Width+offsetBubble;
			DetourBase.Sd.Draw(DetourBase.Gm.DrawContext, 
				ScrollbarTexture,
				new Rectangle(bubbleX, bubbleY, RightScrollbar.Width, bubbleHeight),
				Color.White);
		}

		#endregion

		#region Callbacks

		/// <summary>
		/// Starts a rebind: the clicked button becomes the pending item and IsNoDispatch is set
		/// until Update catches an input. The status prompt names the action using the label in the
		/// row's first child.
		/// </summary>
		public void KeySettingButtonCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
		{
			PendingChangeItem = source; //This is a TextButtonComponent.
			PendingIsSecondItem = source.ClientInt==1;
			DetourBase.Gm.ForceAllPlayersToWaitForClearControllerButtons();
			StatusText.SetLabelLitteral(string.Format(Resources.keybinding_inprogress, 
			                                          ((LabelComponent)PendingChangeItem.Parent.Children[0]).Label));
			DetourBase.Gm.IsNoDispatch=true;
		}
		
		public void ResetToDefaultsCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
		{

			// Only the working copy is reset, through KeyMapOwner; the player's own map changes
			// only when the setup is copied back.
			KeyMapOwner.SetupDefaultKeyBindingMap(KeyBindingMap);
			NeedsMenuItemsResetup = true;
		}
		
		public void OkCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
		{
			// Returns to the previous screen with the KeyBindingChanged reason and the owner, so
			// that screen can act on the edited bindings.
			SwitchTo(DetourBase.Gm.PreviousScreen, ScreenBase.ReasonType.KeyBindingChanged, KeyMapOwner);
		}
		public void CancelCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
		{
			// Same return path as OkCallback but with the Cancel reason; nothing is copied back
			// here.
			SwitchTo(DetourBase.Gm.PreviousScreen, ScreenBase.ReasonType.Cancel, KeyMapOwner);
		}

		public void ScrollUpAction(ScreenComponent source, Player p, ScreenComponent nextScreen) 
		{
			// Moves the list view one row up per click.
			MainMenuButtonsList.TopOffset = MainMenuButtonsList.TopOffset-1;
		}
		
		public void ScrollDownAction(ScreenComponent source, Player p, ScreenComponent nextScreen) 
		{
			// Moves the list view one row down per click.
			MainMenuButtonsList.TopOffset = MainMenuButtonsList.TopOffset+1;
		}
		
		#endregion
	}
}
