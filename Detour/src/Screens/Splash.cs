using System;
using System.Linq;
using static Microsoft.Xna.Framework.Input.GamePad;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Detour.Graphics;
using Detour.GamePlay;
using Detour.ScreenComponents;
using Detour.Screens.Elements;
using Detour.Properties;
using System.Reflection;

namespace Detour.Screens
{
    public class Splash:ScreenBase
    {
        public static Splash Singelton = new Splash(null);

        private MelterixLogo Melterix;
        bool firstTime = true;
        private FullscreenRect Fullscreen;
        private DetourLogo DetourLogo;

        /// <summary>
        /// -100 means the clink countdown has not been armed. It is armed once, to 1.2 seconds,
        /// after the Melterix logo is hidden, and nothing sets it back to -100, so the clink delay
        /// happens once per instance.
        /// </summary>
        float ClinkTimer = -100f;

        bool StartPressed;
        bool DetourLogoClinked; //Play the clink sound as soon as the Detour Logo can be seen.

        /// <summary>
        /// Seconds since the hat drop began. Setting it to 1000 on a button press ends the hat
        /// animation at once, because it is drawn only while this is below 8.
        /// </summary>
        float HatTimer;
        /// <summary>
        /// HAT_X and HAT_END_Y are recalculated from the viewport in OnEnter. With a 1920x1080
        /// viewport they become 1160 and 536.
        /// </summary>
        float HAT_START_Y = -2000;
        float HAT_X = 1233;
        float HAT_END_Y = 598;
        float HAT_TIME_SEC = 3;

        /// <summary>
        /// Makes the impact sound play once; it is never cleared, so later visits do not replay it.
        /// </summary>
        private bool HatHasHit;

        private Texture2D HatImage;
        float HatRot;

        /// <summary>
        /// Once true, the next accepted press leaves the splash screen instead of stepping through
        /// the logos.
        /// </summary>
        bool DidMelterixLogo;
        /// <summary>
        /// Holds the press state so that a held gamepad Start or mouse button triggers only one
        /// action.
        /// </summary>
        bool StartButtonDown;

        public Splash(ScreenComponent parent) :
            base(parent, "Splash")
        {
            BOrBackButtonTarget = null;
            // Runs when the static Singelton is constructed, before this screen is ever entered.
            Detour.LoadBoxLocalSettings();
        }

        //Load graphics to use in menus.
        public override void SetupMenuItems()
        {                   
            base.SetupMenuItems();
            ElementManager.Add(Fullscreen = new FullscreenRect(Color.Black, Gm.GraphicsDevice));            
            ElementManager.Add(Melterix = new MelterixLogo(Gm.GraphicsDevice,Gm.Content));
            ElementManager.Add(DetourLogo = new DetourLogo(Gm.GraphicsDevice, Gm.Content));
        }     

        public override void OnEnter()
        {
            DidMelterixLogo = false;
            HAT_START_Y = -2000;
            HAT_X = DetourBase.Gm.GraphicsDevice.Viewport.Width / 2 + 200;
            HAT_END_Y = DetourBase.Gm.GraphicsDevice.Viewport.Height / 2 - 4;
            HatImage = DetourBase.Gm.Content.Load<Texture2D>("GUI\\sandsweptlogohat");

            DetourLogoClinked = false;

            SetBackground(null, null, null);
            Gm.PlayGlobalSfx("menu_sandlogo");
            Gm.PlayMusic("splash");
         
            base.OnEnter();
            SetButtonState(null,null,null,null,null,null,null);

            // Only the first visit shows the Melterix logo; later visits fade in the Detour logo
            // and count the Melterix stage as done.
            if (firstTime)
            {
                Fullscreen.CurrentState = Element.State.Visible;
                Melterix.CurrentState = Element.State.FadeIn;
                DetourLogo.CurrentState = Element.State.Hidden;

                firstTime = false;
            }
            else
            {
                DetourLogo.CurrentState = Element.State.FadeIn;
                DidMelterixLogo = true;
            }

            // Entering the splash screen ends any network session that is still open.
            Gm.DisposeNetworkSession();
        }

        public override bool OnLeave()
        {
            // All three elements are hidden on leaving, so each visit starts from the states
            // OnEnter sets.
            Fullscreen.CurrentState = Element.State.Hidden;
            Melterix.CurrentState = Element.State.Hidden;
            DetourLogo.CurrentState = Element.State.Hidden;

            return base.OnLeave();
        }
        
