using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Detour.Screens.Elements;
using System.Windows.Forms;
using Detour.ScreenComponents;

namespace Detour.Screens
{
    /// <summary>
    /// Abstract base for menu and popup screens. Each instance adds itself to AllScreens when
    /// constructed, keeps its animated background sprites in an ElementManager, and shares one
    /// static set of controller prompt maps with every other screen. Moving between screens goes
    /// through SwitchTo, which calls OnLeave on the current screen and OnEnter on the next.
    /// </summary>
    public abstract class ScreenBase : ScreenComponent
    {
        /// <summary>
        /// These place the prompt column built by SetDefaultButtonPositionsEtc. A sits
        /// DEFAULT_CONTROLLER_BUTTON_A_XPOS_FROM_RIGHT pixels in from the right edge at y 780, and
        /// each later prompt is 42 pixels lower, so B is at 822, X at 864, Y at 906 and Start at
        /// 948.
        /// </summary>
        public static int DEFAULT_CONTROLLER_BUTTON_VERT_SPACE = 42;
        public static int DEFAULT_CONTROLLER_BUTTON_A_YPOS = 780;
        public static int DEFAULT_CONTROLLER_BUTTON_A_XPOS_FROM_RIGHT = 330;
        public static Vector2 DefaultPopupPosition = new Vector2(959 + 1, 463+1);
        /// <summary>
        /// Each constructed screen is appended here, and this class never removes one.
        /// AllScreensNeedReMenu walks this list.
        /// </summary>
        public static List<ScreenBase> AllScreens = new List<ScreenBase>();

        /// <summary>
        /// These maps are static, so every screen shares them. A SetButtonState call on one screen
        /// changes what all screens show until the next call. They are built once in the static
        /// constructor, which must finish before SetDefaultButtonPositionsEtc can touch them.
        /// </summary>
        protected static ControllerMap A;
        protected static ControllerMap B;
        protected static ControllerMap X;
        protected static ControllerMap Y;
        protected static ControllerMap Start;
        protected static ControllerMap Back;
        protected static ControllerMap LeftTrigger;
        protected static ControllerMap RightTrigger;
        protected static ControllerMap RightBumper;
        protected static ControllerMap LeftBumper;
        protected static ControllerMap LeftThumbstick;
        
        public TextureComponent EaselBackground;
        public TextureComponent MainMenuBackground;
        public TextureComponent MainMenuTitleBackground;
        public VerticalListComponent MainMenuButtonsList;
        public LabelComponent MainMenuTitle;
        public LabelComponent GamerTagLabel;
        public TextBlockComponent TooltipTextBlock;
        
        /// <summary>
        /// When set, the next UpdateBegin recomputes Rect, rebuilds the items through
        /// SetupMenuItems, and then clears the flag.
        /// </summary>
        public bool ForceMenuLayout;
        
        
        /// <summary>
        /// SwitchTo stores the reason it is given in the static TheReason, so the screen being
        /// entered can read why it was opened.
        /// </summary>
        public enum ReasonType
        {
            None, Ok, Cancel, LoadDone, ConfirmedCancel, CanceledCancel, DiscardMap, DiscardAndLoadMap, DiscardAndNewMap, ColorChosen, GameTypeChosen, ThemeChosen,
            GameOver, GameStart, BackToLobby, LeaveEditor, PoppingUp, Join, LeaderChanged,AbortGame,LeaveGameNow, KillGame,RetryChallenge,FileChosen,
            ComputerPlayerCreated, LobbyGameOptionsChanged, KickedOut, SessionAbandoned, RefreshSessionList, KeyBindingChanged,SlotOpened, SlotClosed,
            SlotFriend, SlotInvite, DeleteCustomMap, MoveMapToCustomMaps, ChatEntered, ChatAbort, WaitForNetConnection, GotNetConnection, FailedNetConnection, ExitGame,
            TextEntryDone, TextEntryCanceled, InitialPopup,
        };

        
        
        /// <summary>
        /// Holds the background, menu background, title and blur sprites. Update advances it once
        /// per call with DetourBase.DeltaT.
        /// </summary>
        protected ElementManager ElementManager = new ElementManager();
        /// <summary>
        /// When true, SetBackground never creates TheBackgroundElement and adds only the menu
        /// background and title sprites.
        /// </summary>
        public bool Use3DBackground = true;

        public Sprite TheBackgroundElement;
        public Sprite TheMenuBackgroundElement;
        public Sprite TheMenuTitleElement;
        public static int TheMenuTitleBrownBoxYOffset=38;
        /// <summary>
        /// TheMenuBackgroundElement is a reference type (GetState compares it to null), so reading
        /// Anchor before SetBackground has created it throws a NullReferenceException.
        /// </summary>
        protected Vector2 Anchor
        {
            get { return TheMenuBackgroundElement.Anchor; }
        }
      
        private Element TheTranslucentBgElement;

        /// <summary>
        /// Horizontal offset of the menu background sprite from x 960. It is refreshed at the end
        /// of each Update that reaches that point.
        /// </summary>
        protected int Xoffset;
        public string ScreenName ="unknown";

        /// <summary>
        /// The constructor fills the Next list with DPad down and left stick down, and the Prev
        /// list with their up counterparts. The two Meta lists start empty.
        /// </summary>
        public List<Buttons> NavNextButtons = new List<Buttons>();
        public List<Buttons> NavPrevButtons = new List<Buttons>();
        public List<Buttons> NavMetaNextButtons = new List<Buttons>();
        public List<Buttons> NavMetaPrevButtons = new List<Buttons>();

