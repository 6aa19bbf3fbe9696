/*
 * Popup screen where a player picks a faction color, or in team mode one of three team colors.
 * Popup stores the caller, player and mode, then switches to this screen. OnEnter derives
 * ChosenColor from the player and rebuilds the menu, which lists only colors still available and
 * preselects ChosenColor. Confirming a choice either returns to the caller with ColorChosen or
 * chains to the AI difficulty popup. Escape returns to the caller with Cancel.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using Detour.ScreenComponents;
using Detour.Screens;
using Detour.Screens.Blueprints;
using Detour.Properties;

namespace Detour.Screens
{
	public class ChoosePlayerColor : ScreenBase
	{
		/// <summary>
		/// Single shared instance, created without a parent component.
		/// </summary>
		public static ChoosePlayerColor Singelton = new ChoosePlayerColor(null);

		public bool ChoosingTeam;
		public ScreenBase Caller;
		private LabelComponent GamerTagLabel;
		public Player.PlayerColor ChosenColor;
		public bool NoPlayer;
		public bool ChooseAIDifficultyFlag;
		private IconChoiceComponent PlayerColorChoice;
		public bool NeedsMenuRelayout = true;

		/// <summary>
		/// Shifts this popup's background away from the default popup position, 290 left and 32 up.
		/// </summary>
		Vector2 offsetFromDefault = new Vector2(-290, -42 + 10);

		public ChoosePlayerColor(ScreenComponent parent) : base(parent, "ChoosePlayerColor")
		{
			IsPopupScreen = true;
			SetBackground(null, "GUI\\Factoryselect", null);
			TheMenuBackgroundElement.PositionAndTarget = DefaultPopupPosition + offsetFromDefault;
		}

		/// <summary>
		/// p may be null, which NoPlayer records. ChosenColor is not set here; OnEnter fills it
		/// from p when p exists. Otherwise it keeps whatever value it held before.
		/// </summary>
		public void Popup(Player p, ScreenBase caller, bool chooseTeam, bool chooseAIDifficulty)
		{
			NoPlayer = (p == null);
			ChoosingTeam = chooseTeam;
			BackgroundScreen = caller;
			ThePlayer = p;
			SetOwnerPlayer(p);
			Caller = caller;
			FirstUpdate = true;
			ChooseAIDifficultyFlag = chooseAIDifficulty;
			this.SwitchTo(this, ReasonType.PoppingUp, p);
			
		}

		/// <summary>
		/// Team-only entry with no player. ChosenColor is preset from the team so the matching icon
		/// gets preselected, and the AI difficulty step is never chained.
		/// </summary>
		public void Popup(Player.PlayerPositionType team, ScreenBase caller, bool chooseTeam)
		{
			NoPlayer = true;
			ChoosingTeam = chooseTeam;
			BackgroundScreen = caller;
			ThePlayer = null;
			SetOwnerPlayer(null);
			ChosenColor = TeamToColor(team);
			Caller = caller;
			FirstUpdate = true;
			ChooseAIDifficultyFlag = false;
			SwitchTo(this, ReasonType.PoppingUp, null);

		}

		public override void SetupMenuItems()
		{
			base.SetupMenuItems();
			SetupDefaultPopupMenuScreenComponents("GUI\\Factoryselect", "choose_team_title");
			// Moves the title 5 units down from its default popup placement.
			MainMenuTitle.Y = MainMenuTitle.Y + 5;

			GamerTagLabel = new LabelComponent(MainMenuBackground, "audiomenutitle");
			GamerTagLabel.LocationMethod = LocationMethodEnum.UpperCenter;
			GamerTagLabel.TextAlignment = LocationMethodEnum.Centered;
			GamerTagLabel.Y = -40;
			GamerTagLabel.TheFont = DetourBase.Gm.Font24Bold;
			if (ThePlayer != null)
				GamerTagLabel.SetLabelLitteral(ThePlayer.GamerTag);
			else
				GamerTagLabel.SetLabelLitteral(" ");

			PlayerColorChoice = new IconChoiceComponent(MainMenuBackground, OwnerPlayer, ColorCallback);
			PlayerColorChoice.iconDisplaySize = 128;
			PlayerColorChoice.X = 36;
			PlayerColorChoice.Y = 90;
			PlayerColorChoice.Width = MainMenuBackground.Width - PlayerColorChoice.X - 40;
			PlayerColorChoice.Height = 370;
			PlayerColorChoice.ValueChangedHandler = ColorChangedHandler;

			// Each float added here is later cast back to Player.PlayerColor, so it must equal
			// that color's enum value. In team mode, red and blue stay available until 3 players
			// hold that color, and green until 1 does.
			if (ChoosingTeam)
			{
				if (PlayerColorCount(Player.PlayerColor.Red) < 3)
					PlayerColorChoice.Add(0F, "GUI\\redteam", "redteam_desc");
				if (PlayerColorCount(Player.PlayerColor.Blue) < 3)
					PlayerColorChoice.Add(1F, "GUI\\blueteam", "blueteam_desc");
				if (PlayerColorCount(Player.PlayerColor.Green) < 1)
					PlayerColorChoice.Add(2F, "GUI\\greenteam", "greenteam_desc");
			}
			else
			{
				// Outside team mode, a color is offered only while no player holds it.
				if (DetourBase.Gm.FindPlayerByColor(Player.PlayerColor.Red) == null)
					PlayerColorChoice.Add(0F, "GUI\\redlight_small", "red_desc");
				if (DetourBase.Gm.FindPlayerByColor(Player.PlayerColor.Blue) == null)
					PlayerColorChoice.Add(1F, "GUI\\superhighwaypatrol_small", "blue_desc");
				if (DetourBase.Gm.FindPlayerByColor(Player.PlayerColor.Green) == null)
					PlayerColorChoice.Add(2F, "GUI\\treehackers_small", "green_desc");
				if (DetourBase.Gm.FindPlayerByColor(Player.PlayerColor.Yellow) == null)
					PlayerColorChoice.Add(3F, "GUI\\hardhead_smallest", "yellow_desc");
				if (DetourBase.Gm.FindPlayerByColor(Player.PlayerColor.Purple) == null)
					PlayerColorChoice.Add(4F, "GUI\\offrampoverlords_small", "purple_desc");
				if (DetourBase.Gm.FindPlayerByColor(Player.PlayerColor.Pink) == null)
					PlayerColorChoice.Add(5F, "GUI\\womenworking_small", "pink_desc");
				if (DetourBase.Gm.FindPlayerByColor(Player.PlayerColor.Orange) == null)
					PlayerColorChoice.Add(6F, "GUI\\detourists_small", "orange_desc");
				if (DetourBase.Gm.FindPlayerByColor(Player.PlayerColor.Cyan) == null)
					PlayerColorChoice.Add(7F, "GUI\\walk_small", "cyan_desc");
			}

			MoveToFirstMenuItem();
			// The order matters. This runs after MoveToFirstMenuItem so ChosenColor overrides the
			// default first selection.
			MoveToPlayersItem();
			SetMenuTitleText();
			BOrBackButtonTarget = null;
		}

		/// <summary>
		/// Example: a current value of 1 in team mode casts to Blue and shows team2_title. Outside
		/// team mode, the same value indexes PlayerColorTeamNames[1].
		/// </summary>
		void SetMenuTitleText()
		{
			if (ChoosingTeam)
				MainMenuTitle.SetLabelLitteral(ColorToTeamName((Player.PlayerColor)(int)PlayerColorChoice.CurrentValue));
			else
				MainMenuTitle.SetLabelLitteral(Player.PlayerColorTeamNames[(int)PlayerColorChoice.CurrentValue]);
		}

		/// <summary>
		/// ChosenColor has to be set before SetupMenuItems, because MoveToPlayersItem reads it to
		/// preselect the icon. In team mode it comes from the player's team; otherwise it is the
		/// player's current color.
		/// </summary>
		public override void OnEnter()
		{
			base.OnEnter();
			SetButtonState("", "", null, null, null, null, null);
			A.ShowBackgroundBar = true;
			B.ShowBackgroundBar = true;
			if (ThePlayer != null)
			{
				if (ChoosingTeam)
					ChosenColor = TeamToColor(ThePlayer.PlayerTeam);
				else
					ChosenColor = ThePlayer.PositionColor;
			}
			SetupMenuItems();
		}

		/// <summary>
		/// TeamTwo maps to Blue and TeamThree to Green. Every other position, including TeamOne,
		/// falls back to Red.
		/// </summary>
		public static Player.PlayerColor TeamToColor(Player.PlayerPositionType pos)
		{
			if (pos == Player.PlayerPositionType.TeamTwo)
				return Player.PlayerColor.Blue;
			else if (pos == Player.PlayerPositionType.TeamThree)
				return Player.PlayerColor.Green;
			return Player.PlayerColor.Red;
		}

		/// <summary>
		/// Inverse of TeamToColor. Any color other than Blue or Green maps to TeamOne.
		/// </summary>
		public static Player.PlayerPositionType ColorToTeam(Player.PlayerColor c)
		{
			if (c == Player.PlayerColor.Blue)
				return Player.PlayerPositionType.TeamTwo;
			else if (c == Player.PlayerColor.Green)
				return Player.PlayerPositionType.TeamThree;
			return Player.PlayerPositionType.TeamOne;
		}

		public static string ColorToTeamName(Player.PlayerColor c)
		{
			if (c == Player.PlayerColor.Blue)
				return Resources.team2_title;
			else if (c == Player.PlayerColor.Green)
				return Resources.team3_title;
			return Resources.team1_title;
		}

		/// <summary>
		/// Counts players whose PositionColor equals c. It returns 0 when there are no players.
		/// </summary>
		public static int PlayerColorCount(Player.PlayerColor c)
		{
			int count = 0;
			for (int i = 0; i < DetourBase.Gm.Players.Count; ++i)
			{
				if (DetourBase.Gm.Players[i].PositionColor == c)
					++count;
			}
			return count;
		}

		public void MoveToPlayersItem()
		{
			PlayerColorChoice.CurrentValue = (int)ChosenColor;
		}

		public override void Draw(bool idle)
		{

			base.Draw(idle);
			VerifySignedIn();
		}

		public override void Update(bool idle)
		{
			DetourBase.Gm.IfExpectedMusicPlay("menu", "splash");

			// The menu is built on the first update after construction, and again whenever
			// NeedsMenuRelayout is set.
			if (NeedsMenuRelayout)
			{
				SetupMenuItems();
				NeedsMenuRelayout = false;
			}

			base.Update(idle);

			// While a game is running, the game wrapper keeps updating underneath this popup.
			if (DetourBase.Gm.IsPlaying)
				GameWrapperClient.Singelton.Update(true);

			Player p = ThePlayer;
			// A popup opened without a player listens to a local network player instead.
			if (p == null)
				p = DetourBase.Gm.FindALocalNetworkPlayer();

			// Stamps the lobby's broadcast time with the current total game seconds on every
			// frame.
			LobbyBase.lastPlayerPosBroadcastTime = (float)Detour.Gt.TotalGameTime.TotalSeconds;

			if (p.IsPressed(KeyBinding.BindingCode.Escape) && IsUseable())
			{
				DetourBase.Gm.PlayMenuClick();
				SwitchTo(Caller, ReasonType.Cancel, p);
			}
		}

		/// <summary>
		/// Reads the selected icon's value as the chosen color. The AI difficulty popup then
		/// receives the same player and caller, so it can return to the original screen itself.
		/// </summary>
		public void ColorCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
		{
			ChosenColor = (Player.PlayerColor)(int)PlayerColorChoice.CurrentValue;
			if (ChooseAIDifficultyFlag)
			{
				ChooseAIDifficulty.Singelton.Popup(ThePlayer, Caller);
			}
			else
			{
				SwitchTo(Caller, ReasonType.ColorChosen, p);
			}
		}

		/// <summary>
		/// Refreshes the title each time the highlighted icon changes.
		/// </summary>
		void ColorChangedHandler()
		{
			SetMenuTitleText();
		}
	}
}
