/*
 * Runs a paged how-to-play screen of fourteen pages. Each page has a title and a body text, and
 * some also have a picture that is either a flat texture or a spinning 3D model. The constructor
 * fills three dictionaries keyed by page number, choosing keyboard texts when Detour.UseKeyboard
 * is set. SetupMenuItems rebuilds the whole panel for PageNumber. Update turns pages on mouse
 * clicks on the arrow spots or on any local human player's previous/next input, and rebuilds after
 * each change. Draw adds the page's picture on top of the panel.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
using PalmEngine;
using PalmEngine.Rendering;
using Detour.ScreenComponents;
using Microsoft.Xna.Framework.GamerServices;
using Detour.Graphics;

namespace Detour.Screens
{
    public class HowToPlay : ScreenBase
    {

        public static HowToPlay Singelton = new HowToPlay(null);

        /// <summary>
        /// Current page, counted from 1. Every change in Update keeps it between 1 and
        /// MaxPageNumber, and OnEnter resets it to 1.
        /// </summary>
        private int PageNumber = 1;

        /// <summary>
        /// Must equal the number of pages the constructor adds, which is 14. A page number without
        /// a key would make the titles and contents lookups in SetupMenuItems throw.
        /// </summary>
        private int MaxPageNumber = 14;
        private ClickableComponent LeftArrow;
        private ClickableComponent RightArrow;

        private TextButtonComponent LeaveButton;

        /// <summary>
        /// titles and contents have an entry for every page, but pictures only covers pages 1 to 9
        /// and 14. Draw therefore checks for the key first.
        /// </summary>
        public Dictionary<int, string> titles = new Dictionary<int, string>();
        public Dictionary<int, string> contents = new Dictionary<int, string>();
        public Dictionary<int, PictureDef> pictures = new Dictionary<int, PictureDef>();

        public HowToPlay(ScreenComponent parent)
            : base(parent, "HowToPlay")
        {
            
            SetBackground("", "", null);
            TheMenuBackgroundElement.Position = new Vector2(975, 558);

            // Each block adds its title and picture under the current i and calls contents.Add
            // with i++ last, so all entries of one page share a key before i moves on.
            int i = 1;

            titles.Add(i, Properties.Resources.howtoplay_1_title);
            pictures.Add(i, new PictureDef(Detour.DetourLogoSmall, -200, 50, 0.6f));
            contents.Add(i++, Properties.Resources.howtoplay_1);

            titles.Add(i, Properties.Resources.howtoplay_2_title);
            // A model picture takes a model id, an offset from the panel centre, a square box size
            // in unscaled units, and a scale.
            pictures.Add(i, new PictureDef(DetourModel.RoadStraightModel.ModelId, -180, -70, 300, 1));
            contents.Add(i++, Properties.Resources.howtoplay_2);

            titles.Add(i, Properties.Resources.howtoplay_3_title);
            pictures.Add(i, new PictureDef(DetourModel.FactoryModel.ModelId, -290, -190, 600, 0.5f));
            contents.Add(i++, Properties.Resources.howtoplay_3);

            titles.Add(i, Properties.Resources.howtoplay_4_title);
            pictures.Add(i, new PictureDef(DetourModel.MineModel.ModelId, -180, -70, 300, 1));
            contents.Add(i++, Properties.Resources.howtoplay_4);

            titles.Add(i, Properties.Resources.howtoplay_5_title);
            pictures.Add(i, new PictureDef(DetourModel.TruckModel.ModelId, -330, -320, 800, 1));
            contents.Add(i++, Properties.Resources.howtoplay_5);

            titles.Add(i, Properties.Resources.howtoplay_6_title);
            pictures.Add(i, new PictureDef(DetourModel.BridgeModel.ModelId, -150, -90, 400, 0.5f));
            contents.Add(i++, Properties.Resources.howtoplay_6);

            titles.Add(i, Properties.Resources.howtoplay_7_title);
            pictures.Add(i, new PictureDef(DetourModel.DynamiteModel.ModelId, -130, -120, 400, 2));
            contents.Add(i++, Properties.Resources.howtoplay_7);

            titles.Add(i, Properties.Resources.howtoplay_8_title);
            pictures.Add(i, new PictureDef(DetourModel.TruckModel.ModelId, -330, -320, 800, 1));
            // Pages 8, 10 and 13 swap only the body text for a keyboard version, while page 12
            // swaps both title and body.
            if (Detour.UseKeyboard)
            {
                contents.Add(i++, Properties.Resources.pc_howtoplay_8);
            }
            else
            {
                contents.Add(i++, Properties.Resources.howtoplay_8);
            }
            
            titles.Add(i, Properties.Resources.howtoplay_9_title);
            pictures.Add(i, new PictureDef(DetourModel.PoliceModel.ModelId, -130, -120, 400, 2));
            contents.Add(i++, Properties.Resources.howtoplay_9);

            titles.Add(i, Properties.Resources.howtoplay_10_title);
            if (Detour.UseKeyboard)
            {
                contents.Add(i++, Properties.Resources.pc_howtoplay_10);
            }
            else
            {
                contents.Add(i++, Properties.Resources.howtoplay_10);
            }
            

            titles.Add(i, Properties.Resources.howtoplay_11_title);
            contents.Add(i++, Properties.Resources.howtoplay_11);


            if (Detour.UseKeyboard)
            {
                titles.Add(i, Properties.Resources.pc_howtoplay_12_title);
                contents.Add(i++, Properties.Resources.pc_howtoplay_12);
            }
            else
            {
                titles.Add(i, Properties.Resources.howtoplay_12_title);
                contents.Add(i++, Properties.Resources.howtoplay_12);
            }

            titles.Add(i, Properties.Resources.howtoplay_13_title);
            if (Detour.UseKeyboard)
            {
                contents.Add(i++, Properties.Resources.pc_howtoplay_13);
            }
            else
            {
                contents.Add(i++, Properties.Resources.howtoplay_13);
            }
            titles.Add(i, Properties.Resources.howtoplay_14_title);
            // Reads MainMenu.Singelton while this instance is being built, so that screen's
            // instance and its logo must already exist by then.
            pictures.Add(i, new PictureDef(MainMenu.Singelton.SmallMelterixLogo, -100, 20, 1));
            contents.Add(i++, Properties.Resources.howtoplay_14);
        }


        public override void OnEnter()
        {
            // Copies the 3D background setting of the screen this one was reached from. It then
            // restarts at page 1 and rebuilds before the base entry logic runs.
            Use3DBackground = Gm.PreviousScreen.Use3DBackground;

            SetButtonState(null, Properties.Resources.back_to_previous_menu_short, null, null, null, null, null);

            PageNumber = 1;
            SetupMenuItems();
            base.OnEnter();
        }

        public override void SetupMenuItems()
        {
            base.SetupMenuItems();

            SetButtonState(null, Properties.Resources.back_to_previous_menu_short, null, null, null, null, null);

            // Every call builds a fresh panel with all of its children, and this is how a page
            // change takes effect. The title, page label, arrows and leave button are recreated
            // each time.
            MainMenuBackground = new TextureComponent(this, "GUI\\howtoplay", 908, 536);
            MainMenuBackground.LocationMethod = LocationMethodEnum.Centered;

            LabelComponent l = new LabelComponent(MainMenuBackground, titles[PageNumber], true);
            l.LocationMethod = LocationMethodEnum.UpperCenter;
            l.TextAlignment = ScreenComponent.LocationMethodEnum.Centered;
            l.TheFont = Gm.Font24Bold;
            l.Y = 24;

            // The body starts 66 below the panel top, under the title at 24, and is 70 narrower
            // than the panel.
            TextBlockComponent t = new TextBlockComponent(MainMenuBackground, "[F18]" + contents[PageNumber], true);
            t.LocationMethod = LocationMethodEnum.UpperCenter;
            t.Width = MainMenuBackground.Width - 70;
            t.Y = 66;


            // Fills the resource pattern with PageNumber and MaxPageNumber, for example 3 and 14.
            l = new LabelComponent(MainMenuBackground, string.Format("[F22]" + Properties.Resources.page_n_of_m, PageNumber, MaxPageNumber), true);
            l.LocationMethod = LocationMethodEnum.LowerCenter;
            l.TextAlignment = ScreenComponent.LocationMethodEnum.Centered;
            l.Y = -30;

            // The arrows are zero-sized clickable spots 233 to either side of the panel's bottom
            // centre. They only need to take focus, because Update checks which one has focus when
            // the mouse is clicked.
            LeftArrow = new ClickableComponent(MainMenuBackground, 0, 0);
            LeftArrow.LocationMethod = LocationMethodEnum.LowerCenter;
            LeftArrow.X = -233;
            LeftArrow.Y = -29;
            LeftArrow.SetupDefaultFocusTexture();

            RightArrow = new ClickableComponent(MainMenuBackground, 0, 0);
            RightArrow.LocationMethod = LocationMethodEnum.LowerCenter;
            RightArrow.X = 233;
            RightArrow.Y = -29;
            RightArrow.SetupDefaultFocusTexture();


            BOrBackButtonTarget = HelpAndOptions.Singelton;



            LeaveButton = new TextButtonComponent
                (MainMenuBackground, "back_to_previous_menu_short", true, SwitchScreenButtonCallback, BOrBackButtonTarget);
            LeaveButton.SetMinWidth(200);
            LeaveButton.TextAlignment = ScreenComponent.LocationMethodEnum.Centered;
            LeaveButton.InvertTextColor = true;
            LeaveButton.LocationMethod = LocationMethodEnum.LowerLeft;
            LeaveButton.SetupDefaultFocusTexture();
            LeaveButton.X = 10;
            LeaveButton.Y = 70;
            LeaveButton.Id = "LeaveButton";
            LeaveButton.IsVisible = true;




            // Focus returns to the first menu item after every rebuild, including page turns.
            MoveToFirstMenuItem();

        }


        public override void Draw(bool idle)
        {
            base.Draw(idle);

            if (VerifySignedIn()) return;

            // A texture picture is drawn straight into the current sprite pass, offset from the
            // panel's absolute centre and drawn at its own scale.
            if (pictures.ContainsKey(PageNumber))
            {
                PictureDef pic = pictures[PageNumber];

                if (pic.pic != null)
                {
                    Sd.Draw(Gm.DrawContext, pic.pic, new Vector2(
                        pic.X + MainMenuBackground.AbsoluteCenterX,
                        pic.Y + MainMenuBackground.AbsoluteCenterY),
                        new Rectangle(0, 0, pic.pic.Width, pic.pic.Height), Color.White, 0, Vector2.Zero, pic.Scale, SpriteEffects.None, 0.5f);
                }
                else
                {
                    // A model gets its own pass: the default draw is ended and a new one begun.
                    // Only the depth buffer is cleared, so the panel already drawn stays on screen
                    // while the model depth-tests against an empty buffer.
                    Gm.EndDrawDefault();

                    Gm.BeginDrawDefault("How To Play model");
                    Gm.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Renderer.GrClearColor, 1, 0);

                    // The model is shifted by -50 on Y and then scaled by the picture scale times
                    // Dc.Scale.
                    Matrix m = Matrix.CreateTranslation(0, -50, 0) * Matrix.CreateScale(pic.Scale * Dc.Scale);

                    // The icon is centred on the picture offset converted to pixels, in a square
                    // box W wide times the draw context scale. For example, W 300 at scale 0.5
                    // gives a 150 by 150 box.
                    DetourModel.DrawRotationModelIcon(
                        pic.ModelId,
                        ref m,
                        Gm.DrawContext.ToPixelsX(pic.X + MainMenuBackground.AbsoluteCenterX),
                        Gm.DrawContext.ToPixelsY(pic.Y + MainMenuBackground.AbsoluteCenterY),
                        (int)(pic.W * Gm.DrawContext.Scale),
                        (int)(pic.W * Gm.DrawContext.Scale), 
                        pic.r, 
                        Color.White);

                    // The angle is stored on the PictureDef held in the dictionary. Each model
                    // therefore turns 0.01 per drawn frame and carries on from the same angle when
                    // its page is shown again.
                    pic.r += 0.01f;
                    
                }
            }
        }
        

        public override void Update(bool idle)
        {
            if (Gm.IsPlaying)
                Gm.IfExpectedMusicPlay("bgm");
            else
                if (Gm.IsEditing)
                    Gm.IfExpectedMusicPlay("editor");
                else
                    Gm.IfExpectedMusicPlay("menu", "splash");

            // Mouse paging depends on which arrow has focus at the moment of the click. A click
            // does nothing on page 1 for the left arrow or on the last page for the right arrow.
            if (Detour.UseMouse && Gm.IsMouseLeftClicked())
            {
                if (LeftArrow.HasFocus)
                {
                    if (PageNumber > 1)
                    {
                        PageNumber--;
                        Gm.PlayMenuClick();
                        SetupMenuItems();
                    }
                }
                else if (RightArrow.HasFocus)
                {
                    if (PageNumber < MaxPageNumber)
                    {
                        PageNumber++;
                        Gm.PlayMenuClick();
                        SetupMenuItems();
                    }
                }
            }
            
            
            // Every local non-AI player can turn pages. A previous press and a next press in the
            // same frame both apply, and each one rebuilds the panel.
            for (int i = 0; i < Gm.Players.Count; i++)
            {
                Player p = Gm.Players[i];

                if (p.IsLocal && (!p.IsAI))
                {

                    if (p.IsPressedMenuPrevOrMetaPrev() && PageNumber > 1)
                    {
                        PageNumber--;
                        Gm.PlayMenuClick();
                        SetupMenuItems();
                    }

                    
                    if (p.IsPressedMenuNextOrMetaNext() && PageNumber < MaxPageNumber)
                    {
                        PageNumber++;
                        Gm.PlayMenuClick();
                        SetupMenuItems();
                    }

                }


            }


            // Paging is handled before base.Update, so the base update works with the rebuilt
            // panel.
            base.Update(idle);

        }
        
    }

    /// <summary>
    /// Describes one page picture. When pic is set it is drawn as a texture; otherwise ModelId, W
    /// and the angle r are used to draw a model. Scale defaults to 1.
    /// </summary>
    public class PictureDef
    {
        public Texture2D pic;
        public int X;
        public int Y;

        public int W;
        public int ModelId;
        public float r;

        public float Scale = 1;

        public PictureDef(Texture2D t, int x, int y) { pic = t; X = x; Y = y; }

        public PictureDef(Texture2D t, int x, int y, float scale) { pic = t; X = x; Y = y; Scale = scale; }

        public PictureDef(int modelId, int x, int y, int w, float scale) { ModelId = modelId; X = x; Y = y; W = w; Scale = scale; }
    }


}