        public bool FirstUpdate = true;
        /// <summary>
        /// Makes OnEnter call SetupMenuItems only on the first entry. Later entries keep the items
        /// already built unless ForceMenuLayout asks for a rebuild.
        /// </summary>
        public bool FirstOnEnter = true;
        public Vector2 MainMenuTextureLocation;
        public Color MenuItemColor = Color.White;
        /// <summary>
        /// With UseUpDownAutoRepeat on, Update times how long a local player holds an up or down
        /// direction. After InitialUpDownHoldDelay (0.3 s), IsPastFirstDelay is set. From then on,
        /// each time the timer passes SubsequentUpDownHoldTime (0.1 s), every player's holds are
        /// cleared and the timer restarts.
        /// </summary>
        public bool UseUpDownAutoRepeat;
        public float UpDownHoldTime;
        public static float InitialUpDownHoldDelay = .3f;
        public static float SubsequentUpDownHoldTime = .1f;
        public bool IsPastFirstDelay;
        /// <summary>
        /// Static, so the last reason given to any SwitchTo is visible to every screen.
        /// </summary>
        public static ReasonType TheReason =ReasonType.None;
        public Player ThePlayer;
        /// <summary>
        /// When set to another screen, Update runs it first as idle and Draw draws it first as
        /// idle, so it appears beneath this one.
        /// </summary>
        public ScreenBase BackgroundScreen;

        /// <summary>
        /// Backing field for IsPopupScreen. NextIsPopupScreen is written on the outgoing screen by
        /// SwitchTo just before OnLeave, so OnLeave knows the incoming screen is a popup.
        /// </summary>
        private bool _isPopupScreen;
        public bool NextIsPopupScreen;

        public float ElapsedTime;
        public bool OnRight;
        /// <summary>
        /// When BOrBackButtonTarget is set, an Escape press by any local human player in Update
        /// switches to it with BackButtonReason. SwitchTo also treats both back targets as backward
        /// moves when picking the slide direction.
        /// </summary>
        public ScreenBase BOrBackButtonTarget;
        public ScreenBase BackButtonTarget;
        public ReasonType BackButtonReason = ReasonType.Cancel;

        /// <summary>
        /// The trigger, bumper, thumbstick and Start maps get fixed spots near the bottom, measured
        /// from the screen centre. A, B, X, Y and Back start at the origin.
        /// SetDefaultButtonPositionsEtc then moves A, B, X, Y and Start into the prompt column, and
        /// Back keeps its origin position. DetourBase's screen size values must already be valid
        /// when this class is first used.
        /// </summary>
        static ScreenBase()
        {
            LeftTrigger = new ControllerMap("[LT]", "", new Vector2(DetourBase.ScreenCenter.X - 400, DetourBase.ScreenHeight - 200), false);
            RightTrigger = new ControllerMap("[RT]", "", new Vector2(DetourBase.ScreenCenter.X - 400, DetourBase.ScreenHeight - 200), false);
            RightBumper = new ControllerMap("[RB]", "", new Vector2(DetourBase.ScreenCenter.X + 400, DetourBase.ScreenHeight - 232), false);
            LeftBumper = new ControllerMap("[LB]", "", new Vector2(DetourBase.ScreenCenter.X + 400, DetourBase.ScreenHeight - 232), false);
            LeftThumbstick = new ControllerMap("[LS]", "", new Vector2(DetourBase.ScreenCenter.X + 400, DetourBase.ScreenHeight - 232), false);

            int startX = 0;
            int startY = 0;
            A = new ControllerMap("[A]", Properties.Resources.abutton_default_prompt, new Vector2(startX, startY), true);
            B = new ControllerMap("[B]", Properties.Resources.bbuton_default_prompt, new Vector2(startX, startY), true);
            X = new ControllerMap("[X]", Properties.Resources.xbutton_default_prompt, new Vector2(startX, startY), true);
            Y = new ControllerMap("[Y]", Properties.Resources.ybutton_default_prompt, new Vector2(startX, startY), true);
            Start = new ControllerMap("[S]", Properties.Resources.startbutton_default_prompt, new Vector2(DetourBase.ScreenCenter.X + 430, DetourBase.ScreenHeight - 200), false);
            Back = new ControllerMap("[BK]", Properties.Resources.back_button_defaut_prompt, new Vector2(startX, startY), true);

            A.ShowBackgroundBar = B.ShowBackgroundBar = X.ShowBackgroundBar = Y.ShowBackgroundBar = true;
            SetDefaultButtonPositionsEtc();
        }
        
        /// <summary>
        /// This method and the tooltip setters below do nothing until one of the Setup methods has
        /// created TooltipTextBlock.
        /// </summary>
        public void HideTooltip()
        {
            if (TooltipTextBlock != null) TooltipTextBlock.Text = "";
        }
        public override void SetTooltipTextLitteral(string litteralText)
        {
            if (TooltipTextBlock != null) TooltipTextBlock.Text = litteralText;
        }
        
        public void SetDefaultPopupTooltipPosition()
        {
            if (TooltipTextBlock != null)
            {
                TooltipTextBlock.X = 100;
                TooltipTextBlock.Y = 100;
            }
        }
        /// <summary>
        /// Writes x and y straight onto the tooltip block. The setup methods parent that block to
        /// EaselBackground or MainMenuBackground.
        /// </summary>
        public  void SetTooltipPositionRelativeToEasel(int x, int y)
        {
            if (TooltipTextBlock != null)
            {
                TooltipTextBlock.X = x;
                TooltipTextBlock.Y = y;
            }
        }

        /// <summary>
        /// Reads the menu background sprite first, then the popup blur element, and falls back to
        /// Hidden. IsUseable accepts only Visible, so unless a subclass overrides this, a screen
        /// that has neither element never handles input in Update.
        /// </summary>
        public virtual Element.State GetState()
        {
            if (TheMenuBackgroundElement != null)
                return TheMenuBackgroundElement.CurrentState;
            if (TheTranslucentBgElement != null)
                return TheTranslucentBgElement.CurrentState;

            return Element.State.Hidden;
        }

