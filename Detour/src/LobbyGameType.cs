/*
 * Three popup menu screens, each reached through a static instance, that a caller opens with Popup
 * and that hand control back by switching to the caller with a reason code. The game type popup
 * preselects the game manager's current game type, and a choice is written back to
 * DetourBase.Gm.GameType. The loading popup cycles a three-frame label while something loads. In
 * its network-wait mode it pumps the Steam link, pings the host every 10 seconds, and leaves once
 * the peer-to-peer connection succeeds or fails. The theme popup lists the default truck theme
 * plus each theme the local gamer has enabled, and stores the choice on a human player. In all
 * three, OnEnter rebuilds the menu before the chooser's selection is set, and Update handles
 * cancelling with Escape.
 */
using Microsoft.Xna.Framework;
using Detour.ScreenComponents;
using Microsoft.Xna.Framework.Input;
using Detour.Screens;
using Detour.Communicators;
using Detour.Properties;

namespace Detour
{
    /// <summary>
    /// Popup offering six game types; the chooser keys are the GameTypeType values, so a selection
    /// converts straight back to the enum.
    /// </summary>
    public class LobbyGameType : ScreenBase
    {
        /// <summary>
        /// Shared instance built with no parent; callers open the screen through it with Popup.
        /// </summary>
        public static LobbyGameType Singelton = new LobbyGameType(null);

        /// <summary>
        /// Added to ScreenBase.DefaultPopupPosition so this wider panel sits 290 units left and 32
        /// up from the standard popup spot.
        /// </summary>
        Vector2 offsetFromDefault = new Vector2(-290, -32);

        public ScreenBase Caller;
        public IconChoiceComponent ChooserItem;




        /// <summary>
        /// Copied from DetourBase.Gm.GameType in OnEnter and used only to preselect the chooser;
        /// the chosen value goes straight to the game manager.
        /// </summary>
        public Detour.GameTypeType GameType;

        public bool NoPlayer = false;

        /// <summary>
        /// Starts true so the first Update builds the menu; Update clears it after rebuilding, and
        /// setting it true again forces one more rebuild on the next frame.
        /// </summary>
        public bool NeedsMenuRelayout = true;


        public LobbyGameType(ScreenComponent parent)
            : base(parent, "LobbyGameType")
        {
            IsPopupScreen = true;

            SetBackground(null, "GUI\\Factoryselect", null);

            this.TheMenuBackgroundElement.PositionAndTarget = ScreenBase.DefaultPopupPosition + offsetFromDefault;


        }

        /// <summary>
        /// The caller becomes both the screen drawn behind the popup and the screen returned to. A
        /// null player is allowed, and Update then reads Escape from a local network player.
        /// </summary>
        public void Popup(Player p, ScreenBase caller)
        {
            this.NoPlayer = (p == null);
            BackgroundScreen = caller;
            ThePlayer = p;
            SetOwnerPlayer(p);
            this.Caller = caller;
            FirstUpdate = true;


            SwitchTo(this, ReasonType.PoppingUp, p);
        }

        /// <summary>
        /// Each Add takes the enum value as a float key, an icon texture, a tooltip resource key
        /// and a label resource key, in that order.
        /// </summary>
        public override void SetupMenuItems()
        {
            base.SetupMenuItems();

            SetupDefaultPopupMenuScreenComponents("GUI\\Factoryselect", "game_type_label");
            MainMenuTitle.Y = -60;

            // GameTypeCallback runs when the chooser reports a selection, and it reads the
            // chooser's CurrentValue back.
            ChooserItem = new IconChoiceComponent(MainMenuBackground, OwnerPlayer, GameTypeCallback);
            ChooserItem.iconDisplaySize = 128;

            // Forcing the icon view to 128 by 128 keeps it in step with iconDisplaySize.
            ChooserItem.IconView.ForceSize = true;
            ChooserItem.IconView.ForcedWidth = 128;
            ChooserItem.IconView.ForcedHeight = 128;

            ChooserItem.Add((float)Detour.GameTypeType.FreeForAll, "GUI\\gametype_ffa_small", "game_type_freeforall_tooltip", "game_type_freeforall");
            ChooserItem.Add((float)Detour.GameTypeType.Conglomerate, "GUI\\gametype_team_small", "game_type_team_tooltip", "game_type_team");
            ChooserItem.Add((float)Detour.GameTypeType.Merge, "GUI\\gametype_merge_small", "game_type_shared_tooltip", "game_type_shared");
            ChooserItem.Add((float)Detour.GameTypeType.SurvivalCompete, "GUI\\gametype_survival_compete_small", "game_type_survival_compete_tooltip", "game_type_survival_compete");
            ChooserItem.Add((float)Detour.GameTypeType.SurvivalEndless, "GUI\\gametype_survival_endless_small", "game_type_survival_endless_tooltip", "game_type_survival_endless");
            ChooserItem.Add((float)Detour.GameTypeType.TurretDefense, "GUI\\gametype_defense_small", "game_type_turret_tooltip", "game_type_turret_defense");



            ChooserItem.X = 36;
            ChooserItem.Y = 95;
            // Fills the panel apart from a 36-unit left inset and a 40-unit right margin; a
            // 600-wide panel gives 600 - 36 - 40 = 524.
            ChooserItem.Width = MainMenuBackground.Width - ChooserItem.X - 40;
            ChooserItem.Height = 370;

            // At this point GameType can still hold the value from the last time the popup was
            // open; OnEnter refreshes it and selects again.
            MoveToFirstMenuItem();
            MoveToCurrentItem();

            // No back target is kept; cancelling is handled by the Escape check in Update, which
            // returns to Caller.
            BOrBackButtonTarget = null;

        }






