/*
 * Lets a player pick an AI difficulty from three icons (easy, medium, hard) on a popup, then
 * returns to the screen that opened it. Popup stores the caller and player and switches here.
 * OnEnter rebuilds the menu and loads the player's skill level into the choice. Update rebuilds
 * the menu when flagged, cancels back on right-click or Esc, and keeps a running game updating
 * underneath. The choice component is built with AIDifficultyCallback, which switches back to the
 * caller.
 */
using System.IO.IsolatedStorage;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Detour.ScreenComponents;

namespace Detour.Screens
{
public class ChooseAIDifficulty : ScreenBase
	{
		/// <summary>
		/// Added to the default popup position to place the background panel when the screen is
		/// constructed.
		/// </summary>
		private Vector2 offsetFromDefault = new Vector2(-290, -32);

		public bool ChoosingTeam = false;
		public ScreenBase Caller = null;
		public IconChoiceComponent DifficultyChoice = null;
		public Player.AIDifficultyFlags DifficultySetupValue;
		public bool NoPlayer;
		public bool ChooseAIDifficultyFlag;
		public bool NeedsMenuRelayout = true;
		//------------------------------------
		public ChooseAIDifficulty(ScreenComponent parent) : base(parent, "ChooseAIDifficulty")
		{
			IsPopupScreen = true;
			SetBackground(null, @"GUI\Factoryselect", null);
			TheMenuBackgroundElement.PositionAndTarget = DefaultPopupPosition + offsetFromDefault;
		}

		//----------------------------------------
		public void Popup(Player p, ScreenBase caller)
		{
			// A null player is allowed; the Esc handler then falls back to a local network player.
			NoPlayer = (p == null);
			BackgroundScreen = caller;
			ThePlayer = p;
			SetOwnerPlayer(p);
			Caller = caller;
			FirstUpdate = true;
			// Medium is the default; OnEnter overrides it with the player's own skill level when a
			// player is given.
			DifficultySetupValue = Player.AIDifficultyFlags.Medium;
			BOrBackButtonTarget = caller;
			SwitchTo(this, ReasonType.PoppingUp, p);
		}
		//----------------------------------------
		public override void SetupMenuItems()
		{
			base.SetupMenuItems();
			SetupDefaultPopupMenuScreenComponents(@"GUI\Factoryselect", "choose_ai_difficulty_title");
			MainMenuTitle.Y += 5;

			// SetupMenuItems creates this component anew on every call, so any value set on the
			// old one is lost.
			DifficultyChoice = new IconChoiceComponent(MainMenuBackground, OwnerPlayer, AIDifficultyCallback);
			DifficultyChoice.iconDisplaySize = 128;
			DifficultyChoice.X = 36;
			DifficultyChoice.Y = 90;
			DifficultyChoice.IconView.ForceSize = true;
			DifficultyChoice.IconView.ForcedWidth = 128;
			DifficultyChoice.IconView.ForcedHeight = 128;
			DifficultyChoice.Width = MainMenuBackground.Width - DifficultyChoice.X - 40;
			DifficultyChoice.Height = 370;
			DifficultyChoice.Add(0, @"GUI\easy_difficulty", "choose_ai_difficulty_easy_tooltip");
			DifficultyChoice.Add(1, @"GUI\medium_difficulty", "choose_ai_difficulty_medium_tooltip");
			DifficultyChoice.Add(2, @"GUI\hard_difficulty", "choose_ai_difficulty_hard_tooltip");
			// The icons carry the values 0, 1 and 2, and the selection is matched against the
			// difficulty flag cast to int.
			DifficultyChoice.CurrentValue = (int)DifficultySetupValue;

			// Popup sets this to the caller, but every SetupMenuItems call clears it again.
			BOrBackButtonTarget = null;
		}

		//----------------------------------------
		public override void OnEnter()
		{
			base.OnEnter();
			SetButtonState("", "", null, null, null, null, null);
			A.ShowBackgroundBar = true;
			B.ShowBackgroundBar = true;
			// The skill level is applied after this rebuild; setting it before would be lost on
			// the new component.
			SetupMenuItems();

			if (ThePlayer != null)
			{
				DifficultyChoice.CurrentValue = (int)ThePlayer.AISkillLevel;
			}
		}

		//----------------------------------------
		public override void Draw(bool idle)
		{
			base.Draw(idle);
			VerifySignedIn();
		}

		//----------------------------------------
		public override void Update(bool idle)
		{
			// Only keeps playing if menu or splash music is the expected track.
			Gm.IfExpectedMusicPlay("menu", "splash");
			
			if (NeedsMenuRelayout)
			{
				// The flag starts true, so the first Update always rebuilds the menu once.
				SetupMenuItems();
				NeedsMenuRelayout = false;
			}

			// Right mouse button backs out
			if (UseMouse && Gm.IsMouseRightClicked())
			{
				Gm.PlayMenuClick();
				// BackgroundScreen was set to the caller in Popup, so this leads to the same
				// screen as Esc.
				SwitchTo(BackgroundScreen, ReasonType.Cancel, ThePlayer);
			}

			base.Update(idle);

			// While a game is running, the game keeps updating under the popup.
			if (Gm.IsPlaying)
			{
				GameWrapperClient.Singelton.Update(true);
			}

			// Global Hotkey: Esc
			{
				Player p = ThePlayer;
				// With no player given, Esc is read from a local network player, who is also
				// passed on to SwitchTo.
				if (p == null) p = Gm.FindALocalNetworkPlayer();
				{
					bool escPressed = p.IsPressed(KeyBinding.BindingCode.Escape);
					if (escPressed && IsUseable())
					{
						Gm.PlayMenuClick();
						SwitchTo(Caller, ReasonType.Cancel, p);
					}
				}
			}
		}

		//--------------------------------
		public void AIDifficultyCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
		{
			// Any icon choice closes the popup back to the caller.
			SwitchTo(Caller, ReasonType.ColorChosen, p);
		}

		/// <summary>
		/// A single shared instance with no parent, reused through Popup.
		/// </summary>
		public static ChooseAIDifficulty Singelton = new ChooseAIDifficulty(null);

	}
}
