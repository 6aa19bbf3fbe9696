/*
 * Runs the pre-game lobby screen that the concrete lobby screens build on. SetupMenuItems builds
 * the left menu, the four player rows, the color and theme buttons and the chat labels. OnEnter
 * reacts to the ReasonType the screen was entered with: a fresh lobby, a game over, a chosen map,
 * a slot change, or a chosen color or theme. Each frame, Update handles input, keeps exactly one
 * party leader, re-asks the host for the map and runs the start countdown, and Draw paints the
 * rows, the minimap and the status text. Static fields hold the slot statuses, countdown timer,
 * map-received flag and textures, so every lobby instance shares them. TimeTillStart equals -999
 * while no countdown runs; SetCountdown starts it, and on the host it ends in a switch to
 * GameWrapperClient.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Detour.NetFacade;
using Detour.Communicators;
using Detour.GamePlay;
using Detour.ScreenComponents;
using Detour.Properties;
using Detour.Achievements;
using Microsoft.Xna.Framework.Net;

using Ic=Detour.Communicators.Communicator;
using GameTypeType = Detour.Detour.GameTypeType;

namespace Detour.Screens
{
	/// <summary>
    /// Code shared by LobbyXboxLive and LobbySystemLink.
    /// </summary>
	public abstract class LobbyBase : ScreenBase
	{

        /// <summary>
        /// Set once CheckLobbyFirstInit has written the Steam lobby data for the current lobby ID.
        /// OnEnter resets it to false when the host opens a new Steam lobby after a game, so the
        /// data is written again for the new ID.
        /// </summary>
        public bool HasValidLobbyId = false;

        /// <summary>
        /// Static flag that other code raises; UpdateLeaderStatusIfArrivedOrLeft clears it after
        /// re-checking the leader, rebuilding the menu and refreshing the "players" lobby entry.
        /// </summary>
        public static bool PlayerArrivedOrLeft = false;

        /// <summary>
        /// Rows are tinted halfway toward this color while the local gamer is ready; a pure red
        /// sign color (1,0,0) lerped by 0.5 becomes (0.6,0.1,0.1).
        /// </summary>
        public static Color VeryDarkGray = new Color(0.2f, 0.2f, 0.2f);
        /// <summary>
        /// Static and shared by every lobby instance, and written only through SetHasRecievedMap.
        /// While it is false, Update keeps the ready button inactive and the local gamer unready,
        /// Draw shows the loading text instead of the minimap, and CheckMapLoadActivity re-asks the
        /// host every 5 seconds.
        /// </summary>
        public static bool HasRecievedMapFromHost = false;

        /// <summary>
        /// ElapsedTime at which the next Ping goes to the host; Update moves it 2 seconds ahead
        /// each time one is sent.
        /// </summary>
        private float NextPingTime = 0;

        /// <summary>
        /// Read only when SetupMenuItems builds LobbyTitleComponent, so it must be set before the
        /// menu is built for the title to show it.
        /// </summary>
        public string LobbyTitleString = null;
        public LabelComponent LobbyTitleComponent = null;

        public NetworkSessionType NetSessionType; 

		/// <summary>
		/// The static textures below load in field initializers, which run before the class is
		/// first used, so DetourBase.Gm.Content must be able to load by then.
		/// </summary>
		public static Texture2D PlayerSignTexture = 
            DetourBase.Gm.Content.Load<Texture2D>("GUI\\playersign");

        /// <summary>
        /// Total game time in seconds of the host's last periodic position broadcast;
        /// UpdatePeriodicPlayerConfigs sends again once more than one second has passed since this
        /// value.
        /// </summary>
        public static float lastPlayerPosBroadcastTime = 0f;

        public static Texture2D LobbyLocalTexture =
            DetourBase.Gm.Content.Load<Texture2D>("GUI\\lobby_local");
        public static Texture2D LobbyLeaderTexture =
            DetourBase.Gm.Content.Load<Texture2D>("GUI\\lobby_leader");
        public static Texture2D LobbyNotFriendTexture =
            DetourBase.Gm.Content.Load<Texture2D>("GUI\\lobby_notfriend");
        public static Texture2D LobbyFriendTexture =
            DetourBase.Gm.Content.Load<Texture2D>("GUI\\lobby_friend");

        /// <summary>
        /// Voice icons; DrawSingleLobbyPlayer picks one of muted, talking, no microphone or idle
        /// for each player that has a gamer.
        /// </summary>
        public static Texture2D LobbyTalking =
            DetourBase.Gm.Content.Load<Texture2D>("GUI\\chatTalking");
        public static Texture2D LobbyNotTalking =
            DetourBase.Gm.Content.Load<Texture2D>("GUI\\chatAble");
        public static Texture2D LobbyMuted =
            DetourBase.Gm.Content.Load<Texture2D>("GUI\\chatMute");
        public static Texture2D LobbyNoMic =
            DetourBase.Gm.Content.Load<Texture2D>("GUI\\chatNoMic");
        public static Texture2D LobbyPrivateChat =
            DetourBase.Gm.Content.Load<Texture2D>("GUI\\chatPvt");

        public static Texture2D NoGamerTexture =
            Detour.Gm.Content.Load<Texture2D>(Properties.Resources.lobby_icon_nogamer);

        /// <summary>
        /// Ping icons, drawn only when DrawSingleLobbyPlayer is called with isScoreboard set, in
        /// place of the ready icon.
        /// </summary>
        public static Texture2D PingGoodTexture =
            Detour.Gm.Content.Load<Texture2D>("GUI\\ping_good");
        public static Texture2D PingFairTexture =
            Detour.Gm.Content.Load<Texture2D>("GUI\\ping_fair");
        public static Texture2D PingPoorTexture =
            Detour.Gm.Content.Load<Texture2D>("GUI\\ping_poor");

        public static Texture2D ReadyTexture =
            Detour.Gm.Content.Load<Texture2D>(Properties.Resources.lobby_icon_ready);
        public static Texture2D NotReadyTexture =
            Detour.Gm.Content.Load<Texture2D>(Properties.Resources.lobby_notready_icon);

        public TextButtonComponent StartButton;
        public TextButtonComponent ReadyButton;
        public TextButtonComponent LeaveButton;

        /// <summary>
        /// Seconds before the minimap may be drawn and Start may be pressed. OnEnter and
        /// GameTypeChosen set it to 0.75 after each map or type change, and Update lowers it by
        /// DeltaT each frame.
        /// </summary>
        public static float LoadingMapTimer = 0f;

        public static float BlinkTimeSeconds = 0f;

        /// <summary>
        /// While true, a ColorChosen return is handled even when the color popup reports NoPlayer,
        /// and in that case an AI player is created; OnEnter clears it as soon as it is used.
        /// </summary>
        public static bool AddAIPending = false;

        /// <summary>
        /// Counts the slots that are not Closed; the statuses Open, Used, Closed and Invite give 4
        /// - 1 = 3.
        /// </summary>
        public int MaxPlayers
        {
            get
            {
                int count = slotStaus.Length;
                for (int i = 0; i < slotStaus.Length;i++ )
                {
                    if (slotStaus[i] == SlotStatusType.Closed)
                        count--;
                }
                return count;
            }
        }

        public static Texture2D ComputerGamerIcon =
            DetourBase.Gm.Content.Load<Texture2D>("GUI\\cpugamerpic");

        /// <summary>
        /// Whole-second value of the timer at the last low countdown beep. SetCountdown sets it to
        /// 4, so the first beep comes when the timer drops below 3.9 and its whole part becomes 3.
        /// </summary>
        private int LastTimeTillStart = -999;

        /// <summary>
        /// PlayerArea and MinimapArea are anchors: the map labels, the minimap and the loading text
        /// are all placed relative to MinimapArea's absolute position.
        /// </summary>
        public ScreenComponent PlayerArea;
        public ScreenComponent MinimapArea;

        public LabelComponent MapNameComponent;
        public LabelComponent MapPlayerCountComponent;
        public LabelComponent MapTypeComponent;
        public LabelComponent MapSizeComponent;
        public TextureComponent MapIsMelterixComponent;
        public TextureComponent MapWeatherComponent;
        public TextureComponent MapTypeIconComponent;

        public LabelComponent ChatHintLabel;
        /// <summary>
        /// Number of chat lines on screen; Chat holds one label per line, and UpdateChatLines fills
        /// them with the newest line first.
        /// </summary>
        public static int ChatMax = 16;
        public LabelComponent[] Chat = new LabelComponent[ChatMax];
        public TextureComponent ChatBack;

        private LabelComponent PartyLeaderMenuItem;
        private LabelComponent MaxPlayersMenuItem;
        private TextButtonComponent GameSettingsMenuItem;
        private TextButtonComponent GameTypeMenuItem;
        private TextButtonComponent ChangeBoardMenuItem;
        private TextButtonComponent ChooseColorItem;
        private TextButtonComponent ChooseThemeItem;

        public bool OnPlayersItems = false; // true mean we are cycling through the 4 player items instead of the left and right lists
        /// <summary>
        /// Holds the focus item taken from the left list when a player moves to the player rows
        /// with MetaMenuNext.
        /// </summary>
        public ScreenComponent ActiveItemKeeper = null;
        /// <summary>
        /// Row on screen, 0 to 3, where row 0 is the party leader; the same index selects the
        /// slotStaus entry and the player that FindNthLobbyPlayer returns.
        /// </summary>
        public int SelectedPlayerIndex = 0;
        /// <summary>
        /// Four invisible clickable rows used for mouse hover and clicks and as the drawing anchors
        /// for the player signs.
        /// </summary>
        private ClickableComponent PlayerOneItem;
        private ClickableComponent PlayerTwoItem;
        private ClickableComponent PlayerThreeItem;
        private ClickableComponent PlayerFourItem;

        /// <summary>
        /// Status of a lobby slot; it is drawn only on empty rows by DrawEmptyLobbyPlayer, which
        /// writes a label for every status except Used.
        /// </summary>
        public enum SlotStatusType
        {
            Open,
            Closed,
            Friend,
            Invite,
            Used
        };
        /// <summary>
        /// Static, one entry per row and shared by all lobby instances; a new array holds the
        /// enum's first member in every entry, so all four start Open.
        /// </summary>
        public static SlotStatusType [] slotStaus  = new SlotStatusType[4];

        /// <summary>
        /// -999 means no countdown, a positive value is the seconds left. IsStartingGame,
        /// IsNotCountingDown and IsCountingDown only compare with -999, so a timer left at 0 by
        /// SetCountdown(false) or by an ended countdown still counts as starting.
        /// </summary>
        private static float TimeTillStart = -999;
        public static bool IsStartingGame { get { return TimeTillStart != -999; } }

        /// <summary>
        /// Set when keys move the selection so that a resting mouse cursor does not take the
        /// highlight back; cleared as soon as the mouse moves.
        /// </summary>
        private bool IgnoreMouse = false;

        /// <summary>
        /// Filled by CacheSuggestedAIPlayers just before the game type or board popup opens, with
        /// the AI players present at that moment.
        /// </summary>
        private List<Player> AIPlayersBeforeLoadNewMap = new List<Player>();
        /// <summary>
        /// Vertical distance between player rows; with the first row at 70, the rows start at 70,
        /// 153, 236 and 319 below the top of MainMenuBackground.
        /// </summary>
        private static int playerVertSpace = 83;

        public static ScreenBase LobbyToReturnTo;
        /// <summary>
        /// Written by every AllReady call: 0 when ready, 1 when a local human has no gamer or is
        /// not ready, 2 when there is no other player outside survival and turret defense.
        /// StartWasPressed announces lobby_no_enemies only for 2.
        /// </summary>
        public int AllReadyReason;

        /// <summary>
        /// Both back targets are left null, so leaving the lobby goes through OnLeave and its
        /// confirmation popup.
        /// </summary>
        public LobbyBase(ScreenComponent parent)
            : base(parent, "LobbyBase")
        {
            BOrBackButtonTarget = null;
            BackButtonTarget = null;

            SetBackground("", Resources.lobby_background_texture);
            TheMenuBackgroundElement.Position = new Vector2(960, 561);
        }

		/// <summary>
		/// Builds every component of the screen from new objects. OnEnter, Update and
		/// UpdateLeaderStatusIfArrivedOrLeft call it again whenever leader, game type or players
		/// change, so fields such as StartButton point at new components after each call.
		/// </summary>
		public override void SetupMenuItems()
		{
			base.SetupMenuItems();
			
            MainMenuBackground = new TextureComponent(this, "GUI\\pregamelobby", 1211, 693);
            MainMenuBackground.LocationMethod = LocationMethodEnum.Centered;

			EaselBackground = new TextureComponent(this, "GUI\\blueprintstand", 346, 279);
			EaselBackground.LocationMethod = LocationMethodEnum.Centered;
			EaselBackground.X = 217;
			EaselBackground.Y = 207;

			TooltipTextBlock = new TextBlockComponent(EaselBackground, "blank_text");
			TooltipTextBlock.Width = EaselBackground.Width-50;
			TooltipTextBlock.Height = EaselBackground.Height - 50;
			TooltipTextBlock.X = 46;
			TooltipTextBlock.Y = 46;

            // Hint sits at the lower center of the easel, below the tooltip block.
            ChatHintLabel = new LabelComponent(EaselBackground, "Press T or Y to chat.",true);
            ChatHintLabel.X = 0;
            ChatHintLabel.Y = 0;
            ChatHintLabel.TextAlignment = LocationMethodEnum.Centered;
            ChatHintLabel.LocationMethod = LocationMethodEnum.LowerCenter;
            ChatHintLabel.TheColor = Color.Yellow;

            // Title text comes from LobbyTitleString at build time and is not refreshed until the
            // next build.
            LobbyTitleComponent = new LabelComponent(MainMenuBackground, LobbyTitleString, true);
            LobbyTitleComponent.LocationMethod = LocationMethodEnum.UpperLeft;
            LobbyTitleComponent.X = 20;
            LobbyTitleComponent.Y = 15;

			// Left menu; items are added in order: party leader label, max players label, then
			// whichever of the optional buttons the mode allows.
			MainMenuButtonsList = new VerticalListComponent(MainMenuBackground);
            MainMenuButtonsList.LocationMethod = LocationMethodEnum.UpperLeft;
			MainMenuButtonsList.Width = MainMenuBackground.Width - MainMenuButtonsList.X;
			MainMenuButtonsList.Height = MainMenuBackground.Height - MainMenuButtonsList.Y;
			MainMenuButtonsList.Y = 50;
			MainMenuButtonsList.X = 30;
			MainMenuButtonsList.Width = MainMenuBackground.Width/2;
			MainMenuButtonsList.VerticalSpacing = 23f; 
            MainMenuButtonsList.SetAllChildrenHeights(23);

            // The left half of the background below Y 160, holding the map labels and icons;
            // DrawMinimap and the loading text are placed from its absolute corner.
            MinimapArea = new ScreenComponent(MainMenuBackground);
            MinimapArea.LocationMethod = LocationMethodEnum.UpperLeft;
            MinimapArea.X = 0;
            MinimapArea.Y = 160;
            MinimapArea.Width = MainMenuBackground.Width/2;
            MinimapArea.Height = 514;
            MinimapArea.Id = "MinimapArea";

            PlayerArea = new ScreenComponent(MainMenuBackground);
            PlayerArea.LocationMethod = LocationMethodEnum.UpperRight;
            PlayerArea.X = -200;
            PlayerArea.Y = 100;
            PlayerArea.Id = "PlayerArea";

			// Mouse buttons are stacked at the lower right at Y -190, -120 and -20. Start calls
			// StartWasPressed, which still refuses to start unless AllReady holds.
			StartButton = new TextButtonComponent(MainMenuBackground, "lobby_start", true, new ClickHandler(StartWasPressed));
            StartButton.LocationMethod = LocationMethodEnum.LowerRight;
            StartButton.TextAlignment = LocationMethodEnum.Centered;
			StartButton.SetMinWidth(200);
			StartButton.X = 0;
			StartButton.Y = -190;
            StartButton.InvertTextColor = true;
            StartButton.SetupDefaultFocusTexture();
            StartButton.Id = "StartButton";

			ReadyButton = new TextButtonComponent(MainMenuBackground, "lobby_ready", true, new ClickHandler(ToggleReady));
            ReadyButton.TextAlignment = LocationMethodEnum.Centered;
            ReadyButton.InvertTextColor = true;
            ReadyButton.SetMinWidth(200);
            ReadyButton.LocationMethod = LocationMethodEnum.LowerRight;
            ReadyButton.X = 0;
            ReadyButton.SetupDefaultFocusTexture();
            ReadyButton.Y = -120;
            ReadyButton.Id = "ReadyButton";

			// Leave uses the generic switch handler with Multiplayer.Singelton as its target
			// screen.
			LeaveButton = new TextButtonComponent(MainMenuBackground, "lobby_leave", true, new ClickHandler(SwitchScreenButtonCallback),Multiplayer.Singelton);

            LeaveButton.SetMinWidth(200);
            LeaveButton.TextAlignment = LocationMethodEnum.Centered;
            LeaveButton.InvertTextColor = true;
            LeaveButton.LocationMethod = LocationMethodEnum.LowerRight;
            LeaveButton.SetupDefaultFocusTexture();
            LeaveButton.X = 0;
            LeaveButton.Y = -20;
            LeaveButton.Id = "LeaveButton";

            // Without a mouse the three buttons are hidden; controller users get the on-screen
            // button hints set up in SetupOnScreenButtonHintsCustom instead.
            if (!Detour.UseMouse)
            {
                StartButton.IsVisible = false;
                ReadyButton.IsVisible = false;
                LeaveButton.IsVisible = false;
            }

            // Only a placeholder text; ResetupMenuItems replaces it with the leader's sanitized
            // gamertag right after the list is filled.
            PartyLeaderMenuItem = new LabelComponent(MainMenuButtonsList, "Party Leader:",true);
            PartyLeaderMenuItem.X+=15;
            PartyLeaderMenuItem.Y += 4;
            PartyLeaderMenuItem.IsLeaderBoxOnly = true;
            PartyLeaderMenuItem.TheFont = DetourBase.Gm.Font18;
            PartyLeaderMenuItem.Id="PartyLeaderMenuItem";

			// Formatted with 0 only to build the label; ResetupMenuItems and SetSlotStatus write
			// the real MaxPlayers count.
			MaxPlayersMenuItem = new LabelComponent(MainMenuButtonsList, string.Format(Properties.Resources.lobby_max_players,0),true);
            MaxPlayersMenuItem.TheFont = DetourBase.Gm.Font18;
            MaxPlayersMenuItem.Id = "MaxPlayersMenuItem";
            
            // Game settings exist only outside turret defense and survival; otherwise the field is
            // not replaced, and Update checks both the field and the mode before touching it.
            if(!DetourBase.Gm.IsTurretDefense && !DetourBase.Gm.IsSurvival)
            {
                GameSettingsMenuItem = new TextButtonComponent(MainMenuButtonsList, "game_settings", new ClickHandler(GameSettingsSwitch));
                GameSettingsMenuItem.SetToolTip("game_settings_tooltip");
                GameSettingsMenuItem.TheFont = DetourBase.Gm.Font18;
            }


            // Game type, board change and party leader buttons are built only on the leader box,
            // so other boxes see just the two labels and possibly game settings.
            if (DetourBase.Gm.IsLeaderBox)
            {
                GameTypeMenuItem = new TextButtonComponent(MainMenuButtonsList, "game_type_label", new ClickHandler(GameTypeSwitch));
                GameTypeMenuItem.SetToolTip("game_type_tooltip");
                GameTypeMenuItem.TheFont = DetourBase.Gm.Font18;
            }
            // Board change is also left out when the loaded scenario is a turret defense map,
            // matching the check Update uses to enable it.
            if (DetourBase.Gm.IsLeaderBox && !DetourBase.Gm.IsTurretDefense && !DetourBase.Gm.IsSurvival && !DetourBase.Sc.IsTurretDefenseMap)
            {
                ChangeBoardMenuItem = new TextButtonComponent(MainMenuButtonsList, "lobby_change_board", new ClickHandler(ChangeBoardCallback));
                ChangeBoardMenuItem.SetToolTip("change_board_tooltip");
                ChangeBoardMenuItem.TheFont = DetourBase.Gm.Font18;
            }
            if (DetourBase.Gm.IsLeaderBox)
            {
                // The leader hands the leadership on through ChoosePartyLeader (PartyLeaderSwitch).
                TextButtonComponent partyLeaderItem = new TextButtonComponent(MainMenuButtonsList, "partyleader_title", new ClickHandler(PartyLeaderSwitch));
                partyLeaderItem.SetToolTip("party_leader_tooltip");
                partyLeaderItem.TheFont = DetourBase.Gm.Font18;
            }

            // Map labels sit at fixed offsets inside MinimapArea: type and name on the left column
            // at X 102, player count and size on the right column at X 353; Update writes their
            // text each frame.
            MapNameComponent = new LabelComponent(MinimapArea, "blank_text");
            MapNameComponent.LocationMethod = LocationMethodEnum.UpperLeft;
			MapNameComponent.X = 102;
			MapNameComponent.Y = 92;
            MapNameComponent.Id = "MapNameComponent";
            MapNameComponent.TheFont = DetourBase.Gm.Font18;

            MapPlayerCountComponent = new LabelComponent(MinimapArea, "blank_text");
            MapPlayerCountComponent.LocationMethod = LocationMethodEnum.UpperLeft;
            MapPlayerCountComponent.X = 353;
            MapPlayerCountComponent.Y = 70;
            MapPlayerCountComponent.Id = "MapPlayerCountComponent";
            MapPlayerCountComponent.TheFont = DetourBase.Gm.Font18;

            MapTypeComponent = new LabelComponent(MinimapArea, "blank_text");
            MapTypeComponent.LocationMethod = LocationMethodEnum.UpperLeft;
			MapTypeComponent.X = 102;
			MapTypeComponent.Y = 70;
            MapTypeComponent.Id = "MapTypeComponent";
            MapTypeComponent.TheFont = DetourBase.Gm.Font18;

            MapSizeComponent = new LabelComponent(MinimapArea, "blank_text");
            MapSizeComponent.LocationMethod = LocationMethodEnum.UpperLeft;
            MapSizeComponent.X = 353;
            MapSizeComponent.Y = 92;
            MapSizeComponent.Id = "MapSizeComponent";
            MapSizeComponent.TheFont = DetourBase.Gm.Font18;

            // Three icons down the right edge at Y -80, 0 and 80 (weather, game type, Melterix);
            // they start with no texture and Update sets them.
            MapWeatherComponent = new TextureComponent(MinimapArea, null,0,0);
            MapWeatherComponent.LocationMethod = LocationMethodEnum.CenterRight;
            MapWeatherComponent.X = -5;
            MapWeatherComponent.Y = -80;
            MapWeatherComponent.Id = "MapWeatherComponent";

            MapIsMelterixComponent = new TextureComponent(MinimapArea, null,0,0);
            MapIsMelterixComponent.LocationMethod = LocationMethodEnum.CenterRight;
            MapIsMelterixComponent.X = -5;
            MapIsMelterixComponent.Y = 80;
            MapIsMelterixComponent.Id = "MapIsMelterixComponent";


            MapTypeIconComponent = new TextureComponent(MinimapArea, null,0,0);
            MapTypeIconComponent.LocationMethod = LocationMethodEnum.CenterRight;
            MapTypeIconComponent.X = -5;
            MapTypeIconComponent.Y = 0;
            MapTypeIconComponent.Id = "MapTypeIconComponent";

            // Runs only after both labels exist, since it writes to PartyLeaderMenuItem and
            // MaxPlayersMenuItem.
            ResetupMenuItems();

            // Each rebuild returns focus to the left list with no player row selected.
            ActiveItemKeeper = null;
            OnPlayersItems = false;
            MoveToFirstMenuItem();

            // Row Y positions are 70 + n * playerVertSpace; DrawLobbyPlayers steps down from
            // PlayerOneItem by the same spacing, so clicks and drawn rows line up.
            int playerVertPos = 70;

            PlayerOneItem = new ClickableComponent(MainMenuBackground, 0,0);
            PlayerOneItem.LocationMethod = LocationMethodEnum.UpperRight;
            PlayerOneItem.X = -20;
            PlayerOneItem.Y = playerVertPos;
            PlayerOneItem.Width = 562;
            PlayerOneItem.Height = 75;

            PlayerTwoItem = new ClickableComponent(MainMenuBackground,0,0);
            PlayerTwoItem.LocationMethod = LocationMethodEnum.UpperRight;
            PlayerTwoItem.X = -20;
            PlayerTwoItem.Y = playerVertPos + playerVertSpace;
            PlayerTwoItem.Width = 562;
            PlayerTwoItem.Height = 75;

            PlayerThreeItem = new ClickableComponent(MainMenuBackground, 0,0);
            PlayerThreeItem.LocationMethod = LocationMethodEnum.UpperRight;
            PlayerThreeItem.X = -20;
            PlayerThreeItem.Y = playerVertPos + 2 * playerVertSpace;
            PlayerThreeItem.Width = 562;
            PlayerThreeItem.Height = 75;

            PlayerFourItem = new ClickableComponent(MainMenuBackground,0,0);
            PlayerFourItem.LocationMethod = LocationMethodEnum.UpperRight;
            PlayerFourItem.X = -20;
            PlayerFourItem.Y = playerVertPos + 3 * playerVertSpace;
            PlayerFourItem.Width = 562;
            PlayerFourItem.Height = 75;

            // Only the PC build gets clickable color and theme buttons; on Xbox, Draw writes
            // button hints above the first row instead.
            if (Detour.IsPC) // move color choice X-pos
            {
                // Free-for-all picks a color, Conglomerate and Merge pick a team; in the other
                // modes ChooseColorItem is not replaced here.
                if (DetourBase.Gm.GameType == GameTypeType.Conglomerate || DetourBase.Gm.GameType == GameTypeType.FreeForAll || DetourBase.Gm.GameType == GameTypeType.Merge)
                {
                    if (DetourBase.Gm.GameType == GameTypeType.FreeForAll)
                        ChooseColorItem = new TextButtonComponent(MainMenuBackground, "color_choose_pc", true, new ClickHandler(ChooseColorCallback));
                    else
                        ChooseColorItem = new TextButtonComponent(MainMenuBackground, "team_choose_pc", true, new ClickHandler(ChooseTeamCallback));
                    ChooseColorItem.LocationMethod = LocationMethodEnum.UpperRight;
                    ChooseColorItem.InvertTextColor = true;
                    ChooseColorItem.SetMinWidth(200);
                    // Places the color or team button 340 pixels left of the right edge, to the
                    // left of the theme button at -60.
                    ChooseColorItem.X = -475+135;
                    ChooseColorItem.Y = 20;
                    ChooseColorItem.SetupDefaultFocusTexture();
                    ChooseColorItem.Width = 221; ChooseColorItem.Height = 40;
                }

                ChooseThemeItem = new TextButtonComponent(MainMenuBackground, "theme_choose_pc", true, new ClickHandler(ChooseThemeCallback));
                ChooseThemeItem.LocationMethod = LocationMethodEnum.UpperRight;
                ChooseThemeItem.SetMinWidth(200);
                ChooseThemeItem.InvertTextColor = true;
                ChooseThemeItem.X = -60;
                ChooseThemeItem.Y = 20;
                ChooseThemeItem.Width = 221; ChooseThemeItem.Height = 40; // resize pc version
                ChooseThemeItem.SetupDefaultFocusTexture();
                // The theme button works only when achievements are enabled and the local gamer
                // has at least one enabled theme bit.
                ChooseThemeItem.Active = AchievementMgr.Enabled && DetourBase.Gm.ALocalGamer.EnabledThemesBits != 0;
            }          
            

            // Focus is cleared and then placed on an item of the left list again, so exactly one
            // item ends up focused after the rebuild.
            MainMenuButtonsList.ClearFocus();
            MainMenuButtonsList.EnsureFocus();
            MainMenuButtonsList.SetAllChildrenHeights(23);

            ChatBack = new TextureComponent(MainMenuBackground,"GUI\\chat_list_back", 0, 0);
            ChatBack.LocationMethod = LocationMethodEnum.LowerCenter;
            ChatBack.X = 261;
            ChatBack.Y = 510;
            ChatBack.Width = 512;
            ChatBack.Height = 512;

            // The chat labels are children of the panel at X -250 from the lower center, which is
            // the one ChatBack refers to from here on.
            ChatBack = new TextureComponent(MainMenuBackground, "GUI\\chat_list_back", 0, 0);
            ChatBack.LocationMethod = LocationMethodEnum.LowerCenter;
            ChatBack.X = -250;
            ChatBack.Y = 510;
            ChatBack.Width = 512;
            ChatBack.Height = 512;


            // Labels are 28 pixels apart from Y 5, so the sixteenth line sits at Y 425; each
            // starts empty until UpdateChatLines fills it.
            for (int i = 0; i < Chat.Length; i++)
            {
                Chat[i] = new LabelComponent(ChatBack, "", true);
                Chat[i].DoDropShadow = true;
                Chat[i].LocationMethod = LocationMethodEnum.UpperLeft;
                Chat[i].X = 5;
                Chat[i].Y = 5 + i * 28;
                Chat[i].SetLabelLitteral("");
            }

        }

        /// <summary>
        /// Rewrites the leader and max-player labels from current state; Update calls it on every
        /// non-idle frame, so both follow leader and slot changes without a rebuild.
        /// </summary>
        public void ResetupMenuItems()
        {
            
            PartyLeaderMenuItem.SetLabelLitteral(string.Format(Resources.lobby_party_leader, DetourBase.Gm.LeadPlayer.GamerTagSanitized));
			MaxPlayersMenuItem.SetLabelLitteral(string.Format(Resources.lobby_max_players, MaxPlayers));
        }

        /// <summary>
        /// Writes the Steam lobby's mode, map and player count once per lobby, as soon as an ID
        /// exists and the data has not been written; for 2 players and one closed slot "players"
        /// becomes "2 / 3".
        /// </summary>
        public void CheckLobbyFirstInit()
        {
            if (!HasValidLobbyId && SteamLinkHook.SteamLobbyID != 0)
            {
                HasValidLobbyId = true;
                SteamLinkHook.SteamLink_Matchmaking_SetLobbyData(SteamLinkHook.SteamLobbyID, "mode", DetourBase.Sc.GameTypeString());
                SteamLinkHook.SteamLink_Matchmaking_SetLobbyData(SteamLinkHook.SteamLobbyID, "map", DetourBase.Sc.Name);

                SteamLinkHook.SteamLink_Matchmaking_SetLobbyData(SteamLinkHook.SteamLobbyID, "players", DetourBase.Gm.Players.Count.ToString() + " / " + MaxPlayers);
            }
        }

        /// <summary>
        /// Handles every entry into the lobby: shared setup first, then base.OnEnter, then one
        /// branch chosen by TheReason, and finally a full menu rebuild.
        /// </summary>
        public override void OnEnter()
        {
            DetourBase.Gm.ALocalGamer.ShowPostGameStats = false;
            ScreenBase.Start.Visible = false; // we are starting a fresh game so cancel running gameover pulse

            Truck.TruckRemovalCallback = null;

            CheckLobbyFirstInit();

            // A new lobby (None or Join), or a return after a game whose network session is no
            // longer active, starts from scratch: no countdown, a fresh session, the map loaded
            // again and the network wait popup shown.
            if (TheReason == ReasonType.None || TheReason == ReasonType.Join ||
                (TheReason == ReasonType.GameOver && !DetourBase.Gm.IsNetworkSessionActive)) 
            {
                {
                    TimeTillStart = -999;
                    // The game that ended left its Steam lobby (GameWrapperClient), which keeps
                    // the ready flags, so the host opens a new one, as HostOrJoin does.
                    if (TheReason == ReasonType.GameOver && DetourBase.Gm.IsLobbyHost)
                    {
                        SteamLinkHook.SH.StartCreateLobby();
                        HasValidLobbyId = false;
                    }
                    InitializeNetworkSession();
                    // Scenarios marked single-player only are swapped for the default lobby map;
                    // any other setup reloads the local gamer's last chosen scenario from its last
                    // location.
                    if (DetourBase.Sc.SingleplayerOnly)
                    {
                        DetourBase.Sc.LoadFromFile(Resources.default_lobby_map, Scenario.ScenarioSource.DefaultMaps, false, false);
                    }
                    else
                    {
                        DetourBase.Sc.LoadFromFile(DetourBase.Gm.ALocalGamer.LastScenarioName, DetourBase.Gm.ALocalGamer.LastScenarioLocation, true, true);
                        // GameType sets a survival or turret-defense board up only when the type
                        // changes, so the type is set afresh over the map just loaded.
                        GameTypeType chosenType = DetourBase.Gm.GameType;
                        DetourBase.Gm._gameType = GameTypeType.FreeForAll;
                        DetourBase.Gm.GameType = chosenType;
                        // GameTypeChosen then reassigns positions and colors, broadcasts the type
                        // and asks the host for the map.
                        GameTypeChosen(); 
                    }
                    LoadingPopup.Singelton.PopupNetWait(this, DetourBase.Gm.ALocalGamer);
                }
            }

            Player.ClearAllGamePadLockouts();

            DetourBase.Gm.GarbageCollectAbandonedPlayers();


            // base.OnEnter runs after session and map setup and before the reason-specific
            // branches below.
            base.OnEnter();
            // ShowPostGameStats was cleared at the top of this method, so the hints are laid out
            // unless base.OnEnter turned the stats back on.
            if (!DetourBase.Gm.ALocalGamer.ShowPostGameStats)
            {
                SetupOnScreenButtonHintsCustom(); // So the user can see the key bindings (XBox button icons for each of the 4 controllers)
            }
            ScreenBase.Start.Visible = false; // we are starting a fresh game so cancel running gameover pulse
            // Static, so other screens can come back to whichever lobby screen was entered last.
            LobbyToReturnTo = this;

            // OnLeave's popup pairs ConfirmedCancel with the yes text and names the current
            // screen, so that answer lands here and passes straight on to the main menu with the
            // same reason.
            if (TheReason == ReasonType.ConfirmedCancel)
            {
                SwitchTo(MainMenu.Singelton, ReasonType.ConfirmedCancel, ThePlayer); 
                return;
            }
            else if (TheReason == ReasonType.None || TheReason == ReasonType.GameOver || TheReason == ReasonType.AbortGame)
            {
                // A non-host drops its map flag after a game or a fresh entry;
                // SetHasRecievedMap(false) also schedules the first re-request for 5 seconds
                // later.
                if (!DetourBase.Gm.IsLobbyHost)
                {
                    SetHasRecievedMap(false);
                    // The host ends the game in the Steam lobby that every box left during play,
                    // so a member ends it in its own session, to follow the host's next start.
                    SteamNetworkSession session = DetourBase.Gm.TheNetworkSession as SteamNetworkSession;
                    if (TheReason == ReasonType.GameOver && session != null)
                        session.TakeGameEnded();
                }
                // Every player is marked as back in the lobby again, whatever happened during the
                // game.
                for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
                {
                    DetourBase.Gm.Players[i].isLeftGame = false;
                }
                LoadingMapTimer = 0.75f;
            }
            else if (TheReason == ReasonType.FileChosen)
            {
                Ic.Communicators[(int)XmitMap.Id].TellHost(ThePlayer);
                BroadcastAllPlayerPositions();
                LoadingMapTimer = 0.75f;
                SteamLinkHook.SteamLink_Matchmaking_SetLobbyData(SteamLinkHook.SteamLobbyID, "map", DetourBase.Sc.Name);
            }
            else if (TheReason == ReasonType.Join)
            {
                // A joining member waits for the host's map before it can be ready.
                if (!DetourBase.Gm.IsLobbyHost)
                {
                    SetHasRecievedMap(false);
                }
            }
            else if (TheReason == ReasonType.SlotOpened)
            {
                SetSlotStatus(SelectedPlayerIndex, SlotStatusType.Open);
                BubbleStatusList();
            }
            else if (TheReason == ReasonType.SlotInvite)
            {
                SetSlotStatus(SelectedPlayerIndex, SlotStatusType.Invite);
                BubbleStatusList();
            }
            else if (TheReason == ReasonType.SlotFriend)
            {
                SetSlotStatus(SelectedPlayerIndex, SlotStatusType.Friend);
                BubbleStatusList();
            }
            else if (TheReason == ReasonType.SlotClosed || TheReason == ReasonType.KickedOut)
            {
                // KickedOut leaves the slot status as it is; the kicked player is found by row
                // order, the same order DrawLobbyPlayers uses, so the selected row maps to the
                // player drawn in it.
                if (TheReason == ReasonType.SlotClosed)
                    SetSlotStatus(SelectedPlayerIndex, SlotStatusType.Closed);
                BubbleStatusList();
                Player kickedPlayer = FindNthLobbyPlayer(SelectedPlayerIndex);
                if (kickedPlayer != null && !kickedPlayer.IsPartyLeader) // party leader cannot be kicked
                    Ic.Communicators[(int)KickPlayer.Id].Broadcast(kickedPlayer);
            }
            else if (TheReason == ReasonType.ThemeChosen)
            {
                // The new theme goes to the host together with the local gamer's current color and
                // team.
                DetourBase.Gm.ALocalGamer.Theme = ChoosePlayerTheme.Singelton.ChosenTheme;
                Ic.Communicators[(int)Communicators.ColorChange.Id].TellHost(DetourBase.Gm.ALocalGamer, DetourBase.Gm.ALocalGamer.PositionColor, DetourBase.Gm.ALocalGamer.PlayerTeam, DetourBase.Gm.ALocalGamer.Theme);
            }
            else if (TheReason == ReasonType.ColorChosen && (AddAIPending || !ChoosePlayerColor.Singelton.NoPlayer))
            {
                AddAIPending = false;
                // With NoPlayer the popup was opened for an empty row, so a new AI player becomes
                // ThePlayer and receives the choice.
                if (ChoosePlayerColor.Singelton.NoPlayer) // add an AI player
                {
                    ThePlayer = new Player();
                    ThePlayer.IsAI = true;
                    SetOwnerPlayer(ThePlayer);
                }                    


                // Free-for-all sends the picked color with TeamOne as its team.
                Player.PlayerColor chosenColor = ChoosePlayerColor.Singelton.ChosenColor;
                Player.PlayerPositionType chosenTeam = Player.PlayerPositionType.TeamOne;
                // In team modes the picked color only selects the team; the color is set to None,
                // and None is what is sent to the host.
                if (ChoosePlayerColor.Singelton.ChoosingTeam)
                {
                    chosenTeam = ChoosePlayerColor.ColorToTeam(ChoosePlayerColor.Singelton.ChosenColor);
                    ThePlayer.PlayerTeam = chosenTeam;      // temp set to get theme list
                    ThePlayer.PositionColor = Player.PlayerColor.None;  // temp set to get theme list
                    chosenColor = ThePlayer.PositionColor;
                }

                // A new AI takes the chosen color, the difficulty slider value and an AI gamertag;
                // its row is marked Open again and AddAI is broadcast before the color change goes
                // to the host.
                if (ThePlayer.IsAI)
                {
                    ThePlayer.PositionColor = chosenColor;
                    ThePlayer.AISkillLevel = (Player.AIDifficultyFlags)(int)ChooseAIDifficulty.Singelton.DifficultyChoice.CurrentValue;
                    ThePlayer.SetGamerTagForAI();
                    SetSlotStatus(SelectedPlayerIndex, SlotStatusType.Open);
                    Ic.Communicators[(int)AddAI.Id].Broadcast(ThePlayer);
                }

                // The host gets the change for ThePlayer, which is either the new AI or the player
                // the popup was opened for.
                Ic.Communicators[(int)Communicators.ColorChange.Id].TellHost(ThePlayer, chosenColor, chosenTeam, ThePlayer.Theme);
            }
            else if (TheReason == ReasonType.GameTypeChosen)
            {
                // After the type popup, the new type is applied and the Steam "mode" entry is
                // updated from it.
                GameTypeChosen();
                SteamLinkHook.SteamLink_Matchmaking_SetLobbyData(SteamLinkHook.SteamLobbyID, "mode", DetourBase.Gm.GetGameTypeString());
            }

            if (TheReason == ReasonType.None || TheReason == ReasonType.Join || TheReason == ReasonType.LeaderChanged || TheReason == ReasonType.GameTypeChosen)
            {
                SetupMenuItems();
            }

            DetourBase.Sc.RevertBrokenFactories();

            // Every entry ends with a new menu build and the Start hint dimmed without pulsing.
            SetupMenuItems();
            ScreenBase.Start.Dimmed = true;
            ScreenBase.Start.Pulse = false;

        }
        /// <summary>
        /// Applies a newly set game type. In turret defense each player i first gets position i and
        /// color i, so the first player takes position 0. Then every player runs
        /// AssignPositionAndTeamAndColorIf(true), and the type is broadcast. Outside survival and
        /// turret defense the last scenario is reloaded and the host is asked for it. Options and
        /// positions are broadcast only when no countdown is running.
        /// </summary>
        private void GameTypeChosen()
        {
            LoadingMapTimer = 0.75f;
            
            if (DetourBase.Gm.IsTurretDefense)
            {
                for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
                {
                    DetourBase.Gm.Players[i].PlayerPosition = (Player.PlayerPositionType)i;
                    DetourBase.Gm.Players[i].PositionColor = (Player.PlayerColor)i;
                }
            }
            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
                DetourBase.Gm.Players[i].AssignPositionAndTeamAndColorIf(true);
            }
            Ic.Communicators[(int)global::Detour.Communicators.LobbyGameType.Id].Broadcast(null);
            if (!DetourBase.Gm.IsTurretDefense && !DetourBase.Gm.IsSurvival)
            {
                DetourBase.Sc.LoadFromFile(DetourBase.Gm.ALocalGamer.LastScenarioName, DetourBase.Gm.ALocalGamer.LastScenarioLocation, true, true);
                Ic.Communicators[(int)XmitMap.Id].TellHost(ThePlayer);
                BroadcastAllPlayerPositions();
                LoadingMapTimer = 0.75f;
            }
            if (!IsStartingGame)
            {
                Ic.Communicators[(int)GameOptionsChange.Id].Broadcast(null);
                Ic.Communicators[(int)LobbyPosition.Id].Broadcast(null);
            }
        }

        /// <summary>
        /// True when the current screen is any of the four lobby singletons; the row drawers pass
        /// its negation to AddInBlinking.
        /// </summary>
        public static bool IsCurrentScreenLobby
        {
            get
            {
                return DetourBase.Gm.CurrentScreen == LobbyLocal.Singelton || DetourBase.Gm.CurrentScreen == LobbyRanked.Singelton ||
                        DetourBase.Gm.CurrentScreen == LobbyXboxLive.Singelton || DetourBase.Gm.CurrentScreen == LobbySystemLink.Singelton;
            }
        }


        /// <summary>
        /// Makes three passes; pass k checks the pairs from k to 2 and swaps a Closed slot with a
        /// following slot that is not Closed. Closed, Open, Closed, Open becomes Open, Closed,
        /// Open, Closed after pass 0 and Open, Open, Closed, Closed after pass 1.
        /// </summary>
        private void BubbleStatusList()
        {
            for (int attempt = 0; attempt < 3; attempt++)
            {
                for (int sortIdx = attempt; sortIdx < 3; sortIdx++)
                {
                    if (slotStaus[sortIdx] == SlotStatusType.Closed && slotStaus[sortIdx + 1] != SlotStatusType.Closed)
                    {
                        SlotStatusType temp = slotStaus[sortIdx];
                        slotStaus[sortIdx] = slotStaus[sortIdx + 1];
                        slotStaus[sortIdx + 1] = temp;
                    }
                }
            }
        }

        /// <summary>
        /// Leaving with Cancel or None only asks for confirmation; a ConfirmedCancel resets win
        /// state, leaves the Steam lobby, and on the host drops the remote players before the base
        /// leave runs.
        /// </summary>
        public override bool OnLeave()
        {
            ScreenBase.Back.Visible = false;
            if (TheReason == ReasonType.Cancel || TheReason == ReasonType.None)
            {
                OkCancelPopup.Singelton.Popup(ThePlayer, "lobby_really_leave",
                    DetourBase.Gm.CurrentScreen, ReasonType.ConfirmedCancel, Resources.unsaved_yes,
                    ReasonType.CanceledCancel, Resources.unsaved_no);
                // false keeps this screen current while the confirmation popup is up; the popup's
                // yes answer re-enters with ConfirmedCancel.
                return false; // signifies we have popped something up, so this screen shoud stay
            }
            else if (TheReason == ReasonType.ConfirmedCancel)
            {
                // Winner fields and win transmit counters are reset so that a later game starts
                // without a stale winner.
                ScreenBase.Start.Pulse = false; // were done with the screen, stop pulsing
                ScreenBase.Start.Dimmed = false; // were done with the screen, stop dimming start
                DetourBase.Gm.WinnerGamertag = null;
                DetourBase.Gm.WinnerGamertagHost = null;
                DetourBase.Gm.WinTransmitCount = 0;
                DetourBase.Gm.TimeSinceLastWinTransmit = 10;

                SteamLinkHook.SteamLink_Matchmaking_LeaveLobby(SteamLinkHook.SteamLobbyID);

                // The index is stepped back after each RemoveAt so the next player is not skipped:
                // in [local, remote1, remote2], removing at 1 shifts remote2 to 1, and i-- makes
                // the loop visit it.
                if (DetourBase.Gm.TheNetworkSession.IsHost)
                {
                    for(int i = 0; i < DetourBase.Gm.Players.Count; i++) // can't foreach and still delete.
                    {
                        Player p = DetourBase.Gm.Players[i];
                        if (p.IsRemote)
                        {
                            p.TheGamer.RemoveFromSession();
                            DetourBase.Gm.Players.RemoveAt(i);
                            i--;
                        }
                    }
                }

            }
          
            return base.OnLeave();
        }

        /// <summary>
        /// AI players are dropped before the game server is set up, so a fresh lobby starts with
        /// humans only; the lobby a game ends in keeps its computers for the next game.
        /// </summary>
        private void InitializeNetworkSession()
        {
            // Same index step-back as in OnLeave: removing an AI at i shifts the next player into
            // i, which the decrement revisits.
            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
                if (DetourBase.Gm.Players[i].IsAI && TheReason != ReasonType.GameOver)
                {
                    DetourBase.Gm.Players.RemoveAt(i);
                    i--;
                }
            }

            DetourBase.Gm.SetupGameServer(false, DetourBase.Gm.IsLobbyHost);
        }
        /// <summary>
        /// Stacks the controller hints from Y 640 downward by DEFAULT_CONTROLLER_BUTTON_VERT_SPACE
        /// in the order Start, Back, X, A, Y, B. buttonY advances past the Back row even when it
        /// stays hidden, so the rows below keep their places.
        /// </summary>
        private static void SetupOnScreenButtonHintsCustom()
        {
            int buttonX = DetourBase.ScreenWidth - DEFAULT_CONTROLLER_BUTTON_A_XPOS_FROM_RIGHT;
            int buttonY = 640;
            int ysep = DEFAULT_CONTROLLER_BUTTON_VERT_SPACE;
            ScreenBase.RightBumper.Visible = ScreenBase.LeftTrigger.Visible =
                ScreenBase.Start.Visible = ScreenBase.X.Visible = ScreenBase.A.Visible = ScreenBase.Y.Visible = ScreenBase.B.Visible = true;
            // Back (show stats) is offered only when the local gamer has valid stats from a
            // finished game.
            ScreenBase.Back.Visible = DetourBase.Gm.ALocalGamer.Stats.IsValid;
            ScreenBase.Start.Position = new Vector2(buttonX, buttonY);
            ScreenBase.Start.Label = Resources.lobby_start;
            buttonY += ysep;

            // The trigger and bumper hints are switched off again after the shared visibility line
            // above; only their icon side is set for later use.
            ScreenBase.LeftTrigger.Visible = false;
            ScreenBase.LeftTrigger.IconToTheRightOfTheText = true;
            ScreenBase.RightBumper.Visible = false;
            ScreenBase.RightBumper.IconToTheRightOfTheText = true;
            ScreenBase.LeftTrigger.Visible = false;

            ScreenBase.Back.ShowBackgroundBar = ScreenBase.A.ShowBackgroundBar = ScreenBase.B.ShowBackgroundBar = ScreenBase.X.ShowBackgroundBar = ScreenBase.Y.ShowBackgroundBar = true;
            if (DetourBase.Gm.ALocalGamer.Stats.IsValid)
            {
                ScreenBase.Back.Position = new Vector2(buttonX, buttonY);
                ScreenBase.Back.IconToTheRightOfTheText = true;
                ScreenBase.Back.Label = Resources.lobby_back_show_stats;
                ScreenBase.Back.Visible = true;
            }
            buttonY += ysep;

            ScreenBase.X.Position = new Vector2(buttonX, buttonY);
            ScreenBase.X.IconToTheRightOfTheText = true;
            ScreenBase.X.Label = Resources.lobby_x_when_ready;
            ScreenBase.X.Visible = true;
            buttonY += ysep;

            ScreenBase.A.Position = new Vector2(buttonX, buttonY);
            ScreenBase.A.IconToTheRightOfTheText = true;
            ScreenBase.A.Label = Resources.lobby_a_left_menu;
            ScreenBase.A.Visible = true;
            buttonY += ysep;

            ScreenBase.Y.Position = new Vector2(buttonX, buttonY);
            ScreenBase.Y.Label = Resources.lobby_y;
            ScreenBase.Y.IconToTheRightOfTheText = true;
            ScreenBase.Y.Visible = true;
            buttonY += ysep;

            ScreenBase.B.Position = new Vector2(buttonX, buttonY);
            ScreenBase.B.Label = Resources.lobby_b;
            ScreenBase.B.IconToTheRightOfTheText = true;
            ScreenBase.B.Visible = true;
            buttonY += ysep;
        }

        /// <summary>
        /// Stores the status for one row and refreshes the max-player label; each of the four
        /// listed statuses writes the same label, and Used writes none. Closing one of four Open
        /// rows shows 3.
        /// </summary>
        public void SetSlotStatus(int slotN, SlotStatusType st)
        {
            slotStaus[slotN] = st;
            if (st == SlotStatusType.Open)
            {
                MaxPlayersMenuItem.SetLabelLitteral(string.Format(Resources.lobby_max_players, MaxPlayers));
            }
            else if (st == SlotStatusType.Invite)
            {
                MaxPlayersMenuItem.SetLabelLitteral(string.Format(Resources.lobby_max_players,MaxPlayers));
            }
            else if (st == SlotStatusType.Friend)
            {
                MaxPlayersMenuItem.SetLabelLitteral(string.Format(Resources.lobby_max_players, MaxPlayers));
            }
            else if (st == SlotStatusType.Closed)
            {
                MaxPlayersMenuItem.SetLabelLitteral(string.Format(Resources.lobby_max_players, MaxPlayers));
            }
        }
        /// <summary>
        /// Decides whether the game can start and records why not in AllReadyReason. count starts
        /// at 1 in the PvE modes; otherwise it counts players whose VirtualPosition differs from
        /// the local gamer's. A lone player in free-for-all gives count 0 and reason 2; adding an
        /// AI on another position gives 1.
        /// </summary>
        public bool AllReady()
        {
            int count = 0;
            if (DetourBase.Gm.GameType == GameTypeType.SurvivalCompete ||
                    DetourBase.Gm.GameType == GameTypeType.SurvivalEndless ||
                        DetourBase.Gm.GameType == GameTypeType.TurretDefense)
            {
                count = 1;
            }

            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
                Player p = DetourBase.Gm.Players[i];
                if (p.VirtualPosition != DetourBase.Gm.ALocalGamer.VirtualPosition)
                {
                    count++; //This is ok- this happens before we remove AI players
                }
                // Any local human without a gamer, or not ready, stops the check at once with
                // reason 1, before the remaining players are counted.
                if(p.IsLocal && !p.IsAI)
                    if (p.TheGamer == null || !p.TheGamer.IsReady)
                    {
                        AllReadyReason = 1;
                        return false;
                    }
            }

            
            // Survival and turret defense need no opponent, so count 0 is accepted there.
            if (count == 0 && !DetourBase.Gm.IsTurretDefense && !DetourBase.Gm.IsSurvival)
            {
                AllReadyReason = 2;
                return false;
            }
            AllReadyReason = 0;
            return true;
        }

        /// <summary>
        /// Ready state of the local gamer only; the row drawers use it to dim every row, whatever
        /// each row's own ready state is.
        /// </summary>
        public static bool IsReady
        {
            get { return DetourBase.Gm.ALocalGamer.TheGamer.IsReady; }
        }

        /// <summary>
        /// Keeps the X hint in step with AllReady and the A hint in step with which side, left menu
        /// or player rows, has focus.
        /// </summary>
        public void SetButtonLabels()
        {
            bool allReady = AllReady();
            if (allReady)
            {
                ScreenBase.X.SetLabelTextOnly(Resources.lobby_x_when_ready);
            }
            else
            {
                ScreenBase.X.SetLabelTextOnly(Resources.lobby_x_when_not_ready);
            }

            if (OnPlayersItems)
            {
                ScreenBase.A.SetLabelTextOnly(Resources.lobby_a_right_menu);
            }
            else
            {
                ScreenBase.A.SetLabelTextOnly(Resources.lobby_a_left_menu);
            }
        }

        /// <summary>
        /// Per-frame logic: map and host-lobby checks, menu state, input, leader upkeep, countdown
        /// and layout. Several early returns skip the later steps for the rest of the frame after a
        /// popup or screen switch.
        /// </summary>
        public override void Update(bool idle)
        {
            CheckMapLoadActivity();
            CheckHostLobby();
            // The color button is rebuilt when its handler does not match the mode; delegate
            // equality compares target and method, so a fresh ClickHandler equals one made from
            // the same method on this screen. If the button was never built, a rebuild happens
            // only on PC.
            if (DetourBase.Gm.GameType == GameTypeType.FreeForAll)
            {
                if (ChooseColorItem == null ? Detour.IsPC : ChooseColorItem.EventHandler != new ClickHandler(ChooseColorCallback))
                {
                    SetupMenuItems();
                }
            }
            else if (DetourBase.Gm.GameType == GameTypeType.Conglomerate || DetourBase.Gm.GameType == GameTypeType.Merge)
            {
                if (ChooseColorItem == null ? Detour.IsPC : ChooseColorItem.EventHandler != new ClickHandler(ChooseTeamCallback))
                {
                    SetupMenuItems();
                }
            }

            // Without the host's map the ready button is inactive and the local gamer is forced
            // unready on every frame.
            if (HasRecievedMapFromHost)
            {
                ReadyButton.Active = true;
            }
            else
            {
                ReadyButton.Active = false;
                DetourBase.Gm.ALocalGamer.TheGamer.IsReady = false;
            }

            // While the local gamer is ready the left menu options are disabled; when unready,
            // they are enabled again under the same conditions that decided whether they were
            // built.
            if (IsReady)
            {
                if (GameSettingsMenuItem != null && !DetourBase.Gm.IsTurretDefense && !DetourBase.Gm.IsSurvival)
                {
                    GameSettingsMenuItem.Active = false;
                }
                if (GameTypeMenuItem != null && DetourBase.Gm.IsLeaderBox)
                {
                    GameTypeMenuItem.Active = false;
                }
                if (ChangeBoardMenuItem != null && DetourBase.Gm.IsLeaderBox && !DetourBase.Gm.IsTurretDefense && !DetourBase.Gm.IsSurvival && !DetourBase.Sc.IsTurretDefenseMap)
                {
                    ChangeBoardMenuItem.Active = false;
                }
            }
            else
            {
                if (GameSettingsMenuItem != null && !DetourBase.Gm.IsTurretDefense && !DetourBase.Gm.IsSurvival)
                {
                    GameSettingsMenuItem.Active = true;
                }
                if (GameTypeMenuItem != null)
                {
                    if (DetourBase.Gm.IsLeaderBox)
                        GameTypeMenuItem.Active = true;
                }
                if (ChangeBoardMenuItem != null)
                {
                    if (DetourBase.Gm.IsLeaderBox && !DetourBase.Gm.IsTurretDefense && !DetourBase.Gm.IsSurvival && !DetourBase.Sc.IsTurretDefenseMap)
                        ChangeBoardMenuItem.Active = true;
                }

            }

            // A Ping goes to the host every 2 seconds of ElapsedTime, except while the local gamer
            // is still joining.
            if (!DetourBase.Gm.ALocalGamer.IsJoiningFlag && NextPingTime < ElapsedTime)
            {
                NextPingTime = ElapsedTime + 2.0f;
                Ic.Communicators[(int)Ping.Id].TellHost(ThePlayer);
            }

            // Stats view hides these hints, so they are restored here only while the stats are not
            // shown.
            if (DetourBase.Gm.CurrentScreen == this && !DetourBase.Gm.ALocalGamer.ShowPostGameStats)
                ScreenBase.Y.Visible = ScreenBase.B.Visible = ScreenBase.X.Visible = ScreenBase.A.Visible = true;

            #region input processing and screen update
            // LoadingMapTimer runs down even on idle frames, so the minimap delay keeps counting
            // while a popup has input.
            if (LoadingMapTimer > 0f)
                LoadingMapTimer -= DetourBase.DeltaT;
            if (!idle)
            {
                
                DetourBase.Gm.IfExpectedMusicPlay("menu","splash");

                if (DetourBase.Gm.MouseMoved)
                    IgnoreMouse = false;

                // Mouse input is read only with a mouse and after it has moved since the last
                // keyboard or pad selection.
                if (Detour.UseMouse && !IgnoreMouse)
                {
                    // A cursor off all four rows hands focus back to the left menu.
                    if (!PlayerOneItem.IsMouseHover && !PlayerTwoItem.IsMouseHover && !PlayerThreeItem.IsMouseHover && !PlayerFourItem.IsMouseHover)
                    {
                        OnPlayersItems = false;
                    }

                    // Row one is highlighted on hover in any state, and only its click waits for
                    // no countdown and not ready; rows two to four need those conditions for the
                    // highlight too.
                    if (PlayerOneItem.IsMouseHover)
                    {
                        HoverMouseOverPlayer(0);
                        if (DetourBase.Gm.IsMouseLeftClicked() && IsNotCountingDown && !IsReady)
                        {
                            DetourBase.Gm.PlayMenuClick();
                            PlayerSlotOptions.Singleton.Popup(DetourBase.Gm.ALocalGamer, this);
                            return; // don't allow player to press start as they chose player
                        }
                    }
                    else if (PlayerTwoItem.IsMouseHover && IsNotCountingDown && !IsReady)
                    {
                        HoverMouseOverPlayer(1);                        
                        if (DetourBase.Gm.IsMouseLeftClicked())
                        {
                            DetourBase.Gm.PlayMenuClick();
                            PlayerSlotOptions.Singleton.Popup(DetourBase.Gm.ALocalGamer, this);
                            return; // don't allow player to press start as they chose player
                        }
                    }
                    else if (PlayerThreeItem.IsMouseHover && IsNotCountingDown && !IsReady)
                    {
                        HoverMouseOverPlayer(2);
                        if (DetourBase.Gm.IsMouseLeftClicked())
                        {
                            DetourBase.Gm.PlayMenuClick();
                            PlayerSlotOptions.Singleton.Popup(DetourBase.Gm.ALocalGamer, this);
                            return; // don't allow player to press start as they chose player
                        }
                    }
                    else if (PlayerFourItem.IsMouseHover && IsNotCountingDown && !IsReady)
                    {
                        HoverMouseOverPlayer(3);
                        if (DetourBase.Gm.IsMouseLeftClicked())
                        {
                            DetourBase.Gm.PlayMenuClick();
                            PlayerSlotOptions.Singleton.Popup(DetourBase.Gm.ALocalGamer, this);
                            return; // don't allow player to press start as they chose player
                        }
                    }
                    else if (ChooseThemeItem.IsMouseHover && IsNotCountingDown && DetourBase.Gm.IsMouseLeftClicked() && !IsReady)
                    {
                        DetourBase.Gm.PlayMenuClick();
                        ChoosePlayerTheme.Singelton.Popup(DetourBase.Gm.ALocalGamer, this);
                    }
                }

                // Only the leader box shows the mouse Start button; other boxes cannot start the
                // game.
                StartButton.IsVisible = DetourBase.Gm.IsLeaderBox;

                DetourBase.Gm.UpdateAnnouncementPositionAndFades();
                UpdateLeaderStatusIfArrivedOrLeft();
                ResetupMenuItems();
                UpdatePeriodicPlayerConfigs();
                UpdateTooltipIf();

                
                // Survival compete, survival endless and turret defense count as PvE here.
                bool isPvE = (DetourBase.Gm.GameType == GameTypeType.SurvivalCompete || DetourBase.Gm.GameType == GameTypeType.SurvivalEndless || DetourBase.Gm.GameType == GameTypeType.TurretDefense);

                // PvE shows players 1 to 4; otherwise 2 to the number of factories the scenario
                // defines, so 3 factories show a range of 2 to 3 and exactly 2 show a single count
                // of 2.
                int pl = isPvE ? 1 : 2;
                int pldbs = isPvE ? 4 : DetourBase.Sc.GetDefinedFactoriesCount();

                if (pldbs == 2)
                    MapPlayerCountComponent.SetLabelLitteral(string.Format(Resources.lobby_map_player_count_single, pl));
                else
                    MapPlayerCountComponent.SetLabelLitteral(string.Format(Resources.lobby_map_player_counts_range, pl, pldbs));
                
                // Map size and name are written only outside PvE; in PvE the labels keep their
                // previous text.
                if (!isPvE)
                {
                    MapSizeComponent.SetLabelLitteral(string.Format(Resources.lobby_map_size, DetourBase.Sc.WidthInTiles, DetourBase.Sc.HeightInTiles));
                    MapNameComponent.SetLabelLitteral(DetourBase.Sc.Name);
                }

                // Free-for-all text is the default, so any type not listed below also shows it.
                string tempGameTypeStr = Resources.game_freeforall_on;
                if (DetourBase.Gm.GameType == GameTypeType.Conglomerate)
                    tempGameTypeStr = Resources.game_team_on;
                else if (DetourBase.Gm.GameType == GameTypeType.Merge)
                    tempGameTypeStr = Resources.game_merger_on;
                else if (DetourBase.Gm.GameType == GameTypeType.SurvivalCompete)
                    tempGameTypeStr = Resources.game_type_survival_compete;
                else if (DetourBase.Gm.GameType == GameTypeType.SurvivalEndless)
                    tempGameTypeStr = Resources.game_type_survival_endless;
                else if (DetourBase.Gm.GameType == GameTypeType.TurretDefense)
                    tempGameTypeStr = Resources.game_type_turret_defense;
                MapTypeComponent.SetLabelLitteral(tempGameTypeStr);

                // The game type icon is scaled to 64 by 64 whatever its texture size.
                MapTypeIconComponent.TheTexture = DetourBase.Gm.GetGameTypeTexture();
                MapTypeIconComponent.Width = 64; MapTypeIconComponent.Height = 64;

                if (DetourBase.Sc.IsMelterixMap)
                    MapIsMelterixComponent.SetTexture("GUI\\default_map", true); // just signify that its melterix
                else
                    MapIsMelterixComponent.TheTexture = null;
                

                MapWeatherComponent.SetTexture(Weather.Icon, true); // select correct weather icon

                // Without a session or its local gamers the lobby cannot work, so the screen
                // returns to the main menu.
                if (DetourBase.Gm.TheNetworkSession == null || DetourBase.Gm.TheNetworkSession.GetLocalGamers() == null)
                {
                    SwitchTo(MainMenu.Singelton, ReasonType.None, DetourBase.Gm.ALocalGamer);
                    return;
                }

                // Each local gamer's input is handled in turn; a continue after one action ends
                // that gamer's handling for this frame.
                foreach (IGamer gamer in DetourBase.Gm.TheNetworkSession.GetLocalGamers())
                {
                    Player p = gamer.Tag as Player;
                    // Ready can be toggled only by a player with a color, and it works even during
                    // a countdown or while another menu has focus.
                    if (!DetourBase.Gm.ALocalGamer.ShowPostGameStats && p.PositionColor != Player.PlayerColor.None && p.IsPressed(KeyBinding.BindingCode.Ready))
                    {
                        gamer.IsReady = !gamer.IsReady;
                        DetourBase.Gm.PlayMenuClick();
                    }
                    else if (IsNotCountingDown && DetourBase.Gm.CurrentScreen == this)
                    {
                        if (!DetourBase.Gm.ALocalGamer.ShowPostGameStats && !IsReady) // menus & player are accessible
                        {
                            // MetaMenuNext moves focus to the player rows, keeping the left list's
                            // focus item in ActiveItemKeeper.
                            if (p.IsPressed(KeyBinding.BindingCode.MetaMenuNext)) // changing the a button menu
                            {
                                OnPlayersItems = true;
                                MainMenuButtonsList.ClearFocus();
                                ActiveItemKeeper = GetFocusItem();
                                DetourBase.Gm.PlayMenuClick();
                                IgnoreMouse=true; // temporarily ignore mouse so arrow keys work
                                continue;
                            }
                            if (p.IsPressed(KeyBinding.BindingCode.MetaMenuPrev))
                            {
                                OnPlayersItems = false;
                                MainMenuButtonsList.ClearFocus();
                                MainMenuButtonsList.EnsureFocus();
                                DetourBase.Gm.PlayMenuClick();
                                IgnoreMouse = true; // temporarily ignore mouse so arrow keys work
                                continue;
                            }
                            // Row selection wraps around: from row 3, MenuNext goes to 0, and from
                            // row 0, MenuPrev goes to 3.
                            if (OnPlayersItems && p.IsPressed(KeyBinding.BindingCode.MenuNext))
                            {
                                SelectedPlayerIndex += 1;
                                DetourBase.Gm.PlayMenuClick();
                                if (SelectedPlayerIndex >= 4)
                                    SelectedPlayerIndex = 0;
                                IgnoreMouse = true; // temporarily ignore mouse so arrow keys work
                                continue;
                            }
                            if (OnPlayersItems && p.IsPressed(KeyBinding.BindingCode.MenuPrev))
                            {
                                SelectedPlayerIndex -= 1;
                                DetourBase.Gm.PlayMenuClick();
                                if (SelectedPlayerIndex < 0)
                                    SelectedPlayerIndex = 3;
                                IgnoreMouse = true; // temporarily ignore mouse so arrow keys work
                                continue;
                            }
                            
                            // MenuAction on a player row opens the slot options for that row.
                            if (OnPlayersItems && p.IsPressed(KeyBinding.BindingCode.MenuAction))
                            {
                                DetourBase.Gm.PlayMenuClick();
                                PlayerSlotOptions.Singleton.Popup(p, this);
                                return; // don't allow player to press start as they chose player
                            }


                            // Escape from the lobby goes straight to the main menu; the
                            // confirmation belongs to OnLeave, which handles the None reason.
                            if (p.IsPressed(KeyBinding.BindingCode.Escape) && !IsReady)
                            {
                                DetourBase.Gm.PlayMenuClick();
                                SwitchTo(MainMenu.Singelton, ReasonType.None, p);
                                return;
                            }
                            else if (p.Stats.IsValid && p.IsPressed(KeyBinding.BindingCode.PostGameStats))
                            {
                                DetourBase.Gm.PlayMenuClick();
                                DetourBase.Gm.ALocalGamer.ShowPostGameStats = true;
                                ScreenBase.Back.Visible = ScreenBase.RightBumper.Visible =  ScreenBase.LeftTrigger.Visible =
                                    ScreenBase.Start.Visible = ScreenBase.X.Visible = ScreenBase.A.Visible = ScreenBase.Y.Visible = false;
                                return;
                            }
                        }
                        else if (DetourBase.Gm.ALocalGamer.IsPressed(KeyBinding.BindingCode.Escape) && !IsReady) // they are showing stats
                        {
                            ScreenBase.Back.Visible = ScreenBase.RightBumper.Visible = ScreenBase.LeftTrigger.Visible =
                                ScreenBase.Start.Visible = ScreenBase.X.Visible = ScreenBase.A.Visible = ScreenBase.Y.Visible = ScreenBase.B.Visible = true;
                            ScreenBase.RightBumper.Visible = ScreenBase.LeftTrigger.Visible = ScreenBase.LeftTrigger.Visible = ScreenBase.Start.Visible =
                            DetourBase.Gm.ALocalGamer.ShowPostGameStats = false;
                        }
                        else if (DetourBase.Gm.ALocalGamer.IsPressedMenuNextOrMetaNext())
                        {
                            DetourBase.Gm.ALocalGamer.PostGameCategory -= 1;
                            if (DetourBase.Gm.ALocalGamer.PostGameCategory < 0)
                                DetourBase.Gm.ALocalGamer.PostGameCategory = Player.PostGameCategoryType.Carnage;
                        }
                        else if (DetourBase.Gm.ALocalGamer.IsPressedMenuPrevOrMetaPrev())
                        {
                            DetourBase.Gm.ALocalGamer.PostGameCategory = (Player.PostGameCategoryType)(((int)DetourBase.Gm.ALocalGamer.PostGameCategory + 1) % 3);
                        }
                    }
                }



                // Color buttons, countdown and ready statuses are updated only while the stats
                // panel is closed.
                if (!DetourBase.Gm.ALocalGamer.ShowPostGameStats)
                {
                  CheckForPlayerColorChangeButton();

                  UpdateTimeTillStartIf();

                  UpdatePlayerLobbyStatuses();
                }

                // Leader upkeep runs on every non-idle frame, stats or not.
                EnsurePartyLeader();
            }
            // The base update drives the left list, so the list freezes during a countdown, while
            // stats show, or while the local gamer is ready.
            if (IsNotCountingDown && !DetourBase.Gm.ALocalGamer.ShowPostGameStats && !IsReady)
            {
                UpdateLeftMenuActiveStatus();

                base.Update(idle);
            }
            #endregion

            #region Copy changed config to buttons
            // Hint labels are changed only while this screen is current, so a popup on top keeps
            // its own hints.
            if (DetourBase.Gm.CurrentScreen == this)
            {
                SetButtonLabels();
            }
            #endregion

            #region layout for control
            Layout();
            #endregion
        }
        /// <summary>
        /// While the player rows have focus, the tooltip follows the selected row. The row is
        /// looked up by its index in DetourBase.Gm.Players, not by lobby order: an AI there shows
        /// the player card tooltip, a human or an empty index the empty-card tooltip.
        /// </summary>
        private void UpdateTooltipIf()
        {
            if (OnPlayersItems)
            {
                for (int i = 0; i < 4; i++)
                {
                    if (i == SelectedPlayerIndex)
                    {
                        Player p = null;
                        if (DetourBase.Gm.Players.Count > i)
                        {
                            p = DetourBase.Gm.Players[i];
                        }
                        if (p != null)
                        {
                            if (p.IsAI)
                            {
                                TooltipTextBlock.Text = Resources.select_playercard_tooltip;
                            }
                            else
                            {
                                TooltipTextBlock.Text = Resources.select_playercardempty_tooltip;
                            }
                        }
                        else
                        {
                            TooltipTextBlock.Text = Resources.select_playercardempty_tooltip;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Opens the color popup for the local gamer, in team mode for every type except
        /// free-for-all.
        /// </summary>
        private void ShowGameTypePopup(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            DetourBase.Gm.PlayMenuClick();
            ChoosePlayerColor.Singelton.Popup(DetourBase.Gm.ALocalGamer, this, DetourBase.Gm.GameType != GameTypeType.FreeForAll, false);
        }

        /// <summary>
        /// Flips the ready state of the first local gamer of the session.
        /// </summary>
        private static void ToggleReady(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            DetourBase.Gm.TheNetworkSession.GetLocalGamers()[0].IsReady = !DetourBase.Gm.TheNetworkSession.GetLocalGamers()[0].IsReady;
            DetourBase.Gm.PlayMenuClick();
        }

        /// <summary>
        /// Plays the click and moves the selection only when the hovered row differs or focus was
        /// on the left menu, so a resting cursor does not click every frame.
        /// </summary>
        private void HoverMouseOverPlayer(int n)
        {
            if (SelectedPlayerIndex != n || !OnPlayersItems)
            {
                DetourBase.Gm.PlayMenuClick();
                SelectedPlayerIndex = n;
                OnPlayersItems = true;
            }
        }

        /// <summary>
        /// Both countdown properties compare with the -999 sentinel only.
        /// </summary>
        private bool IsNotCountingDown
        {
            get { return TimeTillStart == -999; }
        }

        private bool IsCountingDown
        {
            get { return TimeTillStart != -999; }
        }

        private void UpdateLeftMenuActiveStatus()
        {
        }

        /// <summary>
        /// Re-checks the party leader after someone joins or leaves, but only while ElapsedTime is
        /// at most 10. If there is not exactly one leader, all flags are cleared and the first
        /// non-AI player in DetourBase.Gm.Players is elected and broadcast. Two leaders or none
        /// both lead to a new election.
        /// </summary>
        private void UpdateLeaderStatusIfArrivedOrLeft()
        {
            if (ElapsedTime > 10f) return;
            {
                if (PlayerArrivedOrLeft)
                {
                    PlayerArrivedOrLeft = false;
                    int leaderCount = 0;
                    for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
                    {
                        if (DetourBase.Gm.Players[i].IsPartyLeader)
                            leaderCount++;
                    }
                    if (leaderCount != 1)
                    {
                        for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
                        {
                            DetourBase.Gm.Players[i].IsPartyLeader = false;
                        }
                        // Elect new leader
                        for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
                        {
                            if (!DetourBase.Gm.Players[i].IsAI)
                            {
                                // Every box elects the same player; only a box whose own player is
                                // leader may broadcast it.
                                DetourBase.Gm.Players[i].IsPartyLeader = true;
                                Ic.Communicators[(int)PartyLeaderChange.Id].Broadcast(DetourBase.Gm.Players[i]);
                                break;
                            }
                        }
                    }
                    // The menu is rebuilt and the Steam "players" entry refreshed for each arrival
                    // or departure, e.g. "3 / 4".
                    SetupMenuItems();
                    SteamLinkHook.SteamLink_Matchmaking_SetLobbyData(SteamLinkHook.SteamLobbyID, "players", DetourBase.Gm.Players.Count.ToString() + " / " + MaxPlayers);
                }
            }
        }

        /// <summary>
        /// Host-side upkeep of a single leader: with zero or several leaders, all flags are cleared
        /// and the first local human becomes leader and is broadcast. With no local human, no one
        /// is elected.
        /// </summary>
        public void EnsurePartyLeader()
        {
            if (DetourBase.Gm.TheNetworkSession.IsHost)
            {
                int leaderCount = 0;
                for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
                {
                    if (DetourBase.Gm.Players[i].IsPartyLeader)
                        leaderCount++;
                }
                if (leaderCount != 1)
                {
                    for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
                    {
                        DetourBase.Gm.Players[i].IsPartyLeader = false;
                    }
                    // Elect new leader

                    for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
                    {
                        if (!DetourBase.Gm.Players[i].IsAI && DetourBase.Gm.Players[i].IsLocal)
                        {
                            DetourBase.Gm.Players[i].IsPartyLeader = true;
                            Ic.Communicators[(int)PartyLeaderChange.Id].Broadcast(DetourBase.Gm.Players[i]);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The host re-sends all positions about once per second of total game time: last sent at
        /// 10.0, the next goes out at the first frame after 11.0.
        /// </summary>
        private void UpdatePeriodicPlayerConfigs()
        {
            if(DetourBase.Gm.IsNetworkSessionActive && DetourBase.Gm.TheNetworkSession.IsHost)
                if (lastPlayerPosBroadcastTime < Detour.Gt.TotalGameTime.TotalSeconds - 1)
                {
                    lastPlayerPosBroadcastTime = (float)Detour.Gt.TotalGameTime.TotalSeconds;
                    BroadcastAllPlayerPositions();
                }
        }

        /// <summary>
        /// With everyone ready and no board warning, a Start press by a local party leader begins
        /// the start, but only before any countdown and after LoadingMapTimer has run out.
        /// Otherwise any running countdown is cancelled by resetting the timer to -999.
        /// </summary>
        private void UpdatePlayerLobbyStatuses()
        {
            // The start button is ok even if the local player isn't ready.
            if (DetourBase.Gm.TheNetworkSession.IsEveryoneReady && GetBoardSetupWarning() == null)
            {
                ScreenBase.Start.Dimmed = true;
                ScreenBase.Start.Pulse = false;
                for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
                {
                    Player p = DetourBase.Gm.Players[i];
                    if (p.IsLocal && p.IsPressed(KeyBinding.BindingCode.Start) && p.IsPartyLeader && IsNotCountingDown && LoadingMapTimer <= 0f)
                    {
                        StartWasPressed(null, p, null);
                    }
                }
            }
            else
            {
                ScreenBase.Start.Dimmed = true;
                ScreenBase.Start.Pulse = false;
                TimeTillStart = -999;
            }
        }

        /// <summary>
        /// Still refuses unless AllReady holds, with the announcement for missing enemies. On
        /// success every player's coins are set to the scenario's start credits, positions are
        /// sent, and LobbyStartStatusChange is broadcast with true.
        /// </summary>
        private void StartWasPressed(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            if (!AllReady())
            {
                if (AllReadyReason == 2)
                    DetourBase.Gm.AnnounceRaw(Resources.lobby_no_enemies, false);
                DetourBase.Gm.PlayMenuError();
                return;
            }
            DetourBase.Gm.PlayMenuClick();
            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
                DetourBase.Gm.Players[i].Coins = DetourBase.Sc.StartCredits;
            }

            BroadcastAllPlayerPositions();

            Ic.Communicators[(int)LobbyStartStatusChange.Id].Broadcast(p, true);
        }        
        
        /// <summary>
        /// Counts the timer down by DeltaT. From 3.999 a low beep sounds each time its whole part
        /// changes below 3.9, at 3 and 2. Within the last second the high beep plays instead. At
        /// zero or below the host switches to the game; other boxes stay here.
        /// </summary>
        private void UpdateTimeTillStartIf()
        {
            if (TimeTillStart > 0f)
            {
                
                ScreenBase.Start.Dimmed = true;
                ScreenBase.Start.Pulse = false;
                TimeTillStart -= DetourBase.DeltaT;
                if (TimeTillStart <= 0f)
                {
                    DetourBase.Sc.TotalScenarioSeconds = 0;
                    if (DetourBase.Gm.TheNetworkSession.IsHost)
                    {
                        SwitchTo(GameWrapperClient.Singelton, ReasonType.GameStart, DetourBase.Gm.ALocalGamer);
                    }
                }
                else if (TimeTillStart <= 1f && (TimeTillStart > 0f))
                {
                    DetourBase.Gm.PlayGlobalSfx("menu_countdownhigh");
                }
                else if ((int)TimeTillStart != LastTimeTillStart && TimeTillStart < 3.9f)
                {
                    DetourBase.Gm.PlayGlobalSfx("menu_countdownlow");
                    LastTimeTillStart = (int)TimeTillStart;
                }
            }
        }

        /// <summary>
        /// During a countdown, in turret defense or while ready, the color button is off. Otherwise
        /// it is on, and any local human pressing ChooseColor opens the color popup. The theme
        /// button follows the achievement and theme rule either way.
        /// </summary>
        private void CheckForPlayerColorChangeButton()
        {
            if (IsCountingDown || DetourBase.Gm.IsTurretDefense || IsReady)
            {
                ChooseColorItem.Active = false;
                ChooseThemeItem.Active = AchievementMgr.Enabled && DetourBase.Gm.ALocalGamer.EnabledThemesBits != 0;
            }
            else
            {
                ChooseColorItem.Active = true;
                ChooseThemeItem.Active = AchievementMgr.Enabled && DetourBase.Gm.ALocalGamer.EnabledThemesBits != 0;
                for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
                {
                    Player p = DetourBase.Gm.Players[i];
                    if (p.IsLocal && !p.IsAI && p.IsPressed(KeyBinding.BindingCode.ChooseColor))
                    {
                        DetourBase.Gm.PlayMenuClick();
                        ChoosePlayerColor.Singelton.Popup(p, this, (DetourBase.Gm.GameType != GameTypeType.FreeForAll), false);
                    }
                }
            }
        }

        

        /// <summary>
        /// Only the host sends positions, and not while the color popup is the current screen or a
        /// start is under way.
        /// </summary>
        public void BroadcastAllPlayerPositions()
        {
            if (DetourBase.Gm.TheNetworkSession.IsHost && DetourBase.Gm.CurrentScreen != ChoosePlayerColor.Singelton && !IsStartingGame)
            {
                AssignPlayerPositionsIf();
                SortPlayerPositions();
                
                Ic.Communicators[(int)LobbyPosition.Id].Broadcast(null);
            }            
        }

        private void AssignPlayerPositionsIf()
        {
            foreach (Player p in DetourBase.Gm.Players)
            {
                p.AssignPositionAndTeamAndColorIf(false); // Don't evoke unIntentional update packets here.
            }
        }

        private void SortPlayerPositions()
        {
            if (DetourBase.Gm.GameType == GameTypeType.FreeForAll)
                return;
        }

		/// <summary>
		/// Draws the base screen and then the lobby overlay; nothing beyond the base is drawn if
		/// VerifySignedIn reports true or no network session is active.
		/// </summary>
		public override void Draw(bool idle)
		{

			Layout();
			base.Draw(idle);

			if (VerifySignedIn()) return;
            if (!DetourBase.Gm.IsNetworkSessionActive)
            {
                return;
            }

            if (!DetourBase.Gm.ScreenshotFlag)
            {
                UpdateChatLines();
                DetourBase.Gm.BeginDrawDefault("after_announcements");
            }

            // Pulses between 0.2 and 1.0 (0.6 ± 0.4) and is used as the alpha of hint and warning
            // text.
            float flashF = .6f + .4f * (float)Math.Sin((Detour.FlashMultiplier * (Detour.Gt.TotalGameTime.TotalSeconds - ScreenComponent.blinkTimerBase)));

            float flashD = 1f;

            // The Xbox choice hints blink only while at least one player has no color yet;
            // otherwise they stay fully opaque.
            foreach (Player p in DetourBase.Gm.Players)
            {
                if (p.PositionColor == Player.PlayerColor.None)
                {

                    flashD = flashF;
                }
            }

			DrawLobbyPlayers();

            DrawCountownStatus(flashF);
            WarnLobbyInvalidIf(flashF);

            // PvE modes show the game type picture instead of a minimap.
            if (DetourBase.Gm.GameType == GameTypeType.SurvivalCompete || DetourBase.Gm.GameType == GameTypeType.SurvivalEndless
                || DetourBase.Gm.GameType == GameTypeType.TurretDefense)
            {
                DrawMinimapSurrogate();
            }
            else if (LoadingMapTimer <= 0f && HasRecievedMapFromHost)
            {
                DrawMinimap();
            }
            else
            {

                // The loading text is drawn twice, black and then white one pixel lower right,
                // giving a shadowed label.
                DetourBase.Sd.DrawString(Dc, DetourBase.Gm.Font24Bold, Properties.Resources.loading_map,
                    new Vector2(MinimapArea.AbsoluteX + 110, MinimapArea.AbsoluteY + 200), Color.Black);
                DetourBase.Sd.DrawString(Dc, DetourBase.Gm.Font24Bold, Properties.Resources.loading_map,
                    new Vector2(MinimapArea.AbsoluteX + 110 + 1, MinimapArea.AbsoluteY + 200 + 1), Color.White);
            }

            if (Detour.IsXBox)
            {
                string d = XResource("color_choose_LB", "pc_color_choose_LB");
                if (DetourBase.Gm.IsTeam)
                {
                    d = XResource("team_choose_LB", "pc_team_choose_LB");
                }
                // Each hint is drawn four times in black at diagonal one-pixel offsets and then in
                // white, giving an outline.
                int xco=0, yco=0;
                if (DetourBase.Gm.IsTeam || DetourBase.Gm.GameType == GameTypeType.FreeForAll)
                {
                    xco = PlayerOneItem.AbsoluteX + 26 + Xoffset;
                    yco = PlayerOneItem.AbsoluteY - 40;
                    DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font18, xco + 1, yco + 1, new Color(0f, 0f, 0f, flashD), d, new object[0]);
                    DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font18, xco - 1, yco - 1, new Color(0f, 0f, 0f, flashD), d, new object[0]);
                    DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font18, xco - 1, yco + 1, new Color(0f, 0f, 0f, flashD), d, new object[0]);
                    DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font18, xco + 1, yco - 1, new Color(0f, 0f, 0f, flashD), d, new object[0]);
                    DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font18, xco, yco, new Color(1f, 1f, 1f, flashD), d, new object[0]);
                }

                d = Resources.theme_choose_RB;
                // The theme hint is right-aligned so that it ends 448 pixels right of row one's
                // left edge plus Xoffset.
                int wid = (int)Detour.MeasureStringSafe(DetourBase.Gm.Font18, d).X;
                xco = PlayerOneItem.AbsoluteX + 448 + Xoffset - wid;
                yco = PlayerOneItem.AbsoluteY - 40;

                if (!DetourBase.Gm.IsTurretDefense)
                {
                    DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font18, xco + 1, yco + 1, new Color(0f, 0f, 0f, flashD), d, new object[0]);
                    DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font18, xco - 1, yco - 1, new Color(0f, 0f, 0f, flashD), d, new object[0]);
                    DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font18, xco - 1, yco + 1, new Color(0f, 0f, 0f, flashD), d, new object[0]);
                    DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font18, xco + 1, yco - 1, new Color(0f, 0f, 0f, flashD), d, new object[0]);
                    DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font18, xco, yco, new Color(1f, 1f, 1f, flashD), d, new object[0]);
                }
            }
            if (DetourBase.Gm.CurrentScreen is LobbyBase && DetourBase.Gm.ALocalGamer.ShowPostGameStats)
            {
                DetourBase.Gm.ALocalGamer.DrawPostGameHUD();
            }
		}
		/// <summary>
		/// Copies the newest DriftingText entries into the labels, newest first: with entries a, b,
		/// c, label 0 shows c, 1 shows b, 2 shows a, and the rest are blanked. At most ChatMax
		/// lines are shown.
		/// </summary>
		private void UpdateChatLines()
		{
			int i = 0;
			for (i = 0; i < DetourBase.Gm.DriftingText.Count && i < Chat.Length; i++)
			{
				Chat[i].SetLabelLitteral(DetourBase.Gm.DriftingText[DetourBase.Gm.DriftingText.Count - 1 - i].TheText);
			}
			
			for (; i < Chat.Length; i++)
			{
				Chat[i].SetLabelLitteral("");
			}
		}
		/// <summary>
		/// The game type picture is drawn at a fixed screen position, offset only by Xoffset.
		/// </summary>
		private void DrawMinimapSurrogate()
		{
			DetourBase.Sd.Draw(DetourBase.Gm.DrawContext, DetourBase.Gm.GetGameTypeTexture(), new Vector2(480+Xoffset+70, 515), Color.White);
		}
		/// <summary>
		/// The minimap is drawn for a local network player, 100 and 120 pixels into MinimapArea,
		/// after that player's target side is validated.
		/// </summary>
		private void DrawMinimap()
		{
			Player p = DetourBase.Gm.FindALocalNetworkPlayer();
            p.ValidatePlayerTargetSide();
			DetourBase.Sc.DrawMinimap(MinimapArea.AbsoluteX + 100, MinimapArea.AbsoluteY + 120, p, false);
		}
        /// <summary>
        /// The warning uses the same shadow: black one pixel lower right, then yellow, both with
        /// the pulsing alpha.
        /// </summary>
        private void WarnLobbyInvalidIf(float rf)
        {
            string s = GetBoardSetupWarning();
            if (s != null)
            {
                DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font24, 670 + Xoffset - 80 + 1, 305 + 1, new Color(0f, 0f, 0f, rf), s, new object[0]);
                DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font24, 670 + Xoffset - 80, 305, new Color(1f, 1f, 0f, rf), s, new object[0]);
            }
        }
        /// <summary>
        /// Returns the first rule the board breaks, or null. The checks, in order: more than one
        /// player in PvE, more players than factories outside segment mode, any AI in PvE, and in
        /// Merge an AI sharing a team with another player. UpdatePlayerLobbyStatuses blocks the
        /// start while it is not null.
        /// </summary>
        private string GetBoardSetupWarning()
        {
            if(DetourBase.Gm.IsTurretDefense || DetourBase.Gm.IsSurvival)
            {
                if(DetourBase.Gm.Players.Count>1)
                    return Resources.lobby_too_many_players;
            }
            if (!DetourBase.Sc.IsSegmentMode && DetourBase.Sc.GetDefinedFactoriesCount() < DetourBase.Gm.Players.Count)
            {
                return Resources.lobby_too_many_players;
            }

            if (DetourBase.Gm.AICount > 0)
            {
                if (DetourBase.Gm.IsTurretDefense || DetourBase.Gm.IsSurvival)
                    return Resources.lobby_ai_not_allowed;
            }

            // In Merge an AI may not share its team with anyone: an AI on TeamOne next to a human
            // on TeamOne gives lobby_merger_ai_rule.
            if (DetourBase.Gm.GameType == GameTypeType.Merge)
            {
                for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
                {
                    Player partner = DetourBase.Gm.Players[i];
                    if (!partner.IsAI)
                        continue;
                    for (int j = 0; j < DetourBase.Gm.Players.Count; j++)
                    {
                        if (j == i)
                            continue;
                        Player ownTeam = DetourBase.Gm.Players[j];
                        if (ownTeam.PlayerTeam == partner.PlayerTeam)
                            return Resources.lobby_merger_ai_rule;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// When all are ready and the board has enough factories, the host sees the start prompt
        /// until a countdown begins, and then every box sees the seconds left as an integer (3.5
        /// shows 3). Otherwise keyboard users see the ready hint.
        /// </summary>
        private void DrawCountownStatus(float rf)
        {
            Vector2 vec = new Vector2(LobbyTitleComponent.AbsoluteX + 230, LobbyTitleComponent.AbsoluteY + 70);

            if (AllReady() && (DetourBase.Sc.IsSegmentMode || DetourBase.Sc.GetDefinedFactoriesCount() >= DetourBase.Gm.Players.Count))
            {

                if (TimeTillStart == -999 && DetourBase.Gm.TheNetworkSession.IsHost)
                {
                    string st = Resources.press_start_to_begin;
                    if(Detour.UseKeyboard)
                    { st = Resources.pc_press_start_to_begin; }
                    DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.DrawContext, DetourBase.Gm.Font18, vec, new Color(1, 1, 1, rf), st, new object[0]);
                }
                else if (TimeTillStart != -999)
                {
                    string st = string.Format(Resources.lobby_countdown, (int)TimeTillStart);
                    if (Detour.UseKeyboard)
                    { st = string.Format(Resources.pc_lobbycountdown, (int)TimeTillStart); }
                    DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.DrawContext, DetourBase.Gm.Font24, vec, Color.White, st, new object[0]);
                }
            }
            else
            {
                if (Detour.UseKeyboard)
                {
                    string ct = Resources.pc_lobby_q_to_ready;
                    DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.DrawContext, DetourBase.Gm.Font18, vec, new Color(1, 1, 1, rf), ct, new object[0]);
                }
            }
        }

        /// <summary>
        /// Maps a row to a player in the order the rows are drawn: the party leader is row 0, then
        /// the other players in list order. With players A, B (leader), C, row 1 is A and row 2 is
        /// C. Without a leader, row 0 is the first player, and a row past the end gives null.
        /// </summary>
        public Player FindNthLobbyPlayer(int n)
        {
            foreach (Player p in Detour.Gm.Players)
            {
                if (p.IsPartyLeader)
                {
                    if (n == 0)
                    {
                        return p;
                    }
                    n--;
                    break;
                }
            }
            foreach (Player p in Detour.Gm.Players)
            {
                if (!p.IsPartyLeader)
                {
                    if (n == 0)
                    {
                        return p;
                    }
                    n--;
                }
            }
            return null;
        }

		/// <summary>
		/// Draws the leader in row 0, then every other player in list order, choosing the AI or
		/// human drawer, then fills the rows up to 4 with empty signs. The selected highlight
		/// follows SelectedPlayerIndex only while the player rows have focus.
		/// </summary>
		public void DrawLobbyPlayers()
		{
            int n = 0;

			n = 0;
			int lX = PlayerOneItem.AbsoluteX;
			// draw leader first
			foreach (Player p in Detour.Gm.Players)
			{
				int lY = PlayerOneItem.AbsoluteY;
				if (p.IsPartyLeader)
				{
					DrawSingleLobbyPlayer(p, new Point(lX, lY), OnPlayersItems && n == SelectedPlayerIndex, Xoffset, false);
					n++;
					break;
				}
			}
			// draw the others
			foreach (Player p in Detour.Gm.Players)
			{
				int lY = PlayerOneItem.AbsoluteY + n * playerVertSpace;
				if (!p.IsPartyLeader)
				{
					if (p.IsAI)
					{
						DrawAILobbyPlayer(p, new Point(lX, lY), OnPlayersItems && n == SelectedPlayerIndex, Xoffset, false);
					}
					else
					{
						DrawSingleLobbyPlayer(p, new Point(lX, lY), OnPlayersItems && n == SelectedPlayerIndex, Xoffset, false);
					}
					n++;
				}
			}
			// draw empty
			for (; n < 4; n++)
			{
				int lY = PlayerOneItem.AbsoluteY + n * playerVertSpace;
				DrawEmptyLobbyPlayer(new Point(lX, lY), OnPlayersItems && n == SelectedPlayerIndex, n, Xoffset, false);
			}
		}
        /// <summary>
        /// Draws an AI row: the sign in its color, or blinking while selected, the computer icon,
        /// the gamertag, and either the difficulty (free-for-all) or the team name.
        /// </summary>
        public static void DrawAILobbyPlayer(Player p, Point pt, bool drawSelectedFlag, int Xoffset, bool isScoreboard)
        {
            if (drawSelectedFlag)
            {

                // The sign is scaled by 1.1 and shifted left and up by half the growth, so it
                // grows around its center: a 560-pixel-wide sign grows 56 pixels and moves 28
                // left.
                DetourBase.Sd.Draw(DetourBase.Gm.DrawContext, PlayerSignTexture,
                                    new Vector2(pt.X - PlayerSignTexture.Width * (1.1f - 1f) / 2, pt.Y - PlayerSignTexture.Height * (1.1f - 1f) / 2),
                                    new Rectangle(0,0,PlayerSignTexture.Width,PlayerSignTexture.Height),
                                    ((IsReady) ? Color.Lerp(p.PositionColorColor,VeryDarkGray,0.5f)
                                         : ScreenComponent.AddInBlinking(p.PositionColorColor,(!IsCurrentScreenLobby))),
                                    0f,
                                    Vector2.Zero,
                                    1.1f,
                                    SpriteEffects.None,
                                    0f);
            }
            else
            {
                DetourBase.Sd.Draw(DetourBase.Gm.DrawContext, PlayerSignTexture,
                                    new Vector2(pt.X, pt.Y),
                                    (IsReady) ? Color.Lerp(p.PositionColorColor, VeryDarkGray, 0.5f) : p.PositionColorColor);
            }

            int xi = pt.X + 75;
            int yi = pt.Y + 6;
            Rectangle tempRect = new Rectangle(xi, yi, 64, 64);
            DetourBase.Sd.Draw(DetourBase.Gm.DrawContext,
                                                ComputerGamerIcon,
                                                tempRect,
                                                Color.White);
            DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.DrawContext, DetourBase.Gm.Font22, pt.X + 145, pt.Y + 9, Color.Black, p.GamerTag);
            if (DetourBase.Gm.GameType == GameTypeType.FreeForAll)
            {
                string difficultyText = Resources.spchallenges_easy;
                if (p.AISkillLevel == Player.AIDifficultyFlags.Medium)
                    difficultyText = Resources.spchallenges_medium;
                else if (p.AISkillLevel == Player.AIDifficultyFlags.Hard)
                    difficultyText = Resources.spchallenges_hard;
                DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.DrawContext, DetourBase.Gm.Font18, pt.X + 145, pt.Y + 40, Color.Black, string.Format(Resources.difficulty_label, difficultyText));
            }
            else
            {
                DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.DrawContext, DetourBase.Gm.Font18, pt.X + 145, pt.Y + 40, Color.Black, p.PlayerTeamName);
            }
        }

        /// <summary>
        /// Draws an empty row in gray with a label for its slot status; a Used slot gets no label.
        /// </summary>
        public static void DrawEmptyLobbyPlayer(Point pt, bool drawSelectedFlag, int slotIdx, int Xoffset, bool isScoreboard)
        {
            if (drawSelectedFlag)
            {

                DetourBase.Sd.Draw(DetourBase.Gm.DrawContext, PlayerSignTexture,
                                    new Vector2(pt.X - PlayerSignTexture.Width * (1.1f - 1f) / 2, pt.Y - PlayerSignTexture.Height * (1.1f - 1f) / 2),
                                    new Rectangle(0, 0, PlayerSignTexture.Width, PlayerSignTexture.Height),
                                    ((IsReady) ? VeryDarkGray
                                         : ScreenComponent.AddInBlinking(Color.Gray, (!IsCurrentScreenLobby))),
                                    0f,
                                    Vector2.Zero,
                                    1.1f,
                                    SpriteEffects.None,
                                    0f);
            }
            else
            {
                DetourBase.Sd.Draw(DetourBase.Gm.DrawContext, PlayerSignTexture,
                                    new Vector2(pt.X, pt.Y),
                                    (IsReady) ? VeryDarkGray : Color.Gray);
            }
            if (slotStaus[slotIdx] == SlotStatusType.Open)
            {
                DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font22, pt.X + 145, pt.Y + 9, Color.Black, string.Format(Resources.lobby_player_and_tag, Resources.playerslot_open));
            }
            else if (slotStaus[slotIdx] == SlotStatusType.Closed)
            {
                DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font22, pt.X + 145, pt.Y + 9, Color.Black, string.Format(Resources.lobby_player_and_tag, Resources.playerslot_closed));
            }
            else if (slotStaus[slotIdx] == SlotStatusType.Invite)
            {
                DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font22, pt.X + 145, pt.Y + 9, Color.Black, string.Format(Resources.lobby_player_and_tag, Resources.playerslot_invite));
            }
            else if (slotStaus[slotIdx] == SlotStatusType.Friend)
            {
                DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font22, pt.X + 145, pt.Y + 9, Color.Black, string.Format(Resources.lobby_player_and_tag, Resources.playerslot_friends));
            }
        }

        /// <summary>
        /// Draws a human row: the sign in the player's color (gray while joining), the avatar or
        /// the no-gamer picture, a voice icon, a role icon, the theme, and either the ready icon
        /// or, on a scoreboard, a ping icon. The name and team follow.
        /// </summary>
        public static void DrawSingleLobbyPlayer(Player p, Point pt, bool drawSelectedFlag, int Xoffset, bool isScoreboard)
		{
            IGamer g = p.TheGamer;
            Color selectorColor = p.PositionColorColor;
            if (p.IsJoiningFlag)
            {
                selectorColor = Color.Gray;
            }
			if (drawSelectedFlag)
			{

				DetourBase.Sd.Draw(DetourBase.Gm.DrawContext, PlayerSignTexture,
					new Vector2(pt.X - PlayerSignTexture.Width * (1.1f - 1f) / 2, pt.Y - PlayerSignTexture.Height * (1.1f - 1f) / 2),
					new Rectangle(0, 0, PlayerSignTexture.Width, PlayerSignTexture.Height),
					((IsReady) ? Color.Lerp(selectorColor, VeryDarkGray, 0.5f)
						 : ScreenComponent.AddInBlinking(selectorColor, (!IsCurrentScreenLobby))),
					0f,
					Vector2.Zero,
                    1.1f,
					SpriteEffects.None,
					0f);
			}
			else
			{
				DetourBase.Sd.Draw(DetourBase.Gm.DrawContext, PlayerSignTexture,
					new Vector2(pt.X, pt.Y),
					(IsReady) ? Color.Lerp(selectorColor, VeryDarkGray, 0.5f) : selectorColor);
			}

			int xi = pt.X + 75;
			int yi = pt.Y + 6;
            Rectangle tempRect = new Rectangle(xi, yi, 64, 64);

            if (g == null || (g as SteamGamer).GetAvatarImage() == null)
            {
                // draw alt texture
                DetourBase.Sd.Draw(DetourBase.Gm.DrawContext,
                                                    NoGamerTexture,
                                                    tempRect,
                                                    Color.White);
            }
            else
            {
                DetourBase.Sd.Draw(DetourBase.Gm.DrawContext,
                                                    (g as SteamGamer).GetAvatarImage(),
                                                    tempRect,
                                                    Color.White);
            }


            // Voice icon priority: muted by the local user, then talking, then no microphone, then
            // idle.
            if (g != null)
            {
                if (g.IsMutedByLocalUser)
                {
                    DetourBase.Sd.Draw(DetourBase.Gm.DrawContext,
                                        LobbyMuted,
                                        new Rectangle(pt.X + 450, pt.Y + 30, 32, 32),
                                        Color.White);
                }
                else if (g.IsTalking)
                {
                    // The talking icon's alpha takes a random step of up to ±0.25 each draw and is
                    // clamped to 0.5 to 1: 0.9 plus 0.2 gives 1.1, which is clamped to 1.
                    float flicker = p.flickerValue + (0.5f - (float)Detour.Rand.NextDouble()) * 0.5f;
                    if (flicker < 0.5f) flicker = 0.5f;
                    else if (flicker > 1f) flicker = 1f;
                    p.flickerValue = flicker;
                    selectorColor = new Color(1f, 1f, 1f, flicker);
                    DetourBase.Sd.Draw(DetourBase.Gm.DrawContext,
                                        LobbyTalking,
                                        new Rectangle(pt.X + 450, pt.Y + 30, 32, 32),
                                        selectorColor);
                }
                else if (!g.HasVoice)
                {
                    DetourBase.Sd.Draw(DetourBase.Gm.DrawContext,
                                        LobbyNoMic,
                                        new Rectangle(pt.X + 450, pt.Y + 30, 32, 32),
                                        Color.White);
                }
                else
                {
                    DetourBase.Sd.Draw(DetourBase.Gm.DrawContext,
                                        LobbyNotTalking,
                                        new Rectangle(pt.X + 450, pt.Y + 30, 32, 32),
                                        Color.White);
                }
            }

			// Role icon priority: leader crown, then a local icon rotated by controller index,
			// then friend or not friend.
			if (g != null)
			{
				if (p.IsPartyLeader)
				{
					DetourBase.Sd.Draw(DetourBase.Gm.DrawContext,
										LobbyLeaderTexture,
										new Rectangle(pt.X + 485, pt.Y + 6, 64, 64),
										Color.White);
				}
                else if (g.IsLocal)
                {
                    float rotateDeg = Tile.ZERO; //how many degrees to rotate
                    if (p.PlayerControllerIndex == PlayerIndex.Two) rotateDeg = Tile.NINETY;
                    else if (p.PlayerControllerIndex == PlayerIndex.Three) rotateDeg = Tile.TWOSEVENTY;
                    else if (p.PlayerControllerIndex == PlayerIndex.Four) rotateDeg = Tile.ONEEIGHTY;
                    // The rotation origin is the texture center, so the destination is moved by
                    // half the texture size to keep the icon in the same square.
                    DetourBase.Sd.Draw(DetourBase.Gm.DrawContext,
                                        LobbyLocalTexture,
                                        new Rectangle(pt.X + 485 + (LobbyLocalTexture.Width / 2), pt.Y + 6 + (LobbyLocalTexture.Height / 2), 64, 64),
                                        new Rectangle(0, 0, LobbyLocalTexture.Width, LobbyLocalTexture.Height),
                                        Color.White, rotateDeg,
                                        new Vector2(LobbyLocalTexture.Width / 2, LobbyLocalTexture.Height / 2),
                                        SpriteEffects.None, 0f);
                }
				else if (p.IsFriend)
				{
					DetourBase.Sd.Draw(DetourBase.Gm.DrawContext,
										LobbyFriendTexture,
										new Rectangle(pt.X + 485, pt.Y + 6, 64, 64),
										Color.White);
				}
				else
				{
					DetourBase.Sd.Draw(DetourBase.Gm.DrawContext,
										LobbyNotFriendTexture,
										new Rectangle(pt.X + 485, pt.Y + 6, 64, 64),
										Color.White);
				}

                DetourBase.Sd.Draw(DetourBase.Gm.DrawContext,
                                       p.GetThemeTexture,
                                       new Rectangle(pt.X + 585, pt.Y + 6, 64, 64),
                                       Color.White);
                // Ping icons: below 100 ms good, below 200 ms fair, else poor; 150 ms shows fair.
                if (isScoreboard)
                {
                    Rectangle pingRect = new Rectangle(pt.X + 8, pt.Y + 4, 64, 64);
                    double ping = g.RoundtripTimeMs;
                    if (ping < 100)
                    {
                        DetourBase.Sd.Draw(DetourBase.Gm.DrawContext,
                                                        PingGoodTexture,
                                                        pingRect,
                                                        Color.White);
                    }
                    else if (ping < 200)
                    {
                        DetourBase.Sd.Draw(DetourBase.Gm.DrawContext,
                                                        PingFairTexture,
                                                        pingRect,
                                                        Color.White);
                    }
                    else
                    {
                        DetourBase.Sd.Draw(DetourBase.Gm.DrawContext,
                                                        PingPoorTexture,
                                                        pingRect,
                                                        Color.White);
                    }
                }
                else if (g.IsReady)
                {
                    DetourBase.Sd.Draw(DetourBase.Gm.DrawContext,
                                                        ReadyTexture,
                                                        new Rectangle(pt.X + 8, pt.Y + 4, 64, 64),
                                                        Color.White);
                }
                else
                {
                    DetourBase.Sd.Draw(DetourBase.Gm.DrawContext,
                                                        NotReadyTexture,
                                                        new Rectangle(pt.X + 8, pt.Y + 4, 64, 64),
                                                        Color.White);
                }
                DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font22, pt.X + 145, pt.Y + 9, Color.Black, string.Format(Resources.lobby_player_and_tag, p.GamerTagSanitized));
            }
            else
            {
                // A player without a gamer gets only a placeholder name and no icons.
                DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font18, pt.X + 145, pt.Y + 9, Color.Black, string.Format(Resources.lobby_player_and_no_tag_yet));

            }
            // Free-for-all rows show no team name.
            if (DetourBase.Gm.GameType == GameTypeType.FreeForAll)
                return;
            DetourBase.Gm.DrawStringInCurrentBatch(DetourBase.Gm.Font18, pt.X + 145, pt.Y + 40, Color.Black, p.PlayerTeamName);
        }

        /// <summary>
        /// The party leader chooser opens only on the leader box and only when the number of humans
        /// is not 1: three players with one AI leave two humans, so it opens.
        /// </summary>
        public void PartyLeaderSwitch(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            if( DetourBase.Gm.Players.Count - DetourBase.Gm.AICount != 1 && DetourBase.Gm.IsLeaderBox )
            {
                ChoosePartyLeader.Singelton.BackgroundScreen = this;
                SwitchTo(ChoosePartyLeader.Singelton, ReasonType.PoppingUp, p);
            }
        }
        public void MapNameSwitch(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {

        }
        public void MaxPlayersSwitch(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {

        }
        public void PrivateSlotsSwitch(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {

        }
        public void GameSettingsSwitch(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            LobbyGameOptions.Singelton.Popup(this,p);
        }
        /// <summary>
        /// AI players are recorded before the type popup opens, except when the current type is
        /// survival or turret defense.
        /// </summary>
        public void GameTypeSwitch(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            if (DetourBase.Gm.GameType != GameTypeType.SurvivalCompete && DetourBase.Gm.GameType != GameTypeType.SurvivalEndless && DetourBase.Gm.GameType != GameTypeType.TurretDefense)
            {
                CacheSuggestedAIPlayers();
            }

            LobbyGameType.Singelton.Popup(p,this);
        }
        public void ChangeBoardCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            CacheSuggestedAIPlayers();
            MapChooser.Singelton.BeginChooseMap(this,p,true,true);
        }
        public void ChooseColorCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            ChoosePlayerColor.Singelton.Popup(p,this,false,false);
        }
        public void ChooseTeamCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            ChoosePlayerColor.Singelton.Popup(p, this, true, false);
        }
        /// <summary>
        /// The theme popup always opens for the local gamer, whichever player clicked.
        /// </summary>
        public void ChooseThemeCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            ChoosePlayerTheme.Singelton.Popup(DetourBase.Gm.ALocalGamer, this);
        }
        
        private void CacheSuggestedAIPlayers()
        {
            AIPlayersBeforeLoadNewMap.Clear();
            foreach (Player p in DetourBase.Gm.Players)
            {
                if (p.IsAI)
                {
                    AIPlayersBeforeLoadNewMap.Add(p);
                }
            }
        }
        /// <summary>
        /// true starts the countdown just under 4 seconds (0.1 in autoplay) and runs the scenario's
        /// post-load player setup. false sets the timer to 0, which ends the counting in
        /// UpdateTimeTillStartIf without restoring the -999 sentinel.
        /// </summary>
        internal void SetCountdown(bool p)
        {
            if (p)
            {
                TimeTillStart = 4f - .001f; // set timer then try starting it so that if more than one player sent it, we don't accidentally double it
                LastTimeTillStart = 4;
                if (Detour.AutoPlayFlag)
                {
                    TimeTillStart = 0.1f;
                }
                DetourBase.Sc.PostLoadPlayerSetup();
            }
            else
            {
                TimeTillStart = 0;
            }
        }

        /// <summary>
        /// Setting the flag also moves the next map request 5 seconds ahead: set at real time 100,
        /// the first re-request goes out after 105.
        /// </summary>
        public static void SetHasRecievedMap(bool hasRecd)
        {
            HasRecievedMapFromHost = hasRecd;
            NextAskForMapTime = Detour.Gt.TotalRealTime.TotalSeconds + 5;
        }

        private static double NextAskForMapTime = 0;
        /// <summary>
        /// While no map has arrived, asks the host for it every 5 seconds of real time.
        /// </summary>
        public static void CheckMapLoadActivity()
        {
            if (!HasRecievedMapFromHost)
            {
                if (Detour.Gt.TotalRealTime.TotalSeconds > NextAskForMapTime)
                {
                    Ic.Communicators[(int)XmitMap.Id].TellHost(DetourBase.Gm.ALocalGamer);
                    NextAskForMapTime = Detour.Gt.TotalRealTime.TotalSeconds+5;
                }
            }
        }

        /// <summary>
        /// Real time before which CheckHostLobby does not scan the lobby list again.
        /// </summary>
        private static double NextLobbyListTime = 0;
        /// <summary>
        /// A game leaves its Steam lobby (GameWrapperClient) and the host opens a new one after it,
        /// so a member back in the lobby screen without a Steam lobby joins the one its host owns,
        /// asking for the lobby list every 2 seconds of real time until it is there. A kicked
        /// member's lobby screen, still updated while it animates out, is not the current one.
        /// </summary>
        void CheckHostLobby()
        {
            // The scan runs only for a member whose lobby screen is current and that has no Steam
            // lobby, and at most once every 2 seconds.
            if (DetourBase.Gm.CurrentScreen != this || DetourBase.Gm.IsLobbyHost || SteamLinkHook.SteamLobbyID != 0 || Detour.Gt.TotalRealTime.TotalSeconds < NextLobbyListTime)
                return;
            NextLobbyListTime = Detour.Gt.TotalRealTime.TotalSeconds + 2;
            SteamLinkHook.SteamLink_Matchmaking_RequestLobbyList(3);
            // The first listed lobby owned by SteamGameHostID is joined; if none matches, the next
            // scan comes 2 seconds later.
            for (int i = 0; i < SteamLinkHook.SteamLink_Matchmaking_GetLobbyListCount(); i++)
            {
                ulong id = SteamLinkHook.SteamLink_Matchmaking_GetLobbyIDByIndex(i);
                if (SteamLinkHook.SteamLink_Matchmaking_GetLobbyOwner(id) == SteamLinkHook.SteamGameHostID)
                {
                    SteamLinkHook.SteamLink_Matchmaking_JoinLobby(id);
                    return;
                }
            }
        }
	}
}