        /// <summary>
        /// Returns false in every case. Draw's early return and the call in UpdateBegin both depend
        /// on this value.
        /// </summary>
        public bool VerifySignedIn()
        {
            return false;
        }
        /// <summary>
        /// Setting true adds a new hidden GaussianBlurElement, and it also switches an existing
        /// menu background sprite to FadedZoom. If the property is set before SetBackground,
        /// SetBackground applies FadedZoom itself. Setting true a second time adds another blur
        /// element and repoints the field. Setting false removes nothing.
        /// </summary>
        public bool IsPopupScreen
        {
            get { return _isPopupScreen; }
            set
            {
                _isPopupScreen = value;

                if (_isPopupScreen)
                {
                    ElementManager.Add(TheTranslucentBgElement =  new GaussianBlurElement());
                    TheTranslucentBgElement.CurrentState = Element.State.Hidden;

                    if (TheMenuBackgroundElement != null)
                        TheMenuBackgroundElement.SpriteAnimation = Sprite.Animation.FadedZoom;
                }
            }
        }
        /// <summary>
        /// Rect is the effective-size rectangle centred in the viewport after it is divided by
        /// scale. For example, a viewport 1280 wide with scale 0.5 and effective width 1920 gives x
        /// = 1280 / 1.0 - 960 = 320. The integer halving of effSize drops a half pixel when the
        /// size is odd.
        /// </summary>
        public ScreenBase(ScreenComponent parent,string screenName)
            : base(parent)
        {
            ScreenName = screenName;

            // Compute the effective screen size for the current resolution/fullscreen combo
            Point effSize = GameWrapper.ComputeEffectiveSize(new Rectangle(0, 0,
                 DetourBase.Gm.GraphicsDevice.Viewport.Width, DetourBase.Gm.GraphicsDevice.Viewport.Height));
            float scale = GameWrapper.ComputeScale(new Rectangle(0, 0,
                 DetourBase.Gm.GraphicsDevice.Viewport.Width, DetourBase.Gm.GraphicsDevice.Viewport.Height));

            Rect = new Rectangle((int)((DetourBase.Gm.GraphicsDevice.Viewport.Width) / (2.0f * scale) - (effSize.X / 2)),
                            (int)((DetourBase.Gm.GraphicsDevice.Viewport.Height) / (2.0f * scale) - (effSize.Y / 2)),
                            
                            effSize.X, effSize.Y);

            NavNextButtons.Add(Buttons.DPadDown);
            NavNextButtons.Add(Buttons.LeftThumbstickDown);
            NavPrevButtons.Add(Buttons.DPadUp);
            NavPrevButtons.Add(Buttons.LeftThumbstickUp);
            

            // Registration happens in the base constructor, so it runs before any subclass
            // constructor body.
            AllScreens.Add(this);
        }

        /// <summary>
        /// Only sets the flag on each registered screen. Each one rebuilds itself in its own next
        /// UpdateBegin, not right away.
        /// </summary>
        public static void AllScreensNeedReMenu()
        {
            for (int i = 0; i < AllScreens.Count; i++)
                AllScreens[i].ForceMenuLayout = true;
        }

        public override string ToString()
        {
            return "Screen: " + ScreenName;
        }