        /// <summary>
        /// The menu must be rebuilt before GameType is read and selected, because SetupMenuItems
        /// creates a new chooser that would drop an earlier selection.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            SetButtonState("", "", null, null, null, null,null);
            ScreenBase.A.ShowBackgroundBar = true;
            ScreenBase.B.ShowBackgroundBar = true;

            SetupMenuItems();

            GameType = DetourBase.Gm.GameType;
            MoveToCurrentItem();
        }

        /// <summary>
        /// The enum is cast to int to match the keys given to Add; for example, GameType Merge
        /// selects the entry added with (float)GameTypeType.Merge.
        /// </summary>
        public void MoveToCurrentItem()
        {
            ChooserItem.CurrentValue = (int)GameType;
        }


        public override void Draw(bool idle)
        {
            base.Draw(idle);
            VerifySignedIn();
        }






        /// <summary>
        /// Per frame: menu music, a pending relayout, the base update, the game client when a match
        /// is running, and then Escape.
        /// </summary>
        public override void Update(bool idle)
        {
            DetourBase.Gm.IfExpectedMusicPlay("menu", "splash");

            if (NeedsMenuRelayout)
            {
                SetupMenuItems();
                NeedsMenuRelayout = false;
            }

            base.Update(idle);

            if (DetourBase.Gm.IsPlaying)
            {
                // A match running behind the popup keeps its client updated while the menu is
                // shown.
                GameWrapperClient.Singelton.Update(true);
            }

            // When the popup was opened without a player, Escape is read from a local network
            // player instead.
            Player p = ThePlayer;
            if (p == null)
            {
                p = DetourBase.Gm.FindALocalNetworkPlayer();
            }

            // Stamped with the current total game time on every frame the popup is open.
            LobbyBase.lastPlayerPosBroadcastTime = (float)Detour.Gt.TotalGameTime.TotalSeconds;

            // Escape returns to Caller with Cancel and leaves DetourBase.Gm.GameType as it was.
            if (p.IsPressed(KeyBinding.BindingCode.Escape) && IsUseable())
            {
                DetourBase.Gm.PlayMenuClick();
                SwitchTo(Caller, ReasonType.Cancel, p);
            }



         
        }

        /// <summary>
        /// The chooser's float value is cast through int to the enum, so the keys given to Add map
        /// back exactly. The caller receives GameTypeChosen and reads the new type from the game
        /// manager.
        /// </summary>
        public void GameTypeCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            DetourBase.Gm.GameType = (Detour.GameTypeType)(int)ChooserItem.CurrentValue;