        public override void Update(bool idle)
        {
            // The hat clock runs every frame, even when idle; everything below only runs when the
            // screen is not idle.
            HatTimer += DetourBase.DeltaT;

            #region Since we are not drawing the screen, we might not need to do updates here...
            if (!idle)
            {
                //Do the clink timing
                if (ClinkTimer > 0)
                {
                    ClinkTimer -= DetourBase.DeltaT;
                }

                // When the Melterix logo becomes hidden, the countdown is armed. It only decreases
                // while above zero, so it stops just at or below zero, stays above -50, and the
                // clink plays once while DetourLogoClinked is false.
                if ((Melterix.CurrentState == Element.State.Hidden)
                    && (ClinkTimer == -100))
                {
                    ClinkTimer = 1.2f; //Choose a different number to change when the images appear together.
                    DetourLogoClinked = false;
                }
                else
                    if ((ClinkTimer <= 0) && (ClinkTimer > -50)
                        && (Melterix.CurrentState == Element.State.Hidden)
                        && !DetourLogoClinked)
                    {
                        //Play the clink effect here
                        Gm.PlayGlobalSfx("menu_splash");
                        DetourLogoClinked = true;
                    }

                    #region Regular Splash
                // Only one stage step runs per frame. A fully visible Melterix logo starts fading
                // out at once. Once it is hidden, a pending start or any press fades in the Detour
                // logo. If no press comes, a hidden Detour logo fades in and the menu music is
                // queued. Finally, when the Detour logo is visible and loading is done, the black
                // cover starts fading out.
                if (Melterix.CurrentState == Element.State.Visible)
                {
                    Melterix.CurrentState = Element.State.FadeOut;
                }
                else
                    if ((Melterix.CurrentState == Element.State.Hidden)
                        && (StartPressed || Detour.Gm.IsMouseRightClicked()
                            || Detour.Gm.IsActionPressed() || Detour.Gm.IsKeyboardPressed(Keys.Enter)))
                    {
                        StartPressed = false;                            
                        DidMelterixLogo = true;
                        DetourLogo.CurrentState = Element.State.FadeIn;
                    }
                    else
                        if ((Melterix.CurrentState == Element.State.Hidden)
                             && (DetourLogo.CurrentState == Element.State.Hidden))
                        {
                            Gm.EnqueueMusic("menu");

                            DetourLogo.CurrentState = Element.State.FadeIn;
                            DidMelterixLogo = true;
                        }
                        else
                            if ((DetourLogo.CurrentState == Element.State.Visible)
                                && (Fullscreen.CurrentState == Element.State.Visible))
                                if (Detour.finishedLoading)
                                    Fullscreen.CurrentState = Element.State.FadeOut;
                #endregion

                // Presses are only handled after loading has finished.
                if (Detour.finishedLoading)
                {
                    if (StartButtonDown)
                    {
                        // The held state clears only once gamepad Start and both mouse buttons are
                        // all released; Enter and Escape are not part of this check.
                        if (!AnyPlayerStartPressed() && !Gm.IsMouseLeftClicked() && !Gm.IsMouseRightClicked())
                        {
                            StartButtonDown = false;
                        }
                    }
                    else if (AnyPlayerStartPressed() || Gm.IsMouseLeftClicked() || Gm.IsMouseRightClicked()
                             || Gm.IsKeyboardPressed(Keys.Enter) || Gm.IsKeyboardPressed(Keys.Escape))
                    {
                        StartButtonDown = true;
                        Gm.PlayMenuClick();

                        HatTimer = 1000;

                        // A press either leaves the screen, skips a Melterix logo that is still
                        // showing, starts fading out a fully visible Detour logo and marks the
                        // start as pending, or forces the Detour logo fully visible and removes
                        // the black cover.
                        if (DidMelterixLogo)
                        {
                            StartPressed = false;
                            SwitchToMainMenuIfSignedIn();
                        }
                        else
                            if (Melterix.CurrentState != Element.State.Hidden)
                            {
                                Melterix.CurrentState = Element.State.Hidden;
                            }
                            else
                                if (DetourLogo.CurrentState == Element.State.Visible)
                                {
                                    DetourLogo.CurrentState = Element.State.FadeOut;
                                    StartPressed = true;
                                }
                                else if (DetourLogo.CurrentState != Element.State.Visible)
                                {
                                    DetourLogo.CurrentState = Element.State.Visible;
                                    Fullscreen.CurrentState = Element.State.Hidden;
                                }

                    }
                }            
            }
            #endregion
            base.Update(idle);
        }

        /// <summary>
        /// Picks the next screen from the combined launch arguments; it does not check sign-in
        /// itself.
        /// </summary>
        void SwitchToMainMenuIfSignedIn()
        {
            Gm.PlayMenuClick();
            // Started with "+connect_lobby <id>" (a Steam invite): that lobby is joined instead.
            if (SteamConnectWaiting.Singelton.CombineArgs().Contains("+connect"))
                SwitchTo(SteamConnectWaiting.Singelton, null);
            else
                SwitchTo(MainMenu.Singelton, null);
        }

        public bool AnyPlayerStartPressed()
        {
            // When NoGamePad is set, no gamepad is read at all.
            if (Player.NoGamePad)
            {
                return false;
            }                

            // Checks the four gamepad slots, PlayerIndex 0 to 3.
            for (int i = 0; i < 4; ++i)
            {
                if (Microsoft.Xna.Framework.Input.GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.Start))
                    return true;
            }