        /// <summary>
        /// Uses the same title key on PC and on other platforms.
        /// </summary>
        public void SetupDefaultMenuScreenComponents(string titleResourceKey)
        {
            SetupDefaultMenuScreenComponents(titleResourceKey, titleResourceKey);
        }
        /// <summary>
        /// Builds the easel texture, with a tooltip block 50 smaller than the easel in each
        /// dimension, and the main menu texture, with a button list running from its 35,216 offset
        /// to the background's right and bottom edges. The title plate and label are created only
        /// when titleResourceKey is not null. On PC the label uses titleResourceKeyPC instead.
        /// </summary>
        public void SetupDefaultMenuScreenComponents(string titleResourceKey,string titleResourceKeyPC)
        {
            EaselBackground = new TextureComponent(this, "GUI\\blueprintstand",346,279);
            EaselBackground.LocationMethod = LocationMethodEnum.Centered;
            EaselBackground.X = 293;
            EaselBackground.Y = 24;

            // under the thick border
            TooltipTextBlock = new TextBlockComponent(EaselBackground, "blank_text");
            TooltipTextBlock.Width = EaselBackground.Width - 50;
            TooltipTextBlock.Height = EaselBackground.Height - 50;
            TooltipTextBlock.X = 45;
            TooltipTextBlock.Y = 40;
            

            MainMenuBackground = new TextureComponent(this, "GUI\\mainmenu", 512, 715);
            MainMenuBackground.LocationMethod = LocationMethodEnum.Centered;
            MainMenuBackground.X = -200; // This is tweaking to get the basic centering right, then the background is positioned below it.
            
            MainMenuButtonsList = new VerticalListComponent(MainMenuBackground);
            MainMenuButtonsList.X = 35;
            MainMenuButtonsList.Y = 216;
            MainMenuButtonsList.Width = MainMenuBackground.Width - MainMenuButtonsList.X;
            MainMenuButtonsList.Height = MainMenuBackground.Height - MainMenuButtonsList.Y;

            

            if (titleResourceKey != null)
            {
                MainMenuTitleBackground = new TextureComponent(MainMenuBackground, "GUI\\menutitle",350,150);
                MainMenuTitleBackground.Y = 30;
                MainMenuTitleBackground.X = 00;
                MainMenuTitleBackground.LocationMethod = LocationMethodEnum.UpperCenter;

                if (Detour.IsPC)
                    MainMenuTitle = new LabelComponent(MainMenuTitleBackground, titleResourceKeyPC);
                else
                    MainMenuTitle = new LabelComponent(MainMenuTitleBackground, titleResourceKey);

                MainMenuTitle.TheColor = Detour.DetourOrange;
                MainMenuTitle.LocationMethod = LocationMethodEnum.UpperCenter;
                MainMenuTitle.TextAlignment = LocationMethodEnum.Centered;
                MainMenuTitle.Y = 30;
                MainMenuTitle.X = -30;
                MainMenuTitle.TheFont = DetourBase.Gm.Font24Bold;
            }
        }
        /// <summary>
        /// Popup layout over a caller-chosen background texture, with the list at 80,110 and rows
        /// 38 apart. The title key "game_settings" is the one special case: it moves the background
        /// down 200. A null title key leaves MainMenuTitle unset.
        /// </summary>
        public void SetupDefaultPopupMenuScreenComponents(string backgroundResourceKey, string titleResourceKey)
        {
            MainMenuBackground = new TextureComponent(this, backgroundResourceKey,0,0);
            MainMenuBackground.LocationMethod = LocationMethodEnum.Centered;
            if (titleResourceKey != null && titleResourceKey.Equals("game_settings"))
                MainMenuBackground.Y += 200;

            TooltipTextBlock = new TextBlockComponent(MainMenuBackground, "blank_text");
            TooltipTextBlock.X = 550;
            TooltipTextBlock.Y = 280;

            MainMenuButtonsList = new VerticalListComponent(MainMenuBackground);
            MainMenuButtonsList.X = 80;
            MainMenuButtonsList.Y = 110;
            MainMenuButtonsList.Width = MainMenuBackground.Width - MainMenuButtonsList.X;
            MainMenuButtonsList.Height = MainMenuBackground.Height - MainMenuButtonsList.Y;
            MainMenuButtonsList.VerticalSpacing = 38;
            

            if (titleResourceKey != null)
            {
                MainMenuTitle = new LabelComponent(MainMenuBackground, titleResourceKey);
                MainMenuTitle.LocationMethod = LocationMethodEnum.UpperCenter;
                MainMenuTitle.TextAlignment = LocationMethodEnum.Centered;
                MainMenuTitle.Y = 60;
                MainMenuTitle.X = 0;
                MainMenuTitle.TheFont = DetourBase.Gm.Font22Bold;
            }
        }
        /// <summary>
        /// Same popup layout, but the title string is passed to the label with true as its third
        /// argument, unlike the key-based overload. The list sits at 70,100, keeps its default
        /// spacing, and the tooltip sits 10 higher.
        /// </summary>
        public void SetupDefaultPopupMenuScreenComponents(string backgroundResourceKey, string titleString, bool litteralTitle)
        {
            MainMenuBackground = new TextureComponent(this, backgroundResourceKey,0,0);
            MainMenuBackground.LocationMethod = LocationMethodEnum.Centered;

            TooltipTextBlock = new TextBlockComponent(MainMenuBackground, "blank_text");
            TooltipTextBlock.X = 550;
            TooltipTextBlock.Y = 270;

            MainMenuButtonsList = new VerticalListComponent(MainMenuBackground);
            MainMenuButtonsList.X = 70;
            MainMenuButtonsList.Y = 100;
            MainMenuButtonsList.Width = MainMenuBackground.Width - MainMenuButtonsList.X;
            MainMenuButtonsList.Height = MainMenuBackground.Height - MainMenuButtonsList.Y;

            if (titleString != null)
            {
                MainMenuTitle = new LabelComponent(MainMenuBackground, titleString,true);
                MainMenuTitle.LocationMethod = LocationMethodEnum.UpperCenter;
                MainMenuTitle.TextAlignment = LocationMethodEnum.Centered;
                MainMenuTitle.Y = 30;
                MainMenuTitle.X = 0;
                MainMenuTitle.TheFont = DetourBase.Gm.Font22Bold;
            }
        }

        public void EnableRightMenuList()
        {
           
        }

        /// <summary>
        /// Setting a component marks only that component focused, without clearing the item that
        /// held focus before. Setting null clears whatever GetFocusItem reports, which is how
        /// ClearFocus works.
        /// </summary>
        public ScreenComponent FocusMenuItem
        {
            get { return GetFocusItem(); }
            set
            {
                if (value != null)
                {
                    value.HasFocus = true;
                }
                else
                {
                    ScreenComponent focused = GetFocusItem();
                    if (focused != null) focused.HasFocus = false;
                }
            }
        }

        public void SetupLeftRightItemNav()
        {
        }
        
        private void MoveToLeftMenuList()
        {
            OnRight = false;
        }
        
        private void MoveToRightMenuList()
        {
          
        }

        /// <summary>
        /// Does nothing until a Setup method has created MainMenuButtonsList.
        /// </summary>
        public void MoveToFirstMenuItem()
        {
            if (MainMenuButtonsList != null)
                MainMenuButtonsList.SetFocusToNthItem(0);
        }

        /// <summary>
        /// Update uses this to decide whether the screen handles input this frame.
        /// </summary>
        public bool IsUseable()
        {
            return (GetState() == Element.State.Visible);
        }

