/*
 * Draws one controller button prompt, a button glyph beside a label with a black shadow copy, and
 * animates it toward a target spot. Update, which receives the current state, moves the prompt: a
 * new Position or hiding first slides it off the nearer screen edge, then it re-enters and eases
 * to the target. The alpha steps toward full or dimmed brightness by state. Changing Label keeps
 * the old text fading out over the new one. Only the parameterless Draw renders anything; the
 * SpriteBatch overload is empty.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Detour.Screens.Elements
{
    /// <summary>
    /// This element handles controller buttons for the level maps.
    /// </summary>
    public class ControllerMap : Element
    {
        /// <summary>
        /// Reads the current animated position, but writing sets only the target and starts a
        /// slide-out, so the prompt leaves its spot before moving to the new one.
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
            set
            {
                if (target != value)
                {
                    target = value;
                    slidingOut = true;
                }
            }
        }

        public bool IconToTheRightOfTheText
        {
            get { return _iconToTheRightOfTheText; }
            set { _iconToTheRightOfTheText = value; }
        }
         

        /// <summary>
        /// pLabel holds the previous label text, drawn over the new one in pLabelColor until that
        /// colour's alpha fades to zero.
        /// </summary>
        private string label = "", pLabel = "";
        private string buttonChar;
        private Color color = Color.TransparentWhite, pLabelColor = Color.White;
        public Vector2 position, target, offset;

        public static byte FadeColorSpeed = 15;
        private bool _iconToTheRightOfTheText;
        private SpriteFont font;
        private float time = 0;
        private bool slidingOut;
        private bool showBackgroundBar;
        private bool transitionShowBackgroundBar;
        /// <summary>
        /// Only a pending value; Update copies it into showBackgroundBar when a slide finishes or
        /// the prompt reaches its target, so the bar never switches mid-move.
        /// </summary>
        public bool ShowBackgroundBar
        {
            get { return transitionShowBackgroundBar; }
            set 
            {
                 transitionShowBackgroundBar = value; 
            }
        }

        public static Texture2D ButtonBar;

        /// <summary>
        /// Label.
        /// </summary>
        public string Label
        {
            get { return label; }
            // The outgoing text starts at alpha 100 when dimmed or 255 otherwise, then Update
            // lowers it by FadeColorSpeed each call.
            set { pLabel = label;
                pLabelColor = new Color(color, Dimmed ? 100 : 255);
                label = value; }
        }

        /// <summary>
        /// Both texts match, so a fade already under way draws the same text and no change is
        /// visible.
        /// </summary>
        public void SetLabelTextOnly(string s)
        {
            pLabel = s;
            label = s;
        }

        private bool visible = false;
        /// <summary>
        /// True if visible, false if hiding or hidden.
        /// </summary>
        public bool Visible
        {
            get { return visible; }
            set 
            {
                // Hiding while fully shown slides the prompt out as it fades; showing from Hidden
                // starts it just past the screen edge nearer its target.
                if (visible == value) return;
                
                if (!value)
                {
                    if (CurrentState == State.Visible)
                        slidingOut = true;
                    CurrentState = State.FadeOut;
                }
                else
                {
                    if (CurrentState == State.Hidden)
                    {
                        slidingOut = false;
                        // With a target X of 300 the prompt starts one bar width left of the
                        // screen; with 1200 it starts one bar width right of the target.
                        position.X = (target.X < 840f) ? -ButtonBar.Width : target.X + ButtonBar.Width;
                    }
                    CurrentState = State.FadeIn;
                }
                visible = value;
            }
        }

        public bool Dimmed { get; set; }
        public bool Pulse { get; set; }

        

        public ControllerMap(string buttonChar, string label, Vector2 location, bool isIconLeftOfText)
        {
            position = target = location;
            offset = new Vector2( 0, 3f );
            this.label = label;
            _iconToTheRightOfTheText = isIconLeftOfText;
            this.buttonChar = buttonChar;
        }

        /// <summary>
        /// Loads the bar texture once, on first use of the class, so Visible and Update can read
        /// its width.
        /// </summary>
        static ControllerMap()
        {
            ButtonBar = DetourBase.Gm.Content.Load<Texture2D>("GUI\\buttonbar"); 
        }
         
        public override void Draw(SpriteBatch sb){}

        /// <summary>
        /// A black copy offset by one pixel down and right is drawn first with the same alpha,
        /// giving the text a shadow.
        /// </summary>
        public void Draw()
        {
            _Draw(
                new Color( (byte)0, (byte)0, (byte)0, color.A ),
                1,1);
            _Draw(color, 0, 0);
        }

        private void _Draw( Color c, int dx, int dy )
        {
            if (!Detour.UseController)
                return;

            Vector2 d = new Vector2(dx, dy);

            if (font == null)
                font = Detour.Gm.Font18;

            // Skips drawing when fully transparent, for instance while Hidden.
            if (c.A == 0)
                return;

            byte originalA = color.A;
            // The pulse dims only while no old label is fading: cos(time) - 1 lies between -2 and
            // 0, so alpha drops by up to 200, e.g. 255 to 55 at time = pi.
            if (Pulse && pLabelColor.A == 0)
            {
                c.A = (byte)Math.Max(0, Math.Min(255, (Math.Cos((double)time) - 1) * 100 + c.A ));
            }

            // On the left half the bar is mirrored and ends 200 pixels right of the position; on
            // the right half it starts 160 pixels left of it.
            if (showBackgroundBar)
            {
                if (position.X < DetourBase.Gm.ScreenRect.Width / 2)
                    DetourBase.Sd.Draw(DetourBase.Gm.DrawContext, ButtonBar, new Rectangle((int)position.X - ButtonBar.Width + 200, (int)position.Y + 4, ButtonBar.Width, ButtonBar.Height), new Rectangle(0, 0, ButtonBar.Width, ButtonBar.Height), Color.White, 0, Vector2.Zero, SpriteEffects.FlipHorizontally, 1);
                else
                    DetourBase.Sd.Draw(DetourBase.Gm.DrawContext, ButtonBar, new Rectangle((int)position.X - 160, (int)position.Y + 4, ButtonBar.Width, ButtonBar.Height), new Rectangle(0, 0, ButtonBar.Width, ButtonBar.Height), Color.White);

            }

            // While an old label fades, the glyph is drawn at full or dimmed alpha, not the faded
            // colour.
            DetourBase.Gm.DrawStringInCurrentBatch( font, position + d, pLabelColor.A > 0 ? new Color( c, Dimmed ? 100 : 255 ) : c, buttonChar, null);
            DetourBase.Gm.DrawStringInCurrentBatch( font, position + offset + d, c, label, null );

            if (pLabelColor.A > 0)
                DetourBase.Gm.DrawStringInCurrentBatch(font, position + offset + d, pLabelColor, pLabel, null);

            if ( Pulse && pLabelColor.A == 0 )
                color.A = originalA;
        }

        protected override void Update( float dt, State state)
        {
            // Clamping dt to 30 keeps a long frame from throwing the prompt far past the screen
            // edge or its target.
            if ( dt > 30 )
                dt = 30;

            // The phase grows by 0.005 per dt unit and wraps at 2 pi.
            if ( Pulse )
                time = ( time + dt * 0.005f ) % (float)(Math.PI*2);

            // The alpha is lowered by FadeColorSpeed and held at 0, so the byte never wraps, even
            // when the starting alpha is not a multiple of the speed.
            if (pLabelColor.A > 0)
                pLabelColor.A = (byte)Math.Max(0, pLabelColor.A - FadeColorSpeed);
            

            // Prompts right of this X slide out and in on the right edge, others on the left.
            float buttonBarScreenCenter = 840;

            if (position.X > buttonBarScreenCenter)
            {
                // Slides off at 1.5 per dt unit until a full bar width past the target, then snaps
                // Y and, if the target lies on the other half, jumps to the far edge.
                if (slidingOut && position.X < target.X + ButtonBar.Width)
                    position.X += 1.5f * dt;
                else if (slidingOut)
                {
                    slidingOut = false;
                    position.Y = target.Y;
                    showBackgroundBar = transitionShowBackgroundBar;
                    if (target.X < buttonBarScreenCenter)
                        position.X = -ButtonBar.Width;
                }
                else if (position.X > target.X + 0.01f)
                {
                    // Eases in by 1% of the gap per dt unit: a gap of 300 with dt 16 moves 48.
                    position.X += (target.X - position.X) * 0.01f * dt;
                }
                else
                {
                    position = target;
                    showBackgroundBar = transitionShowBackgroundBar;
                }
            }
            else
            {
                if (slidingOut && position.X > (- ButtonBar.Width))
                    position.X -= 1.5f * dt;
                else if (slidingOut){
                    slidingOut = false;
                    position.Y = target.Y;
                    showBackgroundBar = transitionShowBackgroundBar;
                    if (target.X > buttonBarScreenCenter)
                        position.X = target.X + ButtonBar.Width;
                }
                else if (position.X < target.X - 0.05f)
                {
                    position.X += (target.X - position.X) * 0.01f * dt;
                }
                else
                {
                    position = target;
                    showBackgroundBar = transitionShowBackgroundBar;
                    
                }
            }

            // Sets the label's gap after the glyph: 100 for shoulder buttons, 62 for sticks, 40
            // for other glyphs.
            int leftJust = 40;
            if (buttonChar == "[LB]" || buttonChar == "[RB]")
                leftJust = 100;
            if (buttonChar == "[LS]" || buttonChar == "[RS]")
                leftJust = 62;
            // With the icon on the right, the label shifts left by its measured width plus 10, so
            // it ends just before the glyph.
            int targetOffset = _iconToTheRightOfTheText ? -(int)Detour.MeasureStringSafe(Detour.Gm.Font18, label).X - 10 : leftJust;
            if (offset.X != targetOffset)
            {
                // Moves a fraction of the way each call and snaps once within
                // PositionSeekMultiplier.
                offset.X += (targetOffset - offset.X) * ControllerMap.PositionSeekMultiplier;
                if (Math.Abs(targetOffset - offset.X) < ControllerMap.PositionSeekMultiplier)
                    offset.X = targetOffset;
            }

            // With the default speed of 15, fading in takes 17 calls to reach 255, and dimmed
            // reaches 105 after 7 calls, since 100 is not a multiple of 15.
            switch ( state )
            {
                case State.Hidden:
                    if ( color.A > 0 )
                        color.A = 0;
                    break;
                case State.FadeIn:
                    if (color.A < (Dimmed ? 100 :255))
                        color.A += FadeColorSpeed;
                    else CurrentState = State.Visible;
                    break;
                case State.FadeOut:
                    if (color.A > 0)
                        color.A -= FadeColorSpeed;
                    else CurrentState = State.Hidden;
                    break;
                case State.Visible:
                    // Raises alpha again if the prompt was dimmed and then restored while already
                    // visible.
                    if (color.A < (Dimmed ? 100 : 255))
                        color.A += FadeColorSpeed;
                    break;
            }
        }

    }

}
