/*
 * Builds and runs the single-player challenge menu, which has up to 27 challenge icons in a grid
 * over three panels (easy, medium, hard). LoadBoardDefsWorker must first fill ScenarioInfoCache
 * and player preferences; OnEnter then resets the local gamer and calls SetupMenuItems, which
 * rebuilds every panel and icon from each human player's progress. Each frame, Update copies the
 * focused icon's title and description into the panel that holds it, and Draw shows a host
 * portrait plus one portrait per opponent of the focused challenge. Moving focus reloads the
 * opponent list from the scenario file. A click goes through ClickedOnAnIcon to LoadGame, which
 * loads the scenario and starts the match.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Detour.ScreenComponents;
using PalmEngine;
using Detour.Tutorial;


namespace Detour.Screens
{
    public class Singleplayer: ScreenBase
    {
        /// <summary>
        /// Created when the class is first used, with no parent; the constructor reads
        /// DetourBase.Gm.Content, so the game object must exist before anything touches this class.
        /// </summary>
        public static Singleplayer Singelton = new Singleplayer(null);
        /// <summary>
        /// While true, Draw skips one frame and clears the flag; OnEnter sets it again on every
        /// entry.
        /// </summary>
        public bool JustAppeared = true;
        private Texture2D PortraitBackground;

        /// <summary>
        /// Filled at most once, by LoadBoardDefsWorker. SetupMenuItems reads it without a null
        /// check, so the worker must run before the screen is entered.
        /// </summary>
        public List<ScenarioFileInfo> ScenarioInfoCache;
        public GridComponent Grid;

        TextureComponent LeftMenuBackTexture;
        TextureComponent MiddleMenuBackTexture;
        TextureComponent RightMenuBackTexture;
        public TextBlockComponent LeftDescriptionTitleBlock;
        public TextBlockComponent MiddleDescriptionTitleBlock;
        public TextBlockComponent RightDescriptionTitleBlock;
        public TextBlockComponent LeftDescriptionBlock;
        public TextBlockComponent MiddleDescriptionBlock;
        public TextBlockComponent RightDescriptionBlock;


        public TextButtonComponent LeaveButton;

        private InGameIconButtonComponent clickedSource;

        /// <summary>
        /// Opponents of the focused challenge in AI-color order; Draw stacks one portrait per
        /// entry, and Update empties the list when nothing has focus.
        /// </summary>
        public List<Tutorial.Script.Actor> TheActors = new List<Script.Actor>();

        private int OverallTopY = 570;
        /// <summary>
        /// After SetupMenuItems it holds 9, 18 or 27, the number of icons built.
        /// </summary>
        private int displayLimit = 27;

        public Singleplayer(ScreenComponent parent)
            : base(parent, "Singleplayer")
        {
            SetBackground("", ""); 
            TheMenuBackgroundElement.Position = new Vector2(960, OverallTopY);
            SetupCoordsList();
            PortraitBackground = DetourBase.Gm.Content.Load<Texture2D>("GUI\\portraitholder");
        }

        /// <summary>
        /// This should be called outside of the screen so that the gui is responsive
        /// </summary>
        public void LoadBoardDefsWorker()
        {
            // The scenario list is read from disk only on the first call; later calls reuse it.
            if (ScenarioInfoCache == null)
            {
                ScenarioInfoCache = DetourBase.Sc.GetScenarioFileInfos(Scenario.ScenarioSource.DefaultMaps, true, false, true);
            }
            foreach (Player p in DetourBase.Gm.Players)
            {
                p.LoadGamerPrefsIf();
            }
            // Tells the loading popup the background work has finished, after both the scenario
            // list and all player preferences are loaded.
            LoadingPopup.Singelton.DoneCallback();
        }
        public override void OnEnter()
        {
            // Moves the local gamer to seat one in yellow and makes it party leader, because a
            // challenge is always hosted by this one local player.
            DetourBase.Gm.ALocalGamer.PlayerPosition = Player.PlayerPositionType.One;
            JustAppeared = true;
            LoadingPopup.Singelton.LoadIsDoneFlag = LoadingPopup.LoadingStatusType.Idle;
            Player.ClearAllGamePadLockouts();



            base.OnEnter();

            // After a finished match the game server is set up again before the menu is rebuilt.
            if (ScreenBase.TheReason == ReasonType.GameOver)
            {
                DetourBase.Gm.SetupGameServer(true, true);
            }

            SetButtonState("", "", null, null, null, null, null);
            // The A and B button prompts are moved 100 pixels right of where SetButtonState places
            // them.
            A.Position += new Vector2(100, 0);
            B.Position += new Vector2(100, 0);
            DetourBase.Gm.ALocalGamer.IsPartyLeader = true;
            DetourBase.Gm.ALocalGamer.PositionColor = Player.PlayerColor.Yellow;
            SetupMenuItems();
        }
        public override bool OnLeave()
        {

            return base.OnLeave();
        }
        public override void SetupMenuItems()
        {
            base.SetupMenuItems();
            // Highest completed challenge count over all human players; AI players are skipped.
            // Icons with a lower zero-based index are shown as done.
            int threestarbestonPage = 0;
            // Highest unlocked challenge number over human players, starting at 1 so the first
            // challenge is always playable. Icons with a lower zero-based index are playable.
            int threeStarsOnHisto_plusone = 1;
            for (int i = 0; i < DetourBase.Gm.Players.Count; i++)
            {
                Player p = DetourBase.Gm.Players[i];
                if (p.IsAI)
                    continue;
                if (p.SinglePlayerMaxCompletedNumber > threestarbestonPage)
                {
                    threestarbestonPage = p.SinglePlayerMaxCompletedNumber;
                }
                if (p.SinglePlayerMaxUnlockedNumber > threeStarsOnHisto_plusone)
                {
                    threeStarsOnHisto_plusone = p.SinglePlayerMaxUnlockedNumber;
                }
            }
            // Both counts are clamped to 27, the number of challenge icons.
            if (threestarbestonPage > 27)
            {
                threestarbestonPage = 27;
            }
            if (threeStarsOnHisto_plusone > 27)
            {
                threeStarsOnHisto_plusone = 27;
            }

            // Three identical panels are placed at X -400, 0 and 400. Each has a title block at Y
            // 330, a description block at Y 400 and a difficulty label at Y 15. Update fills the
            // blocks of whichever panel holds the focused icon.
            MiddleMenuBackTexture = new TextureComponent(this, "GUI\\spchallenges", 318, 680);
            MiddleMenuBackTexture.LocationMethod = LocationMethodEnum.Centered;
            MiddleMenuBackTexture.X = 0;
            MiddleMenuBackTexture.Y = 0;

            MiddleDescriptionTitleBlock = new TextBlockComponent(MiddleMenuBackTexture, "blank_text");
            MiddleDescriptionTitleBlock.LocationMethod = LocationMethodEnum.UpperCenter;
            MiddleDescriptionTitleBlock.Y = 330;
            MiddleDescriptionTitleBlock.Width = 280;
            MiddleDescriptionTitleBlock.TheFont = DetourBase.Gm.Font22;

            MiddleDescriptionBlock = new TextBlockComponent(MiddleMenuBackTexture, "blank_text");
            MiddleDescriptionBlock.LocationMethod = LocationMethodEnum.UpperCenter;
            MiddleDescriptionBlock.Y = 400;
            MiddleDescriptionBlock.Width = 280;
            LabelComponent lc = new LabelComponent(MiddleMenuBackTexture, "spchallenges_medium");
            lc.LocationMethod = LocationMethodEnum.UpperCenter;
            lc.Y = 15;
            lc.TheFont = DetourBase.Gm.Font24;
            lc.TextAlignment = LocationMethodEnum.Centered;

            LeftMenuBackTexture = new TextureComponent(this, "GUI\\spchallenges", 318, 680);
            LeftMenuBackTexture.LocationMethod = LocationMethodEnum.Centered;
            LeftMenuBackTexture.X = -400;
            LeftMenuBackTexture.Y = 0;

            LeftDescriptionTitleBlock = new TextBlockComponent(LeftMenuBackTexture, "blank_text");
            LeftDescriptionTitleBlock.LocationMethod = LocationMethodEnum.UpperCenter;
            LeftDescriptionTitleBlock.Y = 330;
            LeftDescriptionTitleBlock.Width = 280;
            LeftDescriptionTitleBlock.TheFont = DetourBase.Gm.Font22;

            LeftDescriptionBlock = new TextBlockComponent(LeftMenuBackTexture, "blank_text");
            LeftDescriptionBlock.LocationMethod = LocationMethodEnum.UpperCenter;
            LeftDescriptionBlock.Y = 400;
            LeftDescriptionBlock.Width = 280;
            lc = new LabelComponent(LeftMenuBackTexture, "spchallenges_easy");
            lc.LocationMethod = LocationMethodEnum.UpperCenter;
            lc.Y = 15;
            lc.TheFont = DetourBase.Gm.Font24;
            lc.TextAlignment = LocationMethodEnum.Centered;



            RightMenuBackTexture = new TextureComponent(this, "GUI\\spchallenges", 318, 680);
            RightMenuBackTexture.LocationMethod = LocationMethodEnum.Centered;
            RightMenuBackTexture.X = 400;
            RightMenuBackTexture.Y = 0;

            RightDescriptionTitleBlock = new TextBlockComponent(RightMenuBackTexture, "blank_text");
            RightDescriptionTitleBlock.LocationMethod = LocationMethodEnum.UpperCenter;
            RightDescriptionTitleBlock.Y = 330;
            RightDescriptionTitleBlock.Width = 280;
            RightDescriptionTitleBlock.TheFont = DetourBase.Gm.Font22;

            RightDescriptionBlock = new TextBlockComponent(RightMenuBackTexture, "blank_text");
            RightDescriptionBlock.LocationMethod = LocationMethodEnum.UpperCenter;
            RightDescriptionBlock.Y = 400;
            RightDescriptionBlock.Width = 280;

            lc = new LabelComponent(RightMenuBackTexture, "spchallenges_hard");
            lc.LocationMethod = LocationMethodEnum.UpperCenter;
            lc.Y = 15;
            lc.TheFont = DetourBase.Gm.Font24;
            lc.TextAlignment = LocationMethodEnum.Centered;

            // A 9 by 3 grid of icons in three horizontal groups, one group per panel.
            Grid = new GridComponent(this);
            Grid.CountHorizontal = 9;
            Grid.CountVertical = 3;
            Grid.HorizontalGroupCount = 3;
            Grid.LocationMethod = LocationMethodEnum.Centered;
            Grid.X = -434;
            Grid.Y = -250;
            Grid.HGap = 98;
            Grid.VGap = 90;
            Grid.HGapExtra = 105;

            // With AllSinglePlayer set, every challenge counts as unlocked, so all 27 icons are
            // built.
            if (Detour.AllSinglePlayer)
            {
                threeStarsOnHisto_plusone = 27;
            }

            displayLimit = threeStarsOnHisto_plusone;

            // Rounds the unlocked count up to a whole panel of nine. For example, 6 unlocked gives
            // 9 icons and 12 gives 18. Panels beyond that are hidden further down.
            if (displayLimit < 9)
            {
                displayLimit = 9;
            }
            else if (displayLimit < 18)
            {
                displayLimit = 18;
            }
            else
            {
                displayLimit = 27;
            }

            for (int i = 0; i < displayLimit; i++)
            {
                ScenarioFileInfo cur = null;
                // Linear search for the scenario whose SingleplayerIdx equals the 1-based
                // challenge number. A gap in the numbering stops the menu build with an exception.
                for (int j = 0; j < ScenarioInfoCache.Count; j++)
                {
                    if (ScenarioInfoCache[j].SingleplayerIdx == i + 1)
                    {
                        cur = ScenarioInfoCache[j];
                        break;
                    }
                }
                if (cur == null)
                    throw new Exception("Single player scenario " + (i + 1) + " is missing?");

                bool availableFlag = false;
                bool completedFlag = false;
                if (Detour.AllSinglePlayer)
                {
                    availableFlag = true;
                    completedFlag = true;
                }
                else
                {
                    // Example: a player has completed 5 challenges and unlocked 6, with a display
                    // limit of 9. Icons 0 to 4 are done, icon 5 is playable, and icons 6 to 8 are
                    // locked.
                    if (i < threestarbestonPage)
                    {
                        completedFlag = true;
                    }

                    if (i < threeStarsOnHisto_plusone)
                    {
                        availableFlag = true;
                    }
                }

                InGameIconButtonComponent igibc = new InGameIconButtonComponent(Grid,
                    "GUI\\challenge_done",
                    new ClickHandler(ClickedOnAnIcon));
                igibc.EventHandler = new ClickHandler(ClickedOnAnIcon);
                igibc.Width = igibc.Height = 96;


                igibc.CanTakeHoverFlag = true;
                igibc.IsHoverTakesFocus = true;
                igibc.HoverHighlights = true;
                // The icon carries the scenario file name for LoadGame and GetScenarioActors, and
                // its 1-based challenge number for Update and Draw.
                igibc.ClientObject = cur.Name + ".scn";
                igibc.ClientInt = i + 1;
                // Focus changes go to IconSelectHandler, which reloads this icon's opponents from
                // its scenario file.
                igibc.OnFocus = new EventHandler(IconSelectHandler);
                // Text comes from resource keys built from the challenge number. For i = 0, these
                // are "spchallenge_1_des" and "spchallenge_1_title".
                igibc.Description = global::Detour.Properties.Resources.ResourceManager.GetString("spchallenge_" + (i + 1) + "_des", global::Detour.Properties.Resources.Culture);
                igibc.Tooltip = global::Detour.Properties.Resources.ResourceManager.GetString("spchallenge_" + (i + 1) + "_title", global::Detour.Properties.Resources.Culture);
                igibc.Active = availableFlag || completedFlag;
                // Done takes precedence over playable; locked icons get the same texture for both
                // states and are inactive.
                if (completedFlag)
                {
                    igibc.TextureNormal = DetourBase.Gm.Content.Load<Texture2D>("GUI\\challenge_done");
                    igibc.TextureSelected = DetourBase.Gm.Content.Load<Texture2D>("GUI\\challenge_done_selected");
                    igibc.Active = true;
                }
                else if (availableFlag)
                {
                    igibc.TextureNormal = DetourBase.Gm.Content.Load<Texture2D>("GUI\\challenge");
                    igibc.TextureSelected = DetourBase.Gm.Content.Load<Texture2D>("GUI\\challenge_selected");
                    igibc.Active = true;
                }
                else
                {
                    igibc.TextureNormal = DetourBase.Gm.Content.Load<Texture2D>("GUI\\challenge_locked");
                    igibc.TextureSelected = DetourBase.Gm.Content.Load<Texture2D>("GUI\\challenge_locked");
                    igibc.Active = false;
                }
            }

            // With 9 icons only the easy panel stays visible; with 18 the hard panel is also
            // hidden.
            if (displayLimit < 18)
            {
                MiddleMenuBackTexture.IsVisible = false;
            }
            if (displayLimit < 27)
            {
                RightMenuBackTexture.IsVisible = false;
            }

            // Focus is set in the grid before the leave button exists, so it lands on an icon. The
            // portraits are then loaded at once, so the first frame that is drawn already shows
            // them. UpdatePortraits requires a non-null icon.
            Grid.EnsureFocus();
            Grid.SetFocusToLastItem();
            BOrBackButtonTarget = MainMenu.Singelton;
            // The back button sits in the lower left of the easy panel, which is always visible,
            // and leads to the main menu.
            LeaveButton = new TextButtonComponent(LeftMenuBackTexture,
                "back_to_previous_menu_short", true,
               new ClickHandler(SwitchScreenButtonCallback), BOrBackButtonTarget);
            LeaveButton.SetMinWidth(200);
            LeaveButton.TextAlignment = LocationMethodEnum.Centered;
            LeaveButton.InvertTextColor = true;

            LeaveButton.LocationMethod = LocationMethodEnum.LowerLeft;
            LeaveButton.SetupDefaultFocusTexture();
            LeaveButton.X = 10;
            LeaveButton.Y = 70;
            LeaveButton.Id = "LeaveButton";
            LeaveButton.IsVisible = true;


            UpdatePortraits(Grid.GetFocusItem() as InGameIconButtonComponent);
        }
        private void SetupCoordsList()
        {
        }

        public override void Draw(bool idle)
        {
            if (JustAppeared)
            {
                JustAppeared = false;
                return;
            }
            // Nothing more is drawn this frame when VerifySignedIn returns true.
            if (VerifySignedIn())
                return;

            base.Draw(idle);

            // The host portrait sits on the left, at 10% of screen width plus 50 (242 on a
            // 1920-wide screen), at the vertical center of the hard panel.
            int xL = (int)(DetourBase.Gm.ScreenRect.Width * 0.1f) + 50;
            int yL = RightMenuBackTexture.AbsoluteRect.Center.Y;
            // Challenges 26 and 27 use the hippie face for the host portrait; all others use the
            // default one.
            if (Grid.GetFocusItem() != null && (Grid.GetFocusItem().ClientInt == 26 || Grid.GetFocusItem().ClientInt == 27))
            {
                DrawPortrait(xL, yL, "crease_hippie_0", false);
            }
            else
            {
                DrawPortrait(xL, yL, "crease_default_0", false);
            }

            

            int height =PortraitBackground.Height + 10;
            // Opponent portraits are stacked at one background height plus 10 apart, centered on
            // that same Y. With two, they sit half a step above and below; with three, one step
            // above, on and below. One portrait is not shifted, and neither are four or more.
            if (TheActors.Count == 2)
            {
                yL -= height / 2;
            }
            else if (TheActors.Count == 3)
            {
                yL -= height;
            }

            // Opponents are drawn 180 pixels right of the hard panel's right edge.
            xL = RightMenuBackTexture.AbsoluteRect.Right + 180;
            for (int i = 0; i < TheActors.Count; i++)
            {
                if (TheActors[i] == global::Detour.Tutorial.Script.Actor.CreaseHippie)
                {
                    DrawPortrait(xL, yL, "crease_hippie_0", true);
                }
                else
                {
                    // Apart from the hippie case, the face key is the actor's enum name in lower
                    // case with "_default_0" appended. It must exist in
                    // TalkingHeadManager.NameToFaceTexture, since the lookup is by indexer.
                    DrawPortrait(xL, yL, TheActors[i].ToString().ToLower() + "_default_0", true);
                }
                yL += height;
            }
        }
        private void DrawPortrait(int centerX, int centerY, string name_emotion_idx, bool fromRight)
        {
            Texture2D t = TalkingHeadManager.NameToFaceTexture[name_emotion_idx];
            // The face is drawn at half size. Both images are centered on the given point, shifted
            // by Xoffset, and the background also moves up and left by an 8-pixel border.
            float scale = .5f;
            
            int borderpix = 8;
            DetourBase.Sd.Draw(DetourBase.Gm.DrawContext, PortraitBackground,
                    new Vector2(centerX - PortraitBackground.Width * scale/2f + Xoffset - borderpix,
                    centerY - PortraitBackground.Height * scale/2f - borderpix),
                    Color.White);
            // The face is moved down 5 pixels here and back up 5 in the draw position below, so
            // the two cancel out.
            centerY += 5;

            DetourBase.Sd.Draw(DetourBase.Gm.DrawContext, t,
                new Vector2(centerX - t.Width * scale / 2f 
                    + Xoffset , 
                    centerY - t.Height * scale / 2 -5),
                new Rectangle(0, 0, t.Width, t.Height), Color.White, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Returns the focused item's ClientInt, which for challenge icons is the 1-based challenge
        /// number, or -1 when nothing has focus.
        /// </summary>
        public int FindIndexOfFocusItem()
        {
            int indexOfFocusItem;
            if (Grid.GetFocusItem() == null)
            {
                return -1;
            }
            indexOfFocusItem = Grid.GetFocusItem().ClientInt;
            return indexOfFocusItem;
        }

        public override void Update(bool idle)
        {
            DetourBase.Gm.IfExpectedMusicPlay("menu", "splash");

            // Escape plays the menu click and returns to the main menu, the same target as the
            // leave button.
            if (DetourBase.Gm.ALocalGamer.IsPressed(KeyBinding.BindingCode.Escape))
            {
                DetourBase.Gm.PlayMenuClick();
                this.SwitchTo(MainMenu.Singelton, DetourBase.Gm.ALocalGamer);
            }
            // With no focus the opponent list is emptied, so Draw shows no opponent portraits.
            if (Grid.GetFocusItem() == null && TheActors.Count > 0)
            {
                TheActors = new List<Script.Actor>();
            }

            int indexOfFocusItem = FindIndexOfFocusItem();
            // Challenge numbers route the text to a panel: 19 and above go to the hard panel, 10
            // and above to the medium panel, and 0 and above to the easy panel. The other two
            // panels are cleared, and -1 clears all three.
            if (indexOfFocusItem >= 19)
            {
                RightDescriptionBlock.Text = (Grid.GetFocusItem() as InGameIconButtonComponent).Description;
                MiddleDescriptionBlock.Text = "";
                LeftDescriptionBlock.Text = "";

                RightDescriptionTitleBlock.Text = (Grid.GetFocusItem() as InGameIconButtonComponent).Tooltip;
                MiddleDescriptionTitleBlock.Text = "";
                LeftDescriptionTitleBlock.Text = "";
            }
            else if (indexOfFocusItem >= 10)
            {
                RightDescriptionBlock.Text = "";
                MiddleDescriptionBlock.Text = (Grid.GetFocusItem() as InGameIconButtonComponent).Description;
                LeftDescriptionBlock.Text = "";

                RightDescriptionTitleBlock.Text = "";
                MiddleDescriptionTitleBlock.Text = (Grid.GetFocusItem() as InGameIconButtonComponent).Tooltip;
                LeftDescriptionTitleBlock.Text = "";
            }
            else if (indexOfFocusItem >= 0)
            {
                RightDescriptionBlock.Text = "";
                MiddleDescriptionBlock.Text = "";
                LeftDescriptionBlock.Text = (Grid.GetFocusItem() as InGameIconButtonComponent).Description;

                RightDescriptionTitleBlock.Text = "";
                MiddleDescriptionTitleBlock.Text = "";
                LeftDescriptionTitleBlock.Text = (Grid.GetFocusItem() as InGameIconButtonComponent).Tooltip;
            }
            else
            {
                RightDescriptionBlock.Text = "";
                MiddleDescriptionBlock.Text = "";
                LeftDescriptionBlock.Text = "";

                RightDescriptionTitleBlock.Text = "";
                MiddleDescriptionTitleBlock.Text = "";
                LeftDescriptionTitleBlock.Text = "";
            }

            base.Update(idle);
        }

        public void ClickedOnAnIcon(ScreenComponent source, Player p, ScreenComponent nextScreen)
        {
            // Keeps the clicked icon for LoadGame, which reads the scenario file name from it.
            clickedSource = source as InGameIconButtonComponent;
            LoadGame();
        }
        public void IconSelectHandler(Object sender, EventArgs e)
        {
            UpdatePortraits(sender as InGameIconButtonComponent);
        }
        /// <summary>
        /// source mustn't be null 
        /// </summary>
        /// <param name="source"></param>
        private void UpdatePortraits(InGameIconButtonComponent source)
        {
            TheActors = GetScenarioActors(source);
        }
        private static List<Script.Actor> GetScenarioActors(InGameIconButtonComponent source)
        {
            // Reads the scenario's info from its file on each call, so every focus change costs a
            // file load.
            ScenarioFileInfo ret = DetourBase.Sc.LoadInfoFromFile((string) (source).ClientObject, Scenario.ScenarioSource.DefaultMaps);
            // Challenges numbered 1 and 2 show no opponents, whatever AI players their file lists.
            if (ret.SingleplayerIdx < 3)
            {
                return new List<Script.Actor>();
            }
            List<Script.Actor> ret2 = new List<Script.Actor>();
            // Builds one actor per AI color, in file order, so the portrait stack follows the
            // order of the scenario's AI players. Any color not listed here shows as Officer, the
            // same as blue.
            for (int i = 0; i < ret.AIPlayerColors.Count; i++)
            {
                if (ret.AIPlayerColors[i] == Player.PlayerColor.Red)
                {
                    ret2.Add(Script.Actor.Edison);
                }
                else if (ret.AIPlayerColors[i] == Player.PlayerColor.Blue)
                {
                    ret2.Add(Script.Actor.Officer);
                }
                else if (ret.AIPlayerColors[i] == Player.PlayerColor.Pink)
                {
                    ret2.Add(Script.Actor.Tranny);
                }
                else if (ret.AIPlayerColors[i] == Player.PlayerColor.Green)
                {
                    ret2.Add(Script.Actor.Tewlep);
                }
                else if (ret.AIPlayerColors[i] == Player.PlayerColor.Orange)
                {
                    ret2.Add(Script.Actor.Bridget);
                }
                else if (ret.AIPlayerColors[i] == Player.PlayerColor.Cyan)
                {
                    ret2.Add(Script.Actor.Rush);
                }
                else if (ret.AIPlayerColors[i] == Player.PlayerColor.Purple)
                {
                    ret2.Add(Script.Actor.Captain);
                }
                else
                {
                    ret2.Add(Script.Actor.Officer);
                
                }
            }
            return ret2;
        }

        private void LoadGame()
        {
            // A click while a game is already running is ignored.
            if (DetourBase.Gm.IsPlaying)
            {
                return;
            }
            string name = (string)clickedSource.ClientObject;
            // A challenge is played as a free-for-all, whatever type the last lobby game had.
            DetourBase.Gm.GameType = Detour.GameTypeType.FreeForAll;
            // The scenario is loaded by the file name stored on the icon, then player setup and
            // the game server run in that order. The lobby to return to is set to this screen
            // before the game starts.
            DetourBase.Sc.LoadFromFile(name, Scenario.ScenarioSource.DefaultMaps, false, true);
            DetourBase.Sc.PostLoadPlayerSetup();
            DetourBase.Gm.SetupGameServer(true, true);
            LobbyBase.LobbyToReturnTo = this;

            // The tutorial script is set up just before StartGame, and the local gamer starts with
            // the build-road tool selected.
            Tutorial.Script.SetupTutorial();
            DetourBase.Gm.StartGame();
            DetourBase.Gm.ALocalGamer.SetSelectedIconButtonItemById(Player.MenuItemId.BuildRoad);
        }


    }
}