        #region Button Prompts
        /// <summary>
        /// For each prompt, null hides it, an empty string shows its default resource label, and
        /// any other text is shown as given. For example, ("", null, "Edit", null, null, null,
        /// null) shows A with its default label and X labelled "Edit". RightTrigger, LeftThumbstick
        /// and LeftBumper always end hidden.
        /// </summary>
        protected void SetButtonState(string a, string b, string x, string y, string start, string leftTrigger, string rightBumper)
        {
            A.ShowBackgroundBar = B.ShowBackgroundBar = X.ShowBackgroundBar = Y.ShowBackgroundBar = false;
            LeftTrigger.ShowBackgroundBar = Start.ShowBackgroundBar = RightBumper.ShowBackgroundBar = false;
            
            // Runs after the bars are switched off, and it switches A, B, X and Y bars back on.
            // Only LeftTrigger, Start and RightBumper end with their bars off. It also resets the
            // column positions before the three prompts below are moved.
            SetDefaultButtonPositionsEtc();
            LeftTrigger.Position = new Vector2(DetourBase.ScreenCenter.X - 460, DetourBase.ScreenHeight - 220);
            RightBumper.Position = new Vector2(DetourBase.ScreenCenter.X + 430, DetourBase.ScreenHeight - 250);
              
            LeftBumper.Position = new Vector2(DetourBase.ScreenCenter.X - 530, DetourBase.ScreenHeight - 207);
            LeftBumper.Visible = false;

            if (a != null) { A.Label = (a.Length > 0) ? a : Properties.Resources.abutton_default_prompt; A.Visible = true; A.IconToTheRightOfTheText = true; }
            else A.Visible = false;
            if (b != null) { B.Label = (b.Length > 0) ? b : Properties.Resources.bbuton_default_prompt; B.Visible = true; }
            else B.Visible = false;
            if (x != null) { X.Label = (x.Length > 0) ? x : Properties.Resources.xbutton_default_prompt; X.Visible = true; }
            else X.Visible = false;
            if (y != null) { Y.Label = (y.Length > 0) ? y : Properties.Resources.ybutton_default_prompt; Y.Visible = true; Y.IconToTheRightOfTheText = true; }
            else Y.Visible = false;
            if (start != null) { Start.Label = (start.Length > 0) ? start : Properties.Resources.startbutton_default_prompt; Start.Visible = true; Start.IconToTheRightOfTheText = true; }
            else Start.Visible = false;
            if (leftTrigger != null) { LeftTrigger.Label = (leftTrigger.Length > 0) ? leftTrigger : Properties.Resources.ybutton_default_prompt; LeftTrigger.Visible = true; LeftTrigger.IconToTheRightOfTheText = true; }
            else LeftTrigger.Visible = false;
            if (rightBumper != null) { RightBumper.Label = (rightBumper.Length > 0) ? rightBumper : Properties.Resources.ybutton_default_prompt; RightBumper.Visible = true; RightBumper.IconToTheRightOfTheText = true; }
            else RightBumper.Visible = false;
            RightTrigger.Visible = false;
            LeftThumbstick.Visible = false;
        }
        /// <summary>
        /// Calls the seven-argument form first, which hides LeftBumper, and then shows LeftBumper
        /// if a label is given. An empty label falls back to the controls_editor_LB resource.
        /// </summary>
        protected void SetButtonState(string a, string b, string x, string y, string start, string leftTrigger, string rightBumper, string leftBumper)
        {
            SetButtonState(a, b, x, y, start, leftTrigger, rightBumper);
            LeftBumper.ShowBackgroundBar = false;
            LeftBumper.Position = new Vector2(DetourBase.ScreenCenter.X - 530, DetourBase.ScreenHeight - 207);
            if (leftBumper != null)
            {
                LeftBumper.Label = (leftBumper.Length > 0) ? leftBumper : Properties.Resources.controls_editor_LB;
                LeftBumper.Visible = true;
                LeftBumper.IconToTheRightOfTheText = true;
            }
            else LeftBumper.Visible = false;
        }
        /// <summary>
        /// Stacks A, B, X, Y and Start downward from y 780, 42 pixels apart. On a screen 1920 wide
        /// they all sit at x 1590.
        /// </summary>
        public static void SetDefaultButtonPositionsEtc()
        {
            int screenX = DetourBase.ScreenWidth - DEFAULT_CONTROLLER_BUTTON_A_XPOS_FROM_RIGHT;
            int screenY = DEFAULT_CONTROLLER_BUTTON_A_YPOS;
            int ysep = DEFAULT_CONTROLLER_BUTTON_VERT_SPACE;
            A.Position = new Vector2(screenX, screenY); screenY += ysep;
            B.Position = new Vector2(screenX, screenY); screenY += ysep;
            X.Position = new Vector2(screenX, screenY); screenY += ysep;
            Y.Position = new Vector2(screenX, screenY); screenY += ysep;
            Start.Position = new Vector2(screenX, screenY); screenY += ysep;
            A.ShowBackgroundBar = B.ShowBackgroundBar = X.ShowBackgroundBar = Y.ShowBackgroundBar = true;
        }
        /// <summary>
        /// Skips the frame only while playing with tooltips off and not editing. Otherwise it draws
        /// all eleven maps and then updates them, so each frame shows the state left by the
        /// previous update.
        /// </summary>
        public static void DrawPromptButtons(float delta)
        {
            if (!DetourBase.Gm.ShowTooltips && DetourBase.Gm.IsPlaying && !DetourBase.Gm.IsEditing)
                return;

            A.Draw();
            B.Draw();
            X.Draw();
            Y.Draw();
            LeftTrigger.Draw();
            RightTrigger.Draw();
            RightBumper.Draw();
            LeftBumper.Draw();
            LeftThumbstick.Draw();
            Start.Draw();
            Back.Draw();


            A.Update(delta);
            B.Update(delta);
            X.Update(delta);
            Y.Update(delta);
            LeftTrigger.Update(delta);
            RightTrigger.Update(delta);
            RightBumper.Update(delta);
            LeftBumper.Update(delta);
            LeftThumbstick.Update(delta);
            Start.Update(delta);
            Back.Update(delta);
        }
        #endregion

        /// <summary>
        /// Empty strings pick the default textures, and the title is placed using
        /// TheMenuTitleBrownBoxYOffset. In every overload a null argument skips that sprite
        /// entirely.
        /// </summary>
        public void SetBackground()
        {
            SetBackground("", "");
        }