            SwitchTo(Caller, ReasonType.GameTypeChosen, p);
        }



    }














    /// <summary>
    /// Popup that loops a three-step loading label; PopupNetWait also makes it wait on a
    /// peer-to-peer connection.
    /// </summary>
    public class LoadingPopup : ScreenBase
    {

        public static LoadingPopup Singelton = new LoadingPopup(null);
        public enum LoadingStatusType : int { Idle, Loading, Done }

        /// <summary>
        /// Set to Loading by either Popup method and to Done by DoneCallback.
        /// </summary>
        public LoadingStatusType LoadIsDoneFlag = LoadingStatusType.Idle;
        /// <summary>
        /// Seconds until the label advances; at 0.25 s per step, the three labels loop every 0.75
        /// s.
        /// </summary>
        float NextLabelCountDown = 0.25f;
        int LabelSeriesIdx  =0;
        string[] LabelStringSeries = new string[] {"loading_label0","loading_label1","loading_label2"};
        /// <summary>
        /// Chooses between the plain loading animation and the network-wait handling in Update.
        /// </summary>
        bool IsWaitingForNet = false;
        public LabelComponent LoadingLabel;

        public LoadingPopup(ScreenComponent parent) : base(parent,"LoadingPopup") {
            IsPopupScreen = true;
            SetBackground(null, global::Detour.Properties.Resources.okpopup_background_texture, null);
        }

        /// <summary>
        /// State is reset and the items are rebuilt before the switch, so every opening starts on
        /// the first label with a fresh countdown.
        /// </summary>
        public void Popup(ScreenBase caller, Player p)
        {
            IsWaitingForNet = false;
            LoadIsDoneFlag = LoadingStatusType.Loading;
            LabelSeriesIdx = 0;
            NextLabelCountDown = 0.25f;
            SetupMenuItems();
            BackgroundScreen = caller;
            SwitchTo(this, ReasonType.PoppingUp, p);
        }

        /// <summary>
        /// Elapsed-time mark for the next host ping; zero lets the first network-wait Update ping
        /// at once.
        /// </summary>
        float nextPingTime = 0;
        public void PopupNetWait(ScreenBase caller, Player p) {
            IsWaitingForNet = true;
            nextPingTime = 0;
            LoadIsDoneFlag = LoadingStatusType.Loading;
            LabelSeriesIdx = 0;
            NextLabelCountDown = 0.25f;
            SetupMenuItems();
            BackgroundScreen = caller;
            // The player is dereferenced here, so unlike Popup this overload needs a non-null
            // player.
            p.IsJoiningFlag = true;
            SwitchTo(this, ReasonType.PoppingUp, p);
        }
        /// <summary>
        /// Returns "Loading" when there is no player or the player has no gamer tag.
        /// </summary>
        public string GetGamerTagSafe()
        {
            if (ThePlayer == null || ThePlayer.GamerTag == null) return "Loading";
            return ThePlayer.GamerTag;
        }

        public override void SetupMenuItems()
        {
            base.SetupMenuItems();

            // Clears the components from any earlier call before new ones are made, since this
            // runs from Popup and again from OnEnter.
            DisposeAllChildern();

            MainMenuBackground = new TextureComponent(this, "GUI\\popupmenu", 0, 0);
            MainMenuBackground.LocationMethod = LocationMethodEnum.Centered;

            LoadingLabel = new LabelComponent(MainMenuBackground, LabelStringSeries[0]);
            LoadingLabel.X = 120;
            LoadingLabel.Y = 220;

            BOrBackButtonTarget = null;
        }
        
        /// <summary>
        /// The ping timer is zeroed and the button prompts cleared before the base OnEnter runs,
        /// then the label is rebuilt.
        /// </summary>
        public override void OnEnter()
        {
            nextPingTime = 0;
            SetButtonState(null, null, null, null, null, null,null);
            base.OnEnter();
            SetupMenuItems();
        }

        public override bool OnLeave()
        {
            // IsStartingGame separates the hand-off into a starting game from every other exit,
            // including Escape and a failed connection.
            if (!LobbyBase.IsStartingGame)
            {
                // Tell the communicator we failed to connect game
                Communicator.Communicators[(int)LobbyPosition.Id].TellHost(ThePlayer, false);
            }
            return base.OnLeave();
        }
        
        public override void Draw(bool idle)
        {
            base.Draw(idle);
            VerifySignedIn();
        }


        public override void Update(bool idle)
        {
            base.Update(idle);

            // Counts down by the frame delta; at zero the index steps 0, 1, 2 and wraps back to 0.
            NextLabelCountDown -= DetourBase.DeltaT;
            if (NextLabelCountDown <= 0)
            {
                NextLabelCountDown = 0.25f;
                LabelSeriesIdx ++;
                if (LabelSeriesIdx >= LabelStringSeries.Length) LabelSeriesIdx = 0;
                LoadingLabel.SetLabel(LabelStringSeries[LabelSeriesIdx]);
            }
            if (IsWaitingForNet)
            {
                // The Steam link is pumped each frame so the connection flags checked below
                // change.
                global::Detour.NetFacade.SteamLinkHook.SteamLink_Update();
                // Escape while waiting leaves the Steam lobby and goes to the main menu.
                if (DetourBase.Gm.ALocalGamer.IsPressed(KeyBinding.BindingCode.Escape))
                {
                    global::Detour.NetFacade.SteamLinkHook.SH.LeaveLobby();
                    SwitchTo(MainMenu.Singelton, DetourBase.Gm.ALocalGamer);
                }
                
                // On success, control returns to the screen that opened the popup. On failure, the
                // lobby is left and the main menu gets FailedNetConnection.
                if (global::Detour.NetFacade.SteamLinkHook.IsConnectedP2P)
                {
                    SwitchTo(BackgroundScreen, ReasonType.GotNetConnection, DetourBase.Gm.ALocalGamer);
                }
                else if (global::Detour.NetFacade.SteamLinkHook.P2PFailedFlag)
                {
                    global::Detour.NetFacade.SteamLinkHook.SH.LeaveLobby();
                    SwitchTo(MainMenu.Singelton, ReasonType.FailedNetConnection, DetourBase.Gm.ALocalGamer);
                }
                // and Steam needs us to ping it for updates to status messages now and then so...
                else if(ElapsedTime > nextPingTime)
                {
                    // The mark advances by 10 instead of restarting from ElapsedTime, keeping
                    // pings on a 0, 10, 20 second grid; at 10.3 s the mark 10 is passed and the
                    // next is 20.
                    nextPingTime += 10;
                    Communicator.Communicators[(int)Ping.Id].TellHost(ThePlayer);
                }
            }
        }
        /// <summary>
        /// Marks loading finished; nothing here closes the popup.
        /// </summary>
        public void DoneCallback()
        {
            LoadIsDoneFlag = LoadingStatusType.Done;
        }

        public void ProgressCallback(float fraction)
        {
        }



    }



    /// <summary>
    /// Popup listing the default truck theme and each unlocked theme; the choice goes to the
    /// opening player or stays in ChosenTheme.
    /// </summary>
    public class ChoosePlayerTheme : ScreenBase
    {
        Vector2 offsetFromDefault = new Vector2(-290, -32);

        public static ChoosePlayerTheme Singelton = new ChoosePlayerTheme(null);

        public ScreenBase Caller;

        IconChoiceComponent ThemeChooser;

        /// <summary>
        /// Theme to preselect: taken from the player in OnEnter, or given directly by the theme
        /// overload of Popup.
        /// </summary>
        public Player.PlayerThemeType ChosenTheme;


        public bool NoPlayer = false;

        public bool NeedsMenuRelayout = true;


        public ChoosePlayerTheme(ScreenComponent parent)
            : base(parent, "ChoosePlayerTheme")
        {
            IsPopupScreen = true;

            SetBackground(null, "GUI\\Factoryselect", null);

            TheMenuBackgroundElement.PositionAndTarget = ScreenBase.DefaultPopupPosition + offsetFromDefault;
        }

        /// <summary>
        /// Same setup as the game type popup, with the caller also kept as the back-button target
        /// until SetupMenuItems runs.
        /// </summary>
        public void Popup(Player p, ScreenBase caller)
        {
            NoPlayer = p == null;
            BackgroundScreen = caller;
            ThePlayer = p;
            SetOwnerPlayer(p);
            Caller = caller;
            FirstUpdate = true;
            this.BOrBackButtonTarget = caller;

            SwitchTo(this, ReasonType.PoppingUp, p);
        }
        /// <summary>
        /// Opens with no player. ThemeCallback then stores nothing on a player, so the caller has
        /// to read ChosenTheme.
        /// </summary>
        public void Popup(Player.PlayerThemeType theme, ScreenBase caller, bool chooseTeam)
        {
            NoPlayer = true;
            BackgroundScreen = caller;
            ThePlayer = null;
            SetOwnerPlayer(null);
            ChosenTheme = theme;
            Caller = caller;
            FirstUpdate = true;
            this.BOrBackButtonTarget = caller;

            SwitchTo(this, ReasonType.PoppingUp, null);
        }

        public override void SetupMenuItems()
        {
            base.SetupMenuItems();

            // The panel title uses the resource key "blank_text".
            SetupDefaultPopupMenuScreenComponents("GUI\\Factoryselect", "blank_text");
        
            ThemeChooser = new IconChoiceComponent(MainMenuBackground, OwnerPlayer, ThemeCallback);
            ThemeChooser.iconDisplaySize = 128;

            ThemeChooser.X = 36;
            ThemeChooser.Y = 90;
            ThemeChooser.Width = MainMenuBackground.Width - ThemeChooser.X - 40;
            ThemeChooser.Height = 370;

            ThemeChooser.Add((float)Player.PlayerThemeType.Default, "GUI\\truckskin_default", "theme_default_desc", "theme_title_default");
            // Unlocks are checked on DetourBase.Gm.ALocalGamer, not ThePlayer, so every player who
            // opens the popup sees the same list.
            if (DetourBase.Gm.ALocalGamer.IsThemeEnabled(Player.PlayerThemeType.HotRod))
                ThemeChooser.Add((float)Player.PlayerThemeType.HotRod, "GUI\\truckskin_hotrod", "theme_hotrod_desc", "theme_title_hotrod");
            if (DetourBase.Gm.ALocalGamer.IsThemeEnabled(Player.PlayerThemeType.Medieval))
                ThemeChooser.Add((float)Player.PlayerThemeType.Medieval, "GUI\\truckskin_medieval", "theme_medieval_desc", "theme_title_medieval");
            if (DetourBase.Gm.ALocalGamer.IsThemeEnabled(Player.PlayerThemeType.Evil))
                ThemeChooser.Add((float)Player.PlayerThemeType.Evil, "GUI\\truckskin_evil", "theme_evil_desc", "theme_title_evil");
            if (DetourBase.Gm.ALocalGamer.IsThemeEnabled(Player.PlayerThemeType.Camo))
                ThemeChooser.Add((float)Player.PlayerThemeType.Camo, "GUI\\truckskin_camo", "theme_camo_desc", "theme_title_camo");
            if (DetourBase.Gm.ALocalGamer.IsThemeEnabled(Player.PlayerThemeType.Brick))
                ThemeChooser.Add((float)Player.PlayerThemeType.Brick, "GUI\\truckskin_brick", "theme_brick_desc", "theme_title_brick");
            if (DetourBase.Gm.ALocalGamer.IsThemeEnabled(Player.PlayerThemeType.Toxic))
                ThemeChooser.Add((float)Player.PlayerThemeType.Toxic, "GUI\\truckskin_toxic", "theme_toxic_desc", "theme_title_toxic");
            if (DetourBase.Gm.ALocalGamer.IsThemeEnabled(Player.PlayerThemeType.Carnival))
                ThemeChooser.Add((float)Player.PlayerThemeType.Carnival, "GUI\\truckskin_carnival", "theme_carnival_desc", "theme_title_carnival");
            if (DetourBase.Gm.ALocalGamer.IsThemeEnabled(Player.PlayerThemeType.DETOUR))
                ThemeChooser.Add((float)Player.PlayerThemeType.DETOUR, "GUI\\truckskin_detour", "theme_detour_desc", "theme_title_detour");
            if (DetourBase.Gm.ALocalGamer.IsThemeEnabled(Player.PlayerThemeType.Holy))
                ThemeChooser.Add((float)Player.PlayerThemeType.Holy, "GUI\\truckskin_holy", "theme_holy_desc", "theme_title_holy");
            if (DetourBase.Gm.ALocalGamer.IsThemeEnabled(Player.PlayerThemeType.Hippy))
                ThemeChooser.Add((float)Player.PlayerThemeType.Hippy, "GUI\\truckskin_hippy", "theme_flower_desc", "theme_title_flower");
            if (DetourBase.Gm.ALocalGamer.IsThemeEnabled(Player.PlayerThemeType.Girly))
                ThemeChooser.Add((float)Player.PlayerThemeType.Girly, "GUI\\truckskin_girly", "theme_girly_desc", "theme_title_girly");
            if (DetourBase.Gm.ALocalGamer.IsThemeEnabled(Player.PlayerThemeType.Aquarium))
                ThemeChooser.Add((float)Player.PlayerThemeType.Aquarium, "GUI\\truckskin_aquarium", "theme_aquarium_desc", "theme_title_aqua");
            if (DetourBase.Gm.ALocalGamer.IsThemeEnabled(Player.PlayerThemeType.Skeleton))
                ThemeChooser.Add((float)Player.PlayerThemeType.Skeleton, "GUI\\truckskin_skeleton", "theme_skeleton_desc", "theme_title_skeleton");
            if (DetourBase.Gm.ALocalGamer.IsThemeEnabled(Player.PlayerThemeType.Valentine))
                ThemeChooser.Add((float)Player.PlayerThemeType.Valentine, "GUI\\truckskin_valentine", "theme_valentine_desc", "theme_title_valentine");

            // Preselects the theme; the enum cast to int matches the float keys given to Add.
            ThemeChooser.CurrentValue = (int)ChosenTheme;

            this.BOrBackButtonTarget = null;

        }






        public override void OnEnter()
        {
            base.OnEnter();
            SetButtonState("", "", null, null, null, null, null);
            ScreenBase.A.ShowBackgroundBar = true;
            ScreenBase.B.ShowBackgroundBar = true;

            // ChosenTheme is taken from the player before the menu is rebuilt, so the player's
            // theme is the one selected.
            if (this.ThePlayer != null)
                ChosenTheme = this.ThePlayer.Theme;
            SetupMenuItems();
        }


        /// <summary>
        /// Maps a theme to its localized title, with the same resource keys used in SetupMenuItems
        /// (Hippy maps to the flower title, Aquarium to aqua). A theme without a branch, including
        /// Default, gets the default title.
        /// </summary>
        public static string ThemeToThemeName(Player.PlayerThemeType t)
        {
            if (t == Player.PlayerThemeType.Evil)
                return Resources.theme_title_evil;
            if (t == Player.PlayerThemeType.Medieval)
                return Resources.theme_title_medieval;
            if (t == Player.PlayerThemeType.HotRod)
                return Resources.theme_title_hotrod;
            if (t == Player.PlayerThemeType.Brick)
                return Resources.theme_title_brick;
            if (t == Player.PlayerThemeType.Camo)
                return Resources.theme_title_camo;
            if (t == Player.PlayerThemeType.Aquarium)
                return Resources.theme_title_aqua;
            if (t == Player.PlayerThemeType.Carnival)
                return Resources.theme_title_carnival;
            if (t == Player.PlayerThemeType.DETOUR)
                return Resources.theme_title_detour;
            if (t == Player.PlayerThemeType.Girly)
                return Resources.theme_title_girly;
            if (t == Player.PlayerThemeType.Hippy)
                return Resources.theme_title_flower;
            if (t == Player.PlayerThemeType.Holy)
                return Resources.theme_title_holy;
            if (t == Player.PlayerThemeType.Skeleton)
                return Resources.theme_title_skeleton;
            if (t == Player.PlayerThemeType.Valentine)
                return Resources.theme_title_valentine;
            if (t == Player.PlayerThemeType.Toxic)
                return Resources.theme_title_toxic;

            return Resources.theme_title_default;
        }




        public override void Draw(bool idle)
        {
            base.Draw(idle);
            VerifySignedIn();
        }






        public override void Update(bool idle)
        {
            DetourBase.Gm.IfExpectedMusicPlay("menu", "splash");

            if (NeedsMenuRelayout)
            {
                SetupMenuItems();
                NeedsMenuRelayout = false;
            }

            // With the mouse in use, a right click cancels to BackgroundScreen before the base
            // update runs; Escape below returns to Caller, which Popup sets to the same screen.
            if (UseMouse)
            {
                if (DetourBase.Gm.IsMouseRightClicked())
                {
                    DetourBase.Gm.PlayMenuClick();
                    SwitchTo(BackgroundScreen, ReasonType.Cancel, ThePlayer);
                }
            }


            base.Update(idle);

            if (DetourBase.Gm.IsPlaying)
            {
                GameWrapperClient.Singelton.Update(true);
            }

            Player p = ThePlayer;
            if (p == null)
            {
                p = DetourBase.Gm.FindALocalNetworkPlayer();
            }

            LobbyBase.lastPlayerPosBroadcastTime = (float)Detour.Gt.TotalGameTime.TotalSeconds;

            if (p.IsPressed(KeyBinding.BindingCode.Escape) && IsUseable())
            {
                DetourBase.Gm.PlayMenuClick();
                SwitchTo(Caller, ReasonType.Cancel, p);
            }




        }

        /// <summary>
        /// The chooser's float value converts back to the enum. Only a human player gets the theme
        /// and has StoreGamerPrefs called; for AI players or no player, it stays in ChosenTheme for
        /// the caller.
        /// </summary>
        public void ThemeCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            ChosenTheme = (Player.PlayerThemeType)(int)ThemeChooser.CurrentValue;
            if (ThePlayer != null && !ThePlayer.IsAI)
            {
                // The chosen theme is stored with them.
                ThePlayer.Theme = ChosenTheme;
                ThePlayer.StoreGamerPrefs();
            }
            
            SwitchTo(Caller, ReasonType.ThemeChosen, ThePlayer);
        }



    }












}