            return false;
        }
        
        public override void Draw(bool idle)
        {
            // Build counts days since the start of 2000 and Revision counts two-second steps, the
            // usual .NET automatic version scheme, which gives the build time shown below.
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            DateTime dt = (new DateTime(2000, 1, 1)).AddDays(version.Build).AddSeconds(version.Revision * 2);
            string timeStr = "1.2.4" +"[BREAK]" + dt.ToShortDateString() + " " + dt.ToShortTimeString();

            ElementManager.Draw(Gm.TheSpriteBatch);

            // Nothing is drawn here while a start is pending or the Detour logo is not fully
            // visible.
            if (!StartPressed && (DetourLogo.CurrentState == Element.State.Visible))
            {
                string text = Resources.press_start_to_begin;

                if (Detour.UseKeyboard)
                {
                    text = Resources.press_enter_to_begin;
                }

                //Draw the flashing "PRESS START TO BEGIN"
                float mult = 0.7f + 0.3f * (float)Math.Sin(Detour.FlashMultiplier*(Detour.Gt.TotalGameTime.TotalSeconds - blinkTimerBase));

                // The text fades in as the black cover fades out. With alpha = 255 - FadeAmount, a
                // FadeAmount of 255 draws nothing and 0 draws at full strength.
                if (Fullscreen.FadeAmount < 255)
                {
                    byte alpha = (byte)(255 - Fullscreen.FadeAmount);

                    Gm.DrawStringInCurrentBatch(Gm.Font22,
                                                Gm.DrawContext.PixelsToVirtualX(ScreenCenter.X - (int)Detour.MeasureStringSafe(Gm.Font18, text).X / 2 - 20),
                                                Gm.DrawContext.PixelsToVirtualY(140),
                                                new Color(0,0,0,((alpha / 255f)*mult)),
                                                text);

                    Gm.DrawStringInCurrentBatch(Gm.Font18,
                                                Gm.DrawContext.PixelsToVirtualX(ScreenCenter.X - 210 + 1),
                                                Gm.DrawContext.PixelsToVirtualY(ScreenHeight - 185 + 1),
                                                new Color(Color.Black, alpha),
                                                Resources.splash_copyright);

                    Gm.DrawStringInCurrentBatch(Gm.Font18,
                                                Gm.DrawContext.PixelsToVirtualX(ScreenCenter.X - 210),
                                                Gm.DrawContext.PixelsToVirtualY(ScreenHeight - 185),
                                                new Color(MenuItemColor, alpha),
                                                Resources.splash_copyright);

                    Gm.DrawStringInCurrentBatch(Gm.Font15,
                                                Gm.DrawContext.PixelsToVirtualX(220),
                                                Gm.DrawContext.PixelsToVirtualY(ScreenHeight - 180),
                                                new Color(MenuItemColor, alpha),
                                                timeStr);
                }
            }

            if (HatTimer < 8)
            {
                // The hat falls in a straight line from HAT_START_Y to HAT_END_Y over HAT_TIME_SEC
                // seconds. With an end of 536, it is at -2000 + 2536 * 0.5 = -732 at 1.5 seconds,
                // and it is clamped at the end point after that.
                float hatY = HAT_START_Y + ((HAT_END_Y - HAT_START_Y) * HatTimer / HAT_TIME_SEC);
                float a = 1;

                if (hatY > HAT_END_Y)
                    hatY = HAT_END_Y;

                if (HatTimer < HAT_TIME_SEC)
                {
                    HatRot = 0.2f;
                }
                else
                {
                    if (!HatHasHit)
                    {
                        Gm.PlayGlobalSfx("menu_splash");
                        HatHasHit = true;
                    }

                    //Already at the hat's position - let it rattle!
                    HatRot = 0.2f - (float)Math.Sin((HatTimer - HAT_TIME_SEC) * 8) * 0.1f / ((HatTimer - HAT_TIME_SEC) * 4 + 0.5f);
                }

                //Although these animation is real slow - just use a timeout item like this:
                if (HatTimer > 5.9f)
                {
                    a = 1 - (HatTimer - 5.9f) / 2.1f;
                    a = Math.Max(a, 0);
                    a = Math.Min(a, 1);
                }
                
                // The hat is drawn in raw viewport pixels at scale 1, rotated about its own
                // center.
                ScreenDrawContext drawContext = new ScreenDrawContext(new Rectangle(0, 0, Gm.GraphicsDevice.Viewport.Width, Gm.GraphicsDevice.Viewport.Height), 1f);
                Sd.Draw(drawContext, HatImage,
                        new Vector2(HAT_X, hatY), new Rectangle(0, 0, HatImage.Width, HatImage.Height), 
                        new Color(a, a, a), HatRot, new Vector2(HatImage.Width / 2, HatImage.Height / 2), 1f, SpriteEffects.None, 0.5f);                
            }
        }
    }
}