        public void SetBackground(string background, string menuBackground)
        {
            SetBackground(background, menuBackground, "GUI\\menutitle", TheMenuTitleBrownBoxYOffset);
        }

        public void SetBackground(string background, string menuBackground, string menuTitle)
        {
            SetBackground(background, menuBackground, menuTitle, TheMenuTitleBrownBoxYOffset);
        }
        
        public void SetBackground(string background, string menuBackground, string menuTitle, float menuTopOffset)
        {
            SetBackground(background, menuBackground, menuTitle, new Vector2(0f, menuTopOffset));
        }

        /// <summary>
        /// The background and menu background are anchored 200 left of the screen centre. The title
        /// is placed at centre x - 200 + menuOffset.X and y 240 + menuOffset.Y, so the default
        /// offset of 38 puts it at y 278. Each call adds new sprites to ElementManager and repoints
        /// the fields, while sprites from earlier calls stay in the manager.
        /// </summary>
        public void SetBackground(string background, string menuBackground, string menuTitle, Vector2 menuOffset)
        {
            // offset the menu, title, etc by the below value, use this for change
            Vector2 anchor = new Vector2(DetourBase.ScreenCenter.X - 200, DetourBase.ScreenCenter.Y);

            if (!Use3DBackground)
            {
                if (background != null)
                {
                    TheBackgroundElement = new Sprite(DetourBase.Content.Load<Texture2D>(background.Length > 0 ? background : "GUI\\background"), anchor);
                    TheBackgroundElement.SpriteAnimation = Sprite.Animation.Appear;
                    ElementManager.Add(TheBackgroundElement);
                }
            }

            if (menuBackground != null)
            {
                TheMenuBackgroundElement = new Sprite(DetourBase.Content.Load<Texture2D>(menuBackground.Length > 0 ? menuBackground : "GUI\\mainmenu"), anchor);
                // A popup flag set before this call is honoured here, because the IsPopupScreen
                // setter could not reach a sprite that did not exist yet.
                if (IsPopupScreen)
                    TheMenuBackgroundElement.SpriteAnimation = Sprite.Animation.FadedZoom;
                ElementManager.Add(TheMenuBackgroundElement);
            }



            if (menuTitle != null)
            {
                TheMenuTitleElement = new Sprite(DetourBase.Content.Load<Texture2D>(menuTitle.Length > 0 ? menuTitle : "GUI\\menutitle"), Vector2.Zero);
                TheMenuTitleElement.Position = new Vector2(DetourBase.ScreenCenter.X + menuOffset.X - 200, 240 + menuOffset.Y);
                ElementManager.Add(TheMenuTitleElement);
            }
        }
 

        /// <summary>
        /// The base implementation clears existing children. OnEnter calls this on the first entry,
        /// and UpdateBegin calls it when ForceMenuLayout is set.
        /// </summary>
        public virtual void SetupMenuItems()
        {
            ClearItems();
        }

        /// <summary>
        /// ElapsedTime keeps growing here and is reset to zero only by SwitchTo on the screen being
        /// entered.
        /// </summary>
        public virtual void UpdateBegin()
        {
            ElapsedTime += DetourBase.DeltaT;
            VerifySignedIn();
            if (ForceMenuLayout)
            {
                Point effSize = GameWrapper.ComputeEffectiveSize(new Rectangle(0, 0, DetourBase.Gm.GraphicsDevice.Viewport.Width, DetourBase.Gm.GraphicsDevice.Viewport.Height));
                float scale = GameWrapper.ComputeScale(new Rectangle(0, 0, DetourBase.Gm.GraphicsDevice.Viewport.Width, DetourBase.Gm.GraphicsDevice.Viewport.Height));

                Rect = new Rectangle((int)((DetourBase.Gm.GraphicsDevice.Viewport.Width) / (2.0f * scale) - (effSize.X / 2)),
                               (int)((DetourBase.Gm.GraphicsDevice.Viewport.Height) / (2.0f * scale) - (effSize.Y / 2)),
                               effSize.X, effSize.Y);
                SetupMenuItems();
                ForceMenuLayout = false;
            }
        }

        /// <summary>
        /// Looks at players in order and stops after the first matching press, so there is at most
        /// one navigation step per call. When the current screen is a GameWrapper, the item-menu
        /// bindings drive navigation. Otherwise only the current screen reacts to the menu
        /// bindings, and a LobbyBase whose OnPlayersItems is true ignores every player.
        /// </summary>
        public void ActOnNavControllerMenuButtons()
        {
            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
                Player p = DetourBase.Gm.Players[i];
                if (DetourBase.Gm.CurrentScreen is GameWrapper)
                {
                    if (p.IsPressed(KeyBinding.BindingCode.ItemMenuRight)) { NavNext(); break; }
                    if (p.IsPressed(KeyBinding.BindingCode.ItemMenuLeft)) { NavPrev(); break; }
                    if (p.IsPressed(KeyBinding.BindingCode.ItemMenuDown)) { NavMetaNext(); break; }
                    if (p.IsPressed(KeyBinding.BindingCode.ItemMenuUp)) { NavMetaPrev(); break; }
                }
                else if (this == DetourBase.Gm.CurrentScreen)
                {
                    if (this is LobbyBase && (this as LobbyBase).OnPlayersItems)
                    { continue; }
                    if (p.IsPressed(KeyBinding.BindingCode.MenuNext)) { NavNext(); break; }
                    if (p.IsPressed(KeyBinding.BindingCode.MenuPrev)) { NavPrev(); break; }
                    if (p.IsPressed(KeyBinding.BindingCode.MetaMenuNext)) { NavMetaNext(); break; }
                    if (p.IsPressed(KeyBinding.BindingCode.MetaMenuPrev)) { NavMetaPrev(); break; }
                }
            }
        }

