/*
 * Draws a one-pixel white texture stretched over the back buffer and tinted with a color whose
 * alpha follows a fade level that Update moves between 0 and 1 according to the element's state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Detour.Screens.Elements
{
    /// <summary>
    /// Rectangle element that covers the entire screen.
    /// </summary>
    public class FullscreenRect : Element
    {
        /// <summary>
        /// Shared by all instances and created by the first one, so the rectangle keeps the
        /// back-buffer size of that first device even if the size changes later.
        /// </summary>
        static Texture2D pixel;
        static Rectangle fullscreen;

        Color color;
        float fadeAmount;

        /// <summary>
        /// Initializes a new instance of the FullscreenRect class.
        /// </summary>
        /// <param name="color">The color to draw.</param>
        /// <param name="device">The graphics device to draw with.</param>
        public FullscreenRect(Color color, GraphicsDevice device)
        {
            this.color = color;
            if (pixel == null)
            {
                pixel = new Texture2D(device, 1, 1);
                pixel.SetData(new[] { Color.White });
                fullscreen = new Rectangle(0, 0, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight);
            }
        }

        /// <summary>
        /// Draws the element.
        /// </summary>
        /// <param name="sb">The sprite batch to draw with.</param>
        public override void Draw(SpriteBatch sb)
        {
            // A fadeAmount of 0.5 gives the tint an alpha byte of 127.
            sb.Draw(pixel, fullscreen, new Color(color, (byte)(fadeAmount * 255)));
        }

        /// <summary>
        /// Gets the alpha of the color.
        /// </summary>
        public byte FadeAmount
        {
            get { return (byte)(fadeAmount * 255); }
        }

        protected override void Update(float dt, State state)
        {
            switch (state)
            {
                case State.Visible:
                    fadeAmount = 1; break;
                case State.Hidden:
                    fadeAmount = 0; break;
                case State.FadeIn:
                    // The level moves by dt on each update, so with dt in seconds a full fade
                    // takes about one second. For example, at 0.95 with dt 0.1 another step would
                    // pass 1, so the state switches to Visible and the next update sets the level
                    // to exactly 1.
                    if (fadeAmount < 1 - dt) fadeAmount += dt; else CurrentState = State.Visible; break;
                case State.FadeOut:
                    if (fadeAmount > dt) fadeAmount -= dt; else CurrentState = State.Hidden; break;
            }
        }
    }
}