        /// <summary>
        /// Runs any background screen first, as idle. Input, hold timing and menu ambience are
        /// handled only when this screen is not idle and is useable. After that come in-game
        /// ambience, the base update, navigation, elements and Xoffset.
        /// </summary>
        public virtual void Update(bool idle)
        {
            bool upDownHeld = false;

            if (FirstUpdate)
            {
                FirstUpdate = false;
            }

            if (BackgroundScreen != null && BackgroundScreen != this) BackgroundScreen.Update(true);

            if (!idle && IsUseable())
            {
                // Ambient Sounds
                if (!DetourBase.Gm.IsPlaying) UpdateMenuAmbientSfx();

                for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
                {
                    Player p = DetourBase.Gm.Players[i];
                    // Remote and AI players count neither toward held directions nor toward
                    // Escape.
                    if (!p.IsLocal || p.IsAI) continue;
                    
                    // process nav buttons
                    if (AnyUpDownHeld(p)) upDownHeld = true;

                    if (BOrBackButtonTarget != null && p.IsPressed(KeyBinding.BindingCode.Escape))
                    {
                        DetourBase.Gm.PlayMenuClick();
                        SwitchTo(BOrBackButtonTarget, BackButtonReason, p);
                        // Returning here skips the rest of this frame's update for the old screen,
                        // including base.Update, navigation and element updates.
                        return;
                    }
                }

                // Traced example: holding down, the timer crosses 0.3 s and the flag is set in
                // that frame. On the next frame the timer already exceeds 0.1 s, so the holds are
                // cleared and the timer restarts at zero. After that it repeats about every 0.1 s.
                // The timer runs even when auto repeat is off.
                if (!upDownHeld)
                {
                    UpDownHoldTime = 0;
                    IsPastFirstDelay = false;
                }
                else
                    UpDownHoldTime += DetourBase.DeltaT;

                if (UseUpDownAutoRepeat)
                {
                    if (!IsPastFirstDelay && UpDownHoldTime > InitialUpDownHoldDelay)
                        IsPastFirstDelay = true;
                    else
                    {
                        if (IsPastFirstDelay && UpDownHoldTime > SubsequentUpDownHoldTime)
                        {
                            UpDownHoldTime = 0;
                            // jump back to neutral in order for auto repeat to occur
                            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
                                DetourBase.Gm.Players[i].ClearButtonHolds();
                        }
                    }
                }
            }

            // Ambient Sounds
            if (!idle && DetourBase.Gm.IsPlaying)
                UpdateInGameAmbientSoundEffects();

            base.Update(idle);

            // Game Wrapper And All Screens Use Nav Controlls
            ActOnNavControllerMenuButtons();
           
            // Only runs when this call did not return early on Escape.
            ElementManager.Update(DetourBase.DeltaT);
            
            if(TheMenuBackgroundElement!=null)
                Xoffset = (int)TheMenuBackgroundElement.Position.X-960;
        }

        /// <summary>
        /// Each roll happens once per call, so the birds sound has a 1 in 1000 chance each time
        /// this runs from Update.
        /// </summary>
        private static void UpdateMenuAmbientSfx()
        {
            if (Detour.Rand.NextDouble() < 0.001) Detour.Gm.PlayGlobalSfx("ambient_birds");
            if (Detour.Rand.NextDouble() < 0.002) Detour.Gm.PlayGlobalSfx("ambient_wetlands");
            if (Detour.Rand.NextDouble() < 0.0002) Detour.Gm.PlayGlobalSfx("ambient_wind");
        }

        /// <summary>
        /// Dawn rolls only for birds. Storm rolls for lightning and requests the rain sound on
        /// every call. Other weather rolls the three general sounds at 1 in 1000 each.
        /// </summary>
        private static void UpdateInGameAmbientSoundEffects()
        {
            if (Weather.Current == Weather.WeatherType.Dawn)
            {
                if (Detour.Rand.NextDouble() < 0.004) Detour.Gm.PlayGlobalSfx("ambient_birds");
            }
            else if (Weather.Current == Weather.WeatherType.Storm)
            {
                if (Detour.Rand.NextDouble() < 0.005) Detour.Gm.PlayGlobalSfx("ambient_distantlightning");
                Detour.Gm.PlayGlobalSfx("ambient_rain");
            }
            else
            {
                if (Detour.Rand.NextDouble() < 0.001) Detour.Gm.PlayGlobalSfx("ambient_birds");
                if (Detour.Rand.NextDouble() < 0.001) Detour.Gm.PlayGlobalSfx("ambient_wetlands");
                if (Detour.Rand.NextDouble() < 0.001) Detour.Gm.PlayGlobalSfx("ambient_wind");
            }
        }

        /// <summary>
        /// Checks only the thumbstick and DPad directions on the player, not the key bindings that
        /// ActOnNavControllerMenuButtons uses.
        /// </summary>
        public bool AnyUpDownHeld(Player p)
        {
            return (p.IsButtonHeld(Buttons.LeftThumbstickDown) || p.IsButtonHeld(Buttons.LeftThumbstickUp) || p.IsButtonHeld(Buttons.DPadDown) || p.IsButtonHeld(Buttons.DPadUp));
        }
        
        /// <summary>
        /// Button callback. It does nothing without a target, and otherwise it switches with
        /// ReasonType.None.
        /// </summary>
        public void SwitchScreenButtonCallback(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            if (nextScreen == null)
                return;

            SwitchTo(nextScreen as ScreenBase, p);
        }

        public virtual void UpdateEnd()
        {

        }

        /// <summary>
        /// Layout runs before anything is drawn. A background screen is drawn as idle, then the
        /// default batch is ended and restarted so this screen draws in a fresh batch on top. An
        /// exception from the base draw is shown in a message box instead of escaping.
        /// </summary>
        public override void Draw(bool idle)
        {
            Layout();

            if (VerifySignedIn()) return;

            if (BackgroundScreen != null)
            {
                BackgroundScreen.Draw(true);
                DetourBase.Gm.EndDrawDefault();
                DetourBase.Gm.BeginDrawDefault("ScreenBase: BackgroundScreen");
            }


            try
            {
                base.Draw(idle);
            }
            catch (Exception e) { MessageBox.Show("Ex " + e.Message); }
        }
        public virtual void DrawMenuItemBackground()
        {
        }

        /// <summary>
        /// SetupMenuItems calls this before a rebuild, so items from an earlier layout are disposed
        /// through DisposeAllChildern.
        /// </summary>
        public virtual void ClearItems()
        {
            DisposeAllChildern();
        }

        public int DefaultButtonWidth()
        {
            return 450;
        }

        /// <summary>
        /// SwitchTo passes true for forward moves and false when heading to a back target. Only the
        /// menu background and title sprites receive the value.
        /// </summary>
        public virtual void SetAnimateDirection(bool moveFromRight)
        {
            if (TheMenuBackgroundElement != null) TheMenuBackgroundElement.MoveFromRight = moveFromRight;
            if (TheMenuTitleElement != null) TheMenuTitleElement.MoveFromRight = moveFromRight;
        }

        /// <summary>
        /// Works on DetourBase.Gm.CurrentScreen rather than this for the leave step. If OnLeave
        /// returns false the switch stops, but the player, cleared buttons and TheReason are
        /// already set. PreviousScreen changes only for non-popup targets. So after A to B and then
        /// B to popup P, the code deactivates A again and B stays Active beneath P.
        /// </summary>
        public virtual void SwitchTo(ScreenBase nextScreen, ReasonType reason, Player p)
        {
            DetourBase.Gm.PlayGlobalSfx("menu_transition");

            ThePlayer = p; nextScreen.ThePlayer = p;
            DetourBase.Gm.ClearAllPlayersButtons();
            TheReason = reason;

            DetourBase.Gm.CurrentScreen.NextIsPopupScreen = nextScreen.IsPopupScreen;
            if (!DetourBase.Gm.CurrentScreen.OnLeave())
                return;

            if (!nextScreen.IsPopupScreen)
            {
                bool down = (nextScreen != BOrBackButtonTarget) && (nextScreen != BackButtonTarget);
                nextScreen.SetAnimateDirection(down);
                this.SetAnimateDirection(down);
                DetourBase.Gm.PreviousScreen = DetourBase.Gm.CurrentScreen;
                
            }

            if (DetourBase.Gm.PreviousScreen != null) DetourBase.Gm.PreviousScreen.Active = false;
            nextScreen.Active = true;

            DetourBase.Gm.CurrentScreen = nextScreen;

            // some screens need to look at their activation time, so call on enter after the conditional is finished:
            nextScreen.ElapsedTime = 0.0f;
            DetourBase.Gm.ScreenSwitchedThisFrame = true;
            DetourBase.Gm.ScreenSwitchedLastFrame = true;
            // OnEnter runs last, so it sees the new CurrentScreen and PreviousScreen and the
            // zeroed ElapsedTime.
            DetourBase.Gm.CurrentScreen.OnEnter();
        }

        public virtual void SwitchTo(ScreenBase nextScreen, Player p)
        {
            SwitchTo(nextScreen, ReasonType.None, p);
        }

        /// <summary>
        /// Resets the hold timer so a hold carried over from the last screen does not auto repeat
        /// straight away. The first entry builds the items.
        /// </summary>
        public virtual void OnEnter()
        {
            UpDownHoldTime = 0f;
            if (FirstOnEnter)
            {
                FirstOnEnter = false;
                SetupMenuItems();
            }

            // For popups, only bring the menu background in
            Element.State onOff = DetourBase.Gm.PreviousScreen != null && DetourBase.Gm.PreviousScreen.IsPopupScreen && !IsPopupScreen? Element.State.FadeOut : Element.State.Visible;

            if (TheBackgroundElement != null) TheBackgroundElement.CurrentState = Element.State.Visible;
            if (TheMenuBackgroundElement != null) TheMenuBackgroundElement.CurrentState = onOff;
            if (TheMenuTitleElement != null) TheMenuTitleElement.CurrentState = onOff;
            if (TheTranslucentBgElement != null) TheTranslucentBgElement.CurrentState = onOff;
        }

        /// <summary>
        /// When the incoming screen is a popup and the outgoing one is not, this keeps every
        /// element as it is so the screen stays shown behind the popup, and it skips the controller
        /// wait. Otherwise the background is hidden and the menu parts fade. This version always
        /// returns true, and an override returning false makes SwitchTo stop.
        /// </summary>
        public virtual bool OnLeave()
        {
            if (NextIsPopupScreen && !DetourBase.Gm.CurrentScreen.IsPopupScreen)
                return true;

            if (TheBackgroundElement != null) TheBackgroundElement.CurrentState = Element.State.Hidden;
            if (TheMenuBackgroundElement != null) TheMenuBackgroundElement.CurrentState = Element.State.FadeOut;
            if (TheMenuTitleElement != null) TheMenuTitleElement.CurrentState = Element.State.FadeOut;
            if (TheTranslucentBgElement != null) TheTranslucentBgElement.CurrentState = Element.State.FadeOut;


            // Runs only on a full leave, not when a popup opens over this screen.
            DetourBase.Gm.ForceAllPlayersToWaitForClearControllerButtons();

            return true;
        }

        public ScreenBase GetOwnerScreen()
        {
            return this;
        }

        /// <summary>
        /// Goes through the FocusMenuItem setter's null branch, so only the item GetFocusItem
        /// reports loses focus.
        /// </summary>
        public void ClearFocus()
        {
            FocusMenuItem = null;
        }
    }
}
